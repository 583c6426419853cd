using System;
using System.Collections.Generic;
using System.Reflection;
using GameServer;
using TypeDefs.Codes;
using TypeDefs.Combat;
using TypeDefs.General.Matchmaking;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace NordeRen.Tests
{
    public class CombatJobsTests
    {
        /// <summary>
        /// The friend's user ID used for invites, kicks and challenges; the accept-invite test
        /// reads it back from the WIN_BONUS_CURRENCY slot of the ConfirmPartyInvite request.
        /// </summary>
        const long FRIEND = 2002;

        /// <summary>
        /// Read through the singleton on every use, so after a relaunch it gives the current
        /// instance's Matchmaking.
        /// </summary>
        static Matchmaking MM { get { return NordeRen.Instance.MM; } }
        static string Scene { get { return SceneManager.GetActiveScene().name; } }

        /// <summary>The Combat scene's hand-placed object (its arena and UI come from prefabs that are not written).</summary>
        static void PlaceCombatController()
        {
            // Must be subscribed before Combat loads so the controller exists when the scene
            // starts; the handler stays subscribed and acts on each later load of a scene named
            // Combat.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name == "Combat") new GameObject("CombatController").AddComponent<CombatController>();
            };
        }

        /// <summary>The events of a code as they reached the client.</summary>
        static List<Dictionary<byte, object>> Received(EventCode code)
        {
            // Filled by the callback as events arrive during later frames, so callers step or use
            // Until and then check Count.
            List<Dictionary<byte, object>> got = new List<Dictionary<byte, object>>();
            VServer.Instance.AddEventCallback(code, (c, p) => got.Add(p));
            return got;
        }

        /// <summary>What CombatStateCTR does with an event once the turn animations (prefabs) have replayed it.</summary>
        static void Replay(EventCode code, Dictionary<byte, object> parameters)
        {
            // The first CombatStateCTR in the loaded scene, the one the battle's events go to.
            CombatStateCTR state = UnityEngine.Object.FindObjectOfType<CombatStateCTR>();
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            // ProcessEventObject turns the raw code and parameters into the object
            // ProcessGameEvent takes, so it has to run first; both are private, hence Instance
            // with NonPublic.
            object decoded = typeof(CombatStateCTR).GetMethod("ProcessEventObject", flags).Invoke(state, new object[] { new CombatEvent(code, parameters) });
            typeof(CombatStateCTR).GetMethod("ProcessGameEvent", flags).Invoke(state, new[] { decoded });
        }

        /// <summary>The player's fighter as CombatStateCTR holds it (null before START_BATTLE).</summary>
        static CombatCharacter MyFighter()
        {
            CombatStateCTR state = UnityEngine.Object.FindObjectOfType<CombatStateCTR>();
            // ID 1 is the player's own fighter in these tests (2 is the opponent they aim at);
            // before the battle state exists the lookup throws NullReferenceException, which
            // becomes null so Until can poll it.
            try { return state.GetCharacterByID(1); }
            catch (NullReferenceException) { return null; }
        }

        static void Panel(string name, params object[] args)
        {
            // Calls a private Matchmaking handler by name, as its panel's button would; args must
            // match that method's parameters, or Invoke throws.
            typeof(Matchmaking).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(MM, args);
        }

        /// <summary>From Main (a new start unless a server at Main is given) into a PvP battle.</summary>
        static StandInServer ToBattle(StandInServer server = null)
        {
            server = server ?? Boot.ToMain();
            PlaceCombatController();
            MM.CreateParty(ArenaProperties.CombatType.PVP, ArenaProperties.CombatSubType.NONE);
            MM.FindPartyMatch();
            // The scene changes first; the fighter only exists once the battle has started after
            // loading, so the two are awaited in turn.
            Assert.True(Boot.Until(() => Scene == "Combat"));
            Assert.True(Boot.Until(() => MyFighter() != null));
            return server;
        }

        [Fact]
        public void PvpPartyFindsAMatchAndTheBattleStartsInTheCombatScene()
        {
            StandInServer server = Boot.ToMain();
            PlaceCombatController();
            int found = 0;
            PartyInfo updated = null;
            // Subscribed before CreateParty so the first party update and the match are both
            // caught.
            MM.partyUpdateEvent += (party, max) => updated = party;
            MM.matchFoundEvent += () => found++;

            MM.CreateParty(ArenaProperties.CombatType.PVP, ArenaProperties.CombatSubType.NONE);
            Boot.Steps(2);
            // The CreateParty request carries the combat type in its LEVEL_INDEX slot.
            Assert.Equal(ArenaProperties.CombatType.PVP, server.RequestsOf(OperationCode.CreateParty)[0][(byte)ParameterCode.LEVEL_INDEX]);
            Assert.Equal(NordeRen.Instance.User.Profile.ID, updated.players[0].pInfo.userID);
            Assert.True(MM.IsPartyLeader);

            MM.FindPartyMatch();
            Assert.True(Boot.Until(() => Scene == "Combat"));
            // Exactly one MatchFound reached the client for the one search.
            Assert.Equal(1, found);
            // Team 2 is the opponent's side; team 1 is the player's.
            Assert.Equal(StandInServer.OPPONENT_NAME, MM.MatchInfo.teams[2][0].pInfo.name);
            Assert.True(Boot.Until(() => MyFighter() != null));
            // Loading the Combat scene reports completion to the server exactly once.
            Assert.Single(server.RequestsOf(OperationCode.BattleLoadingComplete));
            Assert.Equal(NordeRen.Instance.User.Profile.ActiveCharID, MyFighter().UID);
        }

        [Fact]
        public void GroupPartyInvitesKicksIsRefusedStopsAndLeaves()
        {
            StandInServer server = Boot.ToMain();
            MM.CreateParty(ArenaProperties.CombatType.GROUP, ArenaProperties.CombatSubType.FULL_RANDOM);
            Boot.Steps(2);
            // A group arena holds two teams, so twice the configured party size.
            Assert.Equal(VConfigs.Instance.GetCombatSettings().groupPartySize * 2, MM.ArenaProps.maxPlayers);

            bool? canPlay = null;
            // The callback reports whether the friend can join the party.
            MM.AddFriendToParty(FRIEND, result => canPlay = result);
            Assert.True(Boot.Until(() => canPlay != null));
            Assert.True(canPlay);
            Assert.True(Boot.Until(() => MM.PartyInfo.players.Count == 2));

            MM.KickFriendFromParty(FRIEND);
            Assert.True(Boot.Until(() => MM.PartyInfo.players.Count == 1));
            server.Handlers[OperationCode.AddPlayerToParty] = request => new Dictionary<byte, object> { { (byte)ParameterCode.INVITATION_RESULT, false } };
            canPlay = null;
            MM.AddFriendToParty(FRIEND, result => canPlay = result);
            Assert.True(Boot.Until(() => canPlay != null));
            Assert.False(canPlay);
            MM.StopSearchPartyMatch();
            MM.LeaveParty();
            // Waits on the server's view of the party, which clears only after the leave request
            // arrives.
            Assert.True(Boot.Until(() => server.World.Party == null));
            Assert.Null(MM.PartyInfo);
            Assert.Single(server.RequestsOf(OperationCode.StopSearchPartyMatch));
        }

        [Fact]
        public void AnAcceptedPartyInviteJoinsTheFriendsPartyAndReadyFindsTheMatch()
        {
            StandInServer server = Boot.ToMain();
            MatchInfo updated = null;
            MM.matchUpdateEvent += match => updated = match;

            // Pressing yes on the panel for an invite received from FRIEND.
            Panel("OnButtonInInviteToCombatReceivedPanelClicked", FRIEND, true);
            Assert.True(Boot.Until(() => MM.PartyInfo != null));
            Assert.Equal(FRIEND, Convert.ToInt64(server.RequestsOf(OperationCode.ConfirmPartyInvite)[0][(byte)ParameterCode.WIN_BONUS_CURRENCY]));
            // The player joined the friend's party, so the friend stays leader.
            Assert.False(MM.IsPartyLeader);
            Assert.Equal(2, MM.PartyInfo.players.Count);

            MM.PlayerReadyToBattle();
            Assert.True(Boot.Until(() => Scene == "Combat"));
            // After PlayerReadyToBattle the player's entry in team 1 is marked READY in the match
            // update.
            Assert.Equal(PartyPlayerInfo.Status.READY, updated.teams[1][0].status);

            // Pressing no on the same panel sends a reject instead of a confirm.
            Panel("OnButtonInInviteToCombatReceivedPanelClicked", FRIEND, false);
            Boot.Steps(2);
            Assert.Single(server.RequestsOf(OperationCode.RejectPartyInvite));
        }

        [Fact]
        public void APartyInviteIsShownOnlyInMain()
        {
            StandInServer server = Boot.ToMain();
            Dictionary<byte, object> invite = new Dictionary<byte, object> { { (byte)ParameterCode.USER_ID, FRIEND }, { (byte)ParameterCode.NAME, "Friend" } };
            // Main: the invite reaches the accept panel (its prefab is not written, so it fails there).
            Assert.Contains("ShowAcceptRequestPanel", Boot.Logged(() =>
            {
                // The accept panel's prefab is not written, so showing it fails, and the attempt
                // shows up in the console log.
                server.PushEvent(EventCode.InviteToParty, invite);
                Boot.Steps(2);
            }));

            PlaceCombatController();
            MM.CreateParty(ArenaProperties.CombatType.PVP, ArenaProperties.CombatSubType.NONE);
            MM.FindPartyMatch();
            Assert.True(Boot.Until(() => Scene == "Combat"));
            // In Combat the same invite must not reach the accept panel.
            Assert.DoesNotContain("ShowAcceptRequestPanel", Boot.Logged(() =>
            {
                server.PushEvent(EventCode.InviteToParty, invite);
                Boot.Steps(2);
            }));
        }

        [Fact]
        public void AMatchThatCannotStartOrHasNoArenaIsNotLoaded()
        {
            StandInServer server = Boot.ToMain();
            MM.CreateParty(ArenaProperties.CombatType.PVP, ArenaProperties.CombatSubType.NONE);
            Boot.Steps(2);
            // A DUEL arena, different from the party's PVP one, so replacing the arena would be
            // visible.
            byte[] arena = new ArenaProperties { combatType = ArenaProperties.CombatType.DUEL }.ToByteArray();

            // The first MatchFound has an arena but CAN_COMBAT_START false; the second may start
            // but has no ARENA_PROPS.
            server.PushEvent(EventCode.MatchFound, new Dictionary<byte, object> { { (byte)ParameterCode.ARENA_PROPS, arena }, { (byte)ParameterCode.CAN_COMBAT_START, false } });
            server.PushEvent(EventCode.MatchFound, new Dictionary<byte, object> { { (byte)ParameterCode.CAN_COMBAT_START, true } });
            // Forty frames of 0.1 s give any scene load four seconds to start.
            Boot.Steps(40);

            Assert.Equal("Main", Scene);
            // Still the PVP arena from CreateParty: neither event replaced it.
            Assert.Equal(ArenaProperties.CombatType.PVP, MM.ArenaProps.combatType);
            Assert.Null(MM.MatchInfo);
        }

        [Fact]
        public void FriendChallengeIsSentCancelledAndAcceptedThroughAServerSwitch()
        {
            StandInServer server = Boot.ToMain();
            PlaceCombatController();
            bool? sent = null, cancelled = null;
            SocialManager.Instance.SendChallengeInvitation(FRIEND, result => sent = result);
            // Set directly, as the invite panel would, so the cancel below has an ID to reset.
            NordeRen.Instance.User.InvitedToChallengeID = FRIEND;
            Assert.True(Boot.Until(() => sent != null && MM.ArenaProps != null));
            Assert.True(sent);
            Assert.Equal(ArenaProperties.CombatSubType.FRIENDLY, MM.ArenaProps.combatSubType);

            SocialManager.Instance.CancelChallengeInvitation(result => cancelled = result);
            Assert.True(Boot.Until(() => cancelled != null));
            Assert.True(cancelled);
            // The cancel's result arrives before the ID is cleared, so this is awaited separately.
            Assert.True(Boot.Until(() => NordeRen.Instance.User.InvitedToChallengeID == 0));
            Assert.Null(MM.PartyInfo);

            // The friend's challenge arrives; the accept panel answers yes.
            Panel("OnFriendChallengeAcceptClick", FRIEND, true);
            // Accepting a friend's challenge reconnects first; AcceptChallenge follows on the new
            // connection.
            Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.ReestablishConnection).Count == 1));
            Assert.True(Boot.Until(() => MM.ArenaProps != null));
            Assert.Single(server.RequestsOf(OperationCode.AcceptChallenge));
            MM.PlayerReadyToBattle();
            Assert.True(Boot.Until(() => Scene == "Combat"));
        }

        [Fact]
        public void TheBattleIsPlayedToItsEndAndReturnsToMainWithTheBufferedEvents()
        {
            StandInServer server = ToBattle();
            // All five subscriptions are made before any move, so no event is missed.
            List<Dictionary<byte, object>> turns = Received(EventCode.OnTurnResult);
            List<Dictionary<byte, object>> ends = Received(EventCode.OnCombatEnd);
            List<Dictionary<byte, object>> moves = Received(EventCode.OnUseSpecialMove);
            List<Dictionary<byte, object>> removed = Received(EventCode.OnRemoveSpecials);
            List<Dictionary<byte, object>> consumables = Received(EventCode.OnUseConsumable);
            CombatCharacter me = MyFighter();

            // Plays the first card in the fighter's hand at the opponent (aim 2).
            VServer.Instance.OPS.UseSpecial(new TypeDefs.Character.Specials.UseMove { moveID = me.Hand[0].uid, owner = 1, aim = 2 }, CombatController.Instance.OnUseSpecialResponse);
            VServer.Instance.OPS.UseConsumable(new TypeDefs.Character.Specials.UseMove { moveID = "none", owner = 1, aim = 2 }, CombatController.Instance.OnUseConsumableResponse);
            // The special produces both a use event and a removal of specials; the consumable adds
            // a third event.
            Assert.True(Boot.Until(() => moves.Count == 1 && removed.Count == 1 && consumables.Count == 1));
            Assert.True(TypeDefs.Character.Specials.UseMove.FromByteArray((byte[])moves[0][(byte)EventParameterCode.UseMove]).result);

            // The league changes during the battle: NordeRen keeps it for Main.
            server.PushEvent(EventCode.OnLeagueUpdate, new Dictionary<byte, object> { { (byte)ParameterCode.LEAGUE, 2 } });
            // Each turn waits for its own OnTurnResult, then two more frames for any OnCombatEnd;
            // a turn with no result within 60 s fails the test.
            while (ends.Count == 0)
            {
                int before = turns.Count;
                VServer.Instance.OPS.MakeTurn(new PlayerTurn { playerID = 1 }, CombatController.Instance.OnTurnResponse);
                Assert.True(Boot.Until(() => turns.Count > before));
                Boot.Steps(2);
            }
            TurnResult first = TurnResult.FromByteArray((byte[])turns[0][(byte)EventParameterCode.TurnResult]);
            Assert.Equal(2, first.offense.aimID);
            CombatStateInfo after = CombatStateInfo.FromByteArray((byte[])turns[0][(byte)EventParameterCode.CombatState]);
            // After the first turn the opponent's HP equals the player's MaxHP less the player's
            // dmg.
            Assert.Equal(me.MaxHP - me.dmg, after.GetCharacterByID(2).HP);
            CombatResult result = CombatResult.FromByteArray((byte[])ends[0][(byte)EventParameterCode.CombatResult]);
            Assert.Equal(CombatResult.Result.WIN, result.result);

            // Turn animations come from prefabs, so the end event is replayed by hand; it asks for
            // the profile and the character collection.
            Replay(EventCode.OnCombatEnd, ends[0]);
            Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.GetUserProfile).Count == 1));
            Assert.Single(server.RequestsOf(OperationCode.GetCharacterCollection));
            Assert.NotNull(NordeRen.Instance.User.CombatRewards);

            // What the result panel's OK does.
            NordeRen.Instance.LoadMainScene();   // the result panel's OK
            Assert.True(Boot.Until(() => Scene == "Main"));
            Assert.Equal(2, NordeRen.Instance.User.Profile.LeagueUID);
        }

        [Fact]
        public void AConsumableOfTheLoadoutIsUsedInAFightAndIsUsedUp()
        {
            StandInServer server = Boot.ToMain();
            // Puts the seeded consumable into the loadout; the profile reflects it after the
            // server answers.
            NordeRen.Instance.User.SetActiveConsumables(Seed.CONSUMABLE);
            Assert.True(Boot.Until(() => NordeRen.Instance.User.Profile.ActiveConsumables.Count == 1));
            // Reuses this server so its world keeps the loadout.
            ToBattle(server);
            Assert.Equal(Seed.CONSUMABLE, Assert.Single(MyFighter().Consumables).data.uid);
            List<Dictionary<byte, object>> used = Received(EventCode.OnUseConsumable);

            CombatStateCTR state = UnityEngine.Object.FindObjectOfType<CombatStateCTR>();
            // OnConsumableClick is private; the test calls it as the consumable button would.
            typeof(CombatStateCTR).GetMethod("OnConsumableClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(state, new object[] { Seed.CONSUMABLE });
            Assert.True(Boot.Until(() => used.Count == 1));

            TypeDefs.Character.Specials.UseMove move = TypeDefs.Character.Specials.UseMove.FromByteArray((byte[])used[0][(byte)EventParameterCode.UseMove]);
            Assert.True(move.result);
            Assert.Equal(Seed.CONSUMABLE, move.moveID);
            // The consumable is aimed at the opponent (aim 2).
            Assert.Equal(2, move.aim);
            CombatStateInfo after = CombatStateInfo.FromByteArray((byte[])used[0][(byte)EventParameterCode.CombatState]);
            // Used up both in the battle state and in the server's stored loadout.
            Assert.Empty(after.GetCharacterByID(1).Consumables);
            Assert.Empty(server.World.Profile.ActiveConsumables);
        }

        [Fact]
        public void AnUnknownStickerAndANextTurnWithoutArenaPropertiesAreHandled()
        {
            // Neither event throws out of the handler: the unknown sticker is not shown, and the turn goes on.
            StandInServer server = ToBattle();
            // A sticker name that matches no StickerType.
            Replay(EventCode.SendSticker, new Dictionary<byte, object> { { (byte)EventParameterCode.CombatCharID, 1 }, { (byte)EventParameterCode.StickerType, "NO_SUCH_STICKER" } });
            // Wires the Combat UI's fields three levels deep, as its scene would.
            StoryJobsTests.Wire(CombatUI.Instance, 3);   // the Combat scene's UI (the scene is not written)
            foreach (Button consumable in new[] { CombatUI.Instance.battleBottomPanel.consumableButton1, CombatUI.Instance.battleBottomPanel.consumableButton2 })
            {
                // Each consumable button needs a BattleConsumElement for the next turn to update.
                StoryJobsTests.Wire(consumable.gameObject.AddComponent<BattleConsumElement>(), 1);
            }
            // Three colours for the turn text.
            CombatUI.Instance.turnText.colors = new Color[3];
            // Sets ArenaProps through the property's setter, leaving the next turn with no arena
            // properties.
            typeof(Matchmaking).GetProperty("ArenaProps").SetValue(MM, null);
            Replay(EventCode.OnNextTurn, new Dictionary<byte, object> { { (byte)EventParameterCode.CombatState, server.World.Combat.ToByteArray() } });
            // The turn went on to THINKING instead of stopping in the handler.
            Assert.Equal(CombatStateCTR.AnimationState.THINKING, typeof(CombatStateCTR).GetField("_animationState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UnityEngine.Object.FindObjectOfType<CombatStateCTR>()));
        }

        [Fact]
        public void ACombatEndWithoutResultGoesBackToMain()
        {
            ToBattle();
            // An end event with no parameters, so no CombatResult can be read.
            Replay(EventCode.OnCombatEnd, new Dictionary<byte, object>());
            Assert.True(Boot.Until(() => Scene == "Main"));
        }

        [Fact]
        public void AnUnfinishedBattleAtLoginResumesInTheCombatScene()
        {
            StandInServer first = ToBattle();
            // Same data folder as the first run, so the saved login is reused by the new start.
            StandInServer server = Boot.Prepare(Application.persistentDataPath);
            // The new world gets the running match, arena and combat so login finds an unfinished
            // battle.
            server.World.Match = first.World.Match;
            server.World.Arena = first.World.Arena;
            server.World.Combat = first.World.Combat;
            PlaceCombatController();
            Boot.Launch();

            Assert.True(Boot.Until(() => Scene == "Combat"));
            // A resumed battle asks for the combat state instead of sending BattleLoadingComplete.
            Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.GetCombatState).Count == 1));
            Assert.Empty(server.RequestsOf(OperationCode.BattleLoadingComplete));
            Assert.True(Boot.Until(() => MyFighter() != null));
        }

        [Fact]
        public void PremiumStickersAreLockedWithoutSubscriptionAndAFreeOneIsSent()
        {
            StandInServer server = ToBattle();
            List<Dictionary<byte, object>> chat = Received(EventCode.SendSticker);
            // Builds by hand the bottom panel and sticker menu the Combat scene's prefabs would
            // give.
            GameObject ui = new GameObject("CombatUI");
            CombatUI.Instance.battleBottomPanel = ui.AddComponent<BattleBottomPanel>();
            CombatUI.Instance.battleBottomPanel.stickerMenuButton = new GameObject("StickerMenu").AddComponent<Button>();
            GameObject sticker = new GameObject("Sticker");
            sticker.AddComponent<Image>().gameObject.AddComponent<Button>();
            GameObject root = new GameObject("StickersMenuBubble");
            StickersMenuBubble bubble = root.AddComponent<StickersMenuBubble>();
            bubble.stickerLines = new[] { new GameObject("Premium").transform, new GameObject("Free").transform };
            bubble.stickerPrefab = sticker;
            bubble.premiumStickersHeader = new GameObject("Header");
            bubble.bubble = new GameObject("Bubble").transform;
            bubble.shadowedBackground = new GameObject("Background").AddComponent<Button>();
            bubble.shadowedBackground.gameObject.AddComponent<Image>();
            new GameObject("Child0").transform.SetParent(root.transform, false);
            new GameObject("Child1").transform.SetParent(root.transform, false);
            Boot.Steps(2);

            Assert.False(NordeRen.Instance.User.HasSubscription());
            Assert.True(bubble.premiumStickersHeader.activeSelf);
            Transform premium = bubble.stickerLines[0], free = bubble.stickerLines[1];
            // Every StickerType value but four goes to the premium line.
            Assert.Equal(Enum.GetValues(typeof(StickerType)).Length - 4, premium.childCount);
            // Without a subscription each premium sticker's button is disabled.
            for (int i = 0; i < premium.childCount; i++) Assert.False(premium.GetChild(i).GetComponent<Button>().enabled);

            // The free line's second sticker is SADNESS; clicking it sends the request and the
            // chat event returns it as a string.
            free.GetChild(1).GetComponent<Button>().onClick.Invoke();
            Assert.True(Boot.Until(() => chat.Count == 1));
            Assert.Equal(StickerType.SADNESS, server.RequestsOf(OperationCode.SendSticker)[0][(byte)ParameterCode.MATCH_STICKER_INFO]);
            Assert.Equal("SADNESS", chat[0][(byte)EventParameterCode.StickerType]);
        }
    }
}
