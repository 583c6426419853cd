/*
 * Shows one clan's details page: badge, name, level, XP, description, member count, a list of
 * member rows and join, leave or edit controls. Init stores the clan id and turns scrolling off,
 * and SetData hands over the clan data and member collection. While open, a loader is shown until
 * both the header part and the member list are rendered, and two flags checked by
 * CheckInitProgress track this. Clan edit and member events subscribed in Awake keep the header
 * and rows current. The join and leave buttons go through confirmation panels before calling
 * Clan.JoinLeaveClan.
 */
namespace NordeRen
{
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Events;
	using TypeDefs.Clans.ClanData;
	using TypeDefs.Resources;
	using TypeDefs.Clans.InfoSettings;

	public class ClanInfoPage : BasePage 
	{
		public GameObject innerPart;
		public GameObject loaderPart;
		public Loader loader;
		public ClanIcon clanIcon;
		public Text clanNameLabel;
		public Text clanLevelLabel;
		public ResourceContainer pointsContainer;
		public GameObject joinContainer;
		public GameObject requiredContainer;
		public ResourceContainer requredResContainer;
		public Button joinButton;
		public Image joinButtonBorder;
		public Text joinButtonText;
		public GameObject leaveContainer;
		public Button leaveButton;
		public Button editClanButton;

		public Text clanDescriptionLabel;
		public Text clanMembersLabel;

		public ScrollRect scrollRect;
		public Transform usersContainer;
		public RatingEntryView ratingEntryViewPrefab;

		/// <summary>
		/// Each flag is set once its part has been rendered, and both must be true before the
		/// loader is hidden. They are never reset, so InitWhenDataLoaded does not rebuild a part
		/// that is already shown.
		/// </summary>
		private bool _isClanDataInit = false;
		private bool _isClanUsersInit = false;

		/// <summary>
		/// Rows for the current member collection, in the collection's enumeration order. It is
		/// null until InitClanUsers runs, and each run replaces it with a new list.
		/// </summary>
		private List<RatingEntryView> _viewsList;

		/// <summary>
		/// Clan id from Init, passed to JoinLeaveClan. Checks against the player's own clan use
		/// _clanData.baseData.uid instead.
		/// </summary>
		private long _clanUID;

		private ClanData _clanData;
		private ClanUserInfoCollection _clanUserInfoCollection;


		private void Awake ()
		{
			// The subscriptions are made in Awake rather than in Open, so edits and member changes
			// reach the page even while it is closed.
			AMonoSingleton<NordeRen>.Instance.Clan.onEditClanEvent += OnEditClan;
			AMonoSingleton<NordeRen>.Instance.Clan.onMemberRelatedActionEvent += OnMemberRelatedAction;

			joinButton.onClick.AddListener(OnJoinButtonClick);
			leaveButton.onClick.AddListener(OnLeaveButtonClick);
			editClanButton.onClick.AddListener(OnEditClanButtonClick);
		}

		private void OnDestroy ()
		{
			// Exist is checked before Instance so that teardown does not touch a singleton that is
			// already gone.
			if (AMonoSingleton<NordeRen>.Exist && AMonoSingleton<NordeRen>.Instance.Clan != null)
			{
				AMonoSingleton<NordeRen>.Instance.Clan.onEditClanEvent -= OnEditClan;
				AMonoSingleton<NordeRen>.Instance.Clan.onMemberRelatedActionEvent -= OnMemberRelatedAction;
			}
		}

		public override void Open ()
		{
			base.Open ();

			// Opening before SetData shows the loader and SetData renders later. Opening after the
			// data arrived renders right away.
			if (_clanData == null || _clanUserInfoCollection == null)
				SetLoading(true);
			else
				InitWhenDataLoaded();
		}

		public void Init (long clanUID)
		{
			_clanUID = clanUID;
			// Scrolling starts off and the caller turns it on through SetScrollViewEnable. Rows
			// created later copy scrollRect.enabled.
			SetScrollViewEnable(false);
		}

		public void SetScrollViewEnable (bool isEnable)
		{
			scrollRect.enabled = isEnable;

			if (_viewsList != null)
			{
				foreach (var v in _viewsList)
				{
					v.SetEnableScrollRect(isEnable);
				}
			}
		}

		public void SetData (ClanData clanData, ClanUserInfoCollection clanUserInfoCollection)
		{
			_clanData = clanData;
			_clanUserInfoCollection = clanUserInfoCollection;

			// While the page is closed, the data is only stored and is rendered on the next Open.
			if (_isOpen)
			{
				InitWhenDataLoaded();
			}
		}

