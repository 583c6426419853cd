// Plain stand-in for the game's server (not a rebuild: no game rules but the prices of Prices.cs): clans, their chat, card requests, rewards and war towers.
using System;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Clans;
using TypeDefs.Clans.Chat;
using TypeDefs.Clans.ClanData;
using TypeDefs.Clans.InfoSettings;
using TypeDefs.Codes;
using TypeDefs.Combat;
using TypeDefs.Consumables;
using TypeDefs.General;
using TypeDefs.General.Matchmaking;
using TypeDefs.League;
using TypeDefs.Resources;
using TypeDefs.Utils;

namespace GameServer
{
    public partial class World
    {
        /// <summary>Every clan of the world; the player's is the one named by Profile.clanUID.</summary>
        public readonly List<ClanData> Clans = Seed.ClanList();
        /// <summary>Clan uid to its chat.</summary>
        public readonly Dictionary<long, ClanChat> ClanChats = Seed.ClanChats();
        /// <summary>The one war going on: the first two seed clans.</summary>
        public WarData War = Seed.War();
        /// <summary>Characters of the other clan members (the player's are Characters).</summary>
        public readonly Dictionary<long, CharactersCollection> MembersCharacters = new Dictionary<long, CharactersCollection>
        {
            { Seed.CLAN_LEADERS[0], Seed.Characters(Seed.CLAN_LEADERS[0]) },
            { Seed.CLAN_LEADERS[1], Seed.Characters(Seed.CLAN_LEADERS[1]) },
        };
        /// <summary>User id to the clan uid the player invited them to.</summary>
        public readonly Dictionary<long, long> ClanInvitesSent = new Dictionary<long, long>();
        public long NextClanUID = 601;

        public ClanData GetClan(long uid)
        {
            return Clans.Find(c => c.baseData.uid == uid);
        }

        public ClanData PlayerClan
        {
            get { return GetClan(Profile.clanUID); }
        }
    }

    public static partial class Seed
    {
        public static readonly long[] CLAN_UIDS = { 501, 502 };
        public static readonly string[] CLAN_NAMES = { "Night Owls", "Iron Wolves" };
        public static readonly long[] CLAN_LEADERS = { 2001, 2002 };   // the social seed's Rival and Buddy
        public const int TOWER_POINTS = 3;

        /// <summary>An open clan and a by-request one, each led by one player.</summary>
        public static List<ClanData> ClanList()
        {
            ClansGeneralInfo info = Clans();
            List<ClanData> list = new List<ClanData>();
            for (int i = 0; i < CLAN_UIDS.Length; i++)
            {
                ClanBaseData b = new ClanBaseData { uid = CLAN_UIDS[i], name = CLAN_NAMES[i], description = "A clan.", icon = new StringPair(info.availableIcons[0], info.availableIcons[0]) };
                b.type = i == 0 ? ClansGeneralInfo.ClanType.OPEN : ClansGeneralInfo.ClanType.BY_REQUEST;
                ClanData clan = NewClan(b, info);
                clan.currentEvent.type = ClanEventData.EventType.CLAN_WAR_INPROGRESS;
                clan.members.AddMember(new ClanMember { userID = CLAN_LEADERS[i], clanUID = b.uid, role = ClanMember.Role.LEADER });
                CharacterShortData guard = ShortData(Characters(CLAN_LEADERS[i]).Get(CHARACTERS[0]));
                clan.tower.donatedCharacters.Add(guard);
                clan.tower.levels[0].levelPoints[0].characterShort = guard;
                list.Add(clan);
            }
            return list;
        }

