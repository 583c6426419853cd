/*
 * Sets up a two-button confirmation panel: Init fills in the text, wires each button to an
 * internal handler plus an optional caller callback, and shows a cost when it is positive. Either
 * click disables both buttons, but only No also asks the VUI singleton to close its top panel.
 */
using UnityEngine.Events;
using NordeRen;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class YesNoPanel : MonoBehaviour
    {
        public Button yesButton;
        public Button noButton;
        public Text label;
        public GameObject costContainer;
        public Text costText;

        public void Init(UnityAction yesCallback, UnityAction noCallback, string bodyText, int cost)
        {
            // Null or empty text leaves the label's existing text in place.
            if (!string.IsNullOrEmpty(bodyText))
            {
                label.text = bodyText;
            }

            // These handlers are added before the caller's callbacks, so both buttons are disabled
            // before those callbacks run. Calling Init again adds another set of listeners.
            yesButton.onClick.AddListener(OnYesBtnClick);
            noButton.onClick.AddListener(OnNoBtnClick);

            if (yesCallback != null)
                yesButton.onClick.AddListener(yesCallback);
            if (noCallback != null)
                noButton.onClick.AddListener(noCallback);

            // A cost of zero or less leaves costContainer as it is; a cost of 5 shows it with "5".
            if (cost > 0)
            {
                costContainer.SetActive(true);
                costText.text = cost.ToString();
            }
        }

        private void OnYesBtnClick()
        {
            DisableButtons();
        }

        private void OnNoBtnClick()
        {
            DisableButtons();
            AMonoSingleton<VUI>.Instance.CloseTopPanel();
        }

        private void DisableButtons()
        {
            yesButton.interactable = false;
            noButton.interactable = false;
        }

        /// <summary>
        /// Fetches the prefab named "YesNoPanel" from the VAssets singleton.
        /// </summary>
        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("YesNoPanel");
        }
    }
}
