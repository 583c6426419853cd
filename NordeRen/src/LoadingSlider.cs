/*
 * Drives a loading bar with percent and hint labels, and hands off to a persistent panel when
 * loading fails. Start resets the slider and shows a localized or offline loading hint.
 * ChangeLoaderValue restarts a coroutine that eases the bar toward the target and can advance the
 * hint, while Finish snaps the bar to full. The panel methods show the no-servers or disconnect
 * message and hide this object.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
namespace NordeRen
{
    public class LoadingSlider : MonoBehaviour
    {
        public Text hintsText;
        public Text percentText;
        public NoServersPanel noServersPanel; //panel with 'No servers available' window. Connected to LoadingSlider only because slider is destroyed after loading and I need persistent object.
        private Slider _slider;
        private int _currentOperationHint = 0;

        private void Start()
        {
            _slider = GetComponent<Slider>();
            _slider.value = 0f;

            // Falls back to the offline text table when the locale singleton or its file is
            // missing.
            if (VLocale.Exist && VLocale.Instance.LocaleFileExists)
            {
                hintsText.text = VLocale.Instance.Text("SID_LOADING");
            }
            else hintsText.text = OfflineLocale.GetText(0);
        }

        public void ChangeLoaderValue(float percent, bool switchHint = false)
        {
            StopAllCoroutines(); //Convinient way to kill ChangeValueTo coroutine which might be still active
            StartCoroutine(ChangeValueTo(percent, switchHint));
        }

        public void Finish()
        {
            // Called before Start has run, Finish returns without touching the bar.
            if (_slider == null)
            {
                return;
            }
            StopAllCoroutines(); //Convinient way to kill ChangeValueTo coroutine which might be still active
            _slider.value = 1f;
            GetComponent<Slider>().value = 1f;
            percentText.text = "100 %";
        }

        public void SetNoServersPanelActive()
        {
            if (noServersPanel != null)
            {
                noServersPanel.SetPanelActiveNoServer();
                // Hiding this object also stops its coroutines, because Unity halts coroutines on
                // a deactivated object.
                gameObject.SetActive(false);
            }
        }

        public void SetDisconnectPanelActive(string descriptionText, string buttonText, UnityAction clickCallback)
        {
            if (noServersPanel != null)
            {
                noServersPanel.SetPanelActive(descriptionText, buttonText, clickCallback);
                gameObject.SetActive(false);
            }
        }

        private IEnumerator ChangeValueTo(float percent, bool hintSwitch)
        {
            if (hintSwitch)
            {
                ChangeHintText();
            }

            // The loop ends within 0.01 of the target, so the bar can rest just short, for example
            // at 0.491 for a target of 0.5, which shows 49 %.
            while (Mathf.Abs(_slider.value - percent) > 0.01f)
            {
                // Each frame closes about a tenth of the remaining gap plus the frame time's
                // share; from 0 toward 1 at 60 fps the first step reaches about 0.117.
                _slider.value = Mathf.Lerp(_slider.value, percent, (0.1f + Time.deltaTime));
                percentText.text = ((int)(100f * _slider.value)).ToString() + " %";
                yield return null;
            }
        }

        private void ChangeHintText()
        {
            if (VLocale.Instance.LocaleFileExists)
            {
                // Hint keys run SID_LOADING_OPERATION_1, _2 and so on, one step per switch.
                _currentOperationHint++;
                hintsText.text = VLocale.Instance.Text("SID_LOADING_OPERATION_" + _currentOperationHint.ToString());
            }
            else
            {
                hintsText.text = OfflineLocale.GetText(1);
            }
        }
    }
}