        /// <summary>A clan as made from its base data: level 1, the config's first level, event, chest and traps.</summary>
        public static ClanData NewClan(ClanBaseData b, ClansGeneralInfo info)
        {
            b.level = 1;
            b.clanXP = new Resource(ResType.CLAN_POINTS, 0);
            ClanData clan = new ClanData
            {
                baseData = b,
                clanInfo = info.clanLevels[0],
                currentEvent = ClanEventData.GetNextOrCurrentEvent(info.warEventInfo),
                eventProgress = new ClanEventProgress { progress = new Resource(ResType.CLAN_POINTS, 0) },
                rewardData = new ClanRewardData { chestReward = info.chestEventInfo.rewardInfo.chestType },
                stats = new ClanStats(),
                tower = new ClanTowerData(),
                trapCollection = new TrapCollection(),
            };
            foreach (NPCCharacter drone in info.towerDrons)
            {
                TowerLevelData level = new TowerLevelData();
                for (int i = 0; i < TOWER_POINTS; i++) level.levelPoints.Add(new TowerPointData());
                clan.tower.levels.Add(level);
            }
            foreach (SMInfo trap in info.trapSettings.avaialbleTraps) clan.trapCollection.Traps.Add(trap.uid, new IntIntPair(0, 1));
            return clan;
        }

        public static CharacterShortData ShortData(Character ch)
        {
            return new CharacterShortData { characterUID = ch.UID, charName = ch.Name, skinID = ch.ActiveSkinID, level = ch.Level, ownerID = ch.ownerID };
        }

        /// <summary>The open clan's chat holds one card request of its leader.</summary>
        public static Dictionary<long, ClanChat> ClanChats()
        {
            Dictionary<long, ClanChat> chats = new Dictionary<long, ClanChat>();
            foreach (long uid in CLAN_UIDS) chats.Add(uid, new ClanChat());
            chats[CLAN_UIDS[0]].AddMessage(SmRequest(CLAN_LEADERS[0], "Rival", SPECIALS[0], Leagues().collection[LEAGUE].smReqSettings));
            return chats;
        }

        /// <summary>A card request with the amounts of the league's settings (the common ones).</summary>
        public static ClanSmRequest SmRequest(long userID, string userName, string smUID, SmRequestSettings settings)
        {
            DateTime now = DateTime.UtcNow;
            return new ClanSmRequest
            {
                Guid = Guid.NewGuid(), userID = userID, userName = userName, created = now, end = now.AddDays(1),
                state = ClanSmRequest.State.REQUEST, smUID = smUID, maxAmount = settings.commonReqAmount, maxDonatePerUser = settings.commonDonateMax,
            };
        }

        public static WarData War()
        {
            WarData war = new WarData { eventData = new ClanEventData { type = ClanEventData.EventType.CLAN_WAR_INPROGRESS, end = DateTime.UtcNow.AddDays(1) } };
            return war;
        }
    }

    public partial class StandInServer
    {
        partial void AddClanHandlers()
        {
            Handlers[OperationCode.GetTopClans] = GetTopClans;
            Handlers[OperationCode.GetClanList] = GetClanList;
            Handlers[OperationCode.CreateClan] = CreateClan;
            Handlers[OperationCode.RefreshClanData] = RefreshClanData;
            Handlers[OperationCode.JoinLeaveClan] = JoinLeaveClan;
            Handlers[OperationCode.InviteUserToClan] = request =>
            {
                World.ClanInvitesSent[Convert.ToInt64(request[(byte)ParameterCode.USER_ID])] = World.Profile.clanUID;
                return null;
            };
            Handlers[OperationCode.ProcessJoinClanRequest] = ProcessJoinClanRequest;
            Handlers[OperationCode.ProcessClanInvite] = request =>
            {
                ClanData clan = World.GetClan(Convert.ToInt64(request[(byte)ParameterCode.CLAN_ID]));
                if (clan == null) return Error("No such clan.");
                if ((bool)request[(byte)ParameterCode.MOD]) AddMember(clan, World.Profile.ID);
                return null;
            };
            Handlers[OperationCode.ChangeMemberRole] = ChangeMemberRole;
            Handlers[OperationCode.ClaimClanReward] = ClaimClanReward;
            Handlers[OperationCode.SendMessageToClan] = SendMessageToClan;
            Handlers[OperationCode.RequestSm] = RequestSm;
            Handlers[OperationCode.DonateSm] = DonateSm;
            Handlers[OperationCode.DonateCharToTower] = DonateCharacter;
            Handlers[OperationCode.SetCharToTowerPoint] = AssignCharacterToTower;
            Handlers[OperationCode.SetTrapToTowerLevel] = SetTrapToTowerLevel;
            Handlers[OperationCode.DonateSmToTrap] = DonateSmToTrap;
            Handlers[OperationCode.AttackTowerPoint] = AttackTowerPoint;
            Handlers[OperationCode.GetCharacterInfo] = GetCharacterInfo;
        }

