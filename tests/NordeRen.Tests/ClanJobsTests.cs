/*
 * Drives the clan client, the ClanController reached through NordeRen.Instance.Clan, against the
 * StandInServer that Boot.ToMain returns, with one xUnit fact per clan job. The jobs covered are
 * listing, creating and editing, membership, chat and card donations, the chest reward, tower
 * work, war attacks and several clan screens. Each fact subscribes to the controller's events or
 * reads its state, sends a request, runs Steps so that frames pass, then asserts on both sides:
 * the client's User and Clan.ClanData, and the server's world and recorded requests. Screens are
 * built without prefabs by Panel, which fills their public object fields by reflection.
 * CreateClan, JoinAndLoad and SwitchClanEvent bundle request sequences that several facts need in
 * the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameServer;
using TypeDefs.Character;
using TypeDefs.Clans.Chat;
using TypeDefs.Clans.ClanData;
using TypeDefs.Codes;
using TypeDefs.Resources;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NordeRen.Tests
{
    public class ClanJobsTests
    {
        /// <summary>
        /// Properties rather than stored fields, so every access reads NordeRen.Instance again and
        /// follows whatever instance the latest Boot.ToMain left behind.
        /// </summary>
        static ClanController Clan { get { return NordeRen.Instance.Clan; } }
        static User User { get { return NordeRen.Instance.User; } }

        /// <summary>
        /// Every wait after a request goes through this fixed count, and the facts assert right
        /// after it, so each reply is expected to be handled within these five steps.
        /// </summary>
        static void Steps()
        {
            Boot.Steps(5);
        }

        /// <summary>A new clan costs 1000 gold: the world's player gets the 500 it lacks first.</summary>
        static void CreateClan(string name)
        {
            // The gold goes to the server world's profile, not to the client's User. The create
            // fact then expects the client to hold 0 gold, so this top-up plus the seeded gold
            // exactly covers the price.
            StandInServer.Current.World.Profile.Inventory.AddRes(new Resource(ResType.GOLD, 500));
            Clan.CreateClan(new ClanBaseData { name = name, description = "Ours.", icon = new StringPair("black", "axe") });
            Steps();
        }

        static void JoinAndLoad(long clanUID)
        {
            // true asks to join; the leave calls elsewhere pass false with the clan's uid.
            Clan.JoinLeaveClan(true, clanUID);
            Steps();
            // Loads the joined clan into Clan.ClanData, which the callers read right after; the
            // join on its own is followed by this refresh in every use.
            Clan.RefreshMyClanData(true);
            Steps();
        }

        /// <summary>The world's player clan goes into another event, and the client is told (ClanEventUpdate).</summary>
        static void SwitchClanEvent(StandInServer server, ClanEventData.EventType type)
        {
            // The server's clan object is changed in place, and the client learns of it only
            // through the pushed event below, which carries the whole serialized clan under
            // CLAN_DATA.
            ClanData clan = server.World.PlayerClan;
            clan.currentEvent.type = type;
            server.PushEvent(EventCode.ClanEventUpdate, new Dictionary<byte, object> { { (byte)ParameterCode.CLAN_DATA, clan.ToByteArray() } });
            Steps();
        }

        /// <summary>A screen without its prefab: every public object field filled with a plain object, left inactive.</summary>
        static Component Panel(Type type, int depth = 2)
        {
            // The object is made inactive before AddComponent, so in Unity the component's Awake
            // and OnEnable do not run until a fact activates it, after its fields are filled.
            GameObject go = new GameObject(type.Name);
            go.SetActive(false);
            Component c = go.AddComponent(type);
            // InputField gets a Text on its own object as its placeholder; placeholder is a
            // property, so the field loop below would not reach it.
            if (c is InputField) ((InputField)c).placeholder = go.AddComponent<Text>();
            foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Fields the component already set for itself are kept.
                if (f.GetValue(c) != null) continue;
                // GameObject and Transform fields get new, active, unparented objects. Component
                // fields get a nested Panel one depth lower, so the default 2 builds the screen,
                // its components and theirs, and deeper component fields stay null. Abstract types
                // are skipped because AddComponent cannot create them.
                if (f.FieldType == typeof(GameObject)) f.SetValue(c, new GameObject(f.Name));
                else if (f.FieldType == typeof(Transform)) f.SetValue(c, new GameObject(f.Name).transform);
                else if (depth > 0 && typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract) f.SetValue(c, Panel(f.FieldType, depth - 1));
            }
            return c;
        }

        [Fact]
        public void TopSearchAndRecommendedListTheWorldsClans()
        {
            StandInServer server = Boot.ToMain();
            ClanTopCollection top = null;
            ShortClanInfoCollection byName = null, recommended = null;
            Clan.onClansTopEvent += t => top = t;
            Clan.onClanListByNameEvent += l => byName = l;
            Clan.onRecommendedClansEvent += l => recommended = l;

            // The top list and the two list calls below each report through their own event.
            Clan.GetTopClans();
            Steps();
            // A name search fills the by-name event, and the seeded clan matching "owl" is the
            // first one. An empty name comes back as the recommended list, and its request, the
            // second GetClanList recorded, carries no SKIN_ID.
            Clan.GetClanList("owl");
            Steps();
            Clan.GetClanList("");
            Steps();

            // Top order follows Seed.CLAN_NAMES with positions counted from 1, so the two seeded
            // clans are at positions 1 and 2.
            Assert.Equal(Seed.CLAN_NAMES, top.collection.Select(t => t.data.name).ToArray());
            Assert.Equal(new[] { 1, 2 }, top.collection.Select(t => t.position).ToArray());
            Assert.Equal(Seed.CLAN_UIDS[0], byName.collection.Single().uid);
            Assert.Equal(2, recommended.collection.Count);
            Assert.False(server.RequestsOf(OperationCode.GetClanList)[1].ContainsKey((byte)ParameterCode.SKIN_ID));
        }

        [Fact]
        public void CreateThenEditKeepsTheClanAndMakesThePlayerItsLeader()
        {
            StandInServer server = Boot.ToMain();
            ClanData created = null, edited = null;
            Clan.onCreateClanEvent += c => created = c;
            Clan.onEditClanEvent += c => edited = c;

            CreateClan("Test Clan");
            // The uid is read after creation so the edit below can be checked to keep it.
            long uid = User.Profile.clanUID;
            Assert.NotNull(created);
            Assert.Equal(0, User.Inventory.GetResCount(ResType.GOLD));
            Assert.Equal(uid, server.World.Profile.clanUID);
            Assert.Equal("Test Clan", Clan.ClanData.baseData.name);
            Assert.True(Clan.IsLeader());

            // The edit sends the existing baseData back through CreateClan. The controller answers
            // with onEditClanEvent, and the world still holds 3 clans, the two seeded plus this
            // one, so no second clan is made.
            ClanBaseData edit = Clan.ClanData.baseData;
            edit.description = "Changed.";
            Clan.CreateClan(edit);
            Steps();

            Assert.Equal("Changed.", edited.baseData.description);
            Assert.Equal(uid, User.Profile.clanUID);
            Assert.Equal(3, server.World.Clans.Count);
        }

        [Fact]
        public void RequestsRolesKickAndInviteChangeTheMembers()
        {
            StandInServer server = Boot.ToMain();
            CreateClan("Test Clan");
            // A seeded clan's leader stands in as the applicant. The request is put straight into
            // the server's list, and the refresh below is how the client sees it.
            long rival = Seed.CLAN_LEADERS[0];
            server.World.PlayerClan.requests.Add(rival);
            Clan.RefreshMyClanData();
            Steps();
            Assert.Contains(rival, Clan.ClanData.requests);
            List<bool> invites = new List<bool>();
            // Records the isInvite flag of each member-related event.
            Clan.onMemberRelatedActionEvent += (isInvite, m) => invites.Add(isInvite);

            // Accepting makes the applicant a member and empties the server's request list.
            Clan.ProcessJoinClanRequest(rival, true);
            Steps();
            Assert.NotNull(Clan.GetMember(rival));
            Assert.Empty(server.World.PlayerClan.requests);

            Clan.RefreshMyClanData();
            Steps();
            Clan.ChangeMemberRole(rival, (int)ClanMember.Role.CO_LEADER);
            Steps();
            Assert.Equal(ClanMember.Role.CO_LEADER, Clan.GetUserRole(rival));

            // Role 0 removes the member: GetMember then returns null.
            Clan.ChangeMemberRole(rival, 0);
            Steps();
            Assert.Null(Clan.GetMember(rival));
            // Three events in order: the accepted request reports true, while the role change and
            // the kick report false.
            Assert.Equal(new[] { true, false, false }, invites.ToArray());

            Clan.InviteUserToClan(Seed.CLAN_LEADERS[1]);
            Steps();
            // The server keeps sent invites keyed by the invited user, with the inviting clan's
            // uid as the value.
            Assert.Equal(User.Profile.clanUID, server.World.ClanInvitesSent[Seed.CLAN_LEADERS[1]]);
        }

        [Fact]
        public void JoinAsksARequestClanEntersAnOpenOneAndLeaveClearsTheClan()
        {
            StandInServer server = Boot.ToMain();
            // The second seeded clan only takes requests: joining it leaves clanUID at 0 and adds
            // the player to its requests.
            Clan.JoinLeaveClan(true, Seed.CLAN_UIDS[1]);
            Steps();
            Assert.Equal(0, User.Profile.clanUID);
            Assert.Contains(User.Profile.ID, server.World.GetClan(Seed.CLAN_UIDS[1]).requests);

            // The first seeded clan is open. Joining it gives 2 members, its leader and the
            // player.
            JoinAndLoad(Seed.CLAN_UIDS[0]);
            Assert.Equal(Seed.CLAN_UIDS[0], User.Profile.clanUID);
            Assert.Equal(2, Clan.GetNumClanMembers(Clan.ClanData));
            Assert.Equal(Seed.CLAN_NAMES[0], Clan.ClanData.baseData.name);

            // Leaving clears both the profile's clanUID and Clan.ClanData.
            Clan.JoinLeaveClan(false, Seed.CLAN_UIDS[0]);
            Steps();
            Assert.Equal(0, User.Profile.clanUID);
            Assert.Null(Clan.ClanData);

            // Accepting an invite from the request-only clan joins it directly, with no request
            // step.
            Clan.ProcessClanInvite(Seed.CLAN_UIDS[1], true);
            Steps();
            Assert.Equal(Seed.CLAN_UIDS[1], User.Profile.clanUID);
        }

        [Fact]
        public void AnotherClansDataReachesListenersButNotThePlayersClan()
        {
            Boot.ToMain();
            JoinAndLoad(Seed.CLAN_UIDS[0]);
            ClanDataResponse seen = null;
            Clan.onGetClanDataEvent += r => seen = r;

            // Data for a clan other than the player's goes only to onGetClanDataEvent. The
            // player's own ClanData still holds the first clan afterwards.
            Clan.GetClanData(Seed.CLAN_UIDS[1], false, 1, 2);
            Steps();

            Assert.Equal(Seed.CLAN_NAMES[1], seen.clanData.baseData.name);
            Assert.Single(seen.clanUserInfoCollection.collection);
            Assert.Equal(Seed.CLAN_NAMES[0], Clan.ClanData.baseData.name);
        }

        [Fact]
        public void ChatCardRequestsDonationsAndTheClanChest()
        {
            StandInServer server = Boot.ToMain();
            JoinAndLoad(Seed.CLAN_UIDS[0]);
            List<ClanMsgA> posted = new List<ClanMsgA>();
            Clan.onNewClanMessageEvent += m => posted.Add(m);

            Clan.SendMessageToClan("hello");
            Steps();
            Clan.RequestSm(Seed.SPECIALS[1]);
            Steps();
            Assert.Equal("hello", ((ClanTextMessage)posted[0]).msgText);
            // Three messages: the rival's card request already in the seeded chat, the text and
            // the player's own request. GetFarthestPlayerSmRequest picks the player's own request
            // out of them.
            Assert.Equal(3, Clan.ClanChat.GetMessages().Count);
            ClanMsgA mine = Clan.GetFarthestPlayerSmRequest(Clan.ClanChat.GetMessages());
            Assert.Equal(Seed.SPECIALS[1], ((ClanSmRequest)mine).smUID);

            string donated = null;
            Clan.onDonateSmEvent += sm => donated = sm;
            // Donates SPECIALS[0] to the rival leader's request. The player's single card goes to
            // 0, the request's recd becomes 1, and its donators entry is keyed by the donor's user
            // id with amount 1.
            Clan.DonateSm(Seed.CLAN_LEADERS[0], Seed.SPECIALS[0]);
            Steps();
            Assert.Equal(Seed.SPECIALS[0], donated);
            Assert.Equal(0, User.Inventory.GetUserSM(Seed.SPECIALS[0]).first);
            ClanSmRequest rivals = (ClanSmRequest)Clan.ClanChat.GetMessages().First(m => m.userID == Seed.CLAN_LEADERS[0]);
            Assert.Equal(1, rivals.recd);
            Assert.Equal(1, rivals.donators[User.Profile.ID].amount);

            // The clan's chest event ends; the page's reward button claims the chest once, a second claim is refused.
            new GameObject("OverlayCanvas") { tag = "OverlayCanvas" }.AddComponent<Canvas>();
            server.EndClanChestEvent(Seed.CLAN_UIDS[0]);
            Steps();
            Assert.True(Clan.ClanData.rewardData.CanClaimReward(User.Profile.ID));
            int gold = User.GetResCount(ResType.GOLD);
            MyClanPage page = (MyClanPage)Panel(typeof(MyClanPage));
            // Both clicks send ClaimClanReward, 2 requests in all, but only the first pays: gold
            // rises by 50 once, and client and server gold end equal.
            page.OnChestRewardButtonClick();
            Steps();
            page.OnChestRewardButtonClick();
            Steps();
            Assert.Equal(gold + 50, User.GetResCount(ResType.GOLD));
            Assert.Equal(server.World.Profile.Inventory.GetResCount(ResType.GOLD), User.GetResCount(ResType.GOLD));
            Assert.False(Clan.ClanData.rewardData.CanClaimReward(User.Profile.ID));
            Assert.Equal(2, server.RequestsOf(OperationCode.ClaimClanReward).Count);
        }

        [Fact]
        public void AClanMatesProfileOpensWithTheirStatsCharactersAndClan()
        {
            Boot.ToMain();
            JoinAndLoad(Seed.CLAN_UIDS[0]);
            // The profile screen's tab needs an Image and a Button on its object, and its
            // character scroll view needs a LayoutElement, none of which Panel adds.
            PlayerProfilePanel profile = (PlayerProfilePanel)Panel(typeof(PlayerProfilePanel));
            TabView tab = (TabView)Panel(typeof(TabView));
            tab.gameObject.AddComponent<Image>();
            tab.gameObject.AddComponent<Button>();
            profile.tabsList = new[] { tab };
            profile.charScrollView.gameObject.AddComponent<LayoutElement>();

            // Opens the first seeded clan leader's profile. The labels fill asynchronously, so the
            // fact waits for the wins label before reading the rest.
            profile.Init(Seed.CLAN_LEADERS[0], (ModalPanel)Panel(typeof(ModalPanel)), ClanMember.Role.LEADER);
            Assert.True(Boot.Until(() => profile.winsLabel.text == "3"));

            Assert.Equal("75%", profile.winrateLabel.text);
            Assert.Equal(2, profile.charactersContainer.childCount);
            Assert.Equal(Seed.CLAN_NAMES[0], profile.clanNameLabel.text);
        }

        [Fact]
        public void DonatingPastTheCapIsRefusedByTheRequestView()
        {
            StandInServer server = Boot.ToMain();
            JoinAndLoad(Seed.CLAN_UIDS[0]);
            // A bare request view is enough, since IsPlayerDonatedMax only reads the request
            // passed in.
            ClanCardRequestMessage view = new UnityEngine.GameObject().AddComponent<ClanCardRequestMessage>();
            // Message 0 is the rival's seeded card request. The cap of 1 per user is set on the
            // client's copy only.
            ClanSmRequest request = (ClanSmRequest)Clan.ClanChat.GetMessages()[0];
            request.maxDonatePerUser = 1;
            Assert.False(view.IsPlayerDonatedMax(request));

            Clan.DonateSm(Seed.CLAN_LEADERS[0], Seed.SPECIALS[0]);
            Steps();
            // Read again after the donation, since the update can put a new message object in that
            // slot, and the cap is set again on the copy now held.
            request = (ClanSmRequest)Clan.ClanChat.GetMessages()[0];
            request.maxDonatePerUser = 1;
            Assert.True(view.IsPlayerDonatedMax(request));

            // The player has no card left: the server refuses and the inventory stays as it is.
            string donated = null;
            Clan.onDonateSmEvent += sm => donated = sm;
            Clan.DonateSm(Seed.CLAN_LEADERS[0], Seed.SPECIALS[0]);
            Steps();
            // No reply event fires and the server's recd stays at 1.
            Assert.Null(donated);
            Assert.Equal(1, ((ClanSmRequest)server.World.ClanChats[Seed.CLAN_UIDS[0]].GetMessages()[0]).recd);
        }

        [Fact]
        public void TowerDonateAssignTrapsAndCharacterInfo()
        {
            StandInServer server = Boot.ToMain();
            CreateClan("Test Clan");
            Clan.RefreshMyClanData();
            Steps();
            string guard = Seed.CHARACTERS[0];

            // false donates the character to the tower, and true takes it back at the end of the
            // fact.
            Clan.DonateCharacter(guard, false);
            Steps();
            Assert.True(User.GetMyCharacter(guard).TowerSpecific.donated);

            bool assigned = false;
            Clan.onCharAssignedEvent += () => assigned = true;
            // The guard lands on level 0, point 1 of the tower, the place asserted below.
            Clan.AssignCharacterToTower(0, 1, 0);
            Steps();
            Assert.True(assigned);
            Assert.True(User.GetMyCharacter(guard).TowerSpecific.inTower);
            Assert.Equal(guard, Clan.ClanData.tower.levels[0].levelPoints[1].characterShort.characterUID);

            Clan.SetAnActiveTrapToTower(Seed.TRAP, 0);
            Steps();
            Assert.Equal(Seed.TRAP, Clan.ClanData.tower.levels[0].activeTrap.uid);

            StringIntIntPair upgraded = null;
            Clan.onTrapUpgradeEvent += t => upgraded = t;
            // Spending SPECIALS[2] upgrades the trap to 1, counts one trap donation for the
            // player, and uses up the card.
            Clan.UpgradeTrap(Seed.SPECIALS[2], Seed.TRAP);
            Steps();
            Assert.Equal(1, upgraded.first);
            Assert.Equal(1, Clan.GetMember(User.Profile.ID).trapDonated);
            Assert.Equal(0, User.Inventory.GetUserSM(Seed.SPECIALS[2]).first);

            Character info = null;
            Clan.onGetCharacterEvent += c => info = c;
            Clan.GetCharacterInfo(Seed.CLAN_LEADERS[1], guard);
            Steps();
            Assert.Equal(Seed.CLAN_LEADERS[1], info.ownerID);

            // The drone for level 1 is seeded character CHARACTERS[2] with ownerID -1. Level 2 has
            // no drone and gives null.
            Character drone = Clan.GetDronCharacterByLevel(1);
            Assert.Equal(Seed.CHARACTERS[2], drone.UID);
            Assert.Equal(-1, drone.ownerID);
            Assert.Null(Clan.GetDronCharacterByLevel(2));

            Clan.DonateCharacter(guard, true);
            Steps();
            // Taking the character back clears both donated and inTower.
            Assert.False(User.GetMyCharacter(guard).TowerSpecific.donated);
            Assert.False(User.GetMyCharacter(guard).TowerSpecific.inTower);
        }

        [Fact]
        public void AttackOnATowerPointFindsAMatch()
        {
            StandInServer server = Boot.ToMain();
            JoinAndLoad(Seed.CLAN_UIDS[0]);
            // The war data lists both seeded clans.
            Assert.Equal(2, Clan.WarData.clans.Count);
            bool started = false;
            // As the search panel does: the match-found event goes to matchmaking.
            VServer.Instance.AddEventCallback(EventCode.MatchFound, (code, parameters) => started = NordeRen.Instance.MM.ProcessMatchFoundEvent(parameters));

            // Attacks point 0 of level 0. The server marks that point of the other seeded clan's
            // tower as in combat, and the request carries LEVEL_INDEX 0.
            Clan.AttackTowerPoint(Seed.CHARACTERS[0], 0, 0);
            Steps();

            Assert.True(started);
            Assert.NotNull(NordeRen.Instance.MM.ArenaProps);
            Assert.True(server.World.GetClan(Seed.CLAN_UIDS[1]).tower.levels[0].levelPoints[0].inCombat);
            Assert.Equal(0, server.RequestsOf(OperationCode.AttackTowerPoint)[0][(byte)ParameterCode.LEVEL_INDEX]);
        }

        [Fact]
        public void ClansPageIsLockedBelowTheUnlockLeague()
        {
            StandInServer server = Boot.ToMain();
            ClansPage page = (ClansPage)Panel(typeof(ClansPage));
            // The page is active before Init; Panel left it inactive.
            page.gameObject.SetActive(true);

            // Below the unlock league the page shows the locked container and sends no list
            // request.
            page.Init();
            Assert.True(page.notAvailableClansContainer.activeSelf);
            Assert.Empty(server.RequestsOf(OperationCode.GetClanList));

            // Reaching the configured unlock league switches to the available container and sends
            // exactly one GetClanList.
            User.Profile.LeagueUID = VConfigs.Instance.GetSettings().clansUnlockLeague;
            page.Init();
            Assert.True(page.availableClansContainer.activeSelf);
            Assert.Single(server.RequestsOf(OperationCode.GetClanList));
        }

        [Fact]
        public void CreatePanelSendsOnlyANameOf3To32AndADescriptionOf1To255()
        {
            StandInServer server = Boot.ToMain();
            // Tops up the server's gold as CreateClan does, so only validation can stop the
            // request.
            server.World.Profile.Inventory.AddRes(new Resource(ResType.GOLD, 500));   // a new clan costs 1000 gold
            CreateClanPanel panel = (CreateClanPanel)Panel(typeof(CreateClanPanel));
            panel.Init(false);
            // Each pair breaks one limit: a 2-character name, a 33-character name, an empty
            // description and a 256-character description. The same panel takes all four in turn,
            // and none sends CreateClan.
            string[][] bad = { new[] { "ab", "d" }, new[] { new string('n', 33), "d" }, new[] { "abc", "" }, new[] { "abc", new string('d', 256) } };
            foreach (string[] entry in bad)
            {
                panel.clanNameInputField.onEndEdit.Invoke(entry[0]);
                panel.descriptionInputField.onEndEdit.Invoke(entry[1]);
                panel.createClanButton.onClick.Invoke();
            }
            Assert.Empty(server.RequestsOf(OperationCode.CreateClan));

            // A 32-character name with a 1-character description is the accepted edge and creates
            // the clan.
            panel.clanNameInputField.onEndEdit.Invoke(new string('n', 32));
            panel.descriptionInputField.onEndEdit.Invoke("d");
            panel.createClanButton.onClick.Invoke();
            Steps();
            Assert.Single(server.RequestsOf(OperationCode.CreateClan));
            Assert.Equal(new string('n', 32), Clan.ClanData.baseData.name);

            // The type arrows step through the four types once each.
            panel = (CreateClanPanel)Panel(typeof(CreateClanPanel));
            panel.Init(false);
            int steps = 0;
            // Clicks right until the button hides: 3 clicks go from the first type to the last of
            // four.
            for (; panel.clanTypeRightButton.gameObject.activeSelf; steps++) panel.clanTypeRightButton.onClick.Invoke();
            Assert.Equal(3, steps);
        }

        [Fact]
        public void AskingToJoinAByRequestClanRecordsARequestOnly()
        {
            StandInServer server = Boot.ToMain();
            ClanInfoPage page = (ClanInfoPage)Panel(typeof(ClanInfoPage));
            // As ClanAllInfoPanel fills its page.
            page.Init(Seed.CLAN_UIDS[1]);
            // The page is filled by the GetClanData reply, as ClanAllInfoPanel does it.
            Clan.onGetClanDataEvent += r => page.SetData(r.clanData, r.clanUserInfoCollection);
            Clan.GetClanData(Seed.CLAN_UIDS[1], false, new[] { 1, 2 });
            Steps();

            page.gameObject.SetActive(true);
            // Joining the request-only clan through the page records a request and changes neither
            // side's clanUID.
            page.joinButton.onClick.Invoke();
            Steps();
            Assert.Contains(User.Profile.ID, server.World.GetClan(Seed.CLAN_UIDS[1]).requests);
            Assert.Equal(0, User.Profile.clanUID);
            Assert.Equal(0, server.World.Profile.clanUID);
        }

        [Fact]
        public void LeavingIsRefusedDuringAnAttack()
        {
            StandInServer server = Boot.ToMain();
            JoinAndLoad(Seed.CLAN_UIDS[0]);
            ClanInfoPage page = (ClanInfoPage)Panel(typeof(ClanInfoPage));
            page.Init(Seed.CLAN_UIDS[0]);
            // The private confirm handler of the leave notice, reached by reflection.
            MethodInfo sureToLeave = typeof(ClanInfoPage).GetMethod("OnNoticeClickYes", BindingFlags.NonPublic | BindingFlags.Instance);

            // The Main scene's canvas, as the scene would hold it.
            new GameObject("OverlayCanvas") { tag = "OverlayCanvas" }.AddComponent<Canvas>();
            SwitchClanEvent(server, ClanEventData.EventType.ATTACK);
            Assert.Equal(ClanEventData.EventType.ATTACK, Clan.ClanData.currentEvent.type);
            sureToLeave.Invoke(page, null);
            Steps();
            // While the clan is in ATTACK, no JoinLeaveClan request with MOD false, the leave, is
            // sent, and the player stays in the clan.
            Assert.DoesNotContain(server.RequestsOf(OperationCode.JoinLeaveClan), r => !(bool)r[(byte)ParameterCode.MOD]);
            Assert.Equal(Seed.CLAN_UIDS[0], User.Profile.clanUID);

            // During CLAN_WAR_INPROGRESS the same confirmation goes through and the player leaves.
            SwitchClanEvent(server, ClanEventData.EventType.CLAN_WAR_INPROGRESS);
            sureToLeave.Invoke(page, null);
            Steps();
            Assert.Equal(0, User.Profile.clanUID);
        }

        [Fact]
        public void OnlyALeaderMayFillATowerPoint()
        {
            StandInServer server = Boot.ToMain();
            int asked = 0;
            CreateClan("Test Clan");
            CharacterDropSlot slot = (CharacterDropSlot)Panel(typeof(CharacterDropSlot));
            // As leader of a freshly created clan, the plus button calls the slot's callback.
            slot.InitCharDropSlot(0, 0, (line, point) => asked++);
            slot.plusButton.onClick.Invoke();
            Assert.Equal(1, asked);

            // Leaves and joins the first seeded clan as an ordinary member; the steps inside
            // JoinAndLoad also carry the leave's reply.
            Clan.JoinLeaveClan(false, User.Profile.clanUID);
            JoinAndLoad(Seed.CLAN_UIDS[0]);
            // The tower screen opens while the war is in matchmaking.
            new GameObject("OverlayCanvas") { tag = "OverlayCanvas" }.AddComponent<Canvas>();
            SwitchClanEvent(server, ClanEventData.EventType.CLAN_WAR_AVAILABLE_MATCHMAKING);
            slot = (CharacterDropSlot)Panel(typeof(CharacterDropSlot));
            slot.InitCharDropSlot(0, 0, (line, point) => asked++);
            // For a member during matchmaking the callback is not called. The refusal notice has
            // no prefab here, so the log line stands in for it.
            string log = Boot.Logged(slot.plusButton.onClick.Invoke);
            Assert.Equal(1, asked);
            // The member is told that only the leader can (the notice's prefab does not exist here).
            Assert.Contains("Info panel prefab is null", log);
        }
    }
}
