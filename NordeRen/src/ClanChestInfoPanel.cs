/*
 * Displays a clan's chest event: the chest level reached, progress toward that level's cap, a
 * countdown to the event's end, the member count and a list of clan members with optional social
 * profile data. On enable it uses the clan data already held by the clan service; if that data is
 * incomplete it shows the loader, subscribes to the clan data event and asks for a refresh, and
 * OnGetClanData fills both parts. Member rows are rebuilt from scratch on every fill. When social
 * login is active on mobile or in the editor, rows with a Facebook ID are looked up in one batch
 * request, and the loader is hidden only after that response.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine.Events;

namespace NordeRen
{
	public class ClanChestInfoPanel : MonoBehaviour
	{
		public GameObject innerPart;
		public GameObject loaderContainer;
		public Loader     loader;

		public Button     backClanChestButton;
		public Button     chestButton;

		public Image      chestImage;
		public Text       chestLevelOnChestLabel;
		public Text       chestNameLabel;
		public Text       chestLevelLabel;
		public Text       chestExpLabel;
		public Slider     chestExpSlider;
		public Text       chestTimerLabel;

		public Text       clanMembersLabel;
		public Transform  usersContainer;
		public RatingEntryView userViewPrefab;

		/// <summary>
		/// Starts false, so a SetLoading(false) before any SetLoading(true) returns early and
		/// leaves the panel objects untouched.
		/// </summary>
		bool _isLoading;
		/// <summary>
		/// Rows from the latest member build, read later by OnGetUsersInfoResponse to apply the
		/// social results.
		/// </summary>
		List<RatingEntryView> _viewsList;

		void Awake()
		{
			chestButton.onClick.AddListener(OnChestButtonClick);
		}

		public void OnEnable()
		{
			TypeDefs.Clans.ClanData.ClanData       clanData       = NordeRen.Instance.Clan.ClanData;
			TypeDefs.Clans.ClanData.ClanUserInfoCollection clanUserInfoCollection = NordeRen.Instance.Clan.ClanUserInfoCollection;

			// eventProgress is checked because InitWithData reads eventProgress.progress.count
			// without a null check.
			if (clanData != null && clanData.eventProgress != null && clanUserInfoCollection != null)
			{
				InitWithData(clanData);
				InitWithMembersData(clanUserInfoCollection);
			}
			else
			{
				SetLoading(true);
				// Removed again by OnGetClanData after the first response, or by OnDisable if the
				// panel closes first.
				NordeRen.Instance.Clan.onGetClanDataEvent    += OnGetClanData;
				NordeRen.Instance.Clan.RefreshMyClanData(false);
			}
		}

		void OnDisable()
		{
			if (NordeRen.Exist && NordeRen.Instance.Clan != null)
			{
				NordeRen.Instance.Clan.onGetClanDataEvent    -= OnGetClanData;
			}
		}

		/// <summary>
		/// Each call adds the callback again, so calling Init twice makes one back click invoke it
		/// twice.
		/// </summary>
		public void Init(UnityAction backCallback)
		{
			if(backCallback != null)
				backClanChestButton.onClick.AddListener(backCallback);
		}

		void InitWithData(TypeDefs.Clans.ClanData.ClanData clanData)
		{
			int currentCount = clanData.eventProgress.progress.count;
			int chestLevel   = VConfigs.Instance.GetClanChestLevel(currentCount);
			TypeDefs.Resources.Resource chestInfo = VConfigs.Instance.GetClanChestLevelInfo(chestLevel);

			// When no info exists for the computed level, the info for index chestLVLs.Count - 1
			// is used; with 5 configured levels that is GetClanChestLevelInfo(4).
			if(chestInfo == null)
			{
				chestInfo = VConfigs.Instance.GetClanChestLevelInfo(VConfigs.Instance.GetClansGeneralInfo().chestEventInfo.rewardInfo.chestLVLs.Count - 1);
			}

			int maxCount     = chestInfo.maxCount;
			// Shows the level against the number of configured levels, for example "3 / 5".
			chestLevelOnChestLabel.text = chestLevel + " / " + VConfigs.Instance.GetClansGeneralInfo().chestEventInfo.rewardInfo.chestLVLs.Count;
			chestNameLabel.text         = VLocale.Instance.Text("SID_CHEST_"+VConfigs.Instance.GetClansGeneralInfo().chestEventInfo.rewardInfo.chestType+"_NAME");
			chestLevelLabel.text        = VLocale.Instance.Text("SID_LEVEL") + " " + chestLevel;
			chestExpSlider.maxValue     = maxCount;
			chestExpSlider.value        = currentCount;

			// Stopping by name before starting keeps a repeated InitWithData from running two
			// countdowns that write the same label.
			StopCoroutine("ChestTimerCoroutine");
			StartCoroutine("ChestTimerCoroutine");

			chestExpLabel.text          = currentCount + "/" + maxCount;

			// If no clan info exists for the clan's level, the maximum shows as 0.
			clanMembersLabel.text       = NordeRen.Instance.Clan.GetNumClanMembers(clanData) + "/" + (VConfigs.Instance.GetClanInfo(clanData.baseData.level)?.maxMembers ?? 0);
		}

		void InitWithMembersData(TypeDefs.Clans.ClanData.ClanUserInfoCollection clanUserInfoCollection)
		{
			// Destroy is deferred until the end of the frame, so the old rows still exist while
			// the new ones are added.
			foreach (Transform child in usersContainer)
			{
				Destroy(child.gameObject);
			}

			if (clanUserInfoCollection != null && clanUserInfoCollection.collection != null)
			{
				_viewsList = new List<RatingEntryView>();
				List<string> fbids = new List<string>();
				// Zero-based place, given to the rows in the collection's enumeration order.
				int clanUserPlace = 0;
				foreach (KeyValuePair< long, TypeDefs.Clans.ClanData.ClanUserInfo > clanUserInfoPair in clanUserInfoCollection.collection)
				{
					RatingEntryView view = Instantiate(userViewPrefab, usersContainer, false);
					view.Init(clanUserPlace, clanUserInfoPair.Value, false);
					_viewsList.Add(view);
					clanUserPlace++;

					if (Application.isMobilePlatform || Application.isEditor)
					{
						if (SocialManager.Instance.IsLoggedIn && !string.IsNullOrEmpty(view.FacebookID))
						{
							view.EnableLoader();
							fbids.Add(view.FacebookID);
						}
					}
				}

				// fbids is never null here; when it is empty, no request is sent and the loader is
				// hidden at once.
				if (fbids != null && fbids.Count > 0)
				{
					SocialManager.Instance.GetUsersInfo(fbids.ToArray(), new string[]{"id", "picture", "name"}, false, OnGetUsersInfoResponse);
				}
				else
				{
					SetLoading(false);
				}
			}
		}

		/// <summary>
		/// Each row with a Facebook ID gets its matching entry, or null when the response has none
		/// for it.
		/// </summary>
		private void OnGetUsersInfoResponse (List<SocUserInfo> socUserInfoList) {
			foreach (RatingEntryView view in _viewsList)
			{
				if (view != null && !string.IsNullOrEmpty(view.FacebookID))
				{
					view.SetFBInfo(GetSocUserWithFBid(view.FacebookID, socUserInfoList), null);
				}
			}

			SetLoading(false);
		}

		/// <summary>
		/// Linear search that returns the first entry whose uid equals fbid, or null.
		/// </summary>
		SocUserInfo GetSocUserWithFBid(string fbid, List<SocUserInfo> socUserList)
		{
			foreach (SocUserInfo socUserInfo in socUserList)
			{
				if (fbid == socUserInfo.uid)
					return socUserInfo;
			}

			return null;
		}

		void OnGetClanData(ClanDataResponse clanDataResponse)
		{
			NordeRen.Instance.Clan.onGetClanDataEvent    -= OnGetClanData;

			InitWithData(clanDataResponse.clanData);
			InitWithMembersData(clanDataResponse.clanUserInfoCollection);
		}

		void SetLoading(bool isLoading)
		{
			if(isLoading == _isLoading)
				return;

			_isLoading = isLoading;

			innerPart.SetActive(!isLoading);
			loaderContainer.SetActive(isLoading);

			if(isLoading)
				loader.EnableLoader();
		}

		/// <summary>
		/// Remaining time is computed once from the event end in local time and then reduced by one
		/// per one-second wait, without rereading the clock. When it drops below zero the loop ends
		/// and the label keeps its last text.
		/// </summary>
		IEnumerator ChestTimerCoroutine()
		{
			float timeLeftSec = (float) (NordeRen.Instance.Clan.ClanData.currentEvent.end.ToLocalTime() - DateTime.Now).TotalSeconds;
			while (timeLeftSec >= 0)
			{
				var sec = TimeSpan.FromSeconds(timeLeftSec);
				chestTimerLabel.text = VLocale.Instance.Text("SID_CLANP_TIMER") + " " + CreateTimeDateString(sec);

				timeLeftSec--;
				yield return new WaitForSeconds(1);
			}
		}

		/// <summary>
		/// Days are left out when zero. For example, 1 day 2:03:04 gives "01d 02h 03m 04s" and
		/// 5:06:07 gives "05h 06m 07s". D2 pads each number to two digits, and a Russian system
		/// language switches to the other unit letters.
		/// </summary>
		string CreateTimeDateString(TimeSpan time)
		{
			string[] timeIds = { "d", "h", "m", "s" };
			if (Application.systemLanguage == SystemLanguage.Russian)
			{
				timeIds = new[] { "д", "ч", "м", "с" };
			}

			string formatString = time.Days == 0 ? "{2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}" : "{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}";
			return string.Format(formatString, time.Days, timeIds[0], time.Hours, timeIds[1], time.Minutes, timeIds[2], time.Seconds, timeIds[3]);
		}

		/// <summary>
		/// Reads the current clan data at click time and finds the chest info for the computed
		/// level and the configured chest type. If none is found, it logs instead of opening the
		/// panel.
		/// </summary>
		void OnChestButtonClick()
		{
			TypeDefs.Clans.ClanData.ClanData clanData = NordeRen.Instance.Clan.ClanData;
			if(clanData == null)
				return;

			int currentCount = clanData.eventProgress.progress.count;
			int chestLevel   = VConfigs.Instance.GetClanChestLevel(currentCount);
			TypeDefs.Consumables.ChestInfo.ChestType chestType = VConfigs.Instance.GetClansGeneralInfo().chestEventInfo.rewardInfo.chestType;
			TypeDefs.Consumables.ChestInfo chestInfo = VConfigs.Instance.GetChestInfoCollection().GetInfoLeagueType(chestLevel, chestType);
			if(chestInfo != null)
			{
				VUI.Instance.ShowChestInfoPanel(chestInfo, null, chestLevel);
			}
			else
			{
				GameLogger.Log("Can't find ChestInfo for chestType=" + chestType + " and chestLevel=" + chestLevel, GameLogger.LogLevel.VERBOSE);
			}
		}

		public static GameObject GetPrefab()
		{
			return VAssets.Instance.GetMainScenePrefab("ClanChestInfoPanel");
		}
	}
}