        static ShortClanInfo ShortInfo(ClanData clan)
        {
            ClanBaseData b = clan.baseData;
            return new ShortClanInfo { uid = b.uid, name = b.name, icon = b.icon, type = b.type, level = b.level, clanXP = b.clanXP, members = clan.members.MemberAmount };
        }

        /// <summary>Every clan, in the world's order.</summary>
        Dictionary<byte, object> GetTopClans(Dictionary<byte, object> request)
        {
            ClanTopCollection top = new ClanTopCollection();
            foreach (ClanData clan in World.Clans) top.collection.Add(new ClanTop { data = ShortInfo(clan), position = top.collection.Count + 1 });
            PushEvent(EventCode.ClansTop, new Dictionary<byte, object> { { (byte)ParameterCode.CLANS_TOP, top.ToByteArray() } });
            return null;
        }

        /// <summary>By name: the clans whose name holds it; no name: every clan but the player's.</summary>
        Dictionary<byte, object> GetClanList(Dictionary<byte, object> request)
        {
            object name;
            request.TryGetValue((byte)ParameterCode.SKIN_ID, out name);
            ShortClanInfoCollection list = new ShortClanInfoCollection();
            foreach (ClanData clan in World.Clans)
            {
                bool listed = name == null ? clan.baseData.uid != World.Profile.clanUID : clan.baseData.name.IndexOf(name.ToString(), StringComparison.OrdinalIgnoreCase) >= 0;
                if (listed) list.collection.Add(ShortInfo(clan));
            }
            PushEvent(name == null ? EventCode.RecommendedClans : EventCode.ClanListByName, new Dictionary<byte, object> { { 24, list.ToByteArray() } });
            return null;
        }

        /// <summary>uid 0 makes a new clan led by the player, for the clan creation cost; another uid edits that clan's base data.</summary>
        Dictionary<byte, object> CreateClan(Dictionary<byte, object> request)
        {
            ClanBaseData b = ClanBaseData.FromByteArray((byte[])request[(byte)ParameterCode.USER_INFO]);
            Dictionary<byte, object> ev = new Dictionary<byte, object>();
            ClanData clan;
            if (b.uid == 0)
            {
                if (Pay(request, Seed.Clans().createRequirements.cost) is Dictionary<byte, object> unpaid) return unpaid;
                b.uid = World.NextClanUID++;
                clan = Seed.NewClan(b, Seed.Clans());
                clan.members.AddMember(new ClanMember { userID = World.Profile.ID, clanUID = b.uid, role = ClanMember.Role.LEADER });
                World.Clans.Add(clan);
                World.ClanChats[b.uid] = new ClanChat();
                World.Profile.clanUID = b.uid;
                ev[(byte)ParameterCode.RESOURCES_LIST] = Resources();
            }
            else
            {
                clan = World.GetClan(b.uid);
                if (clan == null) return Error("No such clan.");
                clan.baseData.name = b.name;
                clan.baseData.description = b.description;
                clan.baseData.icon = b.icon;
                clan.baseData.type = b.type;
                clan.baseData.reqRating = b.reqRating;
            }
            ev[(byte)ParameterCode.CLAN_DATA] = clan.ToByteArray();
            PushEvent(EventCode.ClanCreated, ev);
            return null;
        }

