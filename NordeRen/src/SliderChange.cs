/*
 * Animates a Slider from its current value to a target over a given time. Each UpdateValue call
 * stops any running animation and starts a new one from the slider's current value.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class SliderChange : MonoBehaviour
    {
        private Slider slider;

        public void UpdateValue(float newValue, float deltaTime)
        {
            if (slider == null)
            {
                slider = GetComponent<Slider>();
            }
            StopAllCoroutines();
            StartCoroutine(ChangeSliderValueCoroutine(newValue, deltaTime));
        }

        private IEnumerator ChangeSliderValueCoroutine(float newValue, float deltaTime)
        {
            // The per-frame step comes from the first frame's time: going from 0.2 to 0.8 over 0.5
            // s at 0.02 s frames gives 0.024 per frame, or 25 frames.
            float step = Mathf.Abs(newValue - slider.value) / deltaTime * Time.deltaTime;
            // The value moves towards the target and lands on it exactly, without passing it.
            float value = slider.value;
            while (value != newValue)
            {
                value = Mathf.MoveTowards(value, newValue, step);
                slider.value = value;
                yield return null;
            }
        }
    }
}
