/*
 * Builds a guild's last-battle view: SetData stores the guild data and the member collection, and
 * once the page is open (now or on the next Open) InitWhenDataLoaded fills the win, lose or draw
 * line and the member rows. Two flags, one per half, gate CheckInitProgress, which hides the
 * loader only when both are set. When a member's role becomes NONE, that row is removed and the
 * whole list is rebuilt from the collection. Facebook info for rows with an ID is requested in one
 * batch and matched back by ID.
 */
namespace NordeRen
{
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using TypeDefs.Clans.ClanData;
	using TypeDefs.Clans.InfoSettings;

	/// <summary>
	/// Member list for the last guild battle, with each member's score from that battle and an
	/// overall win, lose or draw line.
	/// </summary>
	public class ClanInfoWarPage : BasePage
	{
		public GameObject innerPart;
		public GameObject loaderPart;
		public Loader loader;
		public Text prevResultLabel;

		public Text clanMembersLabel;

		public ScrollRect scrollRect;
		public Transform usersContainer;
		public RatingEntryView ratingEntryViewPrefab;

		/// <summary>
		/// Neither flag is cleared in this class, so a later SetData only retries avatars instead
		/// of rebuilding.
		/// </summary>
		private bool _isClanDataInit = false;
		private bool _isClanUsersInit = false;

		/// <summary>
		/// Rows in collection order; a new list replaces this one on each InitClanUsers rebuild.
		/// </summary>
		private List<RatingEntryView> _viewsList;
		private ClanData _clanData;
		private ClanUserInfoCollection _clanUserInfoCollection;

		private void Awake ()
		{
			// Subscribed in Awake so member changes are applied even while the page is closed;
			// OnDestroy undoes it.
			AMonoSingleton<NordeRen>.Instance.Clan.onMemberRelatedActionEvent += OnMemberRelatedAction;
		}

		private void OnDestroy ()
		{
			// The singleton may already be gone during scene unload or quit, so unsubscribing is
			// guarded.
			if (AMonoSingleton<NordeRen>.Exist && AMonoSingleton<NordeRen>.Instance.Clan != null)
			{
				AMonoSingleton<NordeRen>.Instance.Clan.onMemberRelatedActionEvent -= OnMemberRelatedAction;
			}
		}

		public override void Open()
		{
			base.Open();

			// Either missing half keeps the loader up; SetData finishes the job if the page is
			// open by then.
			if (_clanData == null || _clanUserInfoCollection == null)
				SetLoading(true);
			else
				InitWhenDataLoaded();
		}

		/// <summary>
		/// The UID is not stored; only the scroll state is reset.
		/// </summary>
		public void Init (long clanUID)
		{
			SetScrollViewEnable(false);
		}

		public void SetScrollViewEnable (bool isEnable)
		{
			// Rows get the same flag so their own scroll handling follows the outer list.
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

			// While closed the data is only kept, and the next Open applies it.
			if (_isOpen)
			{
				InitWhenDataLoaded();
			}
		}

		private void InitWhenDataLoaded ()
		{
			// Only the halves not yet built are initialised here.
			if (!CheckInitProgress())
			{
				if (!_isClanDataInit)
					InitClanData(_clanData);

				if (!_isClanUsersInit)
					InitClanUsers(_clanUserInfoCollection);
			}

			// Avatars that still need loading are retried on each open.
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

			prevResultLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_PREV_EVENT_RESULT") + ": ";
			var results = clanData.stats;
			int myResult = 0;
			int theirResult = 0;

			// With no stats, or no enemy record, the missing side counts as 0, so both missing
			// reads as a draw.
			if (results != null)
			{
				myResult = results.lastWar;

				if (results.lastWarEnemyClan != null)
					theirResult = results.lastWarEnemyClan.progress;
			}

			// For example, lastWar 120 against enemy progress 95 appends the win text; 95 against
			// 120 appends the lose text; equal scores append the draw text.
			if (myResult > theirResult)
				prevResultLabel.text += AMonoSingleton<VLocale>.Instance.Text("SID_WIN");
			else if (myResult < theirResult)
				prevResultLabel.text += AMonoSingleton<VLocale>.Instance.Text("SID_LOSE");
			else
				prevResultLabel.text += AMonoSingleton<VLocale>.Instance.Text("SID_DRAW");

			// Throws if the level has no config, unlike the null check in InitClanUsers.
			clanMembersLabel.text = AMonoSingleton<NordeRen>.Instance.Clan.GetNumClanMembers(clanData) + "/" + (AMonoSingleton<VConfigs>.Instance.GetClanInfo(clanData.baseData.level)?.maxMembers ?? 0);

			_isClanDataInit = true;
			CheckInitProgress();
		}