        /// <summary>
        /// Types: 1 clan data, 2 members' infos, 3 chat, 4 tower, 5 war (its own event); the clan's uid goes under USER_ID.
        /// </summary>
        Dictionary<byte, object> RefreshClanData(Dictionary<byte, object> request)
        {
            long uid = Convert.ToInt64(request[(byte)ParameterCode.CLAN_ID]);
            ClanData clan = World.GetClan(uid);
            if (clan == null) return Error("No such clan.");
            List<int> types = new List<int>((int[])request[(byte)ParameterCode.LEVEL_INDEX]);
            Dictionary<byte, object> ev = new Dictionary<byte, object> { { (byte)ParameterCode.USER_ID, uid } };
            if (types.Contains(1)) ev[(byte)ParameterCode.CLAN_DATA] = clan.ToByteArray();
            if (types.Contains(2)) ev[(byte)ParameterCode.CLAN_USER_INFO_COLLECTION] = MemberInfos(clan).ToByteArray();
            if (types.Contains(3)) ev[(byte)ParameterCode.CLAN_MESSAGES] = World.ClanChats[uid].ToByteArray();
            if (types.Contains(4)) ev[(byte)ParameterCode.CLAN_TOWER_DATA] = clan.tower.ToByteArray();
            if ((bool)request[(byte)ParameterCode.MOD]) ev[(byte)ParameterCode.CHARACTER_COLLECTION] = World.Characters.ToByteArray();
            PushEvent(EventCode.ClanUpdate, ev);
            if (types.Contains(5) && WarSide(uid) >= 0)
            {
                PushEvent(EventCode.ClanWarUpdate, new Dictionary<byte, object> { { (byte)ParameterCode.WAR_DATA, WarOf().ToByteArray() } });
            }
            return null;
        }

        ClanUserInfoCollection MemberInfos(ClanData clan)
        {
            ClanUserInfoCollection infos = new ClanUserInfoCollection();
            foreach (ClanMember member in clan.members.allMembers.Values)
            {
                UserInfo user = member.userID == World.Profile.ID ? new UserInfo(World.Profile) : World.Players.Find(p => p.UserID == member.userID);
                ClanUserInfo info = new ClanUserInfo { UserID = member.userID, clanMemberInfo = member };
                if (user != null)
                {
                    info.Name = user.Name;
                    info.League = user.League;
                    info.Rating = user.Rating;
                    info.IsOnline = user.IsOnline;
                    info.LastOnline = user.LastOnline;
                }
                infos.collection.Add(member.userID, info);
            }
            return infos;
        }

        /// <summary>Joining a by-request clan asks to join; any other clan takes the player in. Leaving drops the player.</summary>
        Dictionary<byte, object> JoinLeaveClan(Dictionary<byte, object> request)
        {
            ClanData clan = World.GetClan(Convert.ToInt64(request[(byte)ParameterCode.CLAN_ID]));
            if (clan == null) return Error("No such clan.");
            if (!(bool)request[(byte)ParameterCode.MOD])
            {
                RemoveMember(clan, World.Profile.ID);
            }
            else if (clan.baseData.type == ClansGeneralInfo.ClanType.BY_REQUEST)
            {
                if (!clan.requests.Contains(World.Profile.ID)) clan.requests.Add(World.Profile.ID);
            }
            else
            {
                AddMember(clan, World.Profile.ID);
            }
            return null;
        }

        Dictionary<byte, object> ProcessJoinClanRequest(Dictionary<byte, object> request)
        {
            ClanData clan = World.PlayerClan;
            if (clan == null) return Error("Not in a clan.");
            long userID = Convert.ToInt64(request[(byte)ParameterCode.USER_ID]);
            clan.requests.Remove(userID);
            if ((bool)request[(byte)ParameterCode.MOD]) AddMember(clan, userID);
            return null;
        }

        /// <summary>Role 0 removes the member; another role is set as given.</summary>
        Dictionary<byte, object> ChangeMemberRole(Dictionary<byte, object> request)
        {
            ClanData clan = World.PlayerClan;
            ClanMember member = clan == null ? null : clan.members.GetMember(Convert.ToInt64(request[(byte)ParameterCode.USER_ID]));
            if (member == null) return Error("No such member.");
            ClanMember.Role role = (ClanMember.Role)Convert.ToInt32(request[(byte)ParameterCode.LEVEL_INDEX]);
            if (role == ClanMember.Role.GUEST)
            {
                RemoveMember(clan, member.userID);
                return null;
            }
            member.role = role;
            PushMemberRelated(clan, false, member);
            return null;
        }

