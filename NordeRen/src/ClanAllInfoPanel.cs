/*
 * Hosts three clan info pages, fetches the clan's data once and hands the same response to every
 * page, then opens the requested tab. Init subscribes to the clan data event before making the
 * request. OnGetClanData unsubscribes after the first response, and OnShowComplete turns on each
 * page's scrolling once the modal panel has shown.
 */
using UnityEngine;

namespace NordeRen
{
	public class ClanAllInfoPanel : MonoBehaviour
	{
		public TabsContainer tabsContainer;

		public ClanInfoPage clanInfoPage;

		public ClanInfoChestPage clanInfoChestPage;

		public ClanInfoWarPage clanInfoWarPage;

		private ModalPanel _panel;

		private void OnDestroy()
		{
			// Guards against the singleton or its Clan already being gone during teardown.
			if (AMonoSingleton<NordeRen>.Exist && AMonoSingleton<NordeRen>.Instance.Clan != null)
			{
				AMonoSingleton<NordeRen>.Instance.Clan.onGetClanDataEvent -= this.OnGetClanData;
			}
		}

		public void Init(int tabTopOpen, long clanUID, ModalPanel panel)
		{
			this._panel = panel;
			this._panel.showCompleteEvent += this.OnShowComplete;
			// Each page's Init turns its scrolling off; OnShowComplete turns it back on.
			this.clanInfoPage.Init(clanUID);
			this.clanInfoChestPage.Init(clanUID);
			this.clanInfoWarPage.Init(clanUID);
			// Subscribed before the request, so a response raised during GetClanData is still
			// caught.
			AMonoSingleton<NordeRen>.Instance.Clan.onGetClanDataEvent += this.OnGetClanData;
			AMonoSingleton<NordeRen>.Instance.Clan.GetClanData(clanUID, false, new int[]
			{
				1,
				2
			});
			this.tabsContainer.OpenTabPage(tabTopOpen);
		}

		private void OnGetClanData(ClanDataResponse clanDataResponse)
		{
			AMonoSingleton<NordeRen>.Instance.Clan.onGetClanDataEvent -= this.OnGetClanData;
			TypeDefs.Clans.ClanData.ClanData clanData = clanDataResponse.clanData;
			TypeDefs.Clans.ClanData.ClanUserInfoCollection clanUserInfoCollection = clanDataResponse.clanUserInfoCollection;
			this.clanInfoPage.SetData(clanData, clanUserInfoCollection);
			this.clanInfoChestPage.SetData(clanData, clanUserInfoCollection);
			this.clanInfoWarPage.SetData(clanData, clanUserInfoCollection);
		}

		private void OnShowComplete()
		{
			this._panel.showCompleteEvent -= this.OnShowComplete;
			this.clanInfoPage.SetScrollViewEnable(true);
			this.clanInfoChestPage.SetScrollViewEnable(true);
			this.clanInfoWarPage.SetScrollViewEnable(true);
		}

		public static GameObject GetPrefab()
		{
			return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("ClanAllInfoPanel");
		}
	}
}
