// Plain stand-in for the game's server (not a rebuild: no game rules): the small seed its world is built from.
using System;
using System.Collections.Generic;
using TypeDefs.Activities;
using TypeDefs.Activities.Achievs;
using TypeDefs.Boosts;
using TypeDefs.Challenge;
using TypeDefs.Character;
using TypeDefs.Combat;
using TypeDefs.Consumables;
using TypeDefs.Craft;
using TypeDefs.Craft.Upgrade;
using TypeDefs.DailyBonus;
using TypeDefs.General;
using TypeDefs.General.User;
using TypeDefs.League;
using TypeDefs.Resources;
using TypeDefs.Shop;
using TypeDefs.Social;
using TypeDefs.Stories;
using TypeDefs.Tutorial;
using TypeDefs.Utils;
using TypeDefs.Utils.Config;
using TypeDefs.Clans.ClanData;
using TypeDefs.Clans.InfoSettings;
using ChestType = TypeDefs.Consumables.ChestInfo.ChestType;
using SMType = TypeDefs.Character.SMInfo.SMType;

namespace GameServer
{
    /// <summary>
    /// The seed: one player and one entry or a few of each config, all naming each other by these UIDs.
    /// </summary>
    public static partial class Seed
    {
        public const long PLAYER_ID = 1001;
        public const string PLAYER_NAME = "Hero";
        public const int LEAGUE = 1;

        public static readonly string[] CHARACTERS = { "GUARD", "ACIDBURN", "NIGHTMARE" };   // the player owns the first two
        public static readonly string[] SPECIALS = { "SM_PUNCH", "SM_CRIT", "SM_BLOCK" };
        public const string TRAP = "TRAP_MINE";
        public const string CONSUMABLE = "CONS_HEAL";
        public const string EFFECT = "EFF_BURN";
        public static readonly string[] GEARS = { "GEAR_HELMET", "GEAR_GLOVES" };
        public const string STORY = "STORY_1";
        public const string ACHIEVEMENT = "WINS";

        static readonly SMType[] SPECIAL_TYPES = { SMType.COMMON, SMType.CRIT, SMType.TANK };

        // ---- the player ----

        public static UserProfile Profile()
        {
            UserProfile p = new UserProfile("stand-in-device");
            p.ID = PLAYER_ID;
            p.Name = PLAYER_NAME;
            p.TutorialIsDone = true;
            p.LeagueUID = LEAGUE;
            p.MaxConsumables = 3;
            p.MaxGears = 2;
            p.ActiveCharID = CHARACTERS[0];
            p.ActiveMissions = Missions();
            p.StoryProgress = new UserStoryProgress();
            p.StoryProgress.NewStory(STORY);
            p.DailyBonus = new DailyBonusList(1, false, DailyBonuses(), default(DateTime));
            p.Boosts = new UserBoosts();
            p.DailyOffer = new UserDailyOffer(new List<ShopEntry> { DailyBonusOffer() });

            UserInventory inv = p.Inventory;   // gold, gems and rating come from the profile's constructor
            inv.AddRes(new Resource(ResType.EXP, 0, -1));
            inv.ChestSlots = new List<ChestSlot> { new ChestSlot(0, ChestType.A), new ChestSlot(1), new ChestSlot(2), new ChestSlot(3) };
            inv.AddConsumable(new Consumable(ConsumableData(), 3));
            inv.AddGear(new Gear(Gear(0)));
            foreach (string sm in SPECIALS) inv.AddSM(sm, 1);
            return p;
        }

        public static CharactersCollection Characters(long ownerID)
        {
            CharactersCollection c = new CharactersCollection();
            for (int i = 0; i < 2; i++)
            {
                Character ch = new Character(CHARACTERS[i], Constants.DefaultCharacterNames.GetDefaultForCharacterUID(CHARACTERS[i]), 1, Mfs(), CharTypes(i));
                ch.ownerID = ownerID;
                ch.SetSpecials(new List<string> { SPECIALS[0], SPECIALS[i + 1] });
                c.Add(ch);
            }
            return c;
        }

        // ---- the config files, by the names the client loads ----