        void AddMember(ClanData clan, long userID)
        {
            ClanMember member = new ClanMember { userID = userID, clanUID = clan.baseData.uid, role = ClanMember.Role.Member };
            clan.members.AddMember(member);
            if (userID == World.Profile.ID) World.Profile.clanUID = clan.baseData.uid;
            PushMemberRelated(clan, true, member);
        }

        void RemoveMember(ClanData clan, long userID)
        {
            ClanMember member = clan.members.GetMember(userID) ?? new ClanMember { userID = userID, clanUID = clan.baseData.uid };
            clan.members.RemoveMember(member);
            member.role = ClanMember.Role.GUEST;
            if (userID == World.Profile.ID) World.Profile.clanUID = 0;
            PushMemberRelated(clan, false, member);
        }

        void PushMemberRelated(ClanData clan, bool isInvite, ClanMember member)
        {
            PushEvent(EventCode.MemberRelatedEvent, new Dictionary<byte, object>
            {
                { (byte)ParameterCode.CLAN_DATA, clan.ToByteArray() },
                { (byte)ParameterCode.BOOL, isInvite },
                { (byte)ParameterCode.CLAN_USER_INFO_CLAN_MEMBER, member.ToByteArray() },
            });
        }

        /// <summary>
        /// The clan's chest event ends (the server's own happening, no request causes it): the clan goes on to
        /// the config's next scheduled event, each member may claim the event's chest once, and a member
        /// player is told (ClanEventUpdate with the clan's data).
        /// </summary>
        public void EndClanChestEvent(long clanUID)
        {
            ClanData clan = World.GetClan(clanUID);
            clan.currentEvent = ClanEventData.GetNextOrCurrentEvent(Seed.Clans().warEventInfo);
            clan.rewardData.usersToReward = new List<long>(clan.members.allMembers.Keys);
            if (clanUID == World.Profile.clanUID)
            {
                PushEvent(EventCode.ClanEventUpdate, new Dictionary<byte, object> { { (byte)ParameterCode.CLAN_DATA, clan.ToByteArray() } });
            }
        }

        /// <summary>
        /// A player the clan's reward data names gets its chest: the league's chest of that type,
        /// each resource at its lowest count.
        /// </summary>
        Dictionary<byte, object> ClaimClanReward(Dictionary<byte, object> request)
        {
            ClanData clan = World.PlayerClan;
            if (clan == null || !clan.rewardData.CanClaimReward(World.Profile.ID)) return Error("No clan reward to claim.");
            clan.rewardData.usersToReward.Remove(World.Profile.ID);
            ChestContent content = new ChestContent { type = clan.rewardData.chestReward };
            content.reward.ress = new List<Resource>();
            foreach (Resource r in Seed.Chests().GetInfoLeagueType(World.Profile.LeagueUID, content.type).ress) content.reward.ress.Add(new Resource(r.type, r.count));
            World.Profile.Inventory.AddRess(content.reward.ress);
            PushEvent(EventCode.ClanRewardEvent, new Dictionary<byte, object>
            {
                { (byte)ParameterCode.CLAN_DATA, clan.ToByteArray() },
                { (byte)ParameterCode.CHEST_CONTENT, content.ToByteArray() },
            });
            return null;
        }

        Dictionary<byte, object> SendMessageToClan(Dictionary<byte, object> request)
        {
            DateTime now = DateTime.UtcNow;
            return PostToClan(new ClanTextMessage { Guid = Guid.NewGuid(), userID = World.Profile.ID, userName = World.Profile.Name, created = now, end = now, msgText = (string)request[(byte)ParameterCode.SKIN_ID] });
        }

        Dictionary<byte, object> RequestSm(Dictionary<byte, object> request)
        {
            SmRequestSettings settings = Seed.Leagues().collection[World.Profile.LeagueUID].smReqSettings;
            return PostToClan(Seed.SmRequest(World.Profile.ID, World.Profile.Name, (string)request[(byte)ParameterCode.SKIN_ID], settings));
        }

