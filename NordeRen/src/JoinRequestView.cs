/*
 * One clan join request row that labels the user as "#" plus the ID, for example "#42". A click
 * opens the accept panel through VUI and passes on the user ID and the callback that the list uses
 * to remove this row.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class JoinRequestView : MonoBehaviour
    {
        public Text nameLabel;
        public Button button;

        private long _userID;
        private UnityAction<long, bool> _clickCallback;

        public void Init(long userID, UnityAction<long, bool> clickCallback)
        {
            _userID = userID;
            _clickCallback = clickCallback;

            nameLabel.text = "#" + userID;
            button.onClick.AddListener(OnButtonClick);
        }

        private void OnButtonClick()
        {
            VUI.Instance.ShowAcceptJoinRequestPanel(_userID, _clickCallback);
        }
    }
}
