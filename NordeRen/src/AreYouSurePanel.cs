/*
 * Sets up a yes/no confirmation dialog: each button's behavior comes from the supplied callbacks,
 * and the title, description and user-name labels are hidden whenever their string is null or
 * empty.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace NordeRen
{
    public class AreYouSurePanel : MonoBehaviour
    {
        #region Public fields
        public Text titleLabel;
        public Text descLabel;
        public Text idLabel;

        public Button yesButton;
        public Button noButton;
        #endregion

        #region Methods

        #region Public methods

        public void Init(string title, string description, string userName, UnityAction yesClickCallback, UnityAction noClickCallback)
        {
            if (yesClickCallback != null)
            {
                // Added before the caller's callback so the top panel closes first; with no yes
                // callback the yes button gets no listener at all.
                yesButton.onClick.AddListener(delegate { AMonoSingleton<VUI>.Instance.CloseTopPanel(); });
                yesButton.onClick.AddListener(yesClickCallback);
            }
            if (noClickCallback != null)
            {
                // A supplied no callback replaces the default close, so it must close the panel
                // itself if that is wanted.
                noButton.onClick.AddListener(noClickCallback);
            }
            else
            {
                noButton.onClick.AddListener(delegate { AMonoSingleton<VUI>.Instance.CloseTopPanel(); });
            }

            // The same rule holds for all three labels: an empty string hides the label's object
            // instead of showing blank text.
            if (!string.IsNullOrEmpty(userName))
            {
                idLabel.text = userName;
            }
            else
            {
                idLabel.gameObject.SetActive(false);
            }
            if (!string.IsNullOrEmpty(title))
            {
                titleLabel.text = title;
            }
            else
            {
                titleLabel.gameObject.SetActive(false);
            }
            if (!string.IsNullOrEmpty(description))
            {
                descLabel.text = description;
            }
            else
            {
                descLabel.gameObject.SetActive(false);
            }
        }
        #endregion

        #region Static methods
        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("AreYouSurePanel");
        }
        #endregion

        #endregion
    }
}
