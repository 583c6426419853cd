/*
 * Fills a modal list with the player's friends so that one can be invited to the matchmaking
 * party. Init counts all friends and online friends for the title, skips friends already in the
 * current party, and instantiates an entry view for each remaining friend whose click calls
 * OnInviteClick. That sends the party request through the MM manager and closes the panel at once;
 * the server's answer later reaches the caller through the stored invite callback. Init also
 * subscribes a one-shot handler to the panel's show-complete event that re-enables the scroll
 * view.
 */
using System.Collections.Generic;
using DG.Tweening;
using TypeDefs.General;
using TypeDefs.General.Matchmaking;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class AddPeopleToMatchPanel : MonoBehaviour
    {
        #region Public fields
        public Transform addFriendEntryViewPrefab;
        public Transform friendsContainer;
        public Text titleLabel;
        public GameObject noFriendsLabel;
        public ScrollRect scrollView;
        #endregion


        #region Private fields
        private UnityAction _closeCallback;
        /// <summary>
        /// Receives the invited user ID and whether the party request succeeded; may be null, in
        /// which case the result is dropped.
        /// </summary>
        private UnityAction<long, bool> _inviteCallback;

        /// <summary>
        /// Modal hosting this view; its ID is used to close it and its show-complete event to
        /// enable scrolling.
        /// </summary>
        private ModalPanel _panel;
        #endregion

        #region Methods

        #region Public methods
        public void Init(UserInfoCollection friendCollection, UnityAction<long, bool> inviteCallback, ModalPanel panel)
        {
            _inviteCallback = inviteCallback;
            _panel = panel;

            int friendsCount = 0;
            int onlineFriendsCount = 0;
            if (friendCollection != null)
            {
                // Stays null when there is no party, in which case IsPlayerExistsInList filters
                // nobody out.
                List<PartyPlayerInfo> partyPlayersList = null;
                if (AMonoSingleton<NordeRen>.Instance.MM.PartyInfo != null)
                {
                    partyPlayersList = AMonoSingleton<NordeRen>.Instance.MM.PartyInfo.players;
                }
                List<UserInfo> friendsList = friendCollection.collection;
                // The counts include friends already in the party, even though those get no entry
                // below.
                friendsCount = friendsList.Count;
                foreach (var friend in friendsList)
                {
                    if (friend.IsOnline)
                    {
                        ++onlineFriendsCount;
                    }
                    if (IsPlayerExistsInList(friend.UserID, partyPlayersList))
                    {
                        continue;
                    }
                    InitAddPeopleEntryView(friend.Name, friend.UserID, friend.IsOnline, addFriendEntryViewPrefab, friendsContainer, friendID => OnInviteClick(friendID));
                }
            }
            // The title shows online over total, e.g. 3 online friends out of 10 gives "<choose
            // text> - 3/10 <online text>".
            titleLabel.text = string.Format("{0} - {1}/{2} {3}", AMonoSingleton<VLocale>.Instance.Text("SID_ADDFRM_CHOOSEFR"), onlineFriendsCount, friendsCount, AMonoSingleton<VLocale>.Instance.Text("SID_ADDFRM_ONLINE"));

            // With no friend online the list is hidden and the empty label is shown, even if
            // offline friends got entries.
            if (onlineFriendsCount == 0)
            {
                scrollView.gameObject.SetActive(false);
                noFriendsLabel.SetActive(true);
            }
            _panel.showCompleteEvent += OnShowPanelComplete;
        }
        #endregion

        #region Private methods
        private void OnShowPanelComplete()
        {
            // Unsubscribes itself first, so the scroll view is enabled only once per Init.
            _panel.showCompleteEvent -= OnShowPanelComplete;
            scrollView.enabled = true;
        }

        /// <summary>
        /// Linear scan comparing the friend's ID with each party member's userID; a null list means
        /// no match.
        /// </summary>
        private bool IsPlayerExistsInList(long userID, List<PartyPlayerInfo> partyPlayersList)
        {
            if (partyPlayersList != null)
            {
                foreach (var player in partyPlayersList)
                {
                    if (player.pInfo.userID == userID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #region Instantiate methods
        /// <summary>
        /// The entry keeps its local layout under the parent (worldPositionStays false); the prefab
        /// must carry an AddPeopleEntryView.
        /// </summary>
        private AddPeopleEntryView InitAddPeopleEntryView(string name, long userID, bool isOnline, Transform prefab, Transform parent,
            UnityAction<long> callback)
        {
            var friendEntryViewTransform = Instantiate(prefab, parent, false);
            var friendEntryView = friendEntryViewTransform.GetComponent<AddPeopleEntryView>();

            friendEntryView.Init(name, userID, isOnline, callback);

            return friendEntryView;
        }
        #endregion

        private void OnInviteClick(long userUI)
        { 
            // The response handler captures the user ID, so the callback can report which friend
            // the result belongs to.
            AMonoSingleton<NordeRen>.Instance.MM.AddFriendToParty(userUI, (isSuccess) => OnAddFriendToPartyResponse(userUI, isSuccess));
            // Closes the panel right after sending, without waiting for the response.
            AMonoSingleton<VUI>.Instance.ClosePanel(_panel.ID);
        }

        private void OnAddFriendToPartyResponse(long userUI, bool isSuccess)
        {
            if (_inviteCallback != null)
            {
                _inviteCallback(userUI, isSuccess);
            }
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Loads the panel prefab by name from the main scene assets.
        /// </summary>
        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("AddPeopleToMatchPanel");
        }
        #endregion

        #endregion
    }
}
