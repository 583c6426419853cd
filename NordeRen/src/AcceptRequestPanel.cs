using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// Yes/no answer to a request from another player (friendship, combat invite, friend
    /// challenge, removing a friend). The answer goes to the callback with the player's ID; the
    /// caller closes the panel.
    /// </summary>
    public class AcceptRequestPanel : MonoBehaviour
    {
        public Text nameLabel;
        public Text descriptionLabel;
        public Button yesButton;
        public Button noButton;

        private long _userID;
        private UnityAction<long, bool> _clickCallback;

        public void Init(long userID, string userName, string descriptionText, UnityAction<long, bool> clickCallback)
        {
            _userID = userID;
            _clickCallback = clickCallback;

            nameLabel.text = userName;
            descriptionLabel.text = descriptionText;

            yesButton.onClick.AddListener(OnYesClick);
            noButton.onClick.AddListener(OnNoClick);
        }

        private void OnYesClick()
        {
            Answer(true);
        }

        private void OnNoClick()
        {
            Answer(false);
        }

        /// <summary>
        /// Both buttons are locked first, so a second click cannot answer twice.
        /// </summary>
        private void Answer(bool isYes)
        {
            yesButton.interactable = false;
            noButton.interactable = false;

            if (_clickCallback != null)
                _clickCallback(_userID, isYes);
        }

        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("AcceptRequestPanel");
        }
    }
}
