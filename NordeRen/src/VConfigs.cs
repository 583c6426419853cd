/*
 * Loads game configuration blobs from files in Unity's persistent data folder and answers lookups
 * against them: gear, characters, leagues, crafting costs, special moves, effects, consumables,
 * clans and achievements. InitUsignConfig is a coroutine that deserializes each config in turn,
 * builds a trap lookup from the clan settings, and then asks the server for the active story. Many
 * getters use the loaded fields without a null check, so they need that coroutine to have
 * finished. Story and challenge data arrive later through VServer callbacks; they are stored in
 * properties and passed on through events. The description methods replace @-delimited markers in
 * localized special-move text with numbers from a move level, and a block of PlayerPrefs-backed
 * properties holds per-device flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TypeDefs;
using TypeDefs.Activities.Achievs;
using TypeDefs.Boosts;
using TypeDefs.Challenge;
using TypeDefs.Character;
using TypeDefs.Clans.InfoSettings;
using TypeDefs.Codes;
using TypeDefs.Combat;
using TypeDefs.Consumables;
using TypeDefs.Craft;
using TypeDefs.General;
using static TypeDefs.General.Locale;
using TypeDefs.General.User;
using TypeDefs.League;
using TypeDefs.Resources;
using TypeDefs.Shop;
using TypeDefs.Stories;
using TypeDefs.Tutorial;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace NordeRen
{
    /// <summary>
    /// Its instance is reached through AMonoSingleton&lt;VConfigs&gt;. Every config field stays
    /// null until InitUsignConfig assigns it, and it also stays null if that config's file is
    /// missing.
    /// </summary>
    public class VConfigs : AMonoSingleton<VConfigs>
    {
        //general
        private GeneralSettingsInfo _generalSettingsInfo = null;

        //craft
        private CraftInfoCollection _craftData = null;

        //description
        private CharactersInfo _allCharactersInfo = null;

        //specials
        private SMCollection _specialCollection = null;

        //consumables
        private ConsumablesCollection _consumablesCollection = null;

        //combat
        private EffectsCollection _effectsCollection = null;

        //shop
        private ShopCollection _shopCollection = null;

        //tutorial 
        private TutorialInfo _tutorialInfo = null;

        //chest info
        private ChestInfoCollection _chestInfoCollection = null;

        //combat info
        private CombatSettingsInfo _combatSettings = null;

        //league info
        private LeagueCollection _leagueCollection = null;

        //clan info
        private ClansGeneralInfo _clansGeneralInfo = null;

        //challenge info
        private ChallengesData _challengesData = null;

        //achievement info
        private AchievementsData _achievementsData = null;

        //boosts info
        private UserBoosts _boostsData = null;

        //gears info
        private GearDictionary _gearsData = null;

        //story/challenge info
        public ChallengeInfo ActiveChallenge { get; private set; }

        /// <summary>
        /// Set only by OnActiveStoryResponse and cleared by ResetStoryChallengeInfo. It is null
        /// until the first successful story response arrives.
        /// </summary>
        public StoryInfo ActiveStoryInfo { get; private set; }

        /// <summary>
        /// Both events are raised after a server reply has been handled, even when the expected
        /// parameter was missing. In that case they carry the previous value, which may be null.
        /// </summary>
        public event UnityAction<StoryInfo> onGetActiveStoryEvent;
        public event UnityAction<ChallengeInfo> onGetActiveChallengeEvent;

        //quick access
        private Dictionary<string, SMInfo> _clanTrapsAvailable;
        /// <summary>
        /// Written only when an ActiveChallenge event contains CHALLENGEPTS. It stays 0 until then
        /// and keeps its last value if a later event omits it.
        /// </summary>
        private int _userChallengePts;

        //Properties
        public CharactersInfo AllCharactersInfo
        {
            // Null before InitUsignConfig has loaded "CharactersInfo", or when that file is
            // absent.
            get { return _allCharactersInfo; }
        }

        protected override bool DontDOnLoad
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Unregisters both VServer callbacks so the server no longer calls into this object once
        /// it is destroyed. The Exist check keeps teardown from going through Instance when no
        /// VServer singleton exists.
        /// </summary>
        void OnDestroy()
        {
            if (AMonoSingleton<VServer>.Exist)
            {
                AMonoSingleton<VServer>.Instance.RemoveOpCallback(OperationCode.GetActiveStory, OnActiveStoryResponse);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.ActiveChallenge, OnGetActiveChallengeEvent);
            }
        }

        /// <summary>
        /// Loads each config, then yields for one frame so the deserialization is spread over
        /// several frames instead of one. The trap loop needs the "ClansInfo" load to have produced
        /// a value; a null there stops the coroutine at that loop, and the story request is never
        /// sent.
        /// </summary>
        public IEnumerator InitUsignConfig()
        {
            // GetConfig returns null for a missing file. The field then stays null, and the
            // null-checking getters below return null for it.
            _specialCollection = GetConfig<SMCollection>("SpecialsInfo");
            yield return null;

            _consumablesCollection = GetConfig<ConsumablesCollection>("ConsumablesInfo");
            yield return null;

            _effectsCollection = GetConfig<EffectsCollection>("EffectsInfo");
            yield return null;

            _allCharactersInfo = GetConfig<CharactersInfo>("CharactersInfo");
            yield return null;

            _craftData = GetConfig<CraftInfoCollection>("CraftInfo");
            yield return null;

            _generalSettingsInfo = GetConfig<GeneralSettingsInfo>("GeneralSettingsInfo");
            yield return null;

            _shopCollection = GetConfig<ShopCollection>("ShopInfo");
            yield return null;

            _tutorialInfo = GetConfig<TutorialInfo>("TutorialInfo");
            yield return null;

            _chestInfoCollection = GetConfig<ChestInfoCollection>("ChestInfo");
            yield return null;

            _combatSettings = GetConfig<CombatSettingsInfo>("CombatInfo");
            yield return null;

            _leagueCollection = GetConfig<LeagueCollection>("LeagueInfo");
            yield return null;

            _clansGeneralInfo = GetConfig<ClansGeneralInfo>("ClansInfo");
            yield return null;

            _challengesData = GetConfig<ChallengesData>("ChallengesInfo");
            yield return null;

            _achievementsData = GetConfig<AchievementsData>("AchievementsInfo");
            yield return null;

            _boostsData = GetConfig<UserBoosts>("BoostInfo");
            yield return null;

            _gearsData = GetConfig<GearDictionary>("GearsInfo");
            yield return null;

            //init traps
            _clanTrapsAvailable = new Dictionary<string, SMInfo>();
            // Skips null entries and keeps only the first trap for each uid, so a duplicate uid
            // later in the list is ignored by GetSMInfo and GetSMBase.
            foreach (SMInfo trap in _clansGeneralInfo.trapSettings.avaialbleTraps)
            {
                if (null != trap && !_clanTrapsAvailable.ContainsKey(trap.uid))
                {
                    _clanTrapsAvailable.Add(trap.uid, trap);
                }
            }
            // One more frame passes after the trap dictionary is built and before the server call.
            yield return null;

            // Sent only after every config is in place. The reply is handled later in
            // OnActiveStoryResponse, not here.
            GetActiveStory();
        }
        
        /// <summary>
        /// Get config from file(local config)
        /// </summary>
        /// <param name="configName">Config name.</param>
        /// <typeparam name="T">Type of Serializable.</typeparam>
        private T GetConfig<T>(string configName) where T : Serializable<T>, new()
        {
            // Reads <persistentDataPath>/<configName>.vrssconfig through LoadConfigFile. A missing
            // file gives null, which is logged at ERROR level and returned as the config instead
            // of throwing.
            byte[] byteArray = LoadConfigFile(configName);
            if (byteArray == null)
            {
                GameLogger.Log("Unable to load config file: " + configName, GameLogger.LogLevel.ERROR);
                return null;
            }

            return Serializable<T>.FromByteArray(byteArray);
        }

        #region Gears Info

        /// <summary>
        /// Returns null while gear data is not loaded instead of throwing; the lookup itself is
        /// done by GearDictionary.Get.
        /// </summary>
        public Gear GetGearByUID(string uid)
        {
            if (null == _gearsData)
            {
                return null;
            }

            return _gearsData.Get(uid);
        }

        #endregion

        #region Characters

        /// <summary>
        /// Null-safe in the same way as GetGearByUID: it returns null until characters are loaded.
        /// </summary>
        public CharInfo GetCharInfoByUID(string uid)
        {
            if (null == _allCharactersInfo)
            {
                return null;
            }
            return _allCharactersInfo.GetCharInfoByUID(uid);
        }

        #endregion

        #region League Info

        /// <summary>
        /// TryGetValue leaves leagueInfo null for an unknown league UID. The collection itself must
        /// be loaded, or this throws.
        /// </summary>
        public LeagueInfo GetLeagueInfo(int leagueUID)
        {
            LeagueInfo leagueInfo = null;
            _leagueCollection.collection.TryGetValue(leagueUID, out leagueInfo);
            return leagueInfo;
        }

        /// <summary>
        /// Returns the dictionary held by the loaded config itself, so any change a caller makes is
        /// seen by every other lookup here.
        /// </summary>
        public Dictionary<int, LeagueInfo> GetLeagueCollectionDict()
        {
            return _leagueCollection.collection;
        }

        #endregion

        #region Boost Info

        /// <summary>
        /// Returns the boosts list from the loaded config directly; it throws if "BoostInfo" did
        /// not load.
        /// </summary>
        public List<BoostInfo> GetBoostInfoList()
        {
            return _boostsData.boosts;
        }

        #endregion

        #region General Info

        public GeneralSettingsInfo GetSettings()
        {
            return _generalSettingsInfo;
        }

        public CombatSettingsInfo GetCombatSettings()
        {
            return _combatSettings;
        }

        /// <summary>
        /// Picks the craft config for the user's current league UID, so the result changes when the
        /// player moves to another league.
        /// </summary>
        public CraftInfo GetCraftInfo()
        {
            if (null == _craftData)
                return null;
            return _craftData.Get(AMonoSingleton<NordeRen>.Instance.User.Profile.LeagueUID);
        }

        public CraftInfoCollection GetCraftInfoCollection()
        {
            return _craftData;
        }

        //returns null in case of error
        public Sprite GetIconForGearEffect(string effectUID)
        {
            // Scans the current league's added-effect pairs for one whose first value equals
            // effectUID, and asks VAssets for the icon named by its second value. The first match
            // wins. The result is null for an empty UID, missing craft info, or no matching pair.
            Sprite res = null;
            if (!string.IsNullOrEmpty(effectUID))
            {
                CraftInfo currentCraft = GetCraftInfo();
                if (null != currentCraft)
                {
                    List<StringStringIntPair> effects = currentCraft.addEffects.effects;
                    foreach (StringStringIntPair effect in effects)
                    {
                        if (effect.first == effectUID)
                        {
                            res = AMonoSingleton<VAssets>.Instance.GetIconForEffect(effect.second);
                            break;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Unlike GetCraftInfoCollection, this logs an ERROR before returning null when craft data
        /// is absent.
        /// </summary>
        public CraftRepairInfo GetCraftRepairInfo()
        {
            if (null == _craftData)
            {
                GameLogger.Log("Craft Data is null", GameLogger.LogLevel.ERROR);
                return null;
            }
            return _craftData.repairInfo;
        }

        public Resource GetRepairCostByGearRarity(Gear gear)
        {
            // The rarity enum's integer value indexes repairCost. The guard below returns null
            // when the list is too short for that rarity or any config level is missing. The gear
            // argument itself must not be null.
            int rarity = (int)gear.rarity;
            if(null != _craftData 
               && null != _craftData.repairInfo
                && null != _craftData.repairInfo.repairCost
                && _craftData.repairInfo.repairCost.Count > rarity)
            {
                // Builds a new Resource from the per-point entry and multiplies its count by the
                // missing durability. Example: entry count 5, max durability 10, current 4 gives 5
                // × 6 = 30. A fully repaired gear costs 0.
                Resource repairCost = new Resource(_craftData.repairInfo.repairCost[rarity]);
                repairCost.count *= (gear.durability.maxCount - gear.durability.count);
                return repairCost;
            }

            GameLogger.Log("Cant find repair cost for gear rarity: " + gear.rarity, GameLogger.LogLevel.VERBOSE);
            return null;
        }

        public Resource GetUpgradeCost(Gear.Rarity rarity)
        {
            if (null != _craftData
                && null != _craftData.upgradeInfo)
            {
                // The craft boost coefficient scales the cost, and the cast truncates toward zero.
                // Example: count 15 with coef 0.9 gives 13.5, stored as 13. The coefficient is
                // skipped while User is null.
                Resource upgradeCost = new Resource(_craftData.upgradeInfo.GetUpgradeCostByRarity(rarity));
                if (null != AMonoSingleton<NordeRen>.Instance.User)
                {
                    float coef = AMonoSingleton<NordeRen>.Instance.User.GetCraftBoostCoeff();
                    upgradeCost.count = (int)(upgradeCost.count*coef);
                }
                return upgradeCost;
            }

            return null;
        }

        public TutorialInfo GetTutorialInfo()
        {
            return _tutorialInfo;
        }

        public ChestInfoCollection GetChestInfoCollection()
        {
            return _chestInfoCollection;
        }

        public ShopCollection GetShopCollection()
        {
            return _shopCollection;
        }

        public float SpeedUpChestCoef()
        {
            // 1.0 is the fallback when the shop is not loaded, so a caller multiplying by this
            // value leaves times unchanged.
            return _shopCollection != null ? _shopCollection.speedUpAllChestCoef : 1.0f;
        }

        #endregion

        public int GetUserChallengePts()
        {
            return _userChallengePts;
        }

        public Achievement GetAchievementByConsumedReward(Achievement userAchievement)
        {
            // Null when achievements are not loaded.
            if (null == _achievementsData || null == _achievementsData.info)
            {
                return null;
            }
            
            // consumedReward is used as an index into the first AchievementInfo of the same type.
            // Example: consumedReward 2 returns levels[2], the third level. When it reaches
            // levels.Count, no level remains; this is logged and null is returned.
            foreach (AchievementInfo achInfo in _achievementsData.info)
            {
                if (achInfo.type == userAchievement.type)
                {
                    if (achInfo.levels.Count > userAchievement.consumedReward)
                    {
                        return achInfo.levels[userAchievement.consumedReward];
                    }
                    else
                    {
                        GameLogger.Log("No info for this achievement! " + userAchievement.type, GameLogger.LogLevel.ERROR);
                        return null;
                    }
                }
            }

            return null;
        }

        public int GetLevelsAmountForAchieve(string achieveType)
        {
            // -1 marks an unknown type or unloaded data, so it stays distinct from a type that is
            // configured with zero levels.
            if (null != _achievementsData && null != _achievementsData.info)
            {
                foreach (AchievementInfo achInfo in _achievementsData.info)
                {
                    if (achInfo.type == achieveType)
                    {
                        return achInfo.levels.Count;
                    }
                }
            }
            return -1;
        }

        #region Story/Challenge

        public void GetActiveStory()
        {
            // The reply is delivered to OnActiveStoryResponse, which stores it and raises
            // onGetActiveStoryEvent.
            AMonoSingleton<VServer>.Instance.OPS.GetActiveStory(OnActiveStoryResponse);
        }

        public void GetActiveChallenge()
        {
            // The event callback is registered before the request is sent, so the ActiveChallenge
            // event is caught when it arrives. The operation reply handler does nothing, and the
            // data comes only through the event.
            AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.ActiveChallenge, OnGetActiveChallengeEvent);
            AMonoSingleton<VServer>.Instance.OPS.GetActiveChallenge(OnActiveChallengeResponse);
        }

        public void ResetStoryChallengeInfo()
        {
            // After this, GetQuestListByDifficulty needs a new story reply before it can be
            // called, since it dereferences ActiveStoryInfo.
            ActiveStoryInfo = null;
            ActiveChallenge  = null;
        }

        public List<StoryQuestInfo> GetQuestListByDifficulty(int diffuculty)
        {
            // 0 selects easy and 1 selects medium. Any other value, negatives included, selects
            // hard. ActiveStoryInfo must be loaded.
            switch (diffuculty)
            {
                case 0:
                    return ActiveStoryInfo.easy;
                case 1:
                    return ActiveStoryInfo.medium;
                default:
                    return ActiveStoryInfo.hard;
            }
        }
        #endregion

        /// <summary>
        /// Left empty on purpose in effect: the challenge result is taken from the ActiveChallenge
        /// event in OnGetActiveChallengeEvent.
        /// </summary>
        private void OnActiveChallengeResponse(ExitGames.Client.Photon.OperationResponse response, bool error){}

        private void OnGetActiveChallengeEvent(EventCode eCode, Dictionary<byte, object> parameters)
        {
            // Unregisters itself first, so each GetActiveChallenge call handles a single event.
            AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.ActiveChallenge, OnGetActiveChallengeEvent);

            object result;
            // Points are read only when challenge info is present. If they are absent,
            // _userChallengePts keeps its earlier value.
            if (parameters.TryGetValue((byte)ParameterCode.CHALLENGEINFO, out result))
            {
                ActiveChallenge = Serializable<ChallengeInfo>.FromByteArray((byte[])result);

                if(parameters.ContainsKey((byte)ParameterCode.CHALLENGEPTS))
                {
                    _userChallengePts = (int)parameters[(byte)ParameterCode.CHALLENGEPTS];
                }
            } 
            else
            {
                GameLogger.Log("Unable to retrieve challenge info! ", GameLogger.LogLevel.ERROR);
            }

            // Raised on both the success and failure paths. After a failure, listeners receive
            // whatever ActiveChallenge already held.
            if(null != onGetActiveChallengeEvent)
            {
                onGetActiveChallengeEvent.Invoke(ActiveChallenge);
            }
        }

        private void OnActiveStoryResponse(ExitGames.Client.Photon.OperationResponse response, bool error)
        {
            // On a server error it returns without raising onGetActiveStoryEvent, so listeners are
            // not told about the failure.
            if (error)
            {
                return;
            }
            object result;
            // A missing STORYINFO parameter is logged, and the event below still fires with the
            // previous ActiveStoryInfo.
            if (response.Parameters.TryGetValue((byte)ParameterCode.STORYINFO, out result))
            {
                ActiveStoryInfo = Serializable<StoryInfo>.FromByteArray((byte[])result);
            } 
            else
            {
                GameLogger.Log("Unable to retrieve story info! ", GameLogger.LogLevel.ERROR);
            }

            if(null != onGetActiveStoryEvent)
            {
                onGetActiveStoryEvent.Invoke(ActiveStoryInfo);
            }
        }

        #region Specials

        public SMCollection GetAllMoves()
        {
            return _specialCollection;
        }

        public List<string> GetSMForLeague(int leagueNum)
        {
            // The league filtering is done by SMCollection.GetSMForLeague.
            return _specialCollection.GetSMForLeague(leagueNum, false, null);
        }

        //generates SMs for shop page(i.e. also no epic available)
        public SMCollection.SMSForUI GetSMForUI(List<SMInfo.SMType> types, UserSMSCollection collectedSM)
        {
            // Delegates to SMCollection with the caller's types and collected moves.
            return _specialCollection.GetSMForUI(types, collectedSM);
        }

        public List<SMBase> GetMovesForCharacter(Character character)
        {
            // Pairs the character's base move types with the moves the user has collected, taken
            // from the user's inventory.
            return _specialCollection.GetSMSForCharacter(character.Base.sms, AMonoSingleton<NordeRen>.Instance.User.Profile.Inventory.GetUserSMSCollection());
        }

        //search in inventory's moves collection
        public SMBase GetSMBase(string id)
        {
            // Regular specials are resolved at the user's own level from GetSMLevel. Clan traps
            // come back as a fresh SMBase at fixed level 1, built from the trap's SMInfo. An empty
            // or unknown id gives null. The trap lookup requires InitUsignConfig to have built
            // _clanTrapsAvailable.
            if (!string.IsNullOrEmpty(id))
            {
                if (_specialCollection.Contains(id))
                {
                    //need byte level
                    return _specialCollection.GetSM(id, AMonoSingleton<NordeRen>.Instance.User.GetSMLevel(id));
                }
                else if (_clanTrapsAvailable.ContainsKey(id))
                {
                    return new SMBase(GetSMInfo(id), 1);
                }
            }
            return null;
        }

        //search in general data (there is constant list of moves for league)
        public SMInfo GetSMInfo(string id)
        {
            // Specials are checked before clan traps, so if the same id exists in both, the
            // special's info is returned.
            if (_specialCollection.Contains(id))
            {
                return _specialCollection.Get(id);
            }
            else if (_clanTrapsAvailable.ContainsKey(id))
            {
                return _clanTrapsAvailable[id];
            }
            return null;
        }

        #endregion

        #region Effects

        public EInfo GetEffectByID(string id)
        {
            // An empty or null id returns null before the collection is touched; a loaded effects
            // collection is still required for other ids.
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            return _effectsCollection.Get(id);
        }

        #endregion

        #region Consumables

        public ConsumableInfo GetConsumableByID(string id)
        {
            // No null check: consumables must be loaded before this and GetConsumablesForLeague
            // are called.
            return _consumablesCollection.Get(id);
        }

        public List<string> GetConsumablesForLeague(int leagueID)
        {
            return _consumablesCollection.GetConsForLeague(leagueID);
        }

        #endregion

        #region Localize Text

        public string GetSMTitle(string uid)
        {
            // The localization key is built as SID_SM_<uid>_NAME; what VLocale returns for a
            // missing key is up to VLocale.
            return AMonoSingleton<VLocale>.Instance.Text("SID_SM_" + uid + "_NAME");
        }

        public string GetSMDescriptionFormatValsDiff(string uid, int lvl, Color normalColor, int normalSize, int diffLvl, Color newColor, int newSize)
        {
            //get base string
            string localeString = AMonoSingleton<VLocale>.Instance.Text("SID_SM_" + uid + "_DESC");

            List<int> indices = StringUtils.GetIndicesOf(localeString, "@");
            if (null == indices || indices.Count <= 1)
            {
                return localeString;
            }

            List<string> descValsSubStrings = GetDescValsSubString(localeString, indices);
            if (null == descValsSubStrings || descValsSubStrings.Count <= 0)
            {
                return localeString;
            }

            List<int> actualVals = GetValsForDesc(descValsSubStrings, uid, lvl);
            // If diffLvl does not exist, this list is empty, and BuildNewStringDiff then styles
            // every value as normal.
            List<int> valsDiff = GetValsForDesc(descValsSubStrings, uid, diffLvl);

            if (null == actualVals || actualVals.Count <= 0)
            {
                return localeString;
            }

            // Each value uses one pair of @ positions. A mismatch means a marker pair was dropped,
            // for example one whose closing @ is the last character of the text, and the
            // unformatted text is returned.
            if (actualVals.Count * 2 != indices.Count)
            {
                return localeString;
            }

            string newString = BuildNewStringDiff(localeString, indices, actualVals, valsDiff, normalColor, normalSize, newColor, newSize);

            return newString;
        }

        public string GetSMDescriptionFormatVals(string uid, int lvl, Color color, int size)
        {
            //get base string
            string localeString = AMonoSingleton<VLocale>.Instance.Text("SID_SM_" + uid + "_DESC");

            // Fewer than two '@' positions means there is no marker to replace.
            List<int> indices = StringUtils.GetIndicesOf(localeString, "@");
            if (null == indices || indices.Count <= 1)
            {
                return localeString;
            }

            // An odd number of '@' gives an empty list here, and the raw text is returned.
            List<string> descValsSubStrings = GetDescValsSubString(localeString, indices);
            if (null == descValsSubStrings || descValsSubStrings.Count <= 0)
            {
                return localeString;
            }

            List<int> actualVals = GetValsForDesc(descValsSubStrings, uid, lvl);

            if (null == actualVals || actualVals.Count <= 0)
            {
                return localeString;
            }

            if (actualVals.Count*2 != indices.Count)
            {
                return localeString;
            }

            // Wraps each value in the given color, then in the given size tag.
            string newString = BuildNewString(localeString, indices, actualVals, color, size);

            return newString;
        }

        //@1.2-2.2@[x2] or @2@[xall]
        //id here is SM base id, so actual SM is MSBase.
        public string GetSMDescription(string uid, int lvl = -1)
        {
            //get base string
            StringBuilder sb = new StringBuilder();
            // With the default lvl of -1, values come from the user's current level through
            // GetSMBase. Numbers are inserted without color or size markup.
            sb.Append("SID_SM_");
            sb.Append(uid);
            sb.Append("_DESC");
            string localeString = AMonoSingleton<VLocale>.Instance.Text(sb.ToString());

            //find chars for parsing
            List<int> indices = StringUtils.GetIndicesOf(localeString, "@");
            if (null == indices || indices.Count <= 1)
            {
                return localeString;
            }

            List<string> descValsSubStrings = GetDescValsSubString(localeString, indices);
            if (null == descValsSubStrings || descValsSubStrings.Count <= 0 )
            {
                return localeString;
            }

            //get 2 parametres for 2 vals
            //and properly insert into string
            List<int> actualVals = GetValsForDesc(descValsSubStrings, uid, lvl);

            if (null == actualVals || actualVals.Count <= 0)
            {
                return localeString;
            }

            if (actualVals.Count*2 != indices.Count)
            {
                return localeString;
            }

            string newString = BuildNewString(localeString, indices, actualVals, null, null);

            return newString;
        }

        private List<string> GetDescValsSubString(string localeString, List<int> indices)
        {
            // Pairs consecutive '@' positions, 0 with 1 and 2 with 3, and cuts each pair out
            // including both '@'. Example: in "Hit @a0bc1@ x" the '@' are at 4 and 10, so the
            // length is 7 and the code is "@a0bc1@". A pair whose closing '@' is the last
            // character fails the length check and is skipped.
            List<string> descValsSubStrings = new List<string>(2);
            if (indices.Count > 0 && indices.Count % 2 == 0)
            {
                for (int i = 0; i <= indices.Count - 2; i += 2)
                {
                    int length = indices[i + 1] - indices[i] + 1;
                    if (indices[i] + length < localeString.Length)
                    {
                        string currentDesc = localeString.Substring(indices[i], length);
                        descValsSubStrings.Add(currentDesc);
                    }
                }
            }

            return descValsSubStrings;
        }

        //@xyxy[xz]
        // x - base or added
        // y - belongs characters
        // z - effect id
        // d - eval index
        // a - more evals index
        private List<int> GetValsForDesc(List<string> strCodes, string smUID, int lvl = -1)
        {
            //check for lvl existence, if doesnt, get base lvl
            SMLevel newLevel = null;
            // An explicit lvl is looked up in the move's level list, and Find yields null when no
            // level has that number. The uid must be known, or smi is null and this throws.
            if (lvl != -1)
            {
                SMInfo smi = GetSMInfo(smUID);
                newLevel = smi.levels.Find(x => x.lvl == lvl);
            }
            else
            {
                // lvl -1 uses the level GetSMBase resolves: the user's level for specials and
                // level 1 for clan traps. GetSMBase returns null for an unknown uid, which throws
                // on .lvl.
                SMBase smb = GetSMBase(smUID);
                newLevel = smb.lvl;
            }

            if (null == newLevel)
            {
                // An empty list makes every description method fall back to the raw localized
                // text.
                return new List<int>();
            }

            List<int> valsToInsert = new List<int>(2);
            for (int i = 0; i < strCodes.Count; ++i)
            {
                // Each code yields exactly one int, with 0 for any index that cannot be resolved.
                // The count therefore matches the number of extracted codes.
                valsToInsert.Add(GetValFromSMBase(newLevel, strCodes[i]));
            }

            return valsToInsert;
        }

        private string BuildNewString(string localeString, List<int> indices, List<int> vals, Color? color = null, int? size = null)
        {
            //build string
            StringBuilder newString = new StringBuilder(localeString);
            // Tracks how much shorter the text has become after each replacement, so that later
            // marker positions taken from the original text still line up. Example: replacing a
            // 7-character marker with "12" adds 5, so a marker first found at 20 is now at 15.
            int symbolsDiff = 0;
            for (int i = 0; i < vals.Count; ++i)
            {
                //parse vals
                string currValStr = vals[i].ToString();
                if(null != color)
                {
                    currValStr = "<color="+ColorUtils.ColorToHex(color.Value)+">" + currValStr + "</color>";
                }

                if(null != size)
                {
                    currValStr = "<size="+size.Value+">" + currValStr + "</size>";
                }

                int replaceIndex = indices[2 * i] - symbolsDiff;
                int finishReplaceIndex = indices[2 * i + 1] - symbolsDiff;
                int replaceLenth = finishReplaceIndex - replaceIndex + 1;

                // If a marker span no longer fits in the text, the string is returned in its
                // current state, with earlier markers already replaced.
                if (newString.Length >= replaceIndex + replaceLenth)
                {
                    newString.Remove(replaceIndex, replaceLenth);
                    symbolsDiff += replaceLenth - currValStr.Length;
                    newString.Insert(replaceIndex, currValStr);
                }
                else
                {
                    //not replace description, just return old
                    GameLogger.Log(string.Format("Unable to create description for SM! {0}", localeString), GameLogger.LogLevel.VERBOSE);
                    return newString.ToString();
                }
            }

            return newString.ToString();
        }

        private string BuildNewStringDiff(string localeString, List<int> indices, List<int> vals, List<int> valsDiff, Color? color = null, int? size = null, Color? newColor = null, int? newSize = null)
        {
            //build string
            StringBuilder newString = new StringBuilder(localeString);
            int symbolsDiff = 0;
            for (int i = 0; i < vals.Count; ++i)
            {
                // False when valsDiff has no entry at this position, which happens when diffLvl
                // does not exist, so that value keeps the normal style.
                bool diffTrue = valsDiff.Count > i ? vals[i] != valsDiff[i] : false;
                //parse vals
                string currValStr = vals[i].ToString();

                if (null != newColor && diffTrue)
                {
                    currValStr = "<color="+ColorUtils.ColorToHex(newColor.Value)+">" + currValStr + "</color>";
                }
                else if (null != color)
                {
                    currValStr = "<color="+ColorUtils.ColorToHex(color.Value)+">" + currValStr + "</color>";
                }

                if(null != newSize && diffTrue)
                {
                    currValStr = "<size="+newSize.Value+">" + currValStr + "</size>";
                }
                else if(null != size)
                {
                    currValStr = "<size="+size.Value+">" + currValStr + "</size>";
                }

                // Position shifting works the same way as in BuildNewString.
                int replaceIndex = indices[2 * i] - symbolsDiff;
                int finishReplaceIndex = indices[2 * i + 1] - symbolsDiff;
                int replaceLenth = finishReplaceIndex - replaceIndex + 1;

                if (newString.Length >= replaceIndex + replaceLenth)
                {
                    newString.Remove(replaceIndex, replaceLenth);
                    symbolsDiff += replaceLenth - currValStr.Length;
                    newString.Insert(replaceIndex, currValStr);
                }
                else
                {
                    //not replace description, just return old
                    GameLogger.Log(string.Format("Unable to create description for SM! {0}", localeString), GameLogger.LogLevel.VERBOSE);
                    return newString.ToString();
                }
            }

            return newString.ToString();
        }

        private int GetValFromSMBase(SMLevel smLevel, string stringCode)
        {
            // The code includes its surrounding '@', so counting from the opening '@': character 2
            // is the effect index, character 5 is the value index, and character 8, if present, is
            // an index into the effect's extra values. Codes must be at least six characters long.
            // A non-digit at 2 or 5 gives 0.
            int effectIndex = -1;
            //check for effect index(second symbol in code)
            if (int.TryParse(stringCode[2].ToString(), out effectIndex))
            {
                //get effect
                List<EVals> effects = smLevel.eVals;
                // An effect index past the end of the level's effect list gives 0 instead of
                // throwing.
                if (effects.Count <= effectIndex)
                {
                    return 0;
                }
                
                EVals eVal = effects[effectIndex];
                //check for eval index(last symbol in code)
                int valIndex = -1;
                if (int.TryParse(stringCode[5].ToString(), out valIndex))
                {
                    int anotherEVIndex = -1;
                    // Example: "@a0bc1de2@" has a digit 2 at position 8, so the lookup reads
                    // moreEffects[1].vals[2] of effect 0. A 7-character code such as "@a0bc1@" has
                    // no position 8 and reads eValsBase.vals[1].
                    if (stringCode.Length > 8)
                    {
                        int.TryParse(stringCode[8].ToString(), out anotherEVIndex);
                    }
                    // A digit 0 at position 8 is treated the same as having none, and the value is
                    // read from eValsBase.
                    if (anotherEVIndex > 0)
                    {
                        //more effects section
                        if(eVal.moreEffects.Count <= valIndex)
                        {
                            return 0;
                        } 
                        else if(eVal.moreEffects[valIndex].vals.Count <= anotherEVIndex)
                        {
                            return 0;
                        }

                        return eVal.moreEffects[valIndex].vals[anotherEVIndex];
                    }
                    else
                    {
                        //getting base form check
                        if(eVal.eValsBase.vals.Count <= valIndex)
                        {
                            return 0;
                        }
                        return eVal.eValsBase.vals[valIndex];
                    }
                }
            }

            return 0;
        }

        private List<SMInfo.SMType> GetSMSForCharacter(string uid)
        {
            // Returns null instead of an empty list for an unknown character or a character
            // without moves.
            CharInfo currentInfo = GetCharInfoByUID(uid);
            if (null == currentInfo || null == currentInfo.sms || currentInfo.sms.Count == 0)
            {
                return null;
            }

            return currentInfo.sms;
        }
        #endregion

        #region Clans
        
        public Resource GetClanChestLevelInfo(int levelIndex)
        {
            // levelIndex must be non-negative. An index equal to or beyond the number of chest
            // levels returns null, which covers the out-of-range result of GetClanChestLevel.
            List<Resource> chestLVLs = _clansGeneralInfo.chestEventInfo.rewardInfo.chestLVLs;
            if (chestLVLs.Count > levelIndex)
            {
                return chestLVLs[levelIndex];
            }

            return null;
        }

        public ClanInfo GetClanInfo(int clanLevel)
        {
            // clanLevel is 1-based: level 1 maps to clanLevels[0]. Levels above the list size
            // return null, and clanLevel must be at least 1.
            List<ClanInfo> clanLevelsList = _clansGeneralInfo.clanLevels;
            if (clanLevelsList.Count >= clanLevel)
            {
                return _clansGeneralInfo.clanLevels[clanLevel-1];
            }

            return null;
        }

        public int GetClanChestLevel(int points)
        {
            // Returns the index of the first chest level whose maxCount is greater than points.
            // Example: maxCounts [100, 250, 500] give 0 for 99, 1 for 100 and 3 for 600. The last
            // result equals the list size, is logged, and gets null from GetClanChestLevelInfo.
            int levelIndex = 0;
            List<Resource> chestLVLsList = _clansGeneralInfo.chestEventInfo.rewardInfo.chestLVLs;
            foreach (Resource resource in chestLVLsList)
            {
                if (points < resource.maxCount)
                {
                    return levelIndex;
                }
                levelIndex++;
            }
            GameLogger.Log("Level of clan event chest is out of bound", GameLogger.LogLevel.VERBOSE);
            return levelIndex;
        }

        public ClansGeneralInfo GetClansGeneralInfo()
        {
            return _clansGeneralInfo;
        }

        public ChallengesData GetChallengesData()
        {
            return _challengesData;
        }

        public SMInfo GetClanTrapInfo(string uid)
        {
            // Scans the configured trap list directly instead of the dictionary built in
            // InitUsignConfig, returning the first trap with that uid.
            for (int i=0; i<_clansGeneralInfo.trapSettings.avaialbleTraps.Count; ++i)
            {
                SMInfo trap = _clansGeneralInfo.trapSettings.avaialbleTraps[i];
                if (trap.uid == uid)
                {
                    return trap;
                }
            }

            return null;
        }

        //returns smr cost depending on sm type
        public int GetSMDonateMax(string smID)
        {
            // COMMON maps to the common limit; CLASS, INTENAL and OUTTERNAL map to the class
            // limit; every other type maps to the epic limit. Limits come from the user's current
            // league. The smID must resolve through GetSMInfo, or this throws.
            SMInfo.SMType type =  GetSMInfo(smID).type;
            SmRequestSettings smRequestSettings = _leagueCollection.Get(AMonoSingleton<NordeRen>.Instance.User.Profile.LeagueUID).smReqSettings;
            if (type == SMInfo.SMType.COMMON)
            {
                return smRequestSettings.commonDonateMax;
            }
            if (type == SMInfo.SMType.CLASS || type == SMInfo.SMType.INTENAL || type == SMInfo.SMType.OUTTERNAL)
            {
                return smRequestSettings.classDonateMax;
            }

            return smRequestSettings.epicDonateMax;
        }

        public List<string> AvailableClanIcons()
        {
            return _clansGeneralInfo.availableIcons;
        }
        #endregion

        #region Config Files

        public bool SaveConfigFile(string name, byte[] data)
        {
            // Uses the same path scheme as LoadConfigFile. The file is created if absent and then
            // overwritten whole by WriteAllBytes. It returns true whenever no exception escapes,
            // and IO errors propagate to the caller.
            string path = Application.persistentDataPath + "/" + name + ".vrssconfig";
            if (!File.Exists(path))
            {
                using (FileStream fileStream = File.Create(path))
                {
                    fileStream.Close();
                }
            }
            File.WriteAllBytes(path, data);
            return true;
        }

        public byte[] LoadConfigFile(string name)
        {
            // A missing file gives null, which GetConfig reports as a load failure.
            string path = Application.persistentDataPath + "/" + name + ".vrssconfig";
            byte[] byteArray = null;

            if (File.Exists(path))
            {
                byteArray = File.ReadAllBytes(path);
            }

            return byteArray;
        }

        public bool DoesFileExist(string name)
        {
            string path = Application.persistentDataPath + "/" + name + ".vrssconfig";

            if (File.Exists(path))
            {
                return true;
            }

            return false;
        }
        #endregion

        #region User info
        /// <summary>
        /// Each property from here on reads or writes PlayerPrefs on every access, with nothing
        /// cached in this object. When a key is unset, the getter returns the default passed to
        /// PlayerPrefs, such as 0 here.
        /// </summary>
        public int UserID
        {
            get { return PlayerPrefs.GetInt("USER_UID", 0); }
            set { PlayerPrefs.SetInt("USER_UID", value); }
        }

        public string NewSpecials
        {
            get { return PlayerPrefs.GetString("NEW_SPECIALS", string.Empty); }
            set { PlayerPrefs.SetString("NEW_SPECIALS", value); }
        }

        public string NewCharacters
        {
            get { return PlayerPrefs.GetString("NEW_CHARACTERS", string.Empty); }
            set { PlayerPrefs.SetString("NEW_CHARACTERS", value); }
        }

        public string NewSkins
        {
            get { return PlayerPrefs.GetString("NEW_SKINS", string.Empty); }
            set { PlayerPrefs.SetString("NEW_SKINS", value); }
        }

        public string GPGSID
        {
            get { return PlayerPrefs.GetString("GPGS_UID", string.Empty); }
            set { PlayerPrefs.SetString("GPGS_UID", value); }
        }

        public string GameCenterID
        {
            get { return PlayerPrefs.GetString("GAME_CENTER_UID", string.Empty); }
            set { PlayerPrefs.SetString("GAME_CENTER_UID", value); }
        }

        public int RatedApp
        {
            get { return PlayerPrefs.GetInt("RATED", 0); }
            set { PlayerPrefs.SetInt("RATED", value); }
        }

        public int CraftShown
        {
            get { return PlayerPrefs.GetInt("CRAFT", 0); }
            set { PlayerPrefs.SetInt("CRAFT", value); }
        }

        public int CombatsCount
        {
            get { return PlayerPrefs.GetInt("COMBATS_COUNT", 0); }
            set { PlayerPrefs.SetInt("COMBATS_COUNT", value); }
        }

        //status data
        public DateTime SalesLastTimeShown
        {
            get
            {
                // The date is stored with DateTime.ToString and parsed with the current culture. An
                // unset value, or one that no longer parses after a change of device culture, gives
                // DateTime.MinValue.
                string defaultS = PlayerPrefs.GetString("SALES_LAST_TIME_SHOWN", null);
                DateTime parsed;
                return string.IsNullOrEmpty(defaultS) || !DateTime.TryParse(defaultS, out parsed) ? new DateTime() : parsed;
            }
            // DateTime.ToString() writes the current culture's general pattern without fractional
            // seconds, so a stored value comes back truncated to whole seconds.
            set { PlayerPrefs.SetString("SALES_LAST_TIME_SHOWN", value.ToString()); }
        }

        public string CurrentEvent
        {
            // "NONE" is returned when no clan event has been stored.
            get { return PlayerPrefs.GetString("CLAN_EVENT", "NONE"); }
            set { PlayerPrefs.SetString("CLAN_EVENT", value); }
        }

        public int IsClansAvailablePanelShown
        {
            get { return PlayerPrefs.GetInt("CLAN_AVAILP_SHOWN", 0); }
            set { PlayerPrefs.SetInt("CLAN_AVAILP_SHOWN", value); }
        }

        /// <summary>
        /// Stored and parsed the same way as SalesLastTimeShown, with DateTime.MinValue for an
        /// unset or unparsable value.
        /// </summary>
        public DateTime SubsLastTimeShown
        {
            get
            {
                string defaultS = PlayerPrefs.GetString("SUBS_LAST_TIME_SHOWN", null);
                DateTime parsed;
                return string.IsNullOrEmpty(defaultS) || !DateTime.TryParse(defaultS, out parsed) ? new DateTime() : parsed;
            }
            set { PlayerPrefs.SetString("SUBS_LAST_TIME_SHOWN", value.ToString()); }
        }

        public int IsAndroidPermissionDialogShown
        {
            get { return PlayerPrefs.GetInt("AND_PERM_SHOWN", 0); }
            set { PlayerPrefs.SetInt("AND_PERM_SHOWN", value); }
        }

        public string BattleEndReason
        {
            get { return PlayerPrefs.GetString("BATTLE_END_REASON", string.Empty); }
            set { PlayerPrefs.SetString("BATTLE_END_REASON", value); }
        }

        public LeagueInfo GetLeagueInfoWhenCraftOpened()
        {
            // Returns the first league with maxGears above 0 in dictionary enumeration order,
            // which is not defined by key. A null result is logged as ERROR. League data must be
            // loaded.
            Dictionary<int, LeagueInfo> leagueCollectionDict = GetLeagueCollectionDict();
            foreach (var leagueInfo in leagueCollectionDict)
            {
                if (leagueInfo.Value.maxGears > 0)
                {
                    return leagueInfo.Value;
                }
            }

            GameLogger.Log("Cant find LeagueInfo with maxGears > 0 in LeagueCollection", GameLogger.LogLevel.ERROR);
            return null;
        }

        public Lang Lang
        {
            // Stored as the enum's integer value; an unset key yields (Lang)0.
            get { return (Lang)PlayerPrefs.GetInt("LANG", 0); }
            set { PlayerPrefs.SetInt("LANG", (int)value); }
        }
        #endregion
    }
}