        Dictionary<byte, object> PostToClan(ClanMsgA msg)
        {
            if (World.PlayerClan == null) return Error("Not in a clan.");
            World.ClanChats[World.Profile.clanUID].AddMessage(msg);
            PushEvent(EventCode.NewClanMessage, new Dictionary<byte, object> { { (byte)ParameterCode.CLAN_CHAT_MSG, msg.ToByteArray() } });
            return null;
        }

        /// <summary>One card from the player to the member's latest request: the request counts it and the player's collection loses it.</summary>
        Dictionary<byte, object> DonateSm(Dictionary<byte, object> request)
        {
            long target = Convert.ToInt64(request[(byte)ParameterCode.TARGET_USER_ID]);
            ClanSmRequest smRequest = null;
            if (World.PlayerClan != null)
            {
                foreach (ClanMsgA msg in World.ClanChats[World.Profile.clanUID].GetMessages())
                {
                    if (msg is ClanSmRequest && msg.userID == target) smRequest = (ClanSmRequest)msg;
                }
            }
            if (smRequest == null) return Error("No card request of that member.");
            if (!World.Profile.Inventory.Donate(smRequest.smUID)) return Error("No such card.");
            smRequest.recd++;
            ClanSmDonate donate;
            if (!smRequest.donators.TryGetValue(World.Profile.ID, out donate)) smRequest.donators[World.Profile.ID] = donate = new ClanSmDonate();
            donate.amount++;
            PushEvent(EventCode.ClanMessageUpdate, new Dictionary<byte, object> { { (byte)ParameterCode.CLAN_CHAT_MSG, smRequest.ToByteArray() } });
            PushEvent(EventCode.NewSmDonate, new Dictionary<byte, object> { { (byte)ParameterCode.USER_SMSCOLLECTION, World.Profile.Inventory.GetUserSMSCollection().ToByteArray() } });
            return null;
        }

        Dictionary<byte, object> DonateCharacter(Dictionary<byte, object> request)
        {
            ClanData clan = World.PlayerClan;
            Character ch = World.Characters.Get((string)request[(byte)ParameterCode.CHARACTER_ID]);
            if (clan == null || ch == null) return Error("No clan or no such character.");
            Predicate<CharacterShortData> mine = c => c != null && c.ownerID == World.Profile.ID && c.characterUID == ch.UID;
            clan.tower.donatedCharacters.RemoveAll(mine);
            if ((bool)request[(byte)ParameterCode.MOD])
            {
                foreach (TowerLevelData level in clan.tower.levels)
                {
                    foreach (TowerPointData point in level.levelPoints) if (mine(point.characterShort)) point.characterShort = null;
                }
            }
            else
            {
                clan.tower.donatedCharacters.Add(Seed.ShortData(ch));
            }
            PushTower(clan);
            return null;
        }

        /// <summary>CHARACTER_ID is the index in the donated list; -1 empties the point.</summary>
        Dictionary<byte, object> AssignCharacterToTower(Dictionary<byte, object> request)
        {
            ClanData clan = World.PlayerClan;
            if (clan == null) return Error("Not in a clan.");
            int index = Convert.ToInt32(request[(byte)ParameterCode.CHARACTER_ID]);
            TowerPointData point = clan.tower.levels[Convert.ToInt32(request[(byte)ParameterCode.LEVEL_INDEX])].levelPoints[Convert.ToInt32(request[(byte)ParameterCode.SLOT_ID])];
            point.characterShort = index < 0 ? null : clan.tower.donatedCharacters[index];
            PushTower(clan);
            return null;
        }

        Dictionary<byte, object> SetTrapToTowerLevel(Dictionary<byte, object> request)
        {
            ClanData clan = World.PlayerClan;
            if (clan == null) return Error("Not in a clan.");
            string trap = (string)request[(byte)ParameterCode.SKIN_ID];
            IntIntPair held = clan.trapCollection.GetTrap(trap);
            clan.tower.levels[Convert.ToInt32(request[(byte)ParameterCode.LEVEL_INDEX])].activeTrap = new StringINTPair(trap, held == null ? 1 : held.second);
            PushTower(clan);
            return null;
        }