        /// <summary>The 16 config files and the English locale, each serialised once by its TypeDefs class.</summary>
        public static Dictionary<string, byte[]> Configs()
        {
            return new Dictionary<string, byte[]>
            {
                { ConfigNames.SPECS_INFO, Specials().ToByteArray() },
                { ConfigNames.CONSUM_INFO, Consumables().ToByteArray() },
                { ConfigNames.EFFS_INFO, Effects().ToByteArray() },
                { ConfigNames.CHARS_INFO, CharactersInfo().ToByteArray() },
                { ConfigNames.CRAFT_INFO, Craft().ToByteArray() },
                { ConfigNames.GENERAL_SETTINGS, GeneralSettings().ToByteArray() },
                { ConfigNames.SHOP_INFO, Shop().ToByteArray() },
                { ConfigNames.TUTORIAL_INFO, Tutorial().ToByteArray() },
                { ConfigNames.CHEST_INFO, Chests().ToByteArray() },
                { ConfigNames.COMBAT_INFO, Combat().ToByteArray() },
                { ConfigNames.LEAGUE_INFO, Leagues().ToByteArray() },
                { ConfigNames.CLANS_INFO, Clans().ToByteArray() },
                { ConfigNames.CHALLENGES_INFO, Challenges().ToByteArray() },
                { ConfigNames.ACHIEVEMENTS_INFO, Achievements().ToByteArray() },
                { ConfigNames.BOOST_INFO, Boosts().ToByteArray() },
                { ConfigNames.GEARS_INFO, Gears().ToByteArray() },
                { ConfigNames.LOCALE + Locale.Lang.EN, LocaleEN().ToByteArray() },
            };
        }

        public static SMCollection Specials()
        {
            SMCollection c = new SMCollection();
            for (int i = 0; i < SPECIALS.Length; i++) c.Add(SPECIALS[i], Special(SPECIALS[i], SPECIAL_TYPES[i]));
            return c;
        }

        public static ConsumablesCollection Consumables()
        {
            ConsumablesCollection c = new ConsumablesCollection();
            c.Add(CONSUMABLE, new ConsumableInfo { data = ConsumableData(), cost = new List<Resource> { new Resource(ResType.GOLD, 50) }, league = LEAGUE });
            return c;
        }

        public static EffectsCollection Effects()
        {
            EffectsCollection c = new EffectsCollection();
            c.Add(EFFECT, new EInfo { eValsBase = EffectValues() });
            return c;
        }

        public static CharactersInfo CharactersInfo()
        {
            CharactersInfo c = new CharactersInfo { characters = new Dictionary<string, CharInfo>() };
            for (int i = 0; i < CHARACTERS.Length; i++)
            {
                c.characters.Add(CHARACTERS[i], new CharInfo
                {
                    uid = CHARACTERS[i],
                    reqLeague = LEAGUE,
                    cost = i < 2 ? null : new Resource(ResType.GOLD, 1000),
                    availableSkins = new List<string> { "default" },
                    skinCost = new Resource(ResType.GEMS, 50),
                    sms = CharTypes(i),
                    talent = new List<EVals>(),
                    levels = new List<CharLevelInfo>
                    {
                        new CharLevelInfo { level = 1, mfs = Mfs(), upgradeCost = new List<Resource> { new Resource(ResType.GOLD, 100) } },
                        new CharLevelInfo { level = 2, mfs = Mfs(), upgradeCost = new List<Resource> { new Resource(ResType.GOLD, 200) } },
                    },
                });
            }
            return c;
        }

        public static CraftInfoCollection Craft()
        {
            CraftInfoCollection c = new CraftInfoCollection { buffMfLeague = 2, addEffectLeague = 2, upgradeLeague = 2 };
            c.collection.Add(LEAGUE, new CraftInfo
            {
                leagueUID = LEAGUE,
                x2coef = 1,
                x3coef = 1,
                durability = new Resource(ResType.GEAR_DUR, 10, 10),
                info = new List<CraftMFInfo> { new CraftMFInfo { type = Modifier.ModifierType.DMG, val = 3, weight = 1 } },
                craftCost = new List<Resource> { new Resource(ResType.GOLD, 100) },
                addEffects = new CraftAdditionalEffectInfo { cost = new Resource(ResType.GEMS, 10), effects = new List<StringStringIntPair>() },
            });
            c.repairInfo = new CraftRepairInfo { repairCost = new List<Resource> { new Resource(ResType.GOLD, 20) }, successTriesAmount = 1 };
            c.upgradeInfo = new CraftUpgradeInfo
            {
                upgradeCost = new List<Resource> { new Resource(ResType.GEMS, 10) },
                chances = new List<StringINTPair>(),
                upgradeScenario = new List<CraftUpgradeInfo.GearUpdateSlotType>(),
            };
            return c;
        }

