/*
 * Tab page that lists clan members with their last chest result, plus a label for the previous
 * event's chest level and a member count. Data arrives through SetData and is built at once if the
 * page is open, otherwise on the next Open. Until both the clan data and the user list are in
 * place, the loader shows instead of the content. One flag per half makes each half build only
 * once, and CheckInitProgress swaps the loader out when both flags are set. Member changes
 * reported by the clan remove or update rows in place.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Clans.ClanData;
using TypeDefs.Clans.InfoSettings;
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
	public class ClanInfoChestPage : BasePage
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
		/// Set once InitClanData has filled the labels; together with _isClanUsersInit it decides
		/// when loading ends.
		/// </summary>
		private bool _isClanDataInit;

		private bool _isClanUsersInit;

		private List<RatingEntryView> _viewsList;

		private ClanData _clanData;

		private ClanUserInfoCollection _clanUserInfoCollection;

		private void Awake()
		{
			AMonoSingleton<NordeRen>.Instance.Clan.onMemberRelatedActionEvent += this.OnMemberRelatedAction;
		}

		private void OnDestroy()
		{
			if (AMonoSingleton<NordeRen>.Exist && AMonoSingleton<NordeRen>.Instance.Clan != null)
			{
				AMonoSingleton<NordeRen>.Instance.Clan.onMemberRelatedActionEvent -= this.OnMemberRelatedAction;
			}
		}

		public override void Open()
		{
			base.Open();
			// With either half of the data missing only the loader shows; SetData completes the
			// page later if it is open by then.
			if (this._clanData == null || this._clanUserInfoCollection == null)
			{
				this.SetLoading(true);
			}
			else
			{
				this.InitWhenDataLoaded();
			}
		}

		public void Init(long clanUID)
		{
			this.SetScrollViewEnable(false);
		}

		public void SetScrollViewEnable(bool isEnable)
		{
			this.scrollRect.enabled = isEnable;
			if (this._viewsList != null)
			{
				foreach (RatingEntryView ratingEntryView in this._viewsList)
				{
					ratingEntryView.SetEnableScrollRect(true);
				}
			}
		}

		public void SetData(ClanData clanData, ClanUserInfoCollection clanUserInfoCollection)
		{
			this._clanData = clanData;
			this._clanUserInfoCollection = clanUserInfoCollection;
			if (this._isOpen)
			{
				this.InitWhenDataLoaded();
			}
		}

		private void InitWhenDataLoaded()
		{
			// Builds only whichever half is still missing, so calling this on every Open does not
			// rebuild rows. Avatars that still need loading are retried each time.
			if (!this.CheckInitProgress())
			{
				if (!this._isClanDataInit)
				{
					this.InitClanData(this._clanData);
				}
				if (!this._isClanUsersInit)
				{
					this.InitClanUsers(this._clanUserInfoCollection);
				}
			}
			if (this._isClanUsersInit && this._viewsList != null)
			{
				foreach (RatingEntryView ratingEntryView in this._viewsList)
				{
					if (ratingEntryView.IsNeedLoadFBImage)
					{
						ratingEntryView.LoadAvatar(null, true);
					}
				}
			}
		}

		private void InitClanData(ClanData clanData)
		{
			if (clanData == null)
			{
				return;
			}
			// Joins two localized texts with the stats' lastChestLevel; for level 4 this gives
			// "<prefix>: <chest name> 4".
			this.prevResultLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_PREV_EVENT_RESULT") + ": " + AMonoSingleton<VLocale>.Instance.Text("SID_CHEST_Y_NAME") + " " + clanData.stats.lastChestLevel;
			// Member count over the level's maxMembers; a level with no config shows a max of 0,
			// e.g. "12/0".
			this.clanMembersLabel.text = AMonoSingleton<NordeRen>.Instance.Clan.GetNumClanMembers(clanData) + "/" + (AMonoSingleton<VConfigs>.Instance.GetClanInfo(clanData.baseData.level)?.maxMembers ?? 0);
			this._isClanDataInit = true;
			this.CheckInitProgress();
		}

		private void InitClanUsers(ClanUserInfoCollection clanUserInfoCollection)
		{
			if (clanUserInfoCollection == null)
			{
				return;
			}
			// The flag is set before the rows exist, so CheckInitProgress can end loading here if
			// the clan data half is already done.
			this._isClanUsersInit = true;
			this.CheckInitProgress();
			this._viewsList = new List<RatingEntryView>();
			if (clanUserInfoCollection.collection != null)
			{
				List<string> list = new List<string>();
				// Removes rows from an earlier build, as happens when a member leaves and the list
				// is rebuilt.
				foreach (object obj in this.usersContainer)
				{
					UnityEngine.Object.Destroy(((Transform)obj).gameObject);
				}
				int num = 0;
				foreach (KeyValuePair<long, ClanUserInfo> keyValuePair in clanUserInfoCollection.collection)
				{
					ClanUserInfo value = keyValuePair.Value;
					RatingEntryView ratingEntryView = UnityEngine.Object.Instantiate<RatingEntryView>(this.ratingEntryViewPrefab, this.usersContainer, false);
					ratingEntryView.Init(num, value, true);
					ratingEntryView.SetRatingText(ResType.CLAN_POINTS, value.clanMemberInfo.lastChestResult, false);
					ratingEntryView.SetEnableScrollRect(this.scrollRect.enabled);
					this._viewsList.Add(ratingEntryView);
					num++;
					// Avatar lookups run only on mobile or in the editor, and only for a logged-in
					// user and rows that carry a Facebook ID; those rows show a loader until the
					// response.
					if (Application.isMobilePlatform || Application.isEditor)
					{
						if (AMonoSingleton<SocialManager>.Instance.IsLoggedIn && !string.IsNullOrEmpty(ratingEntryView.FacebookID))
						{
							ratingEntryView.EnableLoader();
							list.Add(ratingEntryView.FacebookID);
						}
					}
				}
				if (list != null && list.Count > 0)
				{
					AMonoSingleton<SocialManager>.Instance.GetUsersInfo(list.ToArray(), new string[]
					{
						"id",
						"picture",
						"name"
					}, false, new UnityAction<List<SocUserInfo>>(this.OnGetUsersInfoResponse));
				}
				// Replaces the count from InitClanData with the number of rows actually built: 12
				// rows and maxMembers 30 give "12/30", while a missing level config gives "12/0"
				// and logs an error.
				ClanInfo clanInfo = AMonoSingleton<VConfigs>.Instance.GetClanInfo(this._clanData.baseData.level);
				this.clanMembersLabel.text = this._viewsList.Count + "/";
				if (clanInfo != null)
				{
					this.clanMembersLabel.text += clanInfo.maxMembers;
				}
				else
				{
					this.clanMembersLabel.text += 0;
					GameLogger.Log("No clan info for clan level = " + this._clanData.baseData.level, GameLogger.LogLevel.ERROR);
				}
			}
			else
			{
				this.clanMembersLabel.text = "0";
			}
		}

		private void OnMemberRelatedAction(bool isNewOne, ClanMember clanMember)
		{
			if (this._viewsList != null && this._viewsList.Count > 0 && !isNewOne && clanMember != null)
			{
				// Walks backward so that RemoveAt does not skip the next row.
				for (int i = this._viewsList.Count - 1; i >= 0; i--)
				{
					RatingEntryView ratingEntryView = this._viewsList[i];
					if (ratingEntryView.GetID() == clanMember.userID)
					{
						// A role of NONE means the user left: the member takes the row's old role,
						// the row and its collection entry are removed, and the list is rebuilt.
						// Any other role just refreshes the row.
						if (clanMember.role == ClanMember.Role.NONE)
						{
							clanMember.role = ratingEntryView.PlayerRole;
							this._viewsList.RemoveAt(i);
							UnityEngine.Object.Destroy(ratingEntryView.gameObject);
							if (this._clanUserInfoCollection.collection.ContainsKey(clanMember.userID))
							{
								this._clanUserInfoCollection.collection.Remove(clanMember.userID);
							}
							this.InitClanUsers(this._clanUserInfoCollection);
						}
						else
						{
							ratingEntryView.UpdateRatingEntryView(clanMember);
						}
					}
				}
			}
		}

		private void OnGetUsersInfoResponse(List<SocUserInfo> socUserInfoList)
		{
			// Each row with a Facebook ID gets the matching entry, or null when the response has
			// none for it.
			foreach (RatingEntryView ratingEntryView in this._viewsList)
			{
				if (ratingEntryView != null && !string.IsNullOrEmpty(ratingEntryView.FacebookID))
				{
					ratingEntryView.SetFBInfo(this.GetSocUserWithFBid(ratingEntryView.FacebookID, socUserInfoList), null);
				}
			}
			this._isClanUsersInit = true;
			this.CheckInitProgress();
		}

		private bool CheckInitProgress()
		{
			if (this._isClanDataInit && this._isClanUsersInit)
			{
				this._isInit = true;
				this.SetLoading(false);
				return true;
			}
			return false;
		}

		private SocUserInfo GetSocUserWithFBid(string fbid, List<SocUserInfo> socUserList)
		{
			// Linear search by uid; returns null when no entry matches.
			foreach (SocUserInfo socUserInfo in socUserList)
			{
				if (fbid == socUserInfo.uid)
				{
					return socUserInfo;
				}
			}
			return null;
		}

		/// <summary>
		/// Set Loader active, or activate data part.
		/// </summary>
		/// <param name="isLoading"></param>
		private void SetLoading(bool isLoading)
		{
			this.innerPart.SetActive(!isLoading);
			this.loaderPart.SetActive(isLoading);
			if (isLoading)
			{
				this.loader.EnableLoader();
			}
		}
	}
}
