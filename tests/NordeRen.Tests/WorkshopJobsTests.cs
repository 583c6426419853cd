/*
 * Exercises the client's gear workshop against a StandInServer: crafting through the craft page
 * and machine, and selling, repairing, upgrading and breaking a worn gear. ToMainWearingTheGear
 * edits the server's world before boot, so the client starts with the inventory's first gear also
 * worn by the GUARD character. The tests call User methods or craft page handlers and wait with
 * Boot.Until for the reply's effect. They check the client's inventory and wearer and the server's
 * world, plus the SellGear request's LEVEL_INDEX, which carries the action type. The page comes
 * either fully wired (OpenCraftPage) or bare and inactive, with private fields set by reflection
 * (BareCraftPage).
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GameServer;
using TypeDefs.Boosts;
using TypeDefs.Character;
using TypeDefs.Codes;
using TypeDefs.Craft;
using TypeDefs.Resources;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace NordeRen.Tests
{
    public class WorkshopJobsTests
    {
        /// <summary>
        /// UID of the character that wears the gear; Worn and the SellGear calls use it to reach
        /// the same character.
        /// </summary>
        const string WEARER = "GUARD";

        /// <summary>The world's one gear, worn by the first character (the inventory and the character hold copies).</summary>
        static StandInServer ToMainWearingTheGear(out Guid guid, int durability = 10, float craftBoost = 0)
        {
            StandInServer server = Boot.Prepare();
            // A CRAFT_MACHINE_COST boost is added only when a coefficient is given; the repair
            // test passes 0.5 and expects the cost scaled by it.
            if (craftBoost > 0) server.World.Profile.Boosts.boosts.Add(new BoostInfo { ID = BoostID.CRAFT_MACHINE_COST, boostCoef = craftBoost, durationSec = 3600 });
            Gear gear = server.World.Profile.Inventory.GetAllGearsList()[0];
            gear.equipedOnChar = WEARER;
            gear.durability.count = durability;
            foreach (Character c in server.World.Characters.Values)
            {
                // The wearer gets a copy made by a byte round trip, so the inventory and the
                // character hold separate objects with the same guid; the upgrade test relies on
                // this.
                if (c.UID == WEARER) c.SetGears(new List<Gear> { Gear.FromByteArray(gear.ToByteArray()) });
            }
            guid = gear.guid;
            // All edits are made to the world before ToMain, so the client receives them when it
            // starts.
            return Boot.ToMain(server);
        }

        static User User { get { return NordeRen.Instance.User; } }

        static Gear Worn(Guid guid)
        {
            // Find gives null once the gear has left the wearer's list, which the sell and break
            // tests wait for.
            return User.GetMyCharacter(WEARER).Gears.Find(g => g.guid == guid);
        }

        static void SetWorldGold(StandInServer server, int gold)
        {
            // This sets gold only in the server's world; the client is expected to take it from
            // the resource list a later reply carries.
            server.World.Profile.Inventory.SetRes(new Resource(ResType.GOLD, gold, -1));
        }

        /// <summary>
        /// The craft page as its prefab would give it (StoryJobsTests.Wire), under a canvas group: the machine with its
        /// ten reels of 8 rows and its three league locks, and a gear icon for the page's list and the description.
        /// Activated, it builds itself (OnEnable) as in the program; the steps let its gear list fill.
        /// </summary>
        static CraftPage OpenCraftPage()
        {
            GameObject canvas = new GameObject("Canvas");
            canvas.AddComponent<CanvasGroup>();
            GameObject go = new GameObject("CraftPage");
            // Kept inactive while the fields are wired, so OnEnable first runs at the
            // SetActive(true) below, with everything set.
            go.SetActive(false);
            go.transform.SetParent(canvas.transform, false);
            CraftPage page = go.AddComponent<CraftPage>();
            CraftMachine machine = new GameObject("CraftMachine").AddComponent<CraftMachine>();
            machine.transform.SetParent(go.transform, false);
            machine.craftPage = page;
            machine.slots = new GameObject("Slots", typeof(RectTransform)).transform;
            machine.reel = new GameObject[10];
            for (int i = 0; i < machine.reel.Length; i++)
            {
                machine.reel[i] = new GameObject("Reel" + i);
                for (int row = 0; row < 8; row++) new GameObject("Row" + row).transform.SetParent(machine.reel[i].transform, false);
            }
            machine.closedSlots = new GameObject[3];
            for (int i = 0; i < machine.closedSlots.Length; i++) machine.closedSlots[i] = new GameObject("Closed" + i, typeof(Text));
            machine.gearDescriptionPanel = new GameObject("GearDescription").AddComponent<GearDescriptionPanel>();
            machine.gearDescriptionPanel.gearViewPrefab = GearIcon();
            StoryJobsTests.Wire(machine.gearDescriptionPanel, 1);
            StoryJobsTests.Wire(machine, 2);
            page.craftMachine = machine;
            page.gearElementPrefab = GearIcon().gameObject;
            StoryJobsTests.Wire(page, 2);
            page.scrollHorizontalPanel.gameObject.SetActive(false);   // its arrows need canvas groups the wiring does not give
            go.SetActive(true);
            Boot.Steps(5);
            return page;
        }

        static CharItemsIcon GearIcon()
        {
            CharItemsIcon icon = new GameObject("GearIcon").AddComponent<CharItemsIcon>();
            StoryJobsTests.Wire(icon, 2);
            icon.gearRarityColors = new Color[4];
            return icon;
        }

        /// <summary>The gears of the client's inventory that are not among the given ones.</summary>
        static List<Gear> GearsBut(HashSet<Guid> before)
        {
            // Comparing against a snapshot of guids is how the crafted gears are told apart from
            // the gear already owned.
            return User.Inventory.GetAllGearsList().FindAll(g => !before.Contains(g.guid));
        }

        static HashSet<Guid> GearGuids()
        {
            return new HashSet<Guid>(User.Inventory.GetAllGearsList().ConvertAll(g => g.guid));
        }

        [Fact]
        public void TwoCraftsFromTheCraftButtonSpinTheReelsAndPutBothGearsInTheInventory()
        {
            StandInServer server = Boot.ToMain();
            // 321 gold before two crafts and 121 after, so each craft costs 100.
            SetWorldGold(server, 321);
            CraftPage page = OpenCraftPage();
            CraftMachine machine = page.craftMachine;
            HashSet<Guid> before = GearGuids();

            machine.craftButton.onClick.Invoke();
            // The machine is ready for another click only once the new gear has arrived, the slots
            // panel has stopped and the craft button is enabled again.
            Assert.True(Boot.Until(() => GearsBut(before).Count == 1 && !machine.IsSlotsPanelMoving && machine.craftButton.enabled));
            page.gameObject.SetActive(false);   // the page click still works after the page is hidden and shown again
            page.gameObject.SetActive(true);
            page.craftPageButton.onClick.Invoke();   // from the crafted gear back to the machine
            Assert.True(Boot.Until(() => machine.craftButton.gameObject.activeSelf));
            machine.craftButton.onClick.Invoke();
            Assert.True(Boot.Until(() => GearsBut(before).Count == 2 && !machine.IsSlotsPanelMoving && machine.craftButton.enabled));

            List<Dictionary<byte, object>> crafts = server.RequestsOf(OperationCode.Craft);
            Assert.Equal(2, crafts.Count);
            // The first craft is sent with MOD false.
            Assert.Equal(false, crafts[0][(byte)ParameterCode.MOD]);
            CraftMFInfo info = VConfigs.Instance.GetCraftInfo().info[0];
            foreach (Gear gear in GearsBut(before))
            {
                Assert.Equal(Seed.GEARS[0], gear.name);
                Assert.Equal(4, gear.boost.Count);   // one modifier per modifier reel, as the reply's ModifierList
                // Every modifier must carry the type and value of the first CraftMFInfo entry in
                // the craft config.
                Assert.All(gear.boost, m => Assert.Equal((info.type, info.val), (m.type, m.amount)));
                // The server's world must also hold each crafted gear.
                Assert.NotNull(server.World.Profile.Inventory.GetGearByID(gear.guid));
            }
            Assert.Equal(121, User.GetResCount(ResType.GOLD));   // twice the craft cost of the league's CraftInfo
        }

        [Fact]
        public void SellRemovesTheGearFromInventoryAndWearerAndTakesTheRepliedResources()
        {
            StandInServer server = ToMainWearingTheGear(out Guid guid);
            Assert.NotNull(Worn(guid));
            SetWorldGold(server, 777);
            bool? sold = null;
            // sold stays null until the event fires, which is what Until waits on, and then holds
            // the success flag.
            User.onGearSellEvent += (ok, g) => sold = ok;

            User.SellGear(guid, WEARER);
            Assert.True(Boot.Until(() => sold.HasValue));

            Assert.True(sold.Value);
            Assert.Null(User.Inventory.GetGearByID(guid));
            Assert.Null(Worn(guid));
            // Gold equals the world's 777 after the sale, so the client takes the replied resource
            // list as it stands rather than adding to its own count.
            Assert.Equal(777, User.GetResCount(ResType.GOLD));
            Assert.Null(server.World.Profile.Inventory.GetGearByID(guid));
            Dictionary<byte, object> request = server.RequestsOf(OperationCode.SellGear)[0];
            // The gear goes out as its guid string, and LEVEL_INDEX carries the SellGearType, here
            // SELL.
            Assert.Equal(guid.ToString(), request[(byte)ParameterCode.GEAR_ID]);
            Assert.Equal((int)SellGearType.SELL, request[(byte)ParameterCode.LEVEL_INDEX]);
        }

        [Fact]
        public void ASellReplyWithoutTheGearGuidSellsNothing()
        {
            StandInServer server = ToMainWearingTheGear(out Guid guid);
            SetWorldGold(server, 777);
            // This reply carries only a resource list and no gear guid, so the client must report
            // failure, keep the gear in its inventory and on the wearer, and leave its gold
            // unchanged.
            server.Handlers[OperationCode.SellGear] = request => new Dictionary<byte, object>
            {
                { (byte)ParameterCode.RESOURCE_LIST, new ResourceList { ress = server.World.Profile.Inventory.GetAllRess() }.ToByteArray() },
            };
            int gold = User.GetResCount(ResType.GOLD);
            bool? sold = null;
            User.onGearSellEvent += (ok, g) => sold = ok;

            User.SellGear(guid, WEARER);
            Assert.True(Boot.Until(() => sold.HasValue));

            Assert.False(sold.Value);
            Assert.NotNull(User.Inventory.GetGearByID(guid));
            Assert.NotNull(Worn(guid));
            Assert.Equal(gold, User.GetResCount(ResType.GOLD));
        }

        [Fact]
        public void RepairRestoresDurabilityAndPaysTheRepairCostScaledByTheCraftBoost()
        {
            StandInServer server = ToMainWearingTheGear(out Guid guid, 4, 0.5f);
            int gold = User.GetResCount(ResType.GOLD);
            Gear repaired = null;
            int durability = -1;

            User.RepairGear(guid.ToString(), (ok, gear, dur) => { repaired = gear; durability = dur; });
            Assert.True(Boot.Until(() => repaired != null));

            // repair cost of the gear's rarity (20 gold) x 6 missing points x coefficient 0.5
            Assert.Equal(gold - 60, User.GetResCount(ResType.GOLD));
            Assert.Equal(gold - 60, server.World.Profile.Inventory.GetResCount(ResType.GOLD));
            // The callback gets the restored durability, 10 from 4, and both the inventory copy
            // and the worn copy must show it.
            Assert.Equal(10, durability);
            Assert.Equal(10, User.Inventory.GetGearByID(guid).durability.count);
            Assert.Equal(10, Worn(guid).durability.count);
            Assert.Equal((int)SellGearType.REPAIR, server.RequestsOf(OperationCode.SellGear)[0][(byte)ParameterCode.LEVEL_INDEX]);
        }
        [Fact]
        public void UpgradePutsTheRepliedGearInInventoryAndOnTheWearerAndPaysTheUpgradeCost()
        {
            StandInServer server = ToMainWearingTheGear(out Guid guid);
            int gems = User.GetResCount(ResType.GEMS);
            // Before the upgrade the two are different objects (the byte copy); afterwards both
            // must be the very gear object from the reply.
            Assert.NotSame(User.Inventory.GetGearByID(guid), Worn(guid));
            Gear upgraded = null;

            User.UpgradeGear(guid.ToString(), (gear, maxDurability) => upgraded = gear);
            Assert.True(Boot.Until(() => upgraded != null));

            Assert.Same(upgraded, User.Inventory.GetGearByID(guid));
            Assert.Same(upgraded, Worn(guid));
            Assert.Equal(gems - 10, User.GetResCount(ResType.GEMS));   // the upgrade cost of the gear's rarity
            Assert.Equal(gems - 10, server.World.Profile.Inventory.GetResCount(ResType.GEMS));
            Assert.Equal((int)SellGearType.UPGRADE, server.RequestsOf(OperationCode.SellGear)[0][(byte)ParameterCode.LEVEL_INDEX]);
        }

        /// <summary>A craft page without its prefab (kept inactive, so its views are never built): only the parts its handlers touch.</summary>
        static CraftPage BareCraftPage()
        {
            GameObject go = new GameObject("CraftPage");
            go.SetActive(false);
            CraftPage page = go.AddComponent<CraftPage>();
            page.craftMachine = go.AddComponent<CraftMachine>();
            // The icon dictionary the handlers read is set empty through reflection, so they find
            // no icon for any gear.
            Field("_myGear").SetValue(page, new Dictionary<Guid, CharItemsIcon>());
            page.Init(null);
            return page;
        }

        static FieldInfo Field(string name)
        {
            // If the name matches no private instance field, GetField returns null and the
            // SetValue call on it throws.
            return typeof(CraftPage).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        }

        [Fact]
        public void GearBreakInTheCraftPageTakesTheGearOffItsWearer()
        {
            StandInServer server = ToMainWearingTheGear(out Guid guid);
            CraftPage page = BareCraftPage();

            // The page is inactive, yet its machine is expected to record the broken gear with
            // durability 0 while the gear leaves its wearer.
            server.BreakGear(guid);
            Assert.True(Boot.Until(() => Worn(guid) == null));

            Assert.Equal(guid, page.craftMachine.brokenGear.guid);
            Assert.Equal(0, page.craftMachine.brokenGear.durability.count);
        }

        [Fact]
        public void GearBreakInAFightUpdatesTheGearWhenMainLoads()
        {
            StandInServer server = ToMainWearingTheGear(out Guid guid);
            SceneManager.LoadScene(Constants.Scenes.COMBAT);
            Assert.True(Boot.Until(() => SceneManager.GetActiveScene().name == Constants.Scenes.COMBAT));
            // Inventory requests are counted while in combat, so a later increase shows that
            // loading Main fetched the inventory again.
            int inventories = server.RequestsOf(OperationCode.GetInventory).Count;

            server.BreakGear(guid);
            Boot.Steps(5);
            SceneManager.LoadScene(Constants.Scenes.MAIN);

            Assert.True(Boot.Until(() => server.RequestsOf(OperationCode.GetInventory).Count > inventories));
            Assert.True(Boot.Until(() => User.Inventory.GetGearByID(guid).durability.count == 0));
        }

        [Fact]
        public void TheCraftPageRunsOneGearActionAtATime()
        {
            StandInServer server = ToMainWearingTheGear(out Guid guid);
            CraftPage page = BareCraftPage();
            // The selected gear is the inventory's own instance, set through reflection.
            Field("_selectedGear").SetValue(page, User.Inventory.GetGearByID(guid));

            // Four actions in the same frame, before any reply: all go out as SellGear, so a
            // single SellGear request shows the repair, the upgrade and the second sale were all
            // refused while the first sale ran.
            page.SellSelectedGear();
            page.RepairSelectedGear();
            page.UpgradeSelectedGear();
            page.SellSelectedGear();
            Boot.Steps(5);

            Assert.Single(server.RequestsOf(OperationCode.SellGear));
            Assert.Null(User.Inventory.GetGearByID(guid));

            // the reply frees the page again (here the sold gear has no icon on it: a failed sale, as far as the page knows)
            page.SellSelectedGear();
            Boot.Steps(5);
            // The second request shows the page took an action again once the first reply had
            // come.
            Assert.Equal(2, server.RequestsOf(OperationCode.SellGear).Count);
        }
    }
}
