/*
 * Drives the shop's purchase paths end to end against a StandInServer booted to the Main scene.
 * Each test starts a purchase, a panel click or a popup check, then steps the engine with
 * Boot.Until or Boot.Steps until the server has recorded the expected request. It then compares
 * the player's resources, sales and boosts with the server's World. The helpers share
 * NordeRen.Instance.User as the player and collect what VBankClerk reports bought through its
 * productBoughtSuccessEvent. A store-paid purchase needs MarkPaid before Buy, because both the
 * server and UnityPurchasing must accept it.
 */
using System;
using System.Collections.Generic;
using GameServer;
using TypeDefs.Codes;
using TypeDefs.DailyBonus;
using TypeDefs.Resources;
using TypeDefs.Shop;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace NordeRen.Tests
{
    public class ShopJobsTests
    {
        /// <summary>
        /// Read fresh on every access, so after Restart it returns the User that the new login
        /// brings, not a stale one.
        /// </summary>
        static User Player { get { return NordeRen.Instance.User; } }

        static int Res(ResType type) { return Player.Inventory.GetResCount(type); }

        /// <summary>Every sku the clerk reports bought, with its is-sale flag.</summary>
        static List<KeyValuePair<string, bool>> RecordBought()
        {
            List<KeyValuePair<string, bool>> bought = new List<KeyValuePair<string, bool>>();
            // The handler is attached to the singleton clerk and is not removed. The list fills as
            // later steps raise the event, so callers read it only after stepping.
            VBankClerk.Instance.productBoughtSuccessEvent += (sku, isSale) => bought.Add(new KeyValuePair<string, bool>(sku, isSale));
            return bought;
        }

        /// <summary>TryToPurchase, then steps until the stand-in has answered the count-th BUY_SHOP_ENTRY (or the given operation).</summary>
        static void Buy(StandInServer server, string sku, int count, OperationCode answered = OperationCode.BuyShopEntry)
        {
            VBankClerk.Instance.TryToPurchase(sku);
            // Request counts are cumulative for the whole test, so callers pass 1, 2, 3 and so on
            // in order. If the count is never reached, Assert.True fails the test instead of
            // letting it hang. The three extra steps let the reply be applied before the caller
            // asserts.
            Assert.True(Boot.Until(() => server.RequestsOf(answered).Count == count));
            Boot.Steps(3);
        }

        /// <summary>A test's own payment of sku: the game server approves and accepts it, and the store takes the money.</summary>
        static void MarkPaid(StandInServer server, string sku)
        {
            server.MarkNextPurchasePaid(sku);
            UnityPurchasing.ApprovePurchaseForTests(sku);
        }

        [Fact]
        public void UnpaidStorePurchasesGrantNothingAndAnUnknownSkuOnlyLogs()
        {
            StandInServer server = Boot.ToMain();
            List<KeyValuePair<string, bool>> bought = RecordBought();
            int gold = Res(ResType.GOLD), gems = Res(ResType.GEMS);

            // The server does not approve: the store never opens.
            Buy(server, VBankClerk.SUB_ID_WEEK, 1, OperationCode.CheckShopEntry);
            // This is the second CheckShopEntry overall, because the weekly subscription's check
            // was the first.
            Buy(server, "SALE_STARTER", 2, OperationCode.CheckShopEntry);
            // Approved, but the store answers unpaid.
            server.MarkNextPurchasePaid("SALE_STARTER");
            // This is the third check. The server approves, but the unpaid store answer stops the
            // flow before BuyShopEntry.
            Buy(server, "SALE_STARTER", 3, OperationCode.CheckShopEntry);
            // An unknown sku sends nothing. The check count stays at 3 even after ten steps.
            VBankClerk.Instance.TryToPurchase("NO_SUCH_SKU");
            Boot.Steps(10);

            // The first recorded check carries the requested sku under SHOP_ENTRY_UID.
            Assert.Equal(VBankClerk.SUB_ID_WEEK, server.RequestsOf(OperationCode.CheckShopEntry)[0][(byte)ParameterCode.SHOP_ENTRY_UID]);
            Assert.Equal(3, server.RequestsOf(OperationCode.CheckShopEntry).Count);
            Assert.Empty(server.RequestsOf(OperationCode.BuyShopEntry));
            Assert.Empty(bought);
            Assert.Equal(gold, Res(ResType.GOLD));
            Assert.Equal(gems, Res(ResType.GEMS));
            // The sale is never bought here, so it is still offered.
            Assert.NotNull(VBankClerk.Instance.GetSale("SALE_STARTER"));
        }

        [Fact]
        public void PaidPurchasesGrantTheirRewards()
        {
            StandInServer server = Boot.ToMain();
            List<KeyValuePair<string, bool>> bought = RecordBought();
            int gold = Res(ResType.GOLD), gems = Res(ResType.GEMS);

            // Entries priced in gems skip the store: the stand-in takes their price.
            Buy(server, "SHOP_GOLD_100", 1);
            // SHOP_GOLD_100 costs 10 gems and grants 100 gold.
            Assert.Equal(gold + 100, Res(ResType.GOLD));
            Assert.Equal(gems - 10, Res(ResType.GEMS));

            // A chest entry: the chest opens through CHEST_LIST (its content's gold).
            Buy(server, "SHOP_CHEST_A", 2);
            // The chest adds 10 gold (100 + 10 = 110) and costs 20 gems (10 + 20 = 30 spent in
            // total).
            Assert.Equal(gold + 110, Res(ResType.GOLD));
            Assert.Equal(gems - 30, Res(ResType.GEMS));
            // Entries priced in gems never ask CheckShopEntry; only store-paid entries do.
            Assert.Empty(server.RequestsOf(OperationCode.CheckShopEntry));

            MarkPaid(server, "SALE_STARTER");
            Buy(server, "SALE_STARTER", 3);
            // Index 2 is the third BuyShopEntry, the sale, which names the store it was paid in.
            Assert.Equal("TestStore", server.RequestsOf(OperationCode.BuyShopEntry)[2][(byte)ParameterCode.STORE_NAME]);
            // Starting from gems - 30, the sale grants 100 gems: -30 + 100 = +70.
            Assert.Equal(gems + 70, Res(ResType.GEMS));
            // A bought sale is dropped both by the clerk and from the server's world.
            Assert.Null(VBankClerk.Instance.GetSale("SALE_STARTER"));
            Assert.Empty(server.World.Sales.collection);

            // A subscription sets the boosts from the reply, and the next login brings it.
            Assert.Empty(Player.Profile.Boosts.boosts);
            MarkPaid(server, VBankClerk.SUB_ID_WEEK);
            Buy(server, VBankClerk.SUB_ID_WEEK, 4);
            // Index 3 is the fourth BuyShopEntry, the subscription, sent with its type and its
            // WEEK level.
            Dictionary<byte, object> request = server.RequestsOf(OperationCode.BuyShopEntry)[3];
            Assert.Equal(ShopEntry.ShopEntryType.SUBSCRIPTION, request[(byte)ParameterCode.SHOP_ENTRY_TYPE]);
            Assert.Equal((int)ShopEntry.SubscriptionType.WEEK, request[(byte)ParameterCode.LEVEL_INDEX]);
            // The client's only boost is the one the server's world holds first.
            Assert.Equal(server.World.Profile.Boosts.boosts[0].ID, Assert.Single(Player.Profile.Boosts.boosts).ID);

            // Events arrive in purchase order, and only the sale is flagged true.
            Assert.Equal(new[] { new KeyValuePair<string, bool>("SHOP_GOLD_100", false), new KeyValuePair<string, bool>("SHOP_CHEST_A", false),
                new KeyValuePair<string, bool>("SALE_STARTER", true), new KeyValuePair<string, bool>(VBankClerk.SUB_ID_WEEK, false) }, bought);
            // After all grants, the client's gold matches the server's.
            Assert.Equal(server.World.Profile.Inventory.GetResCount(ResType.GOLD), Res(ResType.GOLD));

            // Buying the subscription does not make HasSubscription true in this session. The test
            // restarts the game to see it after a fresh login.
            Assert.False(Player.HasSubscription());
            // The Login count is taken before the restart, so the wait below only passes on a new
            // Login, not the one from boot.
            int logins = server.RequestsOf(OperationCode.Login).Count;
            NordeRen.Instance.Restart();
            Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.Login).Count > logins));
            // It waits for a non-null User as well as the Main scene, because Player dereferences
            // NordeRen.Instance.User.
            Assert.True(Boot.Until(() => SceneManager.GetActiveScene().name == "Main" && NordeRen.Instance.User != null));
            Assert.True(Player.HasSubscription());
        }

        [Fact]
        public void DailyBonusIsBoughtFromTheDailyOfferWithoutTheStore()
        {
            StandInServer server = Boot.ToMain();
            // The daily offer panel as the shop hosts it, with its tile prefab.
            ResRect3_DailyOffer tile = new GameObject("tile").AddComponent<ResRect3_DailyOffer>();
            tile.resImage = tile.gameObject.AddComponent<Image>();
            tile.costResImage = tile.gameObject.AddComponent<Image>();
            tile.numLabel = tile.gameObject.AddComponent<Text>();
            tile.costLabel = new GameObject("cost").AddComponent<Text>();
            tile.btn = tile.gameObject.AddComponent<Button>();
            DailyOfferPanel panel = new GameObject("daily").AddComponent<DailyOfferPanel>();
            panel.dailyOfferContainer = new GameObject("container").transform;
            panel.nextOfferTimer = panel.gameObject.AddComponent<Text>();
            panel.resRectPrefab = tile;
            panel.Init(Player.Profile.DailyOffer);
            // The panel hears of purchases only through this subscription, as when the shop hosts
            // it.
            VBankClerk.Instance.productBoughtSuccessEvent += (sku, isSale) => panel.OnBought(sku);
            int gold = Res(ResType.GOLD);
            Assert.False(Player.Profile.DailyBonus.isConsumed);

            // Clicking the first tile buys the daily bonus: it grants 50 gold and marks it
            // consumed on both client and server.
            panel.dailyOfferContainer.GetChild(0).GetComponent<ResRect3_DailyOffer>().btn.onClick.Invoke();
            Assert.True(Boot.Until(() => Player.Profile.DailyBonus.isConsumed));

            Assert.Equal(gold + 50, Res(ResType.GOLD));
            Assert.Equal("X", Player.Profile.DailyOffer.GetOffer("DailyBonus").sticker);
            // No CheckShopEntry is sent, so the store never took part.
            Assert.Empty(server.RequestsOf(OperationCode.CheckShopEntry));
            Assert.True(server.World.Profile.DailyBonus.isConsumed);

            // A second claim, sent anyway, is refused.
            Buy(server, "DailyBonus", 2);
            // The second BuyShopEntry reached the server, but the gold stays at +50.
            Assert.Equal(gold + 50, Res(ResType.GOLD));

            // With no cached list, CheckDailyBonus asks the server for it.
            Player.Profile.DailyBonus.bonuses.Clear();
            // got is set only by the callback, so Until waits on the server's reply.
            DailyBonusList got = null;
            Player.CheckDailyBonus(list => got = list);
            Assert.True(Boot.Until(() => got != null));
            // The cleared cache forces exactly one GetDailyBonus request.
            Assert.Single(server.RequestsOf(OperationCode.GetDailyBonus));
            Assert.Equal(7, got.bonuses.Count);
            // The fetched list replaces the profile's DailyBonus instance itself.
            Assert.Same(got, Player.Profile.DailyBonus);
        }

        [Fact]
        public void SalesPopupAndVipOfferShowOncePer24Hours()
        {
            StandInServer server = Boot.ToMain();
            // Booting to Main asks for the sales list exactly once.
            Assert.Single(server.RequestsOf(OperationCode.GetAvailableSales));
            Assert.Equal("SALE_STARTER", Assert.Single(VBankClerk.Instance.GetSalesList()).uid);
            // The popup was shown once on reaching Main.
            Assert.True((DateTime.Now - VConfigs.Instance.SalesLastTimeShown).TotalMinutes < 5);
            // The last showing is under 24 hours old, so the check reports false.
            Assert.False(VBankClerk.Instance.CheckSalesWereShownDaily());
            // Moving the last showing 25 hours back makes the next check true.
            VConfigs.Instance.SalesLastTimeShown = DateTime.Now.AddHours(-25);
            Assert.True(VBankClerk.Instance.CheckSalesWereShownDaily());
            // The true check records a new time, so an immediate repeat is false.
            Assert.False(VBankClerk.Instance.CheckSalesWereShownDaily());
            // A date kept under another device culture (day 25 reads as no month in en-US) counts as never shown.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                // The date is stored under de-DE and read under en-US. The finally block restores
                // the culture, so later tests are not affected.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                VConfigs.Instance.SalesLastTimeShown = new DateTime(DateTime.Now.Year - 1, 12, 25, 14, 30, 0);
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                Assert.True(VBankClerk.Instance.CheckSalesWereShownDaily());
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }

            // The VIP offer (before EPIC or LEGENDARY chests): its panel needs prefabs absent here, so opening it throws after the time is kept.
            Assert.Equal(default(DateTime), VConfigs.Instance.SubsLastTimeShown);
            // Record.Exception swallows the throw so the test can check that the time was saved
            // first.
            Record.Exception(() => VBankClerk.Instance.CheckSubsWereShownDaily());
            Assert.True((DateTime.Now - VConfigs.Instance.SubsLastTimeShown).TotalMinutes < 5);
            // The time was just saved, so a second check within 24 hours is false.
            Assert.False(VBankClerk.Instance.CheckSubsWereShownDaily());
        }

        [Fact]
        public void AStorePaymentWhileTheServerIsAwayIsPendingUntilTheReconnect()
        {
            StandInServer server = Boot.ToMain();
            // The store VBankClerk made at the start, initialised by the sales reply.
            MobileInAppPurchaser purchaser = VBankClerk.Instance.GetComponent<MobileInAppPurchaser>();
            Assert.True(purchaser.IsInitialized());
            Assert.NotNull(purchaser.GetProduct("SALE_STARTER"));
            int gems = Res(ResType.GEMS);

            // Paid in the store while the game server is away: kept pending, sent after the reconnect.
            List<KeyValuePair<string, bool>> bought = RecordBought();
            EngineLoop.Pause(true);
            EngineLoop.Pause(false);
            // The test waits until the client sees the drop, so the purchase below happens while
            // it is disconnected.
            server.DropConnection();
            Assert.True(Boot.Until(() => VServer.Instance.State != VServer.ConnectionState.CONNECTED_TO_GAME_SERVER));
            MarkPaid(server, "SALE_STARTER");
            // Bought directly on the purchaser while disconnected, so it is queued as pending
            // rather than sent.
            purchaser.BuyProduct("SALE_STARTER");
            Assert.Single(purchaser.PendingProductsList);
            Assert.Empty(server.RequestsOf(OperationCode.BuyShopEntry));

            // The pending payment goes out as the first BuyShopEntry once the connection returns.
            Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.BuyShopEntry).Count == 1));
            Boot.Steps(5);
            Dictionary<byte, object> request = server.RequestsOf(OperationCode.BuyShopEntry)[0];
            Assert.Equal("TestStore", request[(byte)ParameterCode.STORE_NAME]);
            // It grants the sale's 100 gems, clears the pending queue and is reported once as a
            // sale.
            Assert.Equal(gems + 100, Res(ResType.GEMS));
            Assert.Empty(purchaser.PendingProductsList);
            Assert.Equal(new KeyValuePair<string, bool>("SALE_STARTER", true), Assert.Single(bought));
        }
    }
}