		private void OnMemberRelatedAction (bool isNewOne, ClanMember clanMember)
		{
			// Events for new members are ignored, so only existing rows are updated or removed.
			// The loop walks backwards so that RemoveAt does not shift rows that have not yet been
			// checked.
			if (_viewsList != null && _viewsList.Count > 0 && !isNewOne && clanMember != null)
			{
				for (int i = _viewsList.Count - 1; i >= 0; --i)
				{
					var v = _viewsList[i];
					if (v.GetID() == clanMember.userID)
					{
						// A role of NONE means the member has left. The row is destroyed, the
						// entry leaves the collection, and the list is rebuilt so row numbers and
						// the member count follow.
						if (clanMember.role == ClanMember.Role.NONE)
						{
							_viewsList.RemoveAt(i);
							Destroy(v.gameObject);

							if (_clanUserInfoCollection.collection.ContainsKey(clanMember.userID))
								_clanUserInfoCollection.collection.Remove(clanMember.userID);
							InitClanUsers(_clanUserInfoCollection);
						}
						else
						{
							v.UpdateRatingEntryView(clanMember);
						}
					}
				}
			}
		}

		private void OnEditClan (ClanData clanData)
		{
			// A null edit is ignored. Only the header is refreshed and the member rows are left
			// untouched.
			if (clanData != null)
			{
				_clanData = clanData;
				InitClanData(clanData);
			}
		}

		private void InitWhenDataLoaded ()
		{
			// When both parts are already done, rendering is skipped and only the missing part is
			// built otherwise. In every case, rows flagged IsNeedLoadFBImage reload their avatars
			// on each open.
			if (!CheckInitProgress())
			{
				if (!_isClanDataInit)
					InitClanData(_clanData);

				if (!_isClanUsersInit)
					InitClanUsers(_clanUserInfoCollection);
			}

			if (_isClanUsersInit && _viewsList != null)
			{
				foreach (var v in _viewsList)
				{
					if (v.IsNeedLoadFBImage)
						v.LoadAvatar();
				}
			}
		}

		private void InitClanData (ClanData clanData)
		{
			if (clanData == null)
				return;

			// The badge is a pair: first is the background image and second is the foreground.
			clanIcon.SetBack(AMonoSingleton<VAssets>.Instance.GetClanBadgeIcon(clanData.baseData.icon.first, true));
			clanIcon.SetFront(AMonoSingleton<VAssets>.Instance.GetClanBadgeIcon(clanData.baseData.icon.second, false));
			clanNameLabel.text = clanData.baseData.name;
			clanLevelLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_CLANP_LVL") + " " + clanData.baseData.level;
			pointsContainer.Init(clanData.baseData.clanXP, false, true);
			// Only for the player's own clan is XP shown as current over next level, e.g. clanXP
			// 350 and nextLvl 500 give "350/500".
			if (clanData.baseData.uid == AMonoSingleton<NordeRen>.Instance.User.Profile.clanUID)
			{
				pointsContainer.countLabel.text += "/" + clanData.clanInfo.nextLvl;
			}

			clanDescriptionLabel.text = clanData.baseData.description;
			// This count is provisional, because InitClanUsers overwrites it with the number of
			// rows. With no config entry for the level, the maximum shows 0.
			clanMembersLabel.text = AMonoSingleton<NordeRen>.Instance.Clan.GetNumClanMembers(clanData) + "/" + (AMonoSingleton<VConfigs>.Instance.GetClanInfo(clanData.baseData.level)?.maxMembers ?? 0);

			SetJoinLeavePart(clanData);
			_isClanDataInit = true;
			CheckInitProgress();
		}

