/*
 * Tests of the player's character, skin, name, special-card, gear and consumable operations. Each
 * test boots to the Main scene with Boot.ToMain, or with Boot.Prepare first so server.World can be
 * seeded before the client loads. It then calls a User method, steps frames with Boot.Until or
 * Boot.Steps until the callback or event arrives, and compares the client's User state with
 * server.World. Some tests swap an entry in server.Handlers for a reply that lacks keys.
 * server.RequestsOf counts the requests that were actually sent, so a guard that stops a call on
 * the client shows up as an empty or unchanged list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameServer;
using TypeDefs.Character;
using TypeDefs.Codes;
using TypeDefs.Craft;
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace NordeRen.Tests
{
    public class CharacterJobsTests
    {
        /// <summary>
        /// Read from NordeRen.Instance on every use, so after each Boot.ToMain it gives the User of
        /// the program just launched, never one kept from an earlier test.
        /// </summary>
        static User Player { get { return NordeRen.Instance.User; } }

        [Fact]
        public void SetActiveCharacterSwitchesCharacterAndSkin()
        {
            StandInServer server = Boot.ToMain();
            // Stays null until the callback runs and then holds its ok value, so Until can wait
            // for any reply and the asserts check what the reply said.
            bool? done = null;

            Player.SetActiveCharacter("ACIDBURN", "gold", ok => done = ok);
            Assert.True(Boot.Until(() => done != null));

            Assert.True(done);
            Assert.Equal("ACIDBURN", Player.Profile.ActiveCharID);
            Assert.Equal("gold", Player.ActiveCharacter.ActiveSkinID);
            // The client profile and server.World are both checked, so an update made only on the
            // client fails the test.
            Assert.Equal("ACIDBURN", server.World.Profile.ActiveCharID);

            // An unknown character gets an error reply: no callback, nothing changes.
            done = null;
            Player.SetActiveCharacter("NOBODY", "default", ok => done = ok);
            Boot.Steps(10);
            // Two requests (ACIDBURN, then NOBODY) prove the second call reached the server, so
            // the null callback comes from the error reply and not from a client-side guard.
            Assert.Equal(2, server.RequestsOf(OperationCode.SetActiveCharacter).Count);
            Assert.Null(done);
            Assert.Equal("ACIDBURN", Player.Profile.ActiveCharID);
        }

        [Fact]
        public void BuyCharacterAndSkinThenGetCollectionRefreshes()
        {
            StandInServer server = Boot.Prepare();
            // Added before ToMain, so the client's first inventory already has it: with the 500
            // gold the new player starts with, that makes 1000, exactly the price, and leaves 0
            // after the purchase.
            server.World.Profile.Inventory.AddRes(new Resource(ResType.GOLD, 500));   // NIGHTMARE costs 1000 gold
            Boot.ToMain(server);
            Character bought = null;
            bool? skin = null;

            Player.BuyCharacter("NIGHTMARE", "default", ch => bought = ch);
            Assert.True(Boot.Until(() => bought != null));
            Assert.Equal("NIGHTMARE", bought.UID);
            Assert.True(Player.Characters.Contains("NIGHTMARE"));
            Assert.True(server.World.Characters.Contains("NIGHTMARE"));
            Assert.Equal(0, Player.Inventory.GetResCount(ResType.GOLD));

            Player.BuyCharSkin("NIGHTMARE", "gold", ok => skin = ok);
            Assert.True(Boot.Until(() => skin != null));
            Assert.True(skin);
            Assert.Contains("gold", Player.GetMyCharacter("NIGHTMARE").Base.skins);
            // The skin's 50 gems: paid by the collection panel on the client, taken by the stand-in.
            Assert.Equal(100, server.World.Profile.Inventory.GetResCount(ResType.GEMS));

            // The old collection object is kept so that NotSame can show UpdateMyCollection
            // replaced it. Count 3 is the two characters the player already had plus NIGHTMARE.
            CharactersCollection before = Player.Characters;
            bool refreshed = false;
            // Subscribed before UpdateMyCollection is called, so the event raised by this refresh
            // cannot be missed.
            Player.onGetCollectionEvent += () => refreshed = true;
            Player.UpdateMyCollection();
            Assert.True(Boot.Until(() => refreshed));
            Assert.NotSame(before, Player.Characters);
            Assert.Equal(3, Player.Characters.Count);
            Assert.Contains("gold", Player.GetMyCharacter("NIGHTMARE").Base.skins);
        }

        [Fact]
        public void BuyingACharacterShortOfGoldChangesNothingUntilBuyForGemsPaysTheLack()
        {
            StandInServer server = Boot.ToMain();
            // The event as the client gets it, seen ahead of User.OnNotEnoughRess (whose panel has no prefab here).
            Dictionary<byte, object> notEnough = null;
            // The cast names the private field's exact type. If the field is renamed or retyped,
            // GetField or the cast fails and the test breaks before it reaches the purchase.
            Dictionary<byte, List<VServer.OnGameEvent>> callbacks = (Dictionary<byte, List<VServer.OnGameEvent>>)typeof(VServer)
                .GetField("_eventCallbacks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(VServer.Instance);
            callbacks[(byte)EventCode.NotEnoughRess].Insert(0, (code, parameters) => notEnough = parameters);
            Character bought = null;

            // NIGHTMARE costs 1000 gold; the new player has 500 gold and 150 gems.
            Player.BuyCharacter("NIGHTMARE", "default", ch => bought = ch);
            Assert.True(Boot.Until(() => notEnough != null));
            // Five more frames after the event give any late reply time to run the callback, so a
            // null bought means no callback came at all.
            Boot.Steps(5);
            Assert.Null(bought);
            Assert.False(server.World.Characters.Contains("NIGHTMARE"));
            Assert.Equal(500, server.World.Profile.Inventory.GetResCount(ResType.GOLD));
            Assert.Equal(500, Player.Inventory.GetResCount(ResType.GOLD));
            // The lacking cost is a single entry: the full 1000 gold price, not the 500 the player
            // is short.
            Resource price = Assert.Single(ResourceList.FromByteArray((byte[])notEnough[(byte)ParameterCode.TOTAL_LACKING_RES_COST]).ress);
            Assert.Equal(ResType.GOLD, price.type);
            Assert.Equal(1000, price.count);
            // The gems NoResPanel shows for "buy for gems" and checks the player holds: 500 gold at 10 gold a gem.
            Resource gems = Resource.FromByteArray((byte[])notEnough[(byte)ParameterCode.RESOURCE]);
            Assert.Equal(ResType.GEMS, gems.type);
            Assert.Equal(50, gems.count);
            // True because the player's 150 gems cover the 50 asked.
            Assert.True(Player.HasRes(gems));

            // The panel's "buy for gems" handler (its Init stops at a missing prefab here): the last operation again, with MOD true.
            typeof(NoResPanel).GetMethod("OnBuyForGemsClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new GameObject("NoResPanel").AddComponent<NoResPanel>(), null);
            Assert.True(Boot.Until(() => bought != null));

            // Paid in full: the 500 gold goes to 0 and the 50 gems for the missing 500 gold take
            // 150 down to 100.
            Assert.True(Player.Characters.Contains("NIGHTMARE"));
            Assert.Equal(0, Player.Inventory.GetResCount(ResType.GOLD));
            Assert.Equal(100, Player.Inventory.GetResCount(ResType.GEMS));
            // There are two BuyCharacter requests, and only the MOD flag tells the normal buy
            // (false) from the retry paid with gems (true).
            List<Dictionary<byte, object>> buys = server.RequestsOf(OperationCode.BuyCharacter);
            Assert.Equal(2, buys.Count);
            Assert.Equal(false, buys[0][(byte)ParameterCode.MOD]);
            Assert.Equal(true, buys[1][(byte)ParameterCode.MOD]);
        }

        [Fact]
        public void BuyCharacterSendsNothingWithoutCostAndNeedsBothReplyKeys()
        {
            StandInServer server = Boot.ToMain();

            // GUARD has no configured cost.
            Player.BuyCharacter("GUARD", "default", ch => { });
            Boot.Steps(5);
            // No request at all, so the missing cost stops the purchase on the client before
            // anything is sent.
            Assert.Empty(server.RequestsOf(OperationCode.BuyCharacter));

            // A reply without RESOURCE_LIST: nothing is added, no callback.
            server.Handlers[OperationCode.BuyCharacter] = request => new Dictionary<byte, object>
            {
                { (byte)ParameterCode.SELLABLE_CHARACTER, new Character("NIGHTMARE", "N", 1, new Modifiers(), new List<SMInfo.SMType>()).ToByteArray() },
            };
            Character bought = null;
            Player.BuyCharacter("NIGHTMARE", "default", ch => bought = ch);
            // Waits for the request rather than for bought, which must stay null; the five steps
            // after it let the reply be handled.
            Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.BuyCharacter).Count == 1));
            Boot.Steps(5);
            Assert.Null(bought);
            Assert.False(Player.Characters.Contains("NIGHTMARE"));
        }

        [Fact]
        public void RenamePlayerThroughEnterNamePanelAndRenameCharacter()
        {
            StandInServer server = Boot.ToMain();

            GameObject go = new GameObject("EnterNamePanel");
            EnterNamePanel panel = go.AddComponent<EnterNamePanel>();
            panel.inputField = go.AddComponent<InputField>();
            panel.button = go.AddComponent<Button>();
            // The warning text sits on its own object, so that hiding it with SetActive(false)
            // does not deactivate the panel object as well.
            panel.warningText = new GameObject("warning").AddComponent<Text>();
            panel.placeholderLabel = go.AddComponent<Text>();
            panel.warningText.gameObject.SetActive(false);
            panel.InitForUserName(false, 0);

            // The empty name is refused by the panel: a warning, no request.
            panel.button.onClick.Invoke();
            Boot.Steps(5);
            // Being active shows the panel displayed its warning for the empty name.
            Assert.True(panel.warningText.gameObject.activeSelf);
            Assert.Empty(server.RequestsOf(OperationCode.ChangeName));

            string nameAtEvent = null;
            // The name is read inside the handler, so it proves the profile was already updated
            // when the event fired.
            Player.onChangeUserNameEvent += ok => nameAtEvent = ok ? Player.Profile.Name : "failed";
            panel.inputField.text = "Zed";
            panel.button.onClick.Invoke();
            Assert.True(Boot.Until(() => nameAtEvent != null));
            Assert.Equal("Zed", nameAtEvent);
            Assert.Equal("Zed", server.World.Profile.Name);
            // After the reply the button takes clicks again.
            Assert.True(panel.button.interactable);
            Assert.Equal(140, Player.Inventory.GetResCount(ResType.GEMS));   // userNameChangeCost: "Hero" is no free default name

            string charNameAtEvent = null;
            // Read during the event, as for the player name. Each rename costs 10 gems: 150 goes
            // to 140 and then to 130.
            Player.onChangeCharacterNameEvent += ok => charNameAtEvent = ok ? Player.GetMyCharacter("GUARD").Name : "failed";
            Player.ChangeCharacterName("GUARD", "Rex");
            Assert.True(Boot.Until(() => charNameAtEvent != null));
            Assert.Equal("Rex", charNameAtEvent);
            Assert.Equal("Rex", server.World.Characters.Get("GUARD").Name);
            Assert.Equal(130, Player.Inventory.GetResCount(ResType.GEMS));   // charNameChangeCost
        }

        [Fact]
        public void RenameCharacterFailsOnUnknownCharacterOrMissingKey()
        {
            StandInServer server = Boot.ToMain();
            // Every event is recorded, so the test can tell no event (empty list) from an event
            // carrying false.
            List<bool> events = new List<bool>();
            Player.onChangeCharacterNameEvent += ok => events.Add(ok);

            // An error reply fires no event.
            Player.ChangeCharacterName("NOBODY", "Rex");
            Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.ChangeCharacterName).Count == 1));
            Boot.Steps(5);
            Assert.Empty(events);

            // A reply without RESOURCE_LIST fires false and renames nothing.
            server.Handlers[OperationCode.ChangeCharacterName] = request => new Dictionary<byte, object>
            {
                { (byte)ParameterCode.CHARACTER_NAME, "Rex" },
                { (byte)ParameterCode.CHARACTER_UID, "GUARD" },
            };
            // Captured before the call, because a reply without RESOURCE_LIST must leave this name
            // unchanged.
            string oldName = Player.GetMyCharacter("GUARD").Name;
            Player.ChangeCharacterName("GUARD", "Rex");
            Assert.True(Boot.Until(() => events.Count == 1));
            Assert.False(events[0]);
            Assert.Equal(oldName, Player.GetMyCharacter("GUARD").Name);
        }

        [Fact]
        public void SpecialDeckHandAndUpgrade()
        {
            StandInServer server = Boot.Prepare();
            // Added before ToMain, so the player holds enough SM_PUNCH cards for the level-1
            // upgrade, which uses 5 of them.
            server.World.Profile.Inventory.AddSM("SM_PUNCH", 6);   // the stand-in holds more cards than the client saw
            Boot.ToMain(server);

            bool deckSet = false;
            Player.onSetActiveSpecialsEvent += () => deckSet = true;
            // The specials go as one comma-separated string, and both sides keep them in the order
            // given.
            Player.SetActiveSpecialsForCharacter("GUARD", "SM_CRIT,SM_BLOCK", 0);
            Assert.True(Boot.Until(() => deckSet));
            Assert.Equal(new[] { "SM_CRIT", "SM_BLOCK" }, Player.GetMyCharacter("GUARD").ActiveSpecials);
            Assert.Equal(new[] { "SM_CRIT", "SM_BLOCK" }, server.World.Characters.Get("GUARD").ActiveSpecials);

            bool? hand = null;
            Player.SetActiveHandID("GUARD", 1, ok => hand = ok);
            Assert.True(Boot.Until(() => hand != null));
            Assert.True(hand);
            Assert.Equal(1, Player.GetMyCharacter("GUARD").ActiveHandID);

            string upgraded = null;
            Player.onSmUpgradedEvent += uid => upgraded = uid;
            Assert.Equal(1, Player.GetSMLevel("SM_PUNCH"));
            Player.UpgradeSpecial("SM_PUNCH");
            Assert.True(Boot.Until(() => upgraded != null));
            Assert.Equal("SM_PUNCH", upgraded);
            Assert.Equal(2, Player.GetSMLevel("SM_PUNCH"));
            Assert.Equal(2, Player.GetSMCurrentCardsCount("SM_PUNCH"));   // level 1's nextLevel: 5 cards

            // Level 2 is the last configured one: no further upgrade is sent.
            Player.UpgradeSpecial("SM_PUNCH");
            Boot.Steps(5);
            // One request in total, so the second UpgradeSpecial was stopped on the client at the
            // last configured level.
            Assert.Single(server.RequestsOf(OperationCode.UpgradeSpecial));
        }

        [Fact]
        public void SpecialsOfUnknownCharacterAndHandReplyWithoutSuccess()
        {
            StandInServer server = Boot.ToMain();

            Player.SetActiveSpecialsForCharacter("NOBODY", "SM_CRIT", 0);
            Player.SetActiveHandID("NOBODY", 1, ok => { });
            Boot.Steps(5);
            // For an unknown character neither call sends anything.
            Assert.Empty(server.RequestsOf(OperationCode.SetSpecials));
            Assert.Empty(server.RequestsOf(OperationCode.SetActiveHandID));

            // The working handler is saved here and put back before the last click, so that click
            // gets a normal reply.
            Func<Dictionary<byte, object>, Dictionary<byte, object>> setHand = server.Handlers[OperationCode.SetActiveHandID];
            // An empty reply has no SUCCESS key: the callback gets false and the hand stays at 0.
            server.Handlers[OperationCode.SetActiveHandID] = request => new Dictionary<byte, object>();
            bool? hand = null;
            Player.SetActiveHandID("GUARD", 2, ok => hand = ok);
            Assert.True(Boot.Until(() => hand != null));
            Assert.False(hand);
            Assert.Equal(0, Player.GetMyCharacter("GUARD").ActiveHandID);

            // The hand buttons: after a reply without SUCCESS they take clicks again and the caller's loader is hidden.
            T Part<T>() where T : Component { return new GameObject(typeof(T).Name).AddComponent<T>(); }
            ActiveHandController hands = new GameObject("Hands").AddComponent<ActiveHandController>();
            // Each part gets its own object, so the buttons, images and labels the controller uses
            // are all separate.
            hands.hand0Button = Part<Button>(); hands.hand1Button = Part<Button>(); hands.hand2Button = Part<Button>();
            hands.button0Image = Part<Image>(); hands.button1Image = Part<Image>(); hands.button2Image = Part<Image>();
            hands.num0Label = Part<Text>(); hands.num1Label = Part<Text>(); hands.num2Label = Part<Text>();
            bool restored = false;
            // The second argument is the callback that sets restored, which the final assert
            // checks.
            hands.Init(null, i => restored = true);
            hands.hand1Button.onClick.Invoke();
            // The second SetActiveHandID request, after the one for hand 2 above; this one gets
            // the empty reply.
            Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.SetActiveHandID).Count == 2));
            Boot.Steps(5);
            server.Handlers[OperationCode.SetActiveHandID] = setHand;
            hands.hand2Button.onClick.Invoke();
            Boot.Steps(5);
            // A third request proves hand2Button accepted a click after the failed reply.
            Assert.Equal(3, server.RequestsOf(OperationCode.SetActiveHandID).Count);
            Assert.True(restored);
        }

        [Fact]
        public void GearLoadoutMovesGearBetweenCharacters()
        {
            StandInServer server = Boot.ToMain();
            // The first gear in the new player's inventory; it starts unequipped.
            Gear gear = Player.Inventory.GetAllGearsList()[0];
            List<string> changed = new List<string>();
            List<Gear> lastAdded = null, lastRemoved = null;
            // Records each change, keeping the character uid and the last removed and added lists
            // for the checks below.
            Player.onActiveGearsChangedEvent += (uid, removed, added) => { changed.Add(uid); lastRemoved = removed; lastAdded = added; };

            Player.SetActiveGears("GUARD", gear.guid.ToString());
            Assert.True(Boot.Until(() => changed.Count == 1));
            Assert.Equal(gear.guid, Player.GetMyCharacter("GUARD").Gears.Single().guid);
            Assert.Equal("GUARD", Player.Inventory.GetGearByID(gear.guid).equipedOnChar);
            Assert.Equal(gear.guid, lastAdded.Single().guid);

            // The same gear sent for ACIDBURN moves it: GUARD loses it on both the client and the
            // server.
            Player.SetActiveGears("ACIDBURN", gear.guid.ToString());
            Assert.True(Boot.Until(() => changed.Count == 2));
            Assert.Empty(Player.GetMyCharacter("GUARD").Gears);
            Assert.Equal(gear.guid, Player.GetMyCharacter("ACIDBURN").Gears.Single().guid);
            Assert.Equal("ACIDBURN", Player.Inventory.GetGearByID(gear.guid).equipedOnChar);
            Assert.Empty(server.World.Characters.Get("GUARD").Gears);

            // An empty string clears ACIDBURN's loadout, so the gear comes back in the removed
            // list and is equipped on no character.
            Player.SetActiveGears("ACIDBURN", "");
            Assert.True(Boot.Until(() => changed.Count == 3));
            Assert.Equal(gear.guid, lastRemoved.Single().guid);
            Assert.Null(Player.Inventory.GetGearByID(gear.guid).equipedOnChar);
        }

        [Fact]
        public void ConsumablesLoadoutAndSale()
        {
            StandInServer server = Boot.ToMain();
            // The player starts with 3 of this consumable.
            Assert.Equal(3, Player.Inventory.GetConsumable(Seed.CONSUMABLE).amount);

            Player.SetActiveConsumables(Seed.CONSUMABLE);
            Assert.True(Boot.Until(() => Player.Profile.ActiveConsumables.Count == 1));
            // Setting it active takes one from the inventory: 3 becomes 2.
            Assert.Equal(2, Player.Inventory.GetConsumable(Seed.CONSUMABLE).amount);
            Assert.Equal(new[] { Seed.CONSUMABLE }, server.World.Profile.ActiveConsumables);

            bool? sold = null;
            Player.SellConsumables(Seed.CONSUMABLE, 1, ok => sold = ok);
            Assert.True(Boot.Until(() => sold != null));
            // Selling one takes 2 down to 1 and leaves the active list as it was.
            Assert.True(sold);
            Assert.Equal(1, Player.Inventory.GetConsumable(Seed.CONSUMABLE).amount);
            Assert.Equal(new[] { Seed.CONSUMABLE }, Player.Profile.ActiveConsumables);
            Assert.Equal(1, server.World.Profile.Inventory.GetConsumable(Seed.CONSUMABLE).amount);
        }

        [Fact]
        public void ConsumableSaleOfZeroSendsNothingAndReplyNeedsConsumableList()
        {
            StandInServer server = Boot.ToMain();
            bool? sold = null;

            Player.SellConsumables(Seed.CONSUMABLE, 0, ok => sold = ok);
            Boot.Steps(5);
            // A sale goes out as a SetActiveConsumables request, so an empty list here shows a
            // zero amount is stopped before sending.
            Assert.Empty(server.RequestsOf(OperationCode.SetActiveConsumables));
            Assert.Null(sold);

            server.Handlers[OperationCode.SetActiveConsumables] = request => new Dictionary<byte, object>
            {
                { (byte)ParameterCode.ACTIVE_CONSUMABLE_IDS, Seed.CONSUMABLE },
            };
            // The reply holds only the active ids, with no consumable list, so the callback gets
            // false and neither the amount (3) nor the active list changes.
            Player.SellConsumables(Seed.CONSUMABLE, 1, ok => sold = ok);
            Assert.True(Boot.Until(() => sold != null));
            Assert.False(sold);
            Assert.Equal(3, Player.Inventory.GetConsumable(Seed.CONSUMABLE).amount);
            Assert.Empty(Player.Profile.ActiveConsumables);
        }

        [Fact]
        public void LevelUpDuringCombatIsShownOnReturnToMain()
        {
            StandInServer server = Boot.ToMain();
            // The event's payload, holding GUARD's character data, is reused for both pushes
            // below.
            Dictionary<byte, object> levelUp = new Dictionary<byte, object> { { 4, server.World.Characters.Get("GUARD").ToByteArray() } };
            // Outside combat the event is dropped.
            Assert.DoesNotContain("No CharacterLvlUp panel!", Boot.Logged(() =>
            {
                server.PushEvent(EventCode.CharacterLevelUp, levelUp);
                Boot.Steps(5);
                // Loading Main is what would show a level-up the client kept, so the message's
                // absence shows the event was dropped, not kept.
                SceneManager.LoadScene(Constants.Scenes.MAIN);
                Assert.True(Boot.Until(() => SceneManager.GetActiveScene().name == "Main"));
                Boot.Steps(5);
            }));

            // No battle is going on: the loading-complete reply only lets the client stay in the Combat scene.
            Assert.DoesNotContain("No CharacterLvlUp panel!", Boot.Logged(() =>
            {
                server.Handlers[OperationCode.BattleLoadingComplete] = request => null;
                SceneManager.LoadScene(Constants.Scenes.COMBAT);
                Assert.True(Boot.Until(() => SceneManager.GetActiveScene().name == "Combat"));
                // Pushed while in Combat, the event produces no message yet: it is held, not shown
                // at once.
                server.PushEvent(EventCode.CharacterLevelUp, levelUp);
                Boot.Steps(5);
            }));

            // ShowCharacterLevelUp was reached with the character; the panel's prefab does not exist here.
            Assert.Contains("No CharacterLvlUp panel!", Boot.Logged(() =>
            {
                // The message appears only now, so the event held in Combat is shown when Main
                // loads again.
                SceneManager.LoadScene(Constants.Scenes.MAIN);
                Assert.True(Boot.Until(() => SceneManager.GetActiveScene().name == "Main"));
                Boot.Steps(5);
            }));
        }
    }
}