        public static GeneralSettingsInfo GeneralSettings()
        {
            return new GeneralSettingsInfo
            {
                activeDeckSize = 4,
                storyUnlockLeague = 2,
                teamPvPUnlockLeague = 2,
                clansUnlockLeague = 2,
                missionsTillChest = 3,
                maxMessagesInChat = 50,
                leagueTopAmount = 10,
                leagueUserTopAmount = 10,
                waitFriendSec = 30,
                donatorLastDays = 30,
                userNameChangeCost = new Resource(ResType.GEMS, 10),
                charNameChangeCost = new Resource(ResType.GEMS, 10),
                facebookConnectReward = new Resource(ResType.GEMS, 10),
                adSettings = new GeneralSettingsInfo.AdSettings { chestSpeedUpPerViewMin = 10, maxViewsPerDay = 5 },
                // The pages OpenBrowserBtn opens, by its pageNUm; the first is also what a link without a page of its own (a news row) opens.
                pageURLs = new List<string> { "https://example.com/news", "https://example.com/help" },
            };
        }

        public static ShopCollection Shop()
        {
            ShopCollection c = new ShopCollection { speedUpAllChestCoef = 1 };
            c.AddExchangeRate(new Resource(ResType.GOLD, 10));
            ShopEntry gold = new ShopEntry { uid = "SHOP_GOLD_100", type = ShopEntry.ShopEntryType.RES, cost = new Resource(ResType.GEMS, 10), costString = "10" };
            gold.reward.ress.Add(new Resource(ResType.GOLD, 100));
            ShopEntry chest = new ShopEntry { uid = "SHOP_CHEST_A", type = ShopEntry.ShopEntryType.CHEST, cost = new Resource(ResType.GEMS, 20), costString = "20" };
            chest.reward.chests.Add(ChestType.A);
            c.AddEntry(gold);
            c.AddEntry(chest);
            // The VIP entry: the store's weekly subscription, under the sku the client knows (VBankClerk.SUB_ID_WEEK).
            c.AddEntry(new ShopEntry { uid = "com.elmevex.vrss.subs_week", type = ShopEntry.ShopEntryType.SUBSCRIPTION, costString = "-" });
            return c;
        }

        public static TutorialInfo Tutorial()
        {
            return new TutorialInfo
            {
                availableCharacters = new List<string> { CHARACTERS[0], CHARACTERS[1] },
                userSpecials = new List<string> { SPECIALS[0] },
                combatsData = new List<TutorialCombatData>
                {
                    new TutorialCombatData { UID = "TUT_COMBAT_1", tutorialTurns = new List<TutorialTurn> { new TutorialTurn { playerMove = SPECIALS[0], aiMove = SPECIALS[0] } } },
                    new TutorialCombatData { UID = "TUT_COMBAT_2", tutorialTurns = new List<TutorialTurn> { new TutorialTurn { playerMove = SPECIALS[1], aiMove = SPECIALS[0] } } },
                },
                chestContent = new ChestContent { type = ChestType.A },
                upgradeAndDrag = new List<string>(),
                hints = new List<string> { "SID_TUTOR_HINT_1", "SID_TUTOR_HINT_2" },
                tutEndPrize = GoldReward(100),
            };
        }

        public static ChestInfoCollection Chests()
        {
            List<ChestTypeIntPair> weights = new List<ChestTypeIntPair> { new ChestTypeIntPair(ChestType.A, 3), new ChestTypeIntPair(ChestType.B, 1) };
            List<ChestTypeIntPair> timers = new List<ChestTypeIntPair> { new ChestTypeIntPair(ChestType.A, 60), new ChestTypeIntPair(ChestType.B, 300) };
            ChestInfoCollection c = new ChestInfoCollection(weights, timers, ChestType.A);
            c.AddChestInfoLeague(new ChestInfoLeague { leagueID = LEAGUE, chests = new List<ChestInfo> { Chest(ChestType.A, 10), Chest(ChestType.B, 50) } });
            return c;
        }

        public static CombatSettingsInfo Combat()
        {
            return new CombatSettingsInfo
            {
                pvpSearchTimeoutSec = 30,
                turnReward = 1,
                maxMana = 10,
                turnTimeOutSec = 30,
                timeoutWarning = 5,
                streakCoef = 1,
                maxStreak = 5,
                goldWinsLimit = 10,
                groupBattleRewardBonusCoef = 1,
                groupPartySize = 3,
                doomsdayTurns = 30,
                entries = new List<CombatSettingsOfLeague> { new CombatSettingsOfLeague { leagueUID = LEAGUE, win = GoldReward(20), draw = GoldReward(10), lose = GoldReward(5) } },
            };
        }