		private void InitClanUsers (ClanUserInfoCollection clanUserInfoCollection)
		{
			if (clanUserInfoCollection == null)
				return;

			// The flag is set before the rows are built, so if the header is already done the
			// loader is hidden here.
			_isClanUsersInit = true;
			CheckInitProgress();

			_viewsList = new List<RatingEntryView>();

			if (clanUserInfoCollection.collection != null)
			{
				List<string> fbIDs = new List<string>();

				// Old rows are cleared first. Destroy takes effect at the end of the frame, but
				// the count relies on the fresh _viewsList, not on the container.
				foreach (Transform child in usersContainer)
				{
					Destroy(child.gameObject);
				}


				int index = 0;
				foreach (var kvp in clanUserInfoCollection.collection)
				{
					RatingEntryView tmpRatingEntryView = Instantiate(ratingEntryViewPrefab, usersContainer, false);
					// index is the row position from 0 in enumeration order.
					tmpRatingEntryView.Init(index, kvp.Value, true);
					tmpRatingEntryView.SetEnableScrollRect(scrollRect.enabled);
					_viewsList.Add(tmpRatingEntryView);

					index++;

					// Avatars are requested only on mobile or in the editor, when social login is
					// active and the row has a FacebookID. Such rows show a loader until the
					// response arrives.
					if (Application.isMobilePlatform || Application.isEditor)
					{
						// Load avatar
						if (AMonoSingleton<SocialManager>.Instance.IsLoggedIn && !string.IsNullOrEmpty(tmpRatingEntryView.FacebookID))
						{
							tmpRatingEntryView.EnableLoader();
							fbIDs.Add(tmpRatingEntryView.FacebookID);
						}
					}
				}


				if (fbIDs != null && fbIDs.Count > 0)
				{
					// One batched request covers all the collected ids, and
					// OnGetUsersInfoFbResponse fills the rows.
					AMonoSingleton<SocialManager>.Instance.GetUsersInfo(fbIDs.ToArray(), new string[] { "id", "picture", "name" }, false, 
						OnGetUsersInfoFbResponse );
				}

				ClanInfo clanInfo = AMonoSingleton<VConfigs>.Instance.GetClanInfo(_clanData.baseData.level);
				// E.g. 12 rows and maxMembers 30 give "12/30". A missing config entry gives "12/0"
				// and logs an error.
				clanMembersLabel.text = _viewsList.Count + "/";
				if (clanInfo != null)
					clanMembersLabel.text += clanInfo.maxMembers;
				else
				{
					clanMembersLabel.text += 0;
					GameLogger.Log("No clan info for clan level = " + _clanData.baseData.level, GameLogger.LogLevel.ERROR);
				}
			}
			else
				clanMembersLabel.text = "0";
		}

