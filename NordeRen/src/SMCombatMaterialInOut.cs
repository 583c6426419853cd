/*
 * Dissolves a UI image in or out by driving the "_Amount" value of a per-call material copy from
 * one end of 0..1 to the other. A callback runs when the fade finishes.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

namespace NordeRen
{
    public class SMCombatMaterialInOut : MonoBehaviour
    {

        public Material mat;
        public Image image;
        public float speed = 1f;

        /// <summary>
        /// The start, target and current values are shared with the running coroutine; Fade resets
        /// all three before starting.
        /// </summary>
        private float _startCutoutValue;
        private float _aimCutoutValue =1f;
        private float _currentCutoutValue;
        private bool _coutineIsRunning;

        void Start()
        {
            if (image == null)
                image = GetComponent<Image>();
            if (image == null)
                GameLogger.Log("[SMCombatMaterialInOut] -> Image component not found!", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// Allows to fade in/out image from black. for emulation skil usage.
        /// </summary>
        /// <param name="edgeColor"> For emulation color of using SM (!No sense to implement other colors) </param>
        /// <param name="fadeIn"> Type of fade: fadeInn(from-to black) or fade out(from black)</param>
        /// <param name="callback"> CallBack </param>
        public void Fade(Color edgeColor, bool fadeIn = true, UnityAction callback = null)
        {
            // A copy is made so that the edge color and "_Amount" changes never touch the shared
            // material asset.
            Material m = new Material(mat);
            m.SetColor("_EdgeColor", edgeColor);

            if (image == null)
                image = GetComponent<Image>();

            if (image != null && m != null)
            {
                image.material = m;
                // A fade in runs _Amount from 1 down to 0, and a fade out runs it from 0 up to 1.
                _startCutoutValue = (fadeIn) ? 1 : 0;
                _aimCutoutValue = (fadeIn) ? 0 : 1;
                _currentCutoutValue = _startCutoutValue;
               
                // A running fade is stopped first, so only one coroutine drives the cutout fields.
                if (_coutineIsRunning)
                {
                    // A stopped fade never reaches its callback.
                    StopAllCoroutines();
                }
                _coutineIsRunning = true;
                StartCoroutine(FadingCoroutine(fadeIn, callback));
            }
            else
            {
                GameLogger.Log("Component is null!", GameLogger.LogLevel.ERROR);
            }

        }

        IEnumerator FadingCoroutine(bool fadeIn, UnityAction callback)
        {
            // Waits one frame before writing the start value.
            yield return null;
            image.material.SetFloat("_Amount", _currentCutoutValue);
            float elapsedTime = 0.0f;
            if (fadeIn)
            {
                while (_currentCutoutValue > _aimCutoutValue)
                {
                    // Lerp clamps its t to 0..1, so the loop ends once elapsedTime reaches 1. With
                    // speed 2 that takes about 0.5 s; at elapsedTime 0.25 a fade in writes 0.75.
                    _currentCutoutValue = Mathf.Lerp(_startCutoutValue, _aimCutoutValue, elapsedTime);
                    image.material.SetFloat("_Amount", _currentCutoutValue);
                    elapsedTime += Time.deltaTime * speed;
                    yield return null;
                }
            }
            else
            {
                while (_currentCutoutValue < _aimCutoutValue)
                {
                    _currentCutoutValue = Mathf.Lerp(_startCutoutValue, _aimCutoutValue, elapsedTime);
                    image.material.SetFloat("_Amount", _currentCutoutValue);
                    elapsedTime += Time.deltaTime * speed;
                    yield return null;
                }
            }
            // The flag is cleared before the callback runs, so the callback can start a new Fade
            // without stopping coroutines.
            _coutineIsRunning = false;
            if (callback != null)
                callback();
        }
    }
}