        public static LeagueCollection Leagues()
        {
            LeagueCollection c = new LeagueCollection();
            for (int uid = 1; uid <= 2; uid++)
            {
                c.collection.Add(uid, new LeagueInfo
                {
                    uid = uid,
                    ratingReq = (uid - 1) * 100,
                    maxConsumables = 3,
                    maxGears = 2,
                    reward = GoldReward(100 * uid),
                    smReqSettings = new SmRequestSettings { commonReqAmount = 5, classReqAmount = 3, epicReqAmount = 1, commonDonateMax = 5, classDonateMax = 3, epicDonateMax = 1 },
                });
                c.collection[uid].reward.chests.Add(ChestType.B);
            }
            return c;
        }

        public static ChallengesData Challenges()
        {
            return new ChallengesData
            {
                brawlInfo = BrawlSettingsInfo.GetDefaultBrawlSettingsInfo(),
                teamEventInfo = ChallengeEvent(ChallengeInfo.ChallengeType.TEAM),
                brawlEventInfo = ChallengeEvent(ChallengeInfo.ChallengeType.BRAWL),
                testYourLuckEventInfo = ChallengeEvent(ChallengeInfo.ChallengeType.TEST_TOUR_LUCK),
                win = GoldReward(20),
                draw = GoldReward(10),
                lose = GoldReward(5),
            };
        }

        public static AchievementsData Achievements()
        {
            return new AchievementsData
            {
                info = new List<AchievementInfo> { new AchievementInfo { type = ACHIEVEMENT, levels = new List<Achievement> { Achievement(1), Achievement(2) } } },
            };
        }

        public static UserBoosts Boosts()
        {
            UserBoosts c = new UserBoosts();
            foreach (BoostID id in Enum.GetValues(typeof(BoostID))) c.boosts.Add(new BoostInfo { ID = id, boostCoef = 2, durationSec = 3600 });
            return c;
        }

        public static GearDictionary Gears()
        {
            GearDictionary c = new GearDictionary();
            for (int i = 0; i < GEARS.Length; i++) c.Add(Gear(i));
            return c;
        }

        public static ClansGeneralInfo Clans()
        {
            ClansGeneralInfo c = new ClansGeneralInfo
            {
                createRequirements = new ClanCreateRequirements { cost = new Resource(ResType.GOLD, 1000) },
                chestEventInfo = new ClanChestEventInfo { rewardInfo = new ClanChestRewardInfo { chestType = ChestType.B } },
                warEventInfo = new ClanEventInfo { type = ClanEventData.EventType.CLAN_WAR_AVAILABLE_MATCHMAKING, duration = TimeSpan.FromDays(1), period = TimeSpan.FromDays(7) },
                trapSettings = new ClanTrapSettings { maxSmDonate = 5, donateTimeout = 60 },
            };
            c.clanLevels.Add(new ClanInfo { maxMembers = 20, nextLvl = 100 });
            c.availableIcons.Add("clan_icon_1");
            c.chestEventInfo.rewardInfo.chestLVLs.Add(new Resource(ResType.CLAN_POINTS, 100));
            c.trapSettings.avaialbleTraps.Add(Special(TRAP, SMType.COMMON));
            c.towerDrons.Add(new NPCCharacter { characterUID = CHARACTERS[2], name = "Drone", level = 1, characterSkin = "default", gears = new List<string> { GEARS[0] } });
            return c;
        }

        /// <summary>English texts for the SIDs shown at start and for the seed's own UIDs.</summary>
        public static Locale LocaleEN()
        {
            Locale l = new Locale(new List<LocaleEntry>(), Locale.Lang.EN);
            Dictionary<string, string> e = l.entries;
            e["SID_OK"] = "OK";
            e["SID_OOPS"] = "Oops";
            e["SID_CONFIRM"] = "Confirm";
            e["SID_LOADING"] = "Loading...";
            e["SID_OLD_VERSION"] = "A new version is available. Please update.";
            e["SID_BROWSER_TITLE"] = "News";
            foreach (string ch in CHARACTERS)
            {
                e["SID_CHAR_" + ch + "_NAME"] = Constants.DefaultCharacterNames.GetDefaultForCharacterUID(ch);
                e["SID_CHAR_" + ch + "_DESC"] = "A fighter.";
            }
            foreach (string sm in SPECIALS)
            {
                e["SID_SM_" + sm + "_NAME"] = sm.Substring(3);
                e["SID_SM_" + sm + "_DESC"] = "A special move.";
            }
            e["SID_CHEST_" + ChestType.A + "_NAME"] = "Wooden chest";
            e["SID_CHEST_" + ChestType.B + "_NAME"] = "Silver chest";
            return l;
        }