		private bool CheckInitProgress ()
		{
			if (_isClanDataInit && _isClanUsersInit)
			{
				// All data form server received succesfully
				_isInit = true;
				SetLoading(false);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Each row is matched to the response by FacebookID. A row with no match receives null.
		/// </summary>
		private void OnGetUsersInfoFbResponse (List<SocUserInfo> socUserInfoList)
		{
			foreach (var ratingEntry in _viewsList)
			{
				if (ratingEntry != null && !string.IsNullOrEmpty(ratingEntry.FacebookID))
				{
					ratingEntry.SetFBInfo(GetSocUserWithFBid(ratingEntry.FacebookID, socUserInfoList));
				}
			}

			_isClanUsersInit = true;
			CheckInitProgress();
		}

		private SocUserInfo GetSocUserWithFBid (string fbid, List<SocUserInfo> socUserList)
		{
			// Linear search that returns the first entry whose uid equals fbid, or null.
			foreach (var socUserInfo in socUserList)
			{
				if (fbid == socUserInfo.uid)
				{
					return socUserInfo;
				}
			}

			return null;
		}

		private void SetJoinLeavePart (ClanData clanData)
		{
			leaveContainer.SetActive(false);
			joinContainer.SetActive(false);

			// A clanUID above 0 means the player is in a clan. Leave is then shown only for their
			// own clan, and edit only when they are an ADMIN of it. Otherwise join is shown unless
			// the clan is INVITATIONAL.
			bool isPlayerInClan = AMonoSingleton<NordeRen>.Instance.User.Profile.clanUID > 0L;

			if (isPlayerInClan)
			{
				bool canLeave = clanData.baseData.uid == AMonoSingleton<NordeRen>.Instance.User.Profile.clanUID;
				leaveContainer.SetActive(canLeave);

				var m = clanData.members.GetMember(AMonoSingleton<NordeRen>.Instance.User.Profile.ID);
				editClanButton.gameObject.SetActive(canLeave && m != null && m.role == ClanMember.Role.ADMIN);
			}
			else
			{
				ClansGeneralInfo.ClanType type = clanData.baseData.type;
				if (type != ClansGeneralInfo.ClanType.INVITATIONAL)
				{
					requredResContainer.Init(new Resource(ResType.RATING, clanData.baseData.reqRating));
					joinContainer.SetActive(true);

					bool isReqOnly = clanData.baseData.type == ClansGeneralInfo.ClanType.BY_REQUEST;
					// With too little rating, the button stays visible but grey and stops
					// receiving clicks through blocksRaycasts. A BY_REQUEST clan with enough
					// rating gets the request text and an orange border.
					if (!AMonoSingleton<NordeRen>.Instance.User.HasRes(new Resource(ResType.RATING, clanData.baseData.reqRating)))
					{
						joinButton.GetComponent<CanvasGroup>().blocksRaycasts = false;
						joinButtonBorder.color = Color.gray;
						joinButtonText.color = Color.gray;
					}
					else if (isReqOnly)
					{
						joinButtonText.text = AMonoSingleton<VLocale>.Instance.Text("SID_REQUEST");
						joinButtonBorder.color = new Color32(237, 121, 47, 255);
					}
				}
			}
		}

		private void SetLoading (bool isLoading)
		{
			innerPart.SetActive(!isLoading);
			loaderPart.SetActive(isLoading);

			if (isLoading)
				loader.EnableLoader();
		}

		private void OnJoinButtonClick ()
		{
			AMonoSingleton<NordeRen>.Instance.Clan.JoinLeaveClan(true, _clanUID);
			AMonoSingleton<VUI>.Instance.CloseTopPanel();

			// Joining a BY_REQUEST clan sends a request, so an info panel confirms this after the
			// top panel closes.
			if (_clanData.baseData.type == ClansGeneralInfo.ClanType.BY_REQUEST)
			{
				string requestSentText = AMonoSingleton<VLocale>.Instance.Text("SID_JOIN_REQ_SENT") + " " + _clanData.baseData.name;
				AMonoSingleton<VUI>.Instance.ShowInfoPanel(AMonoSingleton<VLocale>.Instance.Text("SID_CONGRATS"), requestSentText, 31);
			}
		}

		private void OnLeaveButtonClick ()
		{
			if (_clanUserInfoCollection == null || _clanUserInfoCollection.collection == null)
				return;

			// A sole remaining member and a leader each get their own warning text, and anyone
			// else gets a plain confirmation. Every path ends in OnNoticeClickYes.
			if (_clanUserInfoCollection.collection.Count == 1)
			{
				AMonoSingleton<VUI>.Instance.ShowAreYouSurePanel(AMonoSingleton<VLocale>.Instance.Text("SID_SURE_LEAVE_T"), AMonoSingleton<VLocale>.Instance.Text("SID_SURE_LEAVE_D"), 
					null, OnNoticeClickYes, null);
			}
			else if (AMonoSingleton<NordeRen>.Instance.Clan.IsLeader(false))
			{
				AMonoSingleton<VUI>.Instance.ShowAreYouSurePanel(AMonoSingleton<VLocale>.Instance.Text("SID_SURE_LEAVE_T"), 
					AMonoSingleton<VLocale>.Instance.Text("SID_SURE_LEAVE_LEADER_D"), null, OnNoticeClickYes);
			}
			else
			{
				AMonoSingleton<VUI>.Instance.ShowConfirmationPanel(null, AMonoSingleton<VLocale>.Instance.Text("SID_LEAVE_CLAN_SURE"), OnNoticeClickYes, null, null);
			}
		}
			
		private void OnNoticeClickYes()
		{
			// This checks Clan.ClanData, the player's own clan, not the shown _clanData. During an
			// ATTACK event nothing is sent and only a notice is shown.
			if (AMonoSingleton<NordeRen>.Instance.Clan.ClanData.currentEvent.type == ClanEventData.EventType.ATTACK)
			{
				AMonoSingleton<VUI>.Instance.ShowInfoPanel(AMonoSingleton<VLocale>.Instance.Text("SID_OOPS"), AMonoSingleton<VLocale>.Instance.Text("SID_CANT_LEAVE_CLAN"));
				return;
			}

			AMonoSingleton<VAnalytics>.Instance.ClanAction(VAnalytics.ClanActionType.DESTROY);
			AMonoSingleton<NordeRen>.Instance.Clan.JoinLeaveClan(false, _clanUID);
			AMonoSingleton<VUI>.Instance.CloseAllModalPanels();
		}

		private void OnEditClanButtonClick ()
		{
			AMonoSingleton<VUI>.Instance.ShowCreateClanPanel(true);
		}
	}
}
