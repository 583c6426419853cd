/*
 * Exercises chest slots, rewarded ads, gift rewards and boosts by driving the client's own
 * handlers against a StandInServer and then comparing the client's User with the server's
 * World.Profile. Each test boots the client either with Boot.ToMain directly or with Boot.Prepare,
 * an edit to the seeded world, and then Boot.ToMain(server), so the edit is already in place when
 * the client reaches Main. UI components are assembled by hand, and private handlers are reached
 * by reflection. Frames are pumped with Boot.Steps or Boot.Until before anything is asserted.
 * Tests that force an ad outcome with Advertisement.SetResultForTests clear it in a finally block,
 * because that setting is global.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using GameServer;
using TypeDefs.Boosts;
using TypeDefs.Codes;
using TypeDefs.Consumables;
using TypeDefs.General;
using TypeDefs.Resources;
using TypeDefs.Shop;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ChestType = TypeDefs.Consumables.ChestInfo.ChestType;

namespace NordeRen.Tests
{
    /// <summary>
    /// Chest slots, the rewarded ad and boosts. The chest UI comes from prefabs that do not exist here, so the
    /// tests build its components by hand and call the handlers its panels would call.
    /// </summary>
    public class ChestJobsTests
    {
        /// <summary>
        /// Read through NordeRen.Instance on every access rather than cached, so each test sees the
        /// user created by its own boot.
        /// </summary>
        static User User => NordeRen.Instance.User;

        static ChestController Controller()
        {
            // The controller needs a chestsContainer transform, and one frame is stepped
            // afterwards so its start-up code has run before the test uses it.
            ChestController controller = new GameObject("Chests").AddComponent<ChestController>();
            controller.chestsContainer = new GameObject("ChestsContainer").transform;
            Boot.Steps(1);
            return controller;
        }

        static ChestSlotElement Element(ChestSlot slot)
        {
            // Every reference the element touches is filled in, because the prefab that would
            // normally supply them is not available here.
            GameObject go = new GameObject("ChestSlotElement");
            ChestSlotElement element = go.AddComponent<ChestSlotElement>();
            element.chestImage = new GameObject("Image").AddComponent<Image>();
            element.timerLabel = new GameObject("Timer").AddComponent<Text>();
            element.TapToOpenContainer = new GameObject("TapToOpen");
            element.emptyLabel = new GameObject("Empty").AddComponent<Text>();
            element.button = go.AddComponent<Button>();
            element.canCollectAnimator = go.AddComponent<Animator>();
            element.isNewAnimator = new GameObject("New").AddComponent<Animator>();
            // Init binds the element to the given slot; the second argument is always -1 in these
            // tests.
            element.Init(slot, -1);
            return element;
        }

        /// <summary>A button of the chest info panel: the element's handler gets the panel.</summary>
        static void PanelButton(ChestSlotElement element, string handler)
        {
            // A fresh panel is created on each call and handed to the handler as its only
            // argument, just as the panel's own button would pass itself.
            ChestInfoPanel panel = new GameObject("ChestInfoPanel").AddComponent<ChestInfoPanel>();
            Invoke(element, handler, panel);
        }

        static void Invoke(object target, string method, params object[] args)
        {
            // GetMethod with NonPublic | Instance finds only non-public instance methods, so a
            // misspelt name yields null and the call throws. Exceptions raised inside the handler
            // arrive wrapped in TargetInvocationException, which is why
            // Assert.ThrowsAny<Exception> is used to catch them.
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        static void Ready(ChestSlot slot)
        {
            // Both times lie in the past and nothing remains on the timer, so the slot reads as
            // finished and ready to collect.
            slot.startTime = DateTime.UtcNow.AddMinutes(-2);
            slot.endTime = DateTime.UtcNow.AddMinutes(-1);
            slot.remainedTime = 0;
        }

        /// <summary>The element of slot 0 as the controller's own (the controller builds its elements from a prefab).</summary>
        static ChestSlotElement ControlledElement(ChestController controller)
        {
            ChestSlotElement element = Element(User.Inventory.ChestSlots[0]);
            // The private list is swapped for this element so the controller's timer updates reach
            // the element the test holds.
            typeof(ChestController).GetField("_chestSlotElementsList", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(controller, new List<ChestSlotElement> { element });
            return element;
        }

        [Fact]
        public void AStartedChestRunsItsTimerFromTheConfigAndIsCollectedOnlyOnceItRunsOut()
        {
            StandInServer server = Boot.ToMain();
            ChestController controller = Controller();
            ChestSlotElement element = ControlledElement(controller);
            int gold = User.GetResCount(ResType.GOLD);

            // The unlock goes through the info panel, and waiting for remainedTime > 0 means
            // waiting for the server's reply to be applied.
            PanelButton(element, "OnUnlockBtnClick");
            Assert.True(Boot.Until(() => User.Inventory.ChestSlots[0].remainedTime > 0));

            // Exactly one StartOpenChest request was sent, and it named slot 0.
            Assert.Equal(0, Assert.Single(server.RequestsOf(OperationCode.StartOpenChest))[(byte)ParameterCode.SLOT_ID]);
            Assert.Equal(60, User.Inventory.ChestSlots[0].remainedTime);
            // openingPaidChestNum holds 0 here, the index of the slot being opened; once the timer
            // runs out later in this test it turns to -1.
            Assert.Equal(0, controller.openingPaidChestNum);
            Assert.Equal(60, server.World.Profile.Inventory.ChestSlots[0].remainedTime);

            // While the timer runs, the slot's collect handler is answered with an error: nothing is collected.
            Invoke(element, "OnCollectButtonClick");
            Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.GetChestContent).Count == 1));
            // Five extra frames give the error reply time to be handled before the test checks
            // that the slot and the gold are unchanged.
            Boot.Steps(5);
            Assert.False(User.Inventory.ChestSlots[0].free);
            Assert.False(server.World.Profile.Inventory.ChestSlots[0].free);
            Assert.Equal(gold, User.GetResCount(ResType.GOLD));

            // The seeded timer is 60 s: the world's end time is brought to 1 s from now, and that real second passes.
            server.World.Profile.Inventory.ChestSlots[0].endTime = DateTime.UtcNow.AddSeconds(1);
            // Each poll sleeps 20 ms so that real wall-clock time passes, letting the shortened
            // end time actually arrive.
            Assert.True(Boot.Until(() => { Thread.Sleep(20); return controller.openingPaidChestNum == -1; }));
            Assert.Equal(0, server.World.Profile.Inventory.ChestSlots[0].remainedTime);

            element.button.onClick.Invoke();   // the slot now shows "open": a tap collects it
            Assert.True(Boot.Until(() => User.Inventory.ChestSlots[0].free));
            // The count is 2 because the earlier refused collect is included.
            Assert.Equal(2, server.RequestsOf(OperationCode.GetChestContent).Count);
            // The chest's gold is checked as a range from 10 to 20 rather than as one exact
            // amount.
            Assert.InRange(User.GetResCount(ResType.GOLD), gold + 10, gold + 20);
            Assert.True(server.World.Profile.Inventory.ChestSlots[0].free);
        }

        [Fact]
        public void CollectingAReadyChestAddsItsContentAndEmptiesTheSlot()
        {
            StandInServer server = Boot.Prepare();
            // Marking the world's slot as ready before ToMain means the client loads a chest that
            // can be collected at once.
            Ready(server.World.Profile.Inventory.ChestSlots[0]);
            Boot.ToMain(server);
            Controller();
            int gold = User.GetResCount(ResType.GOLD);
            int consumables = User.Inventory.GetConsumable(Seed.CONSUMABLE).amount;
            ChestSlotElement element = Element(User.Inventory.ChestSlots[0]);

            element.button.onClick.Invoke();
            Assert.True(Boot.Until(() => User.Inventory.ChestSlots[0].free));

            Assert.Single(server.RequestsOf(OperationCode.GetChestContent));
            Assert.InRange(User.GetResCount(ResType.GOLD), gold + 10, gold + 20);
            // Along with the gold, the chest adds exactly one of the seeded consumable.
            Assert.Equal(consumables + 1, User.Inventory.GetConsumable(Seed.CONSUMABLE).amount);
            // After the collect, the client's gold and the server's gold must agree.
            Assert.Equal(User.GetResCount(ResType.GOLD), server.World.Profile.Inventory.GetResCount(ResType.GOLD));
            Assert.True(server.World.Profile.Inventory.ChestSlots[0].free);
        }

        [Fact]
        public void SpeedingUpOneChestOpensItAtOnceAndNeedsTheGemsItCosts()
        {
            StandInServer server = Boot.ToMain();
            ChestController controller = Controller();
            ChestSlotElement element = Element(User.Inventory.ChestSlots[0]);
            int gold = User.GetResCount(ResType.GOLD);

            // A locked chest of 60 s at the gold exchange rate of 10 costs 6 gems: with 5 nothing is sent.
            User.PayRes(new Resource(ResType.GEMS, User.GetResCount(ResType.GEMS) - 5));
            Assert.ThrowsAny<Exception>(() => PanelButton(element, "OnSpeedUpBtnClick"));   // the shop it opens has no canvas here
            Boot.Steps(5);
            Assert.Empty(server.RequestsOf(OperationCode.SpeedUpChest));

            // Adding one gem brings the balance to exactly 6, the price, so the second attempt is
            // sent.
            User.Inventory.AddRes(new Resource(ResType.GEMS, 1));
            PanelButton(element, "OnSpeedUpBtnClick");
            Assert.True(Boot.Until(() => User.Inventory.ChestSlots[0].free));

            Dictionary<byte, object> request = Assert.Single(server.RequestsOf(OperationCode.SpeedUpChest));
            // A single-chest speed-up carries no MOD key, whereas the speed-up of all chests sends
            // MOD as true.
            Assert.False(request.ContainsKey((byte)ParameterCode.MOD));
            Assert.Equal(0, request[(byte)ParameterCode.SLOT_ID]);
            Assert.InRange(User.GetResCount(ResType.GOLD), gold + 10, gold + 20);
            // The speed-up both opens the chest and clears the controller's opening index to -1.
            Assert.Equal(-1, controller.openingPaidChestNum);
            Assert.True(server.World.Profile.Inventory.ChestSlots[0].free);
            Assert.Equal(144, User.GetResCount(ResType.GEMS));   // the stand-in took the 6 gems of its 150
        }

        [Fact]
        public void SpeedingUpAllChestsMakesEveryChestReady()
        {
            StandInServer server = Boot.Prepare();
            List<ChestSlot> slots = server.World.Profile.Inventory.ChestSlots;
            // Slot 0 keeps its seeded chest; every later slot is replaced with type B on odd
            // indexes and type A on even ones.
            for (int i = 1; i < slots.Count; i++) slots[i] = new ChestSlot(i, i % 2 == 1 ? ChestType.B : ChestType.A);
            Boot.ToMain(server);
            SpeedUpAllChestsBTN button = new GameObject("SpeedUpAll").AddComponent<SpeedUpAllChestsBTN>();
            button.costStr = new GameObject("Cost").AddComponent<Text>();
            Boot.Steps(1);

            // The cost the client shows: each locked chest's timer (60, 300, 60, 300 s) at a rate of 1.
            Assert.True(button.gameObject.activeSelf);
            // The button's label shows the total cost as plain text.
            Assert.Equal("720", button.costStr.text);

            Invoke(button, "SpeedUpChest");
            // On the client, a sped-up slot reads as a negative remainedTime, while the server's
            // slots are checked afterwards for exactly 0 with a start time set.
            Assert.True(Boot.Until(() => User.Inventory.ChestSlots.TrueForAll(s => s.remainedTime < 0)));

            Assert.Equal(true, Assert.Single(server.RequestsOf(OperationCode.SpeedUpChest))[(byte)ParameterCode.MOD]);
            // The button deactivates itself once the speed-up has been applied.
            Assert.False(button.gameObject.activeSelf);
            Assert.True(slots.TrueForAll(s => s.remainedTime == 0 && s.startTime != default(DateTime)));
        }

        [Fact]
        public void AFinishedAdEndsTheChestTimer()
        {
            StandInServer server = Boot.ToMain();
            ChestController controller = Controller();
            // The chest is started through the server operations directly, with no UI, and the
            // test waits until the controller tracks slot 0 as opening.
            VServer.Instance.OPS.StartOpenChest(0, (response, error) => { });
            Assert.True(Boot.Until(() => controller.openingPaidChestNum == 0));
            try
            {
                // Forcing a Finished result makes the ad count as fully watched without any real
                // playback.
                Advertisement.SetResultForTests(ShowResult.Finished);
                Assert.True(NordeRen.Instance.VAds.AdIsReady());

                // The ad is tied to the chest speed-up reward and to slot 0.
                NordeRen.Instance.VAds.OnAdClick(new WatchedAdInfo(AdRewardType.CHEST_SPEED_UP, 0));
                Assert.True(Boot.Until(() => controller.openingPaidChestNum == -1));
            }
            finally
            {
                Advertisement.SetResultForTests(null);
            }

            Dictionary<byte, object> request = Assert.Single(server.RequestsOf(OperationCode.AdView));
            // The reward type travels under the RES_AMOUNT key of the AdView request.
            Assert.Equal(AdRewardType.CHEST_SPEED_UP, request[(byte)ParameterCode.RES_AMOUNT]);
            Assert.Equal(0, request[(byte)ParameterCode.SLOT_ID]);
            Assert.Equal(1, User.Profile.Ad.todayViews);
            Assert.Equal(1, server.World.Profile.Ad.todayViews);
            ChestSlot slot = User.Inventory.ChestSlots[0];
            // The ad only ends the timer: the slot still holds its chest, which has not been
            // collected.
            Assert.True(slot.remainedTime <= 0 && slot.startTime != default(DateTime) && !slot.free);
        }

        [Fact]
        public void AdsClaimOnlyFinishedViewsUnderTheDailyCapAndRetryAnUnclaimedOne()
        {
            StandInServer server = Boot.ToMain();
            VAds ads = NordeRen.Instance.VAds;
            try
            {
                Advertisement.SetResultForTests(ShowResult.Skipped);
                ads.OnAdClick(new WatchedAdInfo(AdRewardType.CHEST_SPEED_UP, 0));
                Advertisement.SetResultForTests(ShowResult.Failed);
                ads.OnAdClick(new WatchedAdInfo(AdRewardType.CHEST_SPEED_UP, 0));
                // Neither a skipped nor a failed view is claimable, so even an explicit check for
                // unclaimed ads sends nothing.
                ads.CheckUnclaimedAd();
                Boot.Steps(5);
                Assert.Empty(server.RequestsOf(OperationCode.AdView));

                // The claim fails: the view stays unclaimed until the Main scene loads again after a reconnect.
                Func<Dictionary<byte, object>, Dictionary<byte, object>> claim = server.Handlers[OperationCode.AdView];
                server.Handlers[OperationCode.AdView] = request => StandInServer.Error("Try later.");
                Advertisement.SetResultForTests(ShowResult.Finished);
                ads.OnAdClick(new WatchedAdInfo(AdRewardType.CHEST_SPEED_UP, 0));
                Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.AdView).Count == 1));
                Boot.Steps(5);
                // A refused claim leaves the daily view count unchanged on the client.
                Assert.Equal(0, User.Profile.Ad.todayViews);

                server.Handlers[OperationCode.AdView] = claim;
                // Dropping the connection sends the client through the Reloading scene and back to
                // Main, where the pending view is claimed with the restored handler.
                server.DropConnection();
                Assert.True(Boot.Until(() => SceneManager.GetActiveScene().name == "Reloading"));
                Assert.True(Boot.Until(() => SceneManager.GetActiveScene().name == "Main" && User.Profile.Ad.todayViews == 1));
                Boot.Steps(20);
                // The two requests are the refused claim and the retry; only the retry is counted
                // on the server.
                Assert.Equal(2, server.RequestsOf(OperationCode.AdView).Count);
                Assert.Equal(1, server.World.Profile.Ad.todayViews);

                // The daily cap: no ad is offered once today's views reach it.
                Assert.True(ads.AdIsReady());
                // Setting today's views to the configured daily cap is enough to make AdIsReady
                // return false.
                User.Profile.Ad.todayViews = VConfigs.Instance.GetSettings().adSettings.maxViewsPerDay;
                Assert.False(ads.AdIsReady());
            }
            finally
            {
                Advertisement.SetResultForTests(null);
            }
        }

        [Fact]
        public void AnEmptySlotOrAReplyWithoutContentChangesNothing()
        {
            StandInServer server = Boot.Prepare();
            Ready(server.World.Profile.Inventory.ChestSlots[0]);
            Boot.ToMain(server);
            int gold = User.GetResCount(ResType.GOLD);

            // Slot 1 holds no chest, so tapping its element sends no request at all.
            Element(User.Inventory.ChestSlots[1]).button.onClick.Invoke();
            Boot.Steps(5);
            Assert.Empty(server.RequestsOf(OperationCode.GetChestContent));

            // The reply reports success but carries no chest content, so the slot stays occupied
            // and the gold is unchanged.
            server.Handlers[OperationCode.GetChestContent] = request => new Dictionary<byte, object> { { (byte)ResponseParameterCode.BoolData, true } };
            Element(User.Inventory.ChestSlots[0]).button.onClick.Invoke();
            Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.GetChestContent).Count == 1));
            Boot.Steps(5);
            Assert.False(User.Inventory.ChestSlots[0].free);
            Assert.Equal(gold, User.GetResCount(ResType.GOLD));
        }

        [Fact]
        public void ARewardWaitsWhileItsChestIsShown()
        {
            StandInServer server = Boot.ToMain();
            int gold = User.GetResCount(ResType.GOLD);
            ChestContent chest = new ChestContent { type = ChestType.A };
            chest.reward.ress.Add(new Resource(ResType.GOLD, 7));
            Reward reward = new Reward();
            reward.ress.Add(new Resource(ResType.GOLD, 100));
            // The gift reply carries a chest whose reward is 7 gold together with a separate
            // reward of 100 gold.
            server.Handlers[OperationCode.ClaimUserGift] = request => new Dictionary<byte, object>
            {
                { (byte)ParameterCode.CHEST_LIST, new ChestContentCollection(new List<ChestContent> { chest }).ToByteArray() },
                { (byte)ParameterCode.REWARD, reward.ToByteArray() },
            };

            User.ClaimUserGift(1);
            Assert.True(Boot.Until(() => User.DelayedReward != null));

            // The chest's 7 gold is applied at once, while the 100 gold is held back as
            // DelayedReward instead of being added.
            Assert.Equal(gold + 7, User.GetResCount(ResType.GOLD));
            Assert.Equal(100, User.DelayedReward.ress[0].count);
        }

        [Fact]
        public void ARewardWithoutACharacterListStillGivesItsConsumables()
        {
            StandInServer server = Boot.ToMain();
            int heals = User.Inventory.GetConsumable(Seed.CONSUMABLE).amount;
            // With the character list null, the reward's consumables must still be added.
            Reward reward = new Reward { characters = null };
            reward.consums.Add(new StringINTPair(Seed.CONSUMABLE, 2));
            server.Handlers[OperationCode.ClaimUserGift] = request => new Dictionary<byte, object> { { (byte)ParameterCode.REWARD, reward.ToByteArray() } };

            User.ClaimUserGift(1);
            Assert.True(Boot.Until(() => User.Inventory.GetConsumable(Seed.CONSUMABLE).amount == heals + 2));
        }

        [Fact]
        public void BoostsAndVipStatusAreReadUntilTheBoostIsCalledOff()
        {
            StandInServer server = Boot.Prepare();
            UserProfile profile = server.World.Profile;
            // Both boosts are seeded before boot, so the client reads them while it loads the
            // profile.
            profile.Boosts.boosts.Add(new BoostInfo { ID = BoostID.CHEST_TIME, boostCoef = 0.5f });
            profile.Boosts.boosts.Add(new BoostInfo { ID = BoostID.CRAFT_MACHINE_COST, boostCoef = 0.8f });
            profile.Subscription = ShopEntry.SubscriptionType.MONTH;
            Boot.ToMain(server);

            Assert.Equal(0.5f, User.GetBoost(BoostID.CHEST_TIME).boostCoef);
            // GetCraftBoostCoeff returns the seeded coefficient of the craft boost.
            Assert.Equal(0.8f, User.GetCraftBoostCoeff());
            Assert.True(User.HasSubscription());

            server.EndBoost(BoostID.CRAFT_MACHINE_COST);
            // Ending the craft boost on the server brings the client's coefficient back to 1,
            // while the chest-time boost stays in place.
            Assert.True(Boot.Until(() => User.GetCraftBoostCoeff() == 1f));
            Assert.NotNull(User.GetBoost(BoostID.CHEST_TIME));
        }
    }
}
