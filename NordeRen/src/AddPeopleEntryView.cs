using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// One friend in the invite-to-party list. Only an online friend can be invited; the invite
    /// button reports the friend's ID.
    /// </summary>
    public class AddPeopleEntryView : MonoBehaviour
    {
        public Text nameLabel;
        public Image onlineImage;
        public Color offlineColor;
        public Button inviteButton;

        private long _userID;
        private UnityAction<long> _inviteCallback;

        public void Init(string userName, long userID, bool isOnline, UnityAction<long> inviteCallback)
        {
            _userID = userID;
            _inviteCallback = inviteCallback;

            nameLabel.text = userName + "#" + userID;
            if (!isOnline)
            {
                onlineImage.color = offlineColor;
            }

            inviteButton.interactable = isOnline;
            inviteButton.onClick.AddListener(OnInviteClick);
        }

        private void OnInviteClick()
        {
            inviteButton.interactable = false;
            if (_inviteCallback != null)
                _inviteCallback(_userID);
        }
    }
}
