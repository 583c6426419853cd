/*
 * Error panel that shows a message and one button running an action supplied by the caller, and
 * drops that action when it is disabled. SetPanelActiveNoServer fills the panel with offline texts
 * and an action that closes the game.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
namespace NordeRen
{
    public class NoServersPanel : MonoBehaviour
    {
        public Text gameUnavailableText = null;
        public Text buttonText = null;
        public Button exitButton = null;
        public GameObject container = null;

        /// <summary>
        /// SetPanelActive adds listeners without clearing old ones, so removing them here keeps a
        /// reopened panel from firing callbacks left by earlier calls.
        /// </summary>
        private void OnDisable()
        {
            if (exitButton != null)
            {
                exitButton.onClick.RemoveAllListeners();
            }
        }

        public void SetPanelActiveNoServer()
        {
            string descriptionStr = null;
            string buttonStr = null;

            descriptionStr = OfflineLocale.GetText(2);
            buttonStr = OfflineLocale.GetText(3);

            SetPanelActive(descriptionStr, buttonStr, NordeRen.Instance.CloseGame);
        }

        public void SetPanelActive(string descriptionStr, string buttonStr, UnityAction buttonCallback)
        {
            if (gameUnavailableText != null)
            {
                gameUnavailableText.text = descriptionStr;
            }

            // Missing text or button references are skipped, so the panel still opens when only
            // some of its parts are wired.
            if (exitButton != null)
            {
                if (buttonCallback != null)
                {
                    exitButton.onClick.AddListener(buttonCallback);
                }
                if (buttonText != null)
                {
                    buttonText.text = buttonStr;
                }
            }

            container.SetActive(true);
        }
    }
}
