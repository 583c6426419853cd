/*
 * Covers the missions chest, achievements, news and gifts, and profile migration, each against the
 * StandInServer from Boot.ToMain. Facts wait with Boot.Until on callback results or state, then
 * check both the client's User and the server's world and recorded requests. Where a screen's
 * prefab is missing, the fact wires the needed parts by hand, and Boot.Logged captures log text
 * for UI actions that cannot show anything here. Res reads client inventory counts, Call invokes
 * private instance methods by name, and Part puts a component on a fresh GameObject.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GameServer;
using TypeDefs.Activities.Achievs;
using TypeDefs.Codes;
using TypeDefs.General;
using TypeDefs.News;
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace NordeRen.Tests
{
    /// <summary>Missions and their chest, achievements, news and gifts, profile migration.</summary>
    public class MissionJobsTests
    {
        /// <summary>
        /// Non-public instance members only, so Call cannot reach static private methods.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        static int Res(ResType type)
        {
            return NordeRen.Instance.User.Inventory.GetResCount(type);
        }

        static object Call(object target, string method, params object[] args)
        {
            // GetMethod returns null when no such method exists, which fails here as a
            // NullReferenceException, and it throws AmbiguousMatchException for overloaded names.
            return target.GetType().GetMethod(method, Private).Invoke(target, args);
        }

        static T Part<T>(string name) where T : Component
        {
            return new GameObject(name).AddComponent<T>();
        }

        /// <summary>The missions panel's chest part (its prefab does not exist here), inactive as before it opens.</summary>
        static MissionsPanel ChestPanel()
        {
            // Inactive before AddComponent, so the panel's Awake and OnEnable wait until its
            // fields are set.
            GameObject go = new GameObject("MissionsPanel");
            go.SetActive(false);
            MissionsPanel panel = go.AddComponent<MissionsPanel>();
            panel.chestCollectButton = new GameObject("Collect").AddComponent<Button>();
            panel.chestProgressContainer = new GameObject("Progress");
            panel.chestProgressCellContainer = new GameObject("Cells").transform;
            GameObject cell = new GameObject("Cell");
            panel.progressCellPrefab = cell.AddComponent<QuestProgressRectView>();
            panel.progressCellPrefab.bcgrImage = cell.AddComponent<Image>();
            // Unity allows one Graphic per GameObject, so the border uses the same Image as the
            // background.
            panel.progressCellPrefab.borderImage = panel.progressCellPrefab.bcgrImage;
            return panel;
        }

        [Fact]
        public void ClaimedMissionsFillTheChestCounterAndTheChestIsCollected()
        {
            StandInServer server = Boot.ToMain();
            User user = NordeRen.Instance.User;
            int gold = Res(ResType.GOLD);
            List<string> claimed = new List<string>();

            // Claims missions 1 to 3 at level 1, waiting for each callback before the next claim.
            for (int i = 1; i <= 3; i++)
            {
                user.GetMissionReward("MISSION_" + i, 1, (uid, level) => claimed.Add(uid));
                Assert.True(Boot.Until(() => claimed.Count == i));
            }

            Assert.Equal(new[] { "MISSION_1", "MISSION_2", "MISSION_3" }, claimed);
            // Rewards of 10, 20 and 30 add 60 gold. Only MISSION_4 stays active, and the chest
            // counter reaches 3.
            Assert.Equal(gold + 10 + 20 + 30, Res(ResType.GOLD));
            Assert.Equal("MISSION_4", Assert.Single(user.Profile.ActiveMissions).uid);
            Assert.Equal(3, user.Profile.Stats.missionsChestCounter);

            bool chestEvent = false;
            user.missionsChestCollectedEvent += () => chestEvent = true;
            // The chest click is the fourth GetMissionReward, sent with MISSION_CHEST as SKIN_ID.
            // It resets the counter on both sides and adds 10 more gold, 70 in all.
            Call(ChestPanel(), "OnChestCollectClick");
            Assert.True(Boot.Until(() => chestEvent));

            Assert.Equal(Seed.MISSION_CHEST, server.RequestsOf(OperationCode.GetMissionReward)[3][(byte)ParameterCode.SKIN_ID]);
            Assert.Equal(0, user.Profile.Stats.missionsChestCounter);
            Assert.Equal(0, server.World.Profile.Stats.missionsChestCounter);
            Assert.Equal(gold + 60 + 10, Res(ResType.GOLD));
        }

        [Fact]
        public void AChestClaimedBeforeTheCounterIsReachedGivesNothing()
        {
            StandInServer server = Boot.ToMain();
            User user = NordeRen.Instance.User;
            int gold = Res(ResType.GOLD);
            bool chestEvent = false;
            user.missionsChestCollectedEvent += () => chestEvent = true;

            MissionsPanel panel = ChestPanel();
            // With the counter at 0 the request is still sent, but no event fires, the button
            // stays interactable and gold is unchanged.
            Call(panel, "OnChestCollectClick");
            Boot.Steps(5);

            Assert.Single(server.RequestsOf(OperationCode.GetMissionReward));
            Assert.False(chestEvent);
            Assert.True(panel.chestCollectButton.interactable);
            Assert.Equal(0, user.Profile.Stats.missionsChestCounter);
            Assert.Equal(gold, Res(ResType.GOLD));
        }

        [Fact]
        public void ATaskCompletedInCombatPopsUpBackOnMain()
        {
            StandInServer server = Boot.ToMain();

            // Outside combat the event is dropped.
            string onMain = Boot.Logged(() =>
            {
                server.CompleteMission("MISSION_4");
                Boot.Steps(2);
            });
            Assert.DoesNotContain("MissionUpdatePopUp", onMain);

            // In combat it is kept, and its popup asked for when Main loads again (no battle runs here, so at once).
            string afterCombat = Boot.Logged(() =>
            {
                // In the combat scene the completion is kept. The fact only waits for Main, since
                // the client returns there by itself, and the popup is logged after that.
                SceneManager.LoadScene(Constants.Scenes.COMBAT);
                Assert.True(Boot.Until(() => SceneManager.GetActiveScene().name == Constants.Scenes.COMBAT));
                server.CompleteMission("MISSION_4");
                Assert.True(Boot.Until(() => SceneManager.GetActiveScene().name == Constants.Scenes.MAIN));
                Boot.Steps(2);
            });
            Assert.Contains("MissionUpdatePopUp", afterCombat);
            Assert.True(server.World.Profile.ActiveMissions.Find(t => t.uid == "MISSION_4").done);
        }

        [Fact]
        public void AnAchievementRewardIsAddedAndTheAchievementComesBack()
        {
            StandInServer server = Boot.ToMain();
            int gems = Res(ResType.GEMS);
            Achievement got = null;

            NordeRen.Instance.User.GetAchievementReward(Seed.ACHIEVEMENT, a => got = a);
            Assert.True(Boot.Until(() => got != null));

            // The achievement uid travels as SKIN_ID. The reply marks one consumed level and adds
            // 5 gems.
            Assert.Equal(Seed.ACHIEVEMENT, server.RequestsOf(OperationCode.GetAchievementReward)[0][(byte)ParameterCode.SKIN_ID]);
            Assert.Equal(1, got.consumedReward);
            Assert.Equal(gems + 5, Res(ResType.GEMS));
        }

        [Fact]
        public void UnclaimedAchievementsShowTheBadgeAndTheProfileListsCollectedOnes()
        {
            StandInServer server = Boot.ToMain();
            Achievement achievement = server.World.Achievements.Get(Seed.ACHIEVEMENT);
            // Level 2 with nothing consumed leaves a reward unclaimed, which turns on the missions
            // button's badge.
            achievement.level = 2;

            GameObject menu = new GameObject("BottomMenu");
            menu.SetActive(false);
            BottomMenuPanel bottom = menu.AddComponent<BottomMenuPanel>();
            bottom.craftButton = new GameObject().AddComponent<Button>();
            bottom.missionsButton = new GameObject().AddComponent<Button>();
            bottom.collectionButton = new GameObject().AddComponent<Button>();
            bottom.friendsButton = new GameObject().AddComponent<Button>();
            bottom.fightButton = new GameObject().AddComponent<Button>();
            Animator badge = bottom.missionsButton.gameObject.AddComponent<Animator>();
            // Disabled first, so its being enabled shows that Init set it.
            badge.enabled = false;
            bottom.Init();
            Assert.True(Boot.Until(() => badge.enabled));

            // The profile's achievement list, for the player (one collected level) and for someone unknown.
            achievement.consumedReward = 1;
            foreach (long userID in new[] { Seed.PLAYER_ID, 999L })
            {
                GameObject go = new GameObject("PlayerProfile");
                go.SetActive(false);
                PlayerProfilePanel profile = go.AddComponent<PlayerProfilePanel>();
                profile.achievesLoader = new GameObject();
                profile.noAchievesContainer = new GameObject();
                profile.noAchievesContainer.SetActive(false);
                profile.achievesContainer = new GameObject().transform;
                profile.achievesScrollRect = new GameObject().AddComponent<ScrollRect>();
                profile.achievesScrollRect.gameObject.AddComponent<LayoutElement>();
                GameObject view = new GameObject("AchieveView");
                profile.achieveViewPrefab = view.AddComponent<AchieveView>();
                profile.achieveViewPrefab.backImage = view.AddComponent<Image>();
                profile.achieveViewPrefab.achieveImage = profile.achieveViewPrefab.backImage;
                profile.achieveViewPrefab.achieveLevel = view.AddComponent<Text>();
                // The profile's user is set through the private _userID field before the list
                // loads.
                typeof(PlayerProfilePanel).GetField("_userID", Private).SetValue(profile, userID);

                Call(profile, "InitAchievesList");
                Assert.True(Boot.Until(() => !profile.achievesLoader.activeSelf));

                bool mine = userID == Seed.PLAYER_ID;
                // The player's profile lists its one collected level. User 999 gets none and shows
                // the empty container, and each profile sends its own GetUserAchievements.
                Assert.Equal(mine ? 1 : 0, profile.achievesContainer.childCount);
                Assert.Equal(!mine, profile.noAchievesContainer.activeSelf);
            }
            Assert.Equal(2, server.RequestsOf(OperationCode.GetUserAchievements).Count);
        }

        [Fact]
        public void NewsAndGiftsAreListedReadAndClaimed()
        {
            StandInServer server = Boot.ToMain();
            NewsCollection news = null;
            UserGiftCollection gifts = null;
            int gems = Res(ResType.GEMS);
            int gold = Res(ResType.GOLD);

            NordeRen.Instance.GetAllNews(c => news = c);
            NordeRen.Instance.GetAllUserGifts(c => gifts = c);
            Assert.True(Boot.Until(() => news != null && gifts != null));
            News entry = Assert.Single(news.newsCollection);
            Assert.True(entry.isNew);
            Assert.Equal(Seed.CLAN_INVITE, Assert.Single(news.clanInvites).baseData.uid);
            UserGift gift = Assert.Single(gifts.collection);

            NordeRen.Instance.ReadNews(entry.ID);
            // The news row as its prefab wires it (with its rewards view); Collect claims, opens the page link and removes the row.
            NewsEntryView row = new GameObject("NewsEntry").AddComponent<NewsEntryView>();
            row.mainPartButton = Part<Button>("Main");
            row.closeButton = Part<Button>("Close");
            row.button1 = Part<Button>("Collect");
            row.button1Label = Part<Text>("CollectLabel");
            row.dateLabel = Part<Text>("Date");
            row.shortDescrTitleLabel = Part<Text>("Title");
            row.shortDescr1Label = Part<Text>("Short");
            row.rewardsParentContainer = new GameObject("Rewards").transform;
            RewardsView rewards = Part<RewardsView>("RewardsView");
            rewards.allOtherContainer = new GameObject("Other").transform;
            rewards.resourcesContainer = new GameObject("Ress").transform;
            rewards.chestsContainer = new GameObject("Chests").transform;
            rewards.resViewPrefab = Part<ResRect2>("Res");
            rewards.resViewPrefab.bcgrImage = rewards.resViewPrefab.borderImage = rewards.resViewPrefab.resImage = Part<Image>("Back");
            rewards.resViewPrefab.bcgrSpritesArray = rewards.resViewPrefab.borderSpritesArray = new Sprite[3];
            rewards.resViewPrefab.numLabel = Part<Text>("Count");
            row.rewardsPrefab = rewards.gameObject;
            bool removed = false;
            // The removal callback records the isNews flag it gets.
            row.Init(entry, 400, null, (view, isNews) => removed = isNews, null);
            // Collect claims the news reward (5 gems), opens its link, removes the row and
            // destroys it. Unity's == then reports the destroyed row as null.
            string log = Boot.Logged(row.button1.onClick.Invoke);
            // The gift claim adds 50 gold and empties the server's gifts.
            NordeRen.Instance.User.ClaimUserGift(gift.ID);
            Assert.True(Boot.Until(() => Res(ResType.GOLD) == gold + 50));

            Assert.Contains("[InAppBrowser] https://example.com/news", log);
            Assert.True(removed);
            Assert.True(row == null);
            Assert.Equal(gems + 5, Res(ResType.GEMS));
            Assert.False(server.World.News.newsCollection[0].isNew);
            Assert.Null(server.World.News.newsCollection[0].reward);
            Assert.Empty(server.World.Gifts.collection);
        }

        [Fact]
        public void RepliesWithoutTheirPayloadGiveTheCallbacksNull()
        {
            StandInServer server = Boot.ToMain();
            // Handlers answering null make replies without a payload; both callbacks then get
            // null, as does the lookup of unknown user 999.
            server.Handlers[OperationCode.GetAllNews] = request => null;
            server.Handlers[OperationCode.GetAllUserGifts] = request => null;
            List<string> nulls = new List<string>();

            NordeRen.Instance.GetAllNews(c => { if (c == null) nulls.Add("news"); });
            NordeRen.Instance.GetAllUserGifts(c => { if (c == null) nulls.Add("gifts"); });
            NordeRen.Instance.GetUserInfo(999, info => { if (info == null) nulls.Add("unknown player"); });
            Assert.True(Boot.Until(() => nulls.Count == 3));

            MigrateUserInfo me = null;
            NordeRen.Instance.GetUserInfo(Seed.PLAYER_ID, info => me = info);
            Assert.True(Boot.Until(() => me != null));
            Assert.Equal(Seed.PLAYER_NAME, me.name);
        }

        [Fact]
        public void AFacebookLoginWithASecondProfileMigratesToItAndLogsInWithIt()
        {
            Boot.WithFacebookAccount(Seed.FB_ACCOUNT, () =>
            {
                StandInServer server = Boot.ToMain();
                // The start made and initialised the Facebook component; signing in is FBButton's StartUp.
                SocialManager social = SocialManager.Instance;
                // StartUp signs in, as FBButton does, with the account Boot.WithFacebookAccount
                // provides.
                social.StartUp(null);
                Assert.True(social.IsLoggedIn);

                string log = Boot.Logged(() =>
                {
                    // Loading Main sends SetFacebookID for the account. The second profile behind
                    // it makes the client show the migration panel.
                    NordeRen.Instance.LoadMainScene(0);
                    Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.SetFacebookID).Count == 1));
                    Boot.Steps(2);
                });
                Assert.Equal(Seed.FB_ACCOUNT, server.RequestsOf(OperationCode.SetFacebookID)[0][(byte)ParameterCode.FB_USER_ID]);
                Assert.Contains("ShowMigrationPanel", log);

                // The panel's click on the Facebook profile.
                int logins = server.RequestsOf(OperationCode.Login).Count;
                // Picks the Facebook profile, passing the current player's profile as the one
                // being left.
                Call(NordeRen.Instance, "OnClickMigrationProfile", new MigrateUserInfo { ID = Seed.FB_PROFILE_ID }, new MigrateUserInfo { ID = Seed.PLAYER_ID });
                Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.Login).Count > logins));
                Assert.True(Boot.Until(() => SceneManager.GetActiveScene().name == Constants.Scenes.MAIN && NordeRen.Instance.User != null));

                Dictionary<byte, object> migrate = Assert.Single(server.RequestsOf(OperationCode.MigrateProfile));
                // Compared through Convert.ToInt64, so the checks hold whatever integer type the
                // parameter is boxed as.
                Assert.Equal(Seed.PLAYER_ID, Convert.ToInt64(migrate[(byte)ParameterCode.OLD_USER_ID]));
                Assert.Equal(Seed.FB_PROFILE_ID, Convert.ToInt64(server.RequestsOf(OperationCode.Login)[logins][(byte)ParameterCode.USER_ID]));
                Assert.Equal(Seed.FB_PROFILE_ID, NordeRen.Instance.User.Profile.ID);
                // VConfigs keeps the user id as int.
                Assert.Equal((int)Seed.FB_PROFILE_ID, VConfigs.Instance.UserID);
            });
        }

        [Fact]
        public void MigrationInfoWithOneProfileShowsNothing()
        {
            StandInServer server = Boot.ToMain();
            // A reply listing only the current profile.
            server.Handlers[OperationCode.SetFacebookID] = request =>
            {
                MigrateInfo info = new MigrateInfo();
                info.profiles.Add(new MigrateUserInfo(server.World.Profile, null));
                return new Dictionary<byte, object> { { (byte)ParameterCode.MIGRATION_INFO, info.ToByteArray() } };
            };

            string log = Boot.Logged(() =>
            {
                NordeRen.Instance.SetFacebookID(Seed.FB_ACCOUNT, "token");
                Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.SetFacebookID).Count == 1));
                Boot.Steps(5);
            });

            // One profile means no panel, no MigrateProfile request and an unchanged user id.
            Assert.DoesNotContain("ShowMigrationPanel", log);
            Assert.Empty(server.RequestsOf(OperationCode.MigrateProfile));
            Assert.Equal(Seed.PLAYER_ID, NordeRen.Instance.User.Profile.ID);
        }
    }
}
