using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// Accept or decline one player's request to join the clan. The answer is sent to the server
    /// (ClanController.ProcessJoinClanRequest), then reported to the callback, and the panel
    /// closes.
    /// </summary>
    public class AcceptJoinRequestPanel : MonoBehaviour
    {
        public Text nameLabel;
        public Button acceptButton;
        public Button declineButton;

        private long _userID;
        private UnityAction<long, bool> _clickCallback;

        public void Init(long userID, UnityAction<long, bool> clickCallback)
        {
            _userID = userID;
            _clickCallback = clickCallback;

            // Only the ID is known here, as in the request list, for example "#12345".
            nameLabel.text = "#" + userID;

            acceptButton.onClick.AddListener(OnAcceptClick);
            declineButton.onClick.AddListener(OnDeclineClick);
        }

        private void OnAcceptClick()
        {
            Answer(true);
        }

        private void OnDeclineClick()
        {
            Answer(false);
        }

        private void Answer(bool isAccept)
        {
            acceptButton.interactable = false;
            declineButton.interactable = false;

            AMonoSingleton<NordeRen>.Instance.Clan.ProcessJoinClanRequest(_userID, isAccept);

            if (_clickCallback != null)
                _clickCallback(_userID, isAccept);

            // The panel is the topmost one, opened by VUI.ShowAcceptJoinRequestPanel.
            AMonoSingleton<VUI>.Instance.CloseTopPanel();
        }

        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("AcceptJoinRequestPanel");
        }
    }
}
