using UnityEngine;

namespace NordeRen
{
	// Token: 0x0200076A RID: 1898
	public class ClanAllInfoPanel : MonoBehaviour
	{
		public TabsContainer tabsContainer;

		public ClanInfoPage clanInfoPage;

		public ClanInfoChestPage clanInfoChestPage;

		public ClanInfoWarPage clanInfoWarPage;

		private ModalPanel _panel;

		// Token: 0x0600352C RID: 13612 RVA: 0x0015DF58 File Offset: 0x0015C358
		private void OnDestroy()
		{
			// The guard keeps teardown from reaching a singleton or clan that has already been
			// destroyed.
			if (AMonoSingleton<NordeRen>.Exist && AMonoSingleton<NordeRen>.Instance.Clan != null)
			{
				AMonoSingleton<NordeRen>.Instance.Clan.onGetClanDataEvent -= this.OnGetClanData;
			}
		}

		// Token: 0x0600352D RID: 13613 RVA: 0x0015DF90 File Offset: 0x0015C390
		public void Init(int tabTopOpen, long clanUID, ModalPanel panel)
		{
			this._panel = panel;
			// Each page starts with scrolling disabled through its Init, and OnShowComplete
			// enables them all.
			this._panel.showCompleteEvent += this.OnShowComplete;
			this.clanInfoPage.Init(clanUID);
			this.clanInfoChestPage.Init(clanUID);
			this.clanInfoWarPage.Init(clanUID);
			// The subscription is made before the request so that a reply arriving at once is not
			// missed.
			AMonoSingleton<NordeRen>.Instance.Clan.onGetClanDataEvent += this.OnGetClanData;
			AMonoSingleton<NordeRen>.Instance.Clan.GetClanData(clanUID, false, new int[]
			{
				1,
				2
			});
			this.tabsContainer.OpenTabPage(tabTopOpen);
		}

		// Token: 0x0600352E RID: 13614 RVA: 0x0015E024 File Offset: 0x0015C424
		private void OnGetClanData(ClanDataResponse clanDataResponse)
		{
			// The handler detaches on the first reply, so each Init fills the pages only once.
			AMonoSingleton<NordeRen>.Instance.Clan.onGetClanDataEvent -= this.OnGetClanData;
			TypeDefs.Clans.ClanData.ClanData clanData = clanDataResponse.clanData;
			TypeDefs.Clans.ClanData.ClanUserInfoCollection clanUserInfoCollection = clanDataResponse.clanUserInfoCollection;
			this.clanInfoPage.SetData(clanData, clanUserInfoCollection);
			this.clanInfoChestPage.SetData(clanData, clanUserInfoCollection);
			this.clanInfoWarPage.SetData(clanData, clanUserInfoCollection);
		}

		// Token: 0x0600352F RID: 13615 RVA: 0x0015E080 File Offset: 0x0015C480
		private void OnShowComplete()
		{
			this._panel.showCompleteEvent -= this.OnShowComplete;
			this.clanInfoPage.SetScrollViewEnable(true);
			this.clanInfoChestPage.SetScrollViewEnable(true);
			this.clanInfoWarPage.SetScrollViewEnable(true);
		}

		// Token: 0x06003531 RID: 13617 RVA: 0x0015E0E0 File Offset: 0x0015C4E0
		public static GameObject GetPrefab()
		{
			return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("ClanAllInfoPanel");
		}
	}
}
