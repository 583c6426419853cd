/*
 * Builds and runs the friends list screen. Init shows the loader, subscribes to server and social
 * events, and asks the SocialManager for the friend list; the one-shot reply builds a FriendView
 * per friend and, on mobile or in the editor when logged in, requests social names and pictures
 * for friends with a FacebookID. Friends added later through the add-friend event or the server's
 * ConfirmFriendInvite event are appended one at a time without duplicates. The page tracks at most
 * one row with open buttons and handles the row actions: remove with confirmation, challenge
 * invite and cancel, clan invite and private message.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

namespace NordeRen
{
	public class FriendsPage : BasePage
	{
		public Button inviteFbButton;
		public Button loginFBButton;

		public GameObject loaderContainer;
		public Loader loader;
		public GameObject innerPart;

		public Transform friendsContainer;
		public Button addFriendButton;
		public GameObject noFriendsLabel;
		public GameObject scrollView;
		public Transform friendViewPrefab;

		private bool _isLoading;
		private List<FriendView> _friendViewList;
		/// <summary>
		/// The only row whose action buttons are open, or null; each action and the add and invite
		/// buttons close it first.
		/// </summary>
		private FriendView _choosedFriendView;

		public FriendsPage()
		{
		}

		private void OnEnable()
		{
			// Listens for login changes only while not logged in, so the login and invite buttons
			// can switch when the user logs in from this page.
			if (!AMonoSingleton<SocialManager>.Instance.IsLoggedIn)
				AMonoSingleton<SocialManager>.Instance.socNetworkChangedEvent += OnSocNetworkChanged;

			if (_friendViewList == null)
				return;

			// Rows whose avatar download could not start while the page was inactive retry here
			// with the loader shown.
			foreach (FriendView fv in _friendViewList)
			{
				if (fv.IsNeedLoadFBImage)
					fv.LoadAvatar(true);
			}
		}

		private void OnDisable()
		{
			if (AMonoSingleton<SocialManager>.Exist)
				AMonoSingleton<SocialManager>.Instance.socNetworkChangedEvent -= OnSocNetworkChanged;
		}

		/// <summary>
		/// Undoes the subscriptions made in Init, checking each singleton first because they may
		/// already be destroyed during teardown.
		/// </summary>
		void OnDestroy()
		{
			if (AMonoSingleton<VServer>.Exist)
				AMonoSingleton<VServer>.Instance.RemoveEventCallback(TypeDefs.Codes.EventCode.ConfirmFriendInvite, OnGameEvent);

			if (AMonoSingleton<SocialManager>.Exist)
			{
				AMonoSingleton<SocialManager>.Instance.friendAddedEvent -= ProcessNewFriendView;
				AMonoSingleton<SocialManager>.Instance.getFriendListServEvent -= OnGetFriendListServ;
			}

			if (AMonoSingleton<NordeRen>.Exist && AMonoSingleton<NordeRen>.Instance.MM != null)
				AMonoSingleton<NordeRen>.Instance.MM.challengeCancelledEvent -= OnChallengeCancelledEvent;
		}

        public override void Init()
		{
			// _isLoading blocks a second Init until the friend list reply arrives, so events are
			// not subscribed twice during a load.
			if (_isLoading)
				return;

			_isLoading = true;
			SetLoading(true);

			if (AMonoSingleton<VServer>.Exist)
				AMonoSingleton<VServer>.Instance.AddEventCallback(TypeDefs.Codes.EventCode.ConfirmFriendInvite, OnGameEvent);
			if (AMonoSingleton<SocialManager>.Exist)
			{
				AMonoSingleton<SocialManager>.Instance.friendAddedEvent += ProcessNewFriendView;
				AMonoSingleton<SocialManager>.Instance.getFriendListServEvent += OnGetFriendListServ;
			}
		 
			AMonoSingleton<NordeRen>.Instance.MM.challengeCancelledEvent += OnChallengeCancelledEvent;

			AMonoSingleton<SocialManager>.Instance.GetFriendListServ();
			addFriendButton.onClick.AddListener(AddClicked);
			inviteFbButton.onClick.AddListener(OnInviteFBClick);
			// The login button's own FBButton component gets the callback; here it only closes the
			// open row.
			loginFBButton.GetComponent<FBButton>().AddCallback(OnFBLoginClicked);

			if (AMonoSingleton<SocialManager>.Instance.IsLoggedIn)
				loginFBButton.gameObject.SetActive(false);
			else
				inviteFbButton.gameObject.SetActive(false);
		}

		#region GameEvents
		private void OnGameEvent(TypeDefs.Codes.EventCode eCode, Dictionary<byte, object> parameters)
		{
			if (eCode == TypeDefs.Codes.EventCode.ConfirmFriendInvite)
			{
				// The new friend arrives as a serialized byte array under the Friend parameter and
				// is turned back into a UserInfo before being added like any other new friend.
				if (parameters.ContainsKey((byte)TypeDefs.Codes.EventParameterCode.Friend))
				{
					TypeDefs.General.UserInfo uInfo = TypeDefs.Utils.Serializable<TypeDefs.General.UserInfo>.FromByteArray((byte[])parameters[(byte)TypeDefs.Codes.EventParameterCode.Friend]);
					ProcessNewFriendView(uInfo);
				}
			}
		}
		#endregion

		private void SetLoading(bool isLoad)
		{
			// While loading, both social buttons are hidden; afterwards exactly one is shown,
			// login when logged out and invite when logged in.
			innerPart.SetActive(!isLoad);
			loaderContainer.SetActive(isLoad);
			if (isLoad)
			{
				loader.EnableLoader();
				inviteFbButton.gameObject.SetActive(false);
				loginFBButton.gameObject.SetActive(false);
			}
			else
			{
				bool isLoggedIn = AMonoSingleton<SocialManager>.Instance.IsLoggedIn;
				loginFBButton.gameObject.SetActive(!isLoggedIn);
				inviteFbButton.gameObject.SetActive(isLoggedIn);
			}
		}
	 
		private void OnChallengeCancelledEvent()
		{
			AMonoSingleton<VUI>.Instance.CloseTopPanel();
		}

		private void HideCurrentChoosedFriendView()
		{
			if (_choosedFriendView != null)
			{
				_choosedFriendView.HideButtons();
				_choosedFriendView = null;
			}
		}

		#region FriendViews
		private void OnGetFriendListServ(TypeDefs.General.UserInfoCollection friendCollection)
		{
			// Unsubscribes itself first, so only the first friend list reply after Init builds the
			// list.
			AMonoSingleton<SocialManager>.Instance.getFriendListServEvent -= OnGetFriendListServ;
			_isInit = true;
			_isLoading = false;
			SetLoading(false);
			if (friendCollection != null)
			{
				InitFriendViews(friendCollection.collection);
			}
			else
				InitFriendViews(null);

			// Social info is requested only on mobile or in the editor, and only when logged in
			// and at least one friend has a FacebookID; those rows show a loader until the reply
			// comes.
			if (Application.isMobilePlatform || Application.isEditor)
			{
				if (_friendViewList != null && AMonoSingleton<SocialManager>.Instance.IsLoggedIn)
				{
					List<string> fbIDForSend = new List<string>();
					foreach (FriendView fv in _friendViewList)
					{
						if (string.IsNullOrEmpty(fv.FacebookID))
							continue;

						fv.EnableLoader();
						fbIDForSend.Add(fv.FacebookID);
					}

					if (fbIDForSend.Count > 0)
						AMonoSingleton<SocialManager>.Instance.GetUsersInfo(fbIDForSend.ToArray(), new string[] { "id", "picture", "name" }, false, OnGetUsersInfoResponse);
				}
			}
		}

		/// <summary>
		/// Each row with a FacebookID gets its matching social entry, or null when the reply has
		/// none, which SetFBInfo ignores.
		/// </summary>
		private void OnGetUsersInfoResponse(List<SocUserInfo> socUserInfoList)
		{
			if (_friendViewList != null)
			{
				foreach (FriendView fv in _friendViewList)
				{
					if (!string.IsNullOrEmpty(fv.FacebookID))
						fv.SetFBInfo(GetSocUserWithFBid(fv.FacebookID, socUserInfoList));
				}
			}
		}

		private SocUserInfo GetSocUserWithFBid(string fbid, List<SocUserInfo> socUserList)
		{
			foreach (SocUserInfo sui in socUserList)
			{
				// Matches by plain string equality between the stored FacebookID and the uid from
				// the reply; the first match wins.
				if (fbid == sui.uid)
					return sui;
			}

			return null;
		}

		private FriendView InitFriendView(TypeDefs.General.UserInfo friendInfo, Transform prefab, Transform parent, UnityAction<FriendView, bool> clickCallback, UnityAction<FriendView> removeClickCallback, UnityAction<FriendView> challengeClickCallback, UnityAction<FriendView> inviteToClanClickCallback, UnityAction<FriendView> messageClickCallback, int index)
		{
			// Instantiates the prefab under the container with worldPositionStays false, so the
			// row takes the container's layout instead of keeping the prefab's world position.
			Transform frTransform = Instantiate(prefab, parent, false);
			FriendView friendView = frTransform.GetComponent<FriendView>();
			friendView.Init(friendInfo, clickCallback, removeClickCallback, challengeClickCallback, inviteToClanClickCallback, messageClickCallback, index);
			return friendView;
		}

		private List<FriendView> InitFriendViews(List<TypeDefs.General.UserInfo> friendsList)
		{
			bool setActive = false;
			// A null or empty list shows the "no friends" label and returns null without touching
			// existing rows.
			if (friendsList != null)
				setActive = (friendsList.Count > 0);
			scrollView.SetActive(setActive);
			noFriendsLabel.SetActive(!setActive);
            
			if (setActive)
			{
                // Online friends come first in their received order, then offline friends sorted
                // newest LastOnline first, e.g. last seen an hour ago before last seen three days
                // ago.
                List<TypeDefs.General.UserInfo> onlineList = friendsList.FindAll(x => (x.IsOnline == true));
                List<TypeDefs.General.UserInfo> offlineList = friendsList.FindAll(x => (x.IsOnline == false));
                offlineList.Sort((x, y) => y.LastOnline.CompareTo(x.LastOnline));

                _friendViewList = new List<FriendView>();
				// Clears every existing row before the new list is built; the running index keeps
				// the background stripes alternating across both groups.
				foreach (Transform t in friendsContainer)
					Destroy(t.gameObject);

				int listIndex = 0;

				foreach (TypeDefs.General.UserInfo friend in onlineList)
				{
					FriendView fv = InitFriendView(friend, friendViewPrefab, friendsContainer,
						OnFriendViewClicked, OnRemovePeopleClicked, OnChallengeClick, OnInviteToClanClick, OnSendPrivateMessageClick, listIndex);
					_friendViewList.Add(fv);
					listIndex ++;
				}

                foreach (TypeDefs.General.UserInfo friend in offlineList)
                {
                    FriendView fv = InitFriendView(friend, friendViewPrefab, friendsContainer,
                        OnFriendViewClicked, OnRemovePeopleClicked, null, OnInviteToClanClick, OnSendPrivateMessageClick, listIndex);
                    _friendViewList.Add(fv);
                    listIndex++;
                }

                return _friendViewList;
			}

			return null;
		}

		private void OnChallengeInviteSentResponse(bool boolData, FriendView friendView)
		{
			AMonoSingleton<VUI>.Instance.CloseTopPanel();
			if (!boolData)
			{
				// On failure, shows an info panel; the -1 is passed through unchanged.
				AMonoSingleton<VUI>.Instance.ShowInfoPanel(AMonoSingleton<VLocale>.Instance.Text("SID_OOPS"), AMonoSingleton<VLocale>.Instance.Text("SID_YOU_CANT_PLAY_WITH_THIS_USER"), -1);
				return;
			}

			AMonoSingleton<VUI>.Instance.ShowWaitFriendChallengePanel(OnWaitFrChallengePanelClosed);
			// Records whom the user invited, which blocks removing or re-challenging that friend
			// until the cancel reply resets it to 0.
			AMonoSingleton<NordeRen>.Instance.User.InvitedToChallengeID = friendView.UserID;
		}

		private void OnChallengeInviteCancelResponse(bool boolData)
		{
			AMonoSingleton<VUI>.Instance.CloseTopPanel();
			if (boolData)
				AMonoSingleton<NordeRen>.Instance.User.InvitedToChallengeID = 0;
			else
				GameLogger.Log("Cant UnInvite this friend for challenge", GameLogger.LogLevel.ERROR);

			return;
		}

		private void RemoveFriend(bool isYesClicked, FriendView friendView)
		{
			// Answering no only closes the confirmation panel; answering yes asks the server to
			// remove the friend and drops the row immediately, without waiting for a reply.
			if (!isYesClicked)
			{
				AMonoSingleton<VUI>.Instance.CloseTopPanel();
				return;
			}

			AMonoSingleton<SocialManager>.Instance.RemoveFriendServ(friendView.UserID, null);
			_friendViewList.Remove(friendView);
			Destroy(friendView.gameObject);
			_choosedFriendView = null;
		}
		#endregion

		#region events
		private void ProcessNewFriendView(TypeDefs.General.UserInfo uInfo)
		{
			scrollView.SetActive(true);
			noFriendsLabel.SetActive(false);
			int listIndex = 0;
			// Only parity of the index matters, for the background stripe: with 4 rows the new row
			// is fifth and gets 2 (opaque), with 3 rows it gets 1 (transparent), matching its
			// position.
			if (_friendViewList == null || _friendViewList.Count == 0)
				_friendViewList = new List<FriendView>();
			else
				listIndex = (_friendViewList.Count % 2 == 0) ? 2 : 1;

			// A UserID already in the list is ignored, so the same friend reported by both the add
			// event and the server event gets one row.
			for (int i = 0; i < _friendViewList.Count; i++)
			{
				if (_friendViewList[i].UserID == uInfo.UserID)
					return;
			}
		
			_friendViewList.Add(InitFriendView(uInfo, friendViewPrefab, friendsContainer,
				 OnFriendViewClicked, OnRemovePeopleClicked, OnChallengeClick, OnInviteToClanClick, OnSendPrivateMessageClick, listIndex));

			if(!string.IsNullOrEmpty(uInfo.FacebookID))
				AMonoSingleton<SocialManager>.Instance.GetUsersInfo(new string[] { uInfo.FacebookID }, new string[] { "id", "picture", "name" }, false, OnGetUsersInfoResponse);
		}
		#endregion

		#region FriendViewCallbacks
		private void OnWaitFrChallengePanelClosed()
		{
			// No cancel is sent when the arena properties say SQUAD and party info exists; in
			// every other case closing the wait panel withdraws the invitation.
			if (AMonoSingleton<NordeRen>.Instance.MM.ArenaProps != null && AMonoSingleton<NordeRen>.Instance.MM.PartyInfo != null
				&& AMonoSingleton<NordeRen>.Instance.MM.ArenaProps.combatSubType == TypeDefs.Combat.ArenaProperties.CombatSubType.SQUAD)
				return;

			AMonoSingleton<SocialManager>.Instance.CancelChallengeInvitation(OnChallengeInviteCancelResponse);
		}

		private void OnFriendViewClicked(FriendView view, bool isButtonsShown)
		{
			// Keeps at most one open row: closing the chosen row clears the selection, and opening
			// another row closes the previous one first.
			if (_choosedFriendView == view)
			{
				if (!isButtonsShown)
					HideCurrentChoosedFriendView();
			}
			else
			{
				if (isButtonsShown)
				{
					HideCurrentChoosedFriendView();
					_choosedFriendView = view;
				}
			}
		}

		private void OnRemovePeopleClicked(FriendView friendView)
		{
			// Removing the friend who currently has a pending challenge invite is ignored.
			if (AMonoSingleton<NordeRen>.Instance.User.InvitedToChallengeID != friendView.UserID)
			{
				HideCurrentChoosedFriendView();
				AMonoSingleton<VUI>.Instance.ShowAcceptRequestPanel(friendView.UserID, friendView.nameLabel.text, AMonoSingleton<VLocale>.Instance.Text("SID_REMOVE_FRIEND"),
				delegate(long id, bool isYesClicked)
				{
					RemoveFriend(isYesClicked, friendView);
				}
				, true, true);
			}
		}

		private void OnChallengeClick(FriendView friendView)
		{
			if (AMonoSingleton<NordeRen>.Instance.User.InvitedToChallengeID != friendView.UserID)
			{
				HideCurrentChoosedFriendView();
				AMonoSingleton<SocialManager>.Instance.SendChallengeInvitation(friendView.UserID, delegate(bool boolData)
				{
					OnChallengeInviteSentResponse(boolData, friendView);
				});
			}
		}

		private void OnInviteToClanClick(FriendView friendView)
		{
			HideCurrentChoosedFriendView();
			AMonoSingleton<NordeRen>.Instance.Clan.InviteUserToClan(friendView.UserID);
		}

		private void OnSendPrivateMessageClick(FriendView friendView)
		{
			HideCurrentChoosedFriendView();
			AMonoSingleton<VUI>.Instance.ShowPersonalMessagePanel(friendView.UserInfo);
		}
		#endregion

		private void AddClicked()
		{
			HideCurrentChoosedFriendView();
			AMonoSingleton<VUI>.Instance.ShowEnterFriendIdPanel(OnEnterFriendNameButtonClicked, null);
		}

		private void OnEnterFriendNameButtonClicked(string friendID)
		{
			long userID = 0;
			// Input that is not a whole number is ignored, e.g. "12" sends an add request for ID
			// 12 while "abc" does nothing.
			if (long.TryParse(friendID, out userID))
			{
				AMonoSingleton<SocialManager>.Instance.AddFriendServ(userID, null);
			}
		}

		#region FB
		private void OnInviteFBClick()
		{
			HideCurrentChoosedFriendView();
			AMonoSingleton<SocialManager>.Instance.OpenInviteDialog(OnInviteFBSended);
		}

		private void OnFBLoginClicked()
		{
			HideCurrentChoosedFriendView();
		}

		private void OnInviteFBSended(string rawResult)
		{
			// An empty or null raw result counts as an invite that was not sent; only logging
			// follows either way.
			if (string.IsNullOrEmpty(rawResult))
			{
				Debug.Log("FB invite is not sended!");
				return;
			}
			else
			{
				Debug.Log("FB invite is sended!");
			}
		}
		#endregion

		#region events

		private void OnSocNetworkChanged(SocNetworkType networkType, bool isLoggedIn)
		{
			// Shows the login button while logged out and the invite button while logged in.
			loginFBButton.gameObject.SetActive(!isLoggedIn);
			inviteFbButton.gameObject.SetActive(isLoggedIn);
		}

		#endregion

	}
}