        // ---- what the startup replies carry besides the player ----

        public static StoryInfo Story()
        {
            return new StoryInfo
            {
                UID = STORY,
                titleSprite = STORY,
                chestReward = new List<ChestType> { ChestType.B },
                easy = StoryQuests(),
                medium = new List<StoryQuestInfo>(),
                hard = new List<StoryQuestInfo>(),
                startDate = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                endDate = new DateTime(2100, 1, 1, 0, 0, 0, DateTimeKind.Utc),
            };
        }

        public static UserAchievements UserAchievements()
        {
            UserAchievements a = new UserAchievements();
            a.AddAchievement(Achievement(1));
            return a;
        }

        /// <summary>One message to the player from the social seed's Rival.</summary>
        public static PersonalMessageCollection Messages()
        {
            return new PersonalMessageCollection(new List<PersonalMessage> { new PersonalMessage("Good fight yesterday!", 2001, "Rival", DateTime.UtcNow, 1) });
        }

        // ---- parts ----

        static List<SMType> CharTypes(int character)
        {
            return new List<SMType> { SMType.COMMON, SPECIAL_TYPES[1 + character % 2] };
        }

        static Modifiers Mfs()
        {
            return new Modifiers(new List<Modifier>
            {
                new Modifier(Modifier.ModifierType.DMG, 10),
                new Modifier(Modifier.ModifierType.HP, 100),
                new Modifier(Modifier.ModifierType.CRIT, 5),
                new Modifier(Modifier.ModifierType.DODGE, 5),
            });
        }

        static SMInfo Special(string uid, SMType type)
        {
            return new SMInfo
            {
                uid = uid,
                type = type,
                league = LEAGUE,
                manaCost = 2,
                levels = new List<SMLevel>
                {
                    new SMLevel { lvl = 1, nextLevel = 5, eVals = new List<EVals> { new EVals(EffectValues()) } },
                    new SMLevel { lvl = 2, nextLevel = 10, eVals = new List<EVals> { new EVals(EffectValues()) } },
                },
            };
        }

        static EValsBase EffectValues()
        {
            return new EValsBase { eUID = EFFECT, impact = EValsBase.Impact.NEGATIVE, priority = 1, spriteName = EFFECT, vals = new List<int> { 5, 2 } };
        }

        static ConsumableData ConsumableData()
        {
            return new ConsumableData { uid = CONSUMABLE, effects = new List<EVals>() };
        }

        static Gear Gear(int i)
        {
            List<Modifier> boost = new List<Modifier> { new Modifier(i == 0 ? Modifier.ModifierType.HP : Modifier.ModifierType.DMG, 5) };
            return new Gear(Guid.Empty, boost, new Resource(ResType.GEAR_DUR, 10, 10), (Gear.Rarity)i, GEARS[i], GEARS[i].ToLowerInvariant(), null, null, null);
        }

        static ChestInfo Chest(ChestType type, int gold)
        {
            return new ChestInfo
            {
                type = type,
                consums = new RandomContainer { min = 1, max = 1, totalMin = 1, totalMax = 1, chooseFrom = new List<StringINTPair> { new StringINTPair(CONSUMABLE, 1) } },
                sms = new List<RandomContainer> { new RandomContainer { min = 1, max = 1, totalMin = 1, totalMax = 2, chooseFrom = new List<StringINTPair> { new StringINTPair(SPECIALS[0], 1) } } },
                ress = new List<Resource> { new Resource(ResType.GOLD, gold, gold * 2) },
                gears = new List<string> { GEARS[0] },
                characters = new List<string>(),
            };
        }

        static Reward GoldReward(int gold)
        {
            Reward r = new Reward();
            r.ress.Add(new Resource(ResType.GOLD, gold));
            return r;
        }

        static ChallengeEventInfo ChallengeEvent(ChallengeInfo.ChallengeType type)
        {
            return new ChallengeEventInfo { type = type, startDuration = new List<IntIntPair>(), rewards = new List<ChallengeRewardInfo>() };
        }

        static Achievement Achievement(int level)
        {
            return new Achievement { type = ACHIEVEMENT, level = level, reward = new List<Resource> { new Resource(ResType.GEMS, 5 * level) }, progress = new Resource(ResType.TASK, 0, 10 * level) };
        }

        static List<DailyBonus> DailyBonuses()
        {
            List<DailyBonus> list = new List<DailyBonus>();
            for (int day = 1; day <= 7; day++) list.Add(new DailyBonus(day, new Resource(ResType.GOLD, 50 * day)));
            return list;
        }
    }
}
