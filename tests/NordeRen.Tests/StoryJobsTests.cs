using System;
using System.Collections.Generic;
using System.Reflection;
using GameServer;
using TypeDefs.Challenge;
using TypeDefs.Codes;
using TypeDefs.Resources;
using TypeDefs.Stories;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace NordeRen.Tests
{
    /// <summary>Stories and quests, challenges and their ratings, leagues.</summary>
    public class StoryJobsTests
    {
        /// <summary>
        /// A panel the way its prefab would give it: every unset public object field gets a child object
        /// carrying that component (the project's own components wired the same way, two levels down).
        /// The root stays inactive until the wiring is done, so OnEnable sees a whole panel.
        /// </summary>
        static T Panel<T>(Action<T> prefab = null) where T : MonoBehaviour
        {
            GameObject root = new GameObject(typeof(T).Name);
            // Inactive while being built, so OnEnable first runs on the wired panel.
            root.SetActive(false);
            T panel = root.AddComponent<T>();
            Wire(panel, 3);
            // The prefab callback runs after wiring, to set what a prefab would, and before
            // activation.
            prefab?.Invoke(panel);
            root.SetActive(true);
            return panel;
        }

        internal static void Wire(Component owner, int depth)
        {
            foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type type = field.FieldType;
                // Skips fields already set and fields that are neither a GameObject nor a
                // component.
                if (field.GetValue(owner) != null || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))) continue;
                GameObject child = new GameObject(field.Name);
                // Each field gets its own child named after the field, with local position kept.
                child.transform.SetParent(owner.transform, false);
                if (type == typeof(GameObject)) { field.SetValue(owner, child); continue; }
                // Every GameObject already has a Transform, so the child's own is used instead of
                // adding one.
                if (type == typeof(Transform)) { field.SetValue(owner, child.transform); continue; }
                Component component = child.AddComponent(type);
                // Buttons get the project's animation and click-sound components as they would on
                // a prefab.
                if (type == typeof(Button)) { child.AddComponent<ButtonAnimation>(); child.AddComponent<ButtonClickSound>(); }
                // Recurses only into the project's own components; with depth 3 the panel, its
                // components and theirs are wired, and depth 1 stops.
                if (depth > 1 && type.Namespace == typeof(NordeRen).Namespace) Wire(component, depth - 1);
                field.SetValue(owner, component);
            }
        }

        /// <summary>
        /// The story search panel's Battle button for a quest. Its Init (which keeps the quest and adds the
        /// button's handler) also builds the team views and the consumables part from prefabs, so the test
        /// keeps the quest and runs the handler itself.
        /// </summary>
        static void PressBattle(StoryQuestInfo quest)
        {
            StorySearchEnemyPanel panel = Panel<StorySearchEnemyPanel>();
            // Puts the quest where Init would have kept it.
            typeof(StorySearchEnemyPanel).GetField("_storyQuestInfo", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(panel, quest);
            typeof(StorySearchEnemyPanel).GetMethod("OnBattleButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, null);
            // The wait button shows while the start request is pending.
            Assert.True(panel.waitButton.gameObject.activeSelf);
        }

        static StandInServer ToMainAtLeague(int league, Action<World> world = null)
        {
            StandInServer server = Boot.Prepare();
            server.World.Profile.LeagueUID = league;
            // Runs before the boot, so the login reads the seeded league and progress.
            world?.Invoke(server.World);
            return Boot.ToMain(server);
        }

        /// <summary>
        /// The prefab's starting state: lock and no-story parts hidden, so the asserts see what the
        /// view itself turns on.
        /// </summary>
        static void StoryPrefab(FightTypeStoryView v) { v.lockPart.SetActive(false); v.noStoryLabel.SetActive(false); }

        static void ChallengePrefab(FightTypeChallengeView v) { v.lockedChallengeContainer.SetActive(false); v.noChallengeLabel.SetActive(false); }

        static User User => NordeRen.Instance.User;

        [Fact]
        public void StoryTileLoadsTheActiveStoryAndIsLockedBelowTheUnlockLeague()
        {
            StandInServer server = ToMainAtLeague(1);
            Assert.Equal(Seed.QUESTS.Length, VConfigs.Instance.ActiveStoryInfo.easy.Count);
            // Clears the cached story so the next tile must request it.
            VConfigs.Instance.ResetStoryChallengeInfo();
            int asked = server.RequestsOf(OperationCode.GetActiveStory).Count;

            FightTypeStoryView locked = Panel<FightTypeStoryView>(StoryPrefab);
            Boot.Steps(3);

            Assert.Equal(asked + 1, server.RequestsOf(OperationCode.GetActiveStory).Count);
            Assert.Equal(Seed.STORY, VConfigs.Instance.ActiveStoryInfo.UID);
            // League 1 is below the story unlock league, so the tile is locked, its button
            // disabled and no timer shown.
            Assert.True(locked.lockPart.activeSelf);
            Assert.False(locked.button.enabled);
            Assert.False(locked.timerContainer.activeSelf);

            // Raising the league to exactly the unlock league opens the tile.
            User.Profile.LeagueUID = VConfigs.Instance.GetSettings().storyUnlockLeague;
            FightTypeStoryView open = Panel<FightTypeStoryView>(StoryPrefab);
            Boot.Steps(3);

            Assert.Equal(asked + 1, server.RequestsOf(OperationCode.GetActiveStory).Count);   // the loaded story is used
            Assert.False(open.lockPart.activeSelf);
            Assert.True(open.button.enabled);
            Assert.False(string.IsNullOrEmpty(open.timerLabel.text));

            // A tile hidden while its request is pending and shown again once the story is cached drops its loader.
            VConfigs.Instance.ResetStoryChallengeInfo();
            FightTypeStoryView hidden = Panel<FightTypeStoryView>(StoryPrefab);
            // Hidden before the request is answered.
            hidden.gameObject.SetActive(false);
            Assert.True(Boot.Until(() => VConfigs.Instance.ActiveStoryInfo != null));
            hidden.gameObject.SetActive(true);
            // Shown again once the story is cached, the tile drops its loader and enables its
            // button.
            Assert.False(hidden.loaderPart.activeSelf);
            Assert.True(hidden.button.enabled);
        }

        [Fact]
        public void StartStoryPushesTheQuestsMatchIntoStoryCombat()
        {
            StandInServer server = ToMainAtLeague(2);
            // The first quest of difficulty 0.
            StoryQuestInfo quest = VConfigs.Instance.GetQuestListByDifficulty(0)[0];
            PressBattle(quest);
            Assert.True(Boot.Until(() => SceneManager.GetActiveScene().name == "Combat"));

            Assert.Single(server.RequestsOf(OperationCode.StartStoryQuest));
            // The server has the quest among those started.
            Assert.Contains(quest.uid, server.World.StartedQuests);
            Assert.True(NordeRen.Instance.MM.storyCombat);
            Assert.Equal(quest.arenaProps.environment, NordeRen.Instance.MM.ArenaProps.environment);
            Assert.Equal(quest.arenaProps.combatType, NordeRen.Instance.MM.MatchInfo.combatType);
            // The match is already set, so finishing loading does not send the client back to
            // Main.
            Boot.Steps(10);   // the battle is there: loading completes without sending the client back to Main
            Assert.Equal("Combat", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ClaimQuestRewardAddsGoldAndGemsOnceAndClearsTheMark()
        {
            // One quest done and its reward unclaimed.
            StandInServer server = ToMainAtLeague(2, w => { w.Profile.StoryProgress.questIndex = 1; w.Profile.StoryProgress.unclaimedQuestReward = true; });
            int gold = User.Inventory.GetResCount(ResType.GOLD), gems = User.Inventory.GetResCount(ResType.GEMS);
            List<bool> results = new List<bool>();

            User.ClaimQuestReward(results.Add);
            Assert.True(Boot.Until(() => results.Count == 1));

            Assert.True(results[0]);
            Assert.Equal(gold + 50, User.Inventory.GetResCount(ResType.GOLD));
            Assert.Equal(gems + 5, User.Inventory.GetResCount(ResType.GEMS));
            Assert.False(User.Profile.StoryProgress.unclaimedQuestReward);
            Assert.False(server.World.Profile.StoryProgress.unclaimedQuestReward);

            // Nothing left to claim: the reply has no REWARD, and nothing is added.
            User.Profile.StoryProgress.unclaimedQuestReward = true;
            User.ClaimQuestReward(results.Add);
            Assert.True(Boot.Until(() => results.Count == 2));

            Assert.False(results[1]);
            Assert.Equal(gold + 50, User.Inventory.GetResCount(ResType.GOLD));
            // A failed claim leaves the local mark as it was.
            Assert.True(User.Profile.StoryProgress.unclaimedQuestReward);

            // The story panel's collect button is blocked while its claim waits, and usable again after a failed one.
            ActiveStoryPanel panel = Panel<ActiveStoryPanel>(p => p.collectRewardButton.gameObject.AddComponent<CanvasGroup>());
            CanvasGroup collect = panel.collectRewardButton.GetComponent<CanvasGroup>();
            typeof(ActiveStoryPanel).GetMethod("OnCollectRewardClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, null);
            // Blocked at once, before the reply arrives.
            Assert.False(collect.blocksRaycasts);
            // The third ClaimQuestReward request, after the two above.
            Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.ClaimQuestReward).Count == 3));
            Boot.Steps(3);
            // The reply again has no reward, and the button takes clicks again.
            Assert.True(collect.blocksRaycasts);
        }

        [Fact]
        public void StoryChestReplacesTheProgressAndAddsTheChestContent()
        {
            // Every quest done, so the chest is due.
            StandInServer server = ToMainAtLeague(2, w => w.Profile.StoryProgress.questIndex = Seed.QUESTS.Length);
            int gold = User.Inventory.GetResCount(ResType.GOLD);
            List<bool> results = new List<bool>();

            User.GetStoryChest(results.Add);
            Assert.True(Boot.Until(() => results.Count == 1));

            Assert.True(results[0]);
            Assert.Single(server.RequestsOf(OperationCode.GetStoryCharacter));
            Assert.True(User.Profile.StoryProgress.chestClaimed);
            // The chest replaces the progress without moving the quest index.
            Assert.Equal(Seed.QUESTS.Length, User.Profile.StoryProgress.questIndex);
            Assert.Equal(gold + 50, User.Inventory.GetResCount(ResType.GOLD));
        }

        [Fact]
        public void ActiveChallengeEventGivesTheChallengeAndThePlayersPoints()
        {
            // The player's challenge points in the seeded world.
            StandInServer server = ToMainAtLeague(2, w => w.ChallengePoints = 7);
            List<ChallengeInfo> heard = new List<ChallengeInfo>();
            VConfigs.Instance.onGetActiveChallengeEvent += heard.Add;

            VConfigs.Instance.GetActiveChallenge();
            Assert.True(Boot.Until(() => heard.Count == 1));

            Assert.Single(server.RequestsOf(OperationCode.GetActiveChallenge));
            Assert.Equal(ChallengeInfo.ChallengeType.TEAM, heard[0].type);
            // The event gives the same instance VConfigs keeps.
            Assert.Same(heard[0], VConfigs.Instance.ActiveChallenge);
            Assert.Equal(7, VConfigs.Instance.GetUserChallengePts());

            // The tile with the loaded challenge counts down at the unlock league.
            FightTypeChallengeView tile = Panel<FightTypeChallengeView>(ChallengePrefab);
            Boot.Steps(3);
            // League 2 is at or above the challenge unlock league, so the tile is open and counts
            // down.
            Assert.False(tile.lockedChallengeContainer.activeSelf);
            Assert.False(string.IsNullOrEmpty(tile.timerLabel.text));
        }

        [Fact]
        public void ChallengeTileIsLockedBelowTheUnlockLeagueAndEmptyWithoutAChallenge()
        {
            StandInServer server = ToMainAtLeague(1);

            FightTypeChallengeView locked = Panel<FightTypeChallengeView>(ChallengePrefab);
            Boot.Steps(3);
            Assert.True(locked.lockedChallengeContainer.activeSelf);
            Assert.False(locked.button.enabled);
            // A locked tile shows no timer.
            Assert.True(string.IsNullOrEmpty(locked.timerLabel.text));

            VConfigs.Instance.ResetStoryChallengeInfo();
            // The server now has no active challenge.
            server.World.ActiveChallenge = null;
            FightTypeChallengeView empty = Panel<FightTypeChallengeView>(ChallengePrefab);
            Boot.Steps(3);

            // The reset cache makes the second tile ask again.
            Assert.Equal(2, server.RequestsOf(OperationCode.GetActiveChallenge).Count);
            Assert.Null(VConfigs.Instance.ActiveChallenge);
            Assert.True(empty.noChallengeLabel.activeSelf);
            // With no challenge the tile shows the empty label, not the lock.
            Assert.False(empty.lockedChallengeContainer.activeSelf);
        }

        [Fact]
        public void ChallengeRatingsArriveAsTheRatingEvent()
        {
            StandInServer server = ToMainAtLeague(2);
            List<ChallengeRating> heard = new List<ChallengeRating>();
            NordeRen.Instance.MM.challengeRatingEvent += heard.Add;

            NordeRen.Instance.MM.GetChallengeRatings();
            Assert.True(Boot.Until(() => heard.Count == 1));

            Assert.Single(server.RequestsOf(OperationCode.GetChallengeRatings));
            // The player is the first entry of the ratings near them.
            Assert.Equal(Seed.PLAYER_ID, heard[0].near[0].UserID);
            // The top holds the player plus every other world player.
            Assert.Equal(1 + server.World.Players.Count, heard[0].top.Count);
        }

        [Fact]
        public void LeaguePagesShowTheLeagueTopAndTheFriendsTop()
        {
            // One of the world's players becomes the player's friend.
            StandInServer server = ToMainAtLeague(1, w => w.Friends.Add(w.Players[1]));

            LeagueTopPage top = Panel<LeagueTopPage>();
            top.Open();
            LeagueFriendsPage friends = Panel<LeagueFriendsPage>();
            friends.Open();
            Boot.Steps(3);

            Assert.Single(server.RequestsOf(OperationCode.GetLeagueTop));
            Assert.Single(server.RequestsOf(OperationCode.GetFriendsTop));
            Assert.True(top.innerPart.activeSelf);
            // The ratings container has one child more than the world's league-1 players.
            Assert.Equal(server.World.Players.FindAll(p => p.League == 1).Count, top.ratingsContainer.childCount - 1);
            Assert.Equal(1, top.myRatingPart.childCount);
            Assert.True(friends.innerPart.activeSelf);
            Assert.Equal(2, friends.ratingsContainer.childCount);   // the player and the one friend

            // After an error reply, opening the pages again asks again and shows the tops.
            var leagueTop = server.Handlers[OperationCode.GetLeagueTop];
            var friendsTop = server.Handlers[OperationCode.GetFriendsTop];
            // Both tops now answer with an error.
            server.Handlers[OperationCode.GetLeagueTop] = server.Handlers[OperationCode.GetFriendsTop] = request => StandInServer.Error("busy");
            LeagueTopPage top2 = Panel<LeagueTopPage>();
            LeagueFriendsPage friends2 = Panel<LeagueFriendsPage>();
            top2.Open(); friends2.Open();
            Boot.Steps(3);
            server.Handlers[OperationCode.GetLeagueTop] = leagueTop;
            server.Handlers[OperationCode.GetFriendsTop] = friendsTop;
            // The same pages opened again with the handlers restored.
            top2.Open(); friends2.Open();
            Boot.Steps(3);

            // Three requests each: the first pages, the error replies and the retry.
            Assert.Equal(3, server.RequestsOf(OperationCode.GetLeagueTop).Count);
            Assert.Equal(3, server.RequestsOf(OperationCode.GetFriendsTop).Count);
            Assert.True(top2.innerPart.activeSelf);
            Assert.True(friends2.innerPart.activeSelf);
            Assert.Equal(2, friends2.ratingsContainer.childCount);
        }

        [Fact]
        public void LeagueSwitchInCombatMovesTheLeagueAndKeepsItsRewardForMain()
        {
            StandInServer server = ToMainAtLeague(1);
            // Into a story battle, so the league switch happens in Combat.
            PressBattle(VConfigs.Instance.GetQuestListByDifficulty(0)[0]);
            Assert.True(Boot.Until(() => SceneManager.GetActiveScene().name == "Combat"));
            // Cleared so the league switch's effect on it can be seen.
            VConfigs.Instance.IsClansAvailablePanelShown = 0;

            server.SwitchLeague(2);
            Boot.Steps(2);
            // What the combat's end does, with no callback.
            User.UpdateUserProfileAfterCombat(null);   // what the combat's end does, then back to Main
            NordeRen.Instance.LoadMainScene(0);
            Assert.True(Boot.Until(() => SceneManager.GetActiveScene().name == "Main"));
            Boot.Steps(5);

            Assert.Equal(2, User.Profile.LeagueUID);
            // The switch to league 2 leaves one B chest with its content in the rewards kept for
            // Main.
            Assert.Equal(new List<TypeDefs.Consumables.ChestInfo.ChestType> { TypeDefs.Consumables.ChestInfo.ChestType.B }, User.CombatRewards.leagueChestsList);
            Assert.Single(User.CombatRewards.leagueChestsContent.collection);
            Assert.Equal(1, VConfigs.Instance.IsClansAvailablePanelShown);
        }
    }
}
