/*
 * Builds the shop screen. Each resource entry becomes a tile in the gems list and each chest entry
 * a tile in the chests list, and a section with no tiles is hidden. The daily offer panel is
 * filled from the user profile. Init subscribes to the bank clerk's purchase-success event and
 * OnDestroy unsubscribes, and every bought sku is forwarded to the daily offer panel while that
 * panel is active. The VIP button is visible only when the user has no subscription.
 */
using TypeDefs.Shop;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
	public class ShopPanel : MonoBehaviour
	{
		// VIP
		public GameObject vipClubGo;
		public Button vipClubButton;

		public ScrollRect scrollView;
		public DailyOfferPanel dailyOfferPanel;
		public GameObject chestsPanel;
		public Transform chestsContainer;
		public GameObject gemsPanel;
		public Transform gemsContainer;
		public Transform shopEntryViewPrefab;
		public Button backButton;

		private UnityAction _closeCallback;


		private void OnDestroy()
		{
			if (VBankClerk.Exist)
			{
				VBankClerk.Instance.productBoughtSuccessEvent -= OnProductBoughtSuccess;
			}
		}

		void OnDisable()
		{
			StopAllCoroutines();
		}
		
		void OnEnable()
		{
			// This is checked on every enable, so the VIP entry disappears once a subscription
			// exists.
			vipClubGo.gameObject.SetActive(NordeRen.Instance.User.Profile.Subscription ==
				ShopEntry.SubscriptionType.NONE);
		}

		public void Init(ShopCollection shopCollection, UnityAction backCallback)
		{
			if (backCallback != null)
			{
				backButton.onClick.AddListener(backCallback);
			}
			
			// VIP
			vipClubButton.onClick.AddListener(OnVipClubClick);
			
			bool haveChests = false;
			bool haveGems = false;

			// Entries of any type other than RES or CHEST are skipped without a tile.
			var it = shopCollection.entries.Values.GetEnumerator();
			while (it.MoveNext())
			{
				if (it.Current == null || it.Current.reward == null)
				{
					GameLogger.Log("shopEntry or reward is NULL!", GameLogger.LogLevel.ERROR);
					continue;
				}
				
				if (it.Current.type == ShopEntry.ShopEntryType.RES)
				{
					var entryInst = Instantiate(shopEntryViewPrefab, gemsContainer, false);
					var scriptInst = entryInst.GetComponent<ShopEntryView>();
					// Gem tiles buy directly; chest tiles open an info panel first.
					scriptInst.Init(it.Current, OnShopEntryClick);

					haveGems = true;
				}
				else if (it.Current.type == ShopEntry.ShopEntryType.CHEST)
				{
					var entryInst = Instantiate(shopEntryViewPrefab, chestsContainer, false);
					var scriptInst = entryInst.GetComponent<ShopEntryView>();
					scriptInst.Init(it.Current, OnChestEntryClick);

					haveChests = true;
				}
			}

			chestsPanel.SetActive(haveChests);
			gemsPanel.SetActive(haveGems);

			dailyOfferPanel.Init(NordeRen.Instance.User.Profile.DailyOffer);
			VBankClerk.Instance.productBoughtSuccessEvent += OnProductBoughtSuccess;
		}

		private void OnProductBoughtSuccess(string sku, bool isSale)
		{
			// A disabled daily offer panel ignores purchases, so its rows and the profile stickers
			// are not updated here.
			if (dailyOfferPanel.isActiveAndEnabled)
			{
				dailyOfferPanel.OnBought(sku);
			}
		}

		private void OnShopEntryClick(ShopEntry shopEntry)
		{
			VBankClerk.Instance.TryToPurchase(shopEntry.uid);
		}

		private void OnChestEntryClick(ShopEntry shopEntry)
		{
			// Chest info is looked up for the user's league and chest type. Confirming buys the
			// chest and then closes that info panel.
			VUI.Instance.ShowChestInfoPanel(
				VConfigs.Instance.GetChestInfoCollection().GetInfoLeagueType(
					NordeRen.Instance.User.Profile.LeagueUID,
					shopEntry.reward.chests[0]
				),
				shopEntry.cost,
				NordeRen.Instance.User.Profile.LeagueUID,
				(chestInfoPanel) =>
				{
					OnShopEntryClick(shopEntry);
					VUI.Instance.ClosePanel(chestInfoPanel.panelID);
				}
			);
		}
		
		// VIP
		private void OnVipClubClick()
		{
			VUI.Instance.ShowJoinVersusVipPanel();
		}
		
		public static GameObject GetPrefab()
		{
			return VAssets.Instance.GetMainScenePrefab("ShopPanel");
		}
	}
}