        void PushTower(ClanData clan)
        {
            PushEvent(EventCode.ClanTowerUpdate, new Dictionary<byte, object> { { (byte)ParameterCode.CLAN_TOWER_DATA, clan.tower.ToByteArray() } });
        }

        /// <summary>One card (GENDER) given to a clan trap (SKIN_ID): the trap and the member count it.</summary>
        Dictionary<byte, object> DonateSmToTrap(Dictionary<byte, object> request)
        {
            ClanData clan = World.PlayerClan;
            string sm = (string)request[(byte)ParameterCode.GENDER];
            string trapUID = (string)request[(byte)ParameterCode.SKIN_ID];
            IntIntPair trap = clan == null ? null : clan.trapCollection.GetTrap(trapUID);
            if (trap == null) return Error("No such trap.");
            if (!World.Profile.Inventory.Donate(sm)) return Error("No such card.");
            trap.first++;
            ClanMember member = clan.members.GetMember(World.Profile.ID);
            member.trapDonated++;
            member.lastTrapDonate = DateTime.UtcNow;
            PushEvent(EventCode.DonatedToTrap, new Dictionary<byte, object>
            {
                { (byte)ParameterCode.UID, sm },
                { (byte)ParameterCode.CLAN_USER_INFO_CLAN_MEMBER, member.ToByteArray() },
                { (byte)ParameterCode.UID_INT_INT_PAIRS, new StringIntIntPair(trapUID, trap.first, trap.second).ToByteArray() },
            });
            return null;
        }

        /// <summary>0 or 1 for a clan at war (the two seed clans), else -1.</summary>
        int WarSide(long clanUID)
        {
            return Array.IndexOf(Seed.CLAN_UIDS, clanUID);
        }

        WarData WarOf()
        {
            World.War.clans.Clear();
            foreach (long uid in Seed.CLAN_UIDS)
            {
                ClanData clan = World.GetClan(uid);
                World.War.clans.Add(new WarClanData { clanBase = clan.baseData, eventProgress = clan.eventProgress, tower = clan.tower });
            }
            return World.War;
        }

        /// <summary>The enemy's point is marked in combat and the match is found at once.</summary>
        Dictionary<byte, object> AttackTowerPoint(Dictionary<byte, object> request)
        {
            int side = WarSide(World.Profile.clanUID);
            if (side < 0) return Error("The clan is not at war.");
            ClanData enemy = World.GetClan(Seed.CLAN_UIDS[1 - side]);
            enemy.tower.levels[Convert.ToInt32(request[(byte)ParameterCode.LEVEL_INDEX])].levelPoints[Convert.ToInt32(request[(byte)ParameterCode.SLOT_ID])].inCombat = true;
            ArenaProperties arena = new ArenaProperties { combatType = ArenaProperties.CombatType.DUEL, combatSubType = ArenaProperties.CombatSubType.SOLO, maxPlayers = 2, conditions = new List<ArenaConditionsInfo>() };
            PushEvent(EventCode.MatchFound, new Dictionary<byte, object>
            {
                { (byte)ParameterCode.ARENA_PROPS, arena.ToByteArray() },
                { (byte)ParameterCode.MATCH_INFO, new MatchInfo(arena.combatType, arena.combatSubType, 2).ToByteArray() },
            });
            return null;
        }

        /// <summary>A character of the player or of another clan member, by owner and uid.</summary>
        Dictionary<byte, object> GetCharacterInfo(Dictionary<byte, object> request)
        {
            long owner = Convert.ToInt64(request[(byte)ParameterCode.TARGET_USER_ID]);
            CharactersCollection chars = owner == World.Profile.ID ? World.Characters : null;
            if (chars == null) World.MembersCharacters.TryGetValue(owner, out chars);
            Character ch = chars == null ? null : chars.Get((string)request[(byte)ParameterCode.SKIN_ID]);
            if (ch == null) return Error("No such character.");
            return new Dictionary<byte, object> { { (byte)ParameterCode.CHAR_INFO, ch.ToByteArray() } };
        }
    }
}