		private void InitClanUsers (ClanUserInfoCollection clanUserInfoCollection)
		{
			if (clanUserInfoCollection == null)
				return;

			// Marked done before rows are built so the loader can go as soon as the guild data is
			// also ready.
			_isClanUsersInit = true;
			CheckInitProgress();

			_viewsList = new List<RatingEntryView>();
			List<string> fbIDs = new List<string>();
			if (clanUserInfoCollection.collection != null)
			{
				// Old rows are destroyed first, since this also runs after a member leaves.
				foreach (Transform child in usersContainer)
				{
					Destroy(child.gameObject);
				}

				int index = 0;
				foreach (var kvp in clanUserInfoCollection.collection)
				{
					var clanUserInfo = kvp.Value;
					RatingEntryView tmpRatingEntryView = Instantiate(ratingEntryViewPrefab, usersContainer, false);
					tmpRatingEntryView.Init(index, clanUserInfo, true);
					// Each row shows the member's last battle result in place of the normal
					// rating.
					tmpRatingEntryView.SetRatingText(TypeDefs.Resources.ResType.HI_SCORE, clanUserInfo.clanMemberInfo.lastWarResult);
					tmpRatingEntryView.SetEnableScrollRect(scrollRect.enabled);

					_viewsList.Add(tmpRatingEntryView);

					index++;

					// Avatars are only requested on mobile or in the editor, while logged in, for
					// rows with a Facebook ID; those rows show a loader meanwhile.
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
					// One batched request covers all IDs and asks for the id, picture and name
					// fields.
					AMonoSingleton<SocialManager>.Instance.GetUsersInfo(fbIDs.ToArray(), new string[] { "id", "picture", "name" }, false, 
						OnGetUsersInfoResponse );
				}

				// Reads _clanData, so the guild data must be set before users are built. The count
				// uses the rows just built, e.g. 12 rows at a level with maxMembers 20 gives
				// "12/20"; a missing config gives "12/0" and logs an error.
				ClanInfo clanInfo = AMonoSingleton<VConfigs>.Instance.GetClanInfo(_clanData.baseData.level);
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

		private void OnMemberRelatedAction (bool isNewOne, ClanMember clanMember)
		{
			// New members are ignored; only rows already shown are updated or removed.
			if (_viewsList != null && _viewsList.Count > 0 && !isNewOne && clanMember != null)
			{
				// Runs backwards because a row may be removed inside the loop.
				for (int i = _viewsList.Count - 1; i >= 0; --i)
				{
					var v = _viewsList[i];
					if (v.GetID() == clanMember.userID)
					{
						if (clanMember.role == ClanMember.Role.NONE)
						{
							// The role is copied back from the row before removing it, so the
							// shared member object keeps its old role for later listeners.
							clanMember.role = v.PlayerRole;
							_viewsList.RemoveAt(i);
							Destroy(v.gameObject);

							if (_clanUserInfoCollection.collection.ContainsKey(clanMember.userID))
								_clanUserInfoCollection.collection.Remove(clanMember.userID);
							
							// The rebuild renumbers the rows and refreshes the member count.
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

		private void OnGetUsersInfoResponse (List<SocUserInfo> socUserInfoList)
		{
			// Each row with a Facebook ID is matched by ID; rows missing from the response get
			// null.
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
		/// Returns the first entry whose uid equals fbid, or null when none does.
		/// </summary>
		private SocUserInfo GetSocUserWithFBid (string fbid, List<SocUserInfo> socUserList)
		{
			foreach (var socUserInfo in socUserList)
			{
				if (fbid == socUserInfo.uid)
				{
					return socUserInfo;
				}
			}

			return null;
		}

		private void SetLoading (bool isLoading)
		{
			innerPart.SetActive(!isLoading);
			loaderPart.SetActive(isLoading);

			if (isLoading)
				loader.EnableLoader();
		}
	}
}
