/*
 * Reports gameplay, economy and purchase events to AppMetrica. Each public event method builds a
 * fresh name-to-value dictionary and passes it to SendCustomEvent. That method drops the event
 * until Init has stored the AppMetrica instance, and otherwise adds global profile parameters
 * before reporting. OnPurchaseComplete also reports revenue with the store receipt directly
 * through AppMetrica.Instance, so that report does not depend on Init. Event and parameter names
 * are string constants at the end of the class, and several parameter names are shared between
 * events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace NordeRen {
    public class VAppMetrica : MonoBehaviour {
        #region Helpers

        /// <summary>
        /// JsonUtility shape of the Payload string inside a receipt: the purchase JSON and its
        /// signature, the two fields OnPurchaseComplete forwards.
        /// </summary>
        [System.Serializable]
        public struct PayloadAndroid {
            public string Json;
            public string Signature;
        }

        /// <summary>
        /// JsonUtility shape of the Unity IAP receipt string. JsonUtility maps fields by name, so
        /// these names must match the JSON keys.
        /// </summary>
        [System.Serializable]
        public struct Receipt {
            public string Store;
            public string TransactionID;
            public string Payload;
        }

        #endregion

        /// <summary>
        /// Null until Init runs. SendCustomEvent checks it, but StartingHero and TutorialStep call
        /// SendEventsBuffer on it directly, so those two need Init to have run first.
        /// </summary>
        private IYandexAppMetrica _yandexMetrica;

        /// <summary>
        /// Must run before events are sent, because events raised earlier are dropped rather than
        /// queued.
        /// </summary>
        public void Init() {
            _yandexMetrica = AppMetrica.Instance;
        }

        #region Events


        /// <summary>
        /// Reports the chosen starting hero by UID.
        /// </summary>
        public void StartingHero(string UID) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_HERO, UID);
            SendCustomEvent(EVENT_STARTING_HERO, parameters);
            // Forces the buffered events, this one included, to be sent now. TutorialStep does the
            // same.
            _yandexMetrica.SendEventsBuffer();
        }

        public void TutorialStep(string step) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_STEP, step);
            SendCustomEvent(EVENT_TUTORIAL, parameters);
            _yandexMetrica.SendEventsBuffer();
        }

        public void ClanCreate(long clanID) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The long ID is cast to int, which wraps in the default unchecked context. For
            // example, 2^31 is reported as -2147483648.
            parameters.Add(EVENT_PARAM_CLAN_ID, (int)clanID);
            SendCustomEvent(EVENT_CLAN_CREATE, parameters);
        }

        public void LevelUp(int newLvl) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_CLAN_NEW_LVL, newLvl);
            // Without a running instance and user, the level-up event is not sent at all. Other
            // events still go out in that case, just without global parameters.
            if (NordeRen.Exist && NordeRen.Instance.User != null) {
                // Gem and gold balances are read from the inventory at the moment of reporting.
                parameters.Add(EVENT_PARAM_CLAN_HARD_CUR, NordeRen.Instance.User.Inventory.GetRes(TypeDefs.Resources.ResType.GEMS));
                parameters.Add(EVENT_PARAM_CLAN_SOFT_CUR, NordeRen.Instance.User.Inventory.GetRes(TypeDefs.Resources.ResType.GOLD));
                SendCustomEvent(EVENT_CLAN_LVL_UP, parameters);
            }
        }

        /// <summary>
        /// Card upgrade, reported with its uid as the card name, its level and its rarity text.
        /// </summary>
        public void SMUpgrade(string uid, int level, string rarity) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_SM_NAME, uid);
            parameters.Add(EVENT_PARAM_SM_LVL, level);
            parameters.Add(EVENT_PARAM_SM_RARITY, rarity);
            SendCustomEvent(EVENT_CARD_UGP, parameters);
        }

        public void ChangeCharacterName() {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // Sent with no parameters of its own, so only the global ones are attached.
            SendCustomEvent(EVENT_HERO_NAME_CHANGE, parameters);
        }

        public void HardCurrency(string reason, int value) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // Uses the same keys as SoftCurrency; only the event name tells hard and soft currency
            // apart.
            parameters.Add(EVENT_PARAM_CUR_ITEMID, reason);
            parameters.Add(EVENT_PARAM_CUR_VALTUE, value);
            SendCustomEvent(EVENT_HC, parameters);
        }

        public void SoftCurrency(string reason, int value) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_CUR_ITEMID, reason);
            parameters.Add(EVENT_PARAM_CUR_VALTUE, value);
            SendCustomEvent(EVENT_SC, parameters);
        }

        public void Matchmaking(float seconds, string battleType, string result) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The wait time is truncated toward zero, so 4.9 seconds is reported as 4.
            parameters.Add(EVENT_PARAM_MATCH_TIME, (int)seconds);
            parameters.Add(EVENT_PARAM_GAMEMODE, battleType);
            parameters.Add(EVENT_PARAM_MATCH_RES, result);
            SendCustomEvent(EVENT_MATCHMAKING, parameters);
        }

        /// <summary>
        /// battle_id is the same key that CombatEnd and BattlePerf use, so reports for one battle
        /// share its guid.
        /// </summary>
        public void CombatStart(string guid, string game_mode, int botAmount) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_BATTLEID, guid);
            parameters.Add(EVENT_PARAM_GAMEMODE, game_mode);
            parameters.Add(EVENT_BOTS_AMOUNT, botAmount);
            SendCustomEvent(EVENT_BATTLE_START, parameters);
        }

        /// <summary>
        /// Full end-of-battle report with the finish reason fixed to "finished". The one-argument
        /// overload reports other reasons with no battle details.
        /// </summary>
        public void CombatEnd(string guid, string game_mode, int botAmount, string charUID, int battleTime, string result, int softReward, string sms, string smLvls, string consums, string consumLvls, string gears, int winstreak) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_BATTLEID, guid);
            parameters.Add(EVENT_PARAM_GAMEMODE, game_mode);
            parameters.Add(EVENT_BOTS_AMOUNT, botAmount);
            parameters.Add(EVENT_PARAM_HERO, charUID);
            parameters.Add(EVENT_PARAM_BATTLE_TIME, battleTime);
            parameters.Add(EVENT_PARAM_BATTLE_RES, result);
            parameters.Add(EVENT_PARAM_BATTLE_SC, softReward);
            parameters.Add(EVENT_PARAM_SM, sms);
            parameters.Add(EVENT_PARAM_SM_LVLS, smLvls);
            parameters.Add(EVENT_PARAM_CONSUMS, consums);
            parameters.Add(EVENT_PARAM_CONSUMS_LVL, consumLvls);
            parameters.Add(EVENT_PARAM_GEARS, gears);
            parameters.Add(EVENT_PARAM_BATTLE_WINSTREAK, winstreak);
            parameters.Add(EVENT_PARAM_FINISH_REASON, FINISH_REASON_BATTLEFINISHED);
            SendCustomEvent(EVENT_BATTLE_END, parameters);
        }

        public void CombatEnd(string finishReason) {
            // A null or empty reason sends nothing.
            if (string.IsNullOrEmpty(finishReason)) {
                return;
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_FINISH_REASON, finishReason);
            SendCustomEvent(EVENT_BATTLE_END, parameters);
        }

        /// <summary>
        /// FPS and ping arrive as integers and are passed through unchanged.
        /// </summary>
        public void BattlePerf(string guid, int averageFPS, int minFPS, int averagePing, int maxPing) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_BATTLEID, guid);
            parameters.Add(EVENT_PARAM_BATTLE_AVG_FPS, averageFPS);
            parameters.Add(EVENT_PARAM_BATTLE_MIN_FPS, minFPS);
            parameters.Add(EVENT_PARAM_BATTLE_AVG_PING, averagePing);
            parameters.Add(EVENT_PARAM_BATTLE_MAX_PING, maxPing);
            SendCustomEvent(EVENT_BATTLE_PERF, parameters);
        }


        public void FBAction(bool isConnect) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The boolean is reported as "connect" or "disconnect" under the "action" key.
            parameters.Add(EVENT_PARAM_FB_ACTION, isConnect ? FB_CONNECT : FB_DISCONNECT);
            SendCustomEvent(EVENT_FB_ACTION, parameters);
        }


        public void OpenChest(string type, string source) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The chest type goes under "type" and the source under "open_reason".
            parameters.Add(FB_PARAM_CHEST_TYPE, type);
            parameters.Add(AM_PARAM_REASON_TYPE, source);
            SendCustomEvent(EVENT_OPEN_CHEST, parameters);
        }

        public void VIPActivation(string uid, bool isBank) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The shop entry uid is mapped to its subscription type, and the enum value's name is
            // reported as text.
            string sType = VBankClerk.ShopEntryUidToSubscriptionType(uid).ToString();
            parameters.Add(AM_PARAM_VIP_TYPE, sType);
            // isBank gives "bank", and any other call gives "other".
            parameters.Add(AM_PARAM_VIP_SOURCE, isBank ? AM_PARAM_VIP_SOURCE_BANK : AM_PARAM_VIP_SOURCE_OTHER);
            SendCustomEvent(EVENT_VIP, parameters);
        }

        public void CharacterRecieved(string uid, string skinId, string source) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // Uses the same keys as SkinRecieved; only the event name differs.
            parameters.Add(AM_PARAM_HERO, uid);
            parameters.Add(AM_PARAM_SOURCE, source);
            parameters.Add(AM_PARAM_SKIN, skinId);
            SendCustomEvent(EVENT_CHAR_RECIEVED, parameters);
        }

        public void SkinRecieved(string uid, string skinId, string source) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(AM_PARAM_HERO, uid);
            parameters.Add(AM_PARAM_SOURCE, source);
            parameters.Add(AM_PARAM_SKIN, skinId);
            SendCustomEvent(EVENT_SKIN_RECIEVED, parameters);
        }

        public void EquipSkin(string charUID, string skinUID) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(AM_PARAM_HERO, charUID);
            // A null or empty skin uid is reported as "default".
            parameters.Add(AM_PARAM_SKIN_NAME, string.IsNullOrEmpty(skinUID) ? AM_PARAM_SKIN_DEFAULT : skinUID);
            SendCustomEvent(EVENT_EQUIP_SKIN, parameters);
        }

        /// <summary>
        /// Placement and result strings are passed through unchanged.
        /// </summary>
        public void AdWatched(string placement, string result) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(AM_PARAM_AD_PLACEMENT, placement);
            parameters.Add(AM_PARAM_AD_RESULT, result);
            SendCustomEvent(EVENT_VIDEO_ADS_WATCH, parameters);
        }

        public void ClanAction(string actionID) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(AM_PARAM_CLAN_ACTION, actionID);
            SendCustomEvent(EVENT_CLAN_ACTION, parameters);
        }

        public void NewLeague(int leagueNum) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(AM_PARAM_LEAGUE, leagueNum);
            SendCustomEvent(EVENT_NEW_LEAGUES, parameters);
        }

        public void BlackMarketAction() {

        }

        public void OnPurchaseComplete(Product product) {
            // The price is converted from decimal to double for the revenue report, and narrowed
            // further to float for the custom IAP event.
            string currencyCode = product.metadata.isoCurrencyCode;
            double price = decimal.ToDouble(product.metadata.localizedPrice);
            // A custom in_app_purchase event keyed by the store-specific product id is sent
            // through SendCustomEvent before the revenue report.
            PurchaseCompleteEvent(product.definition.storeSpecificId, currencyCode, (float)price);
            YandexAppMetricaRevenue yamRevenue = new YandexAppMetricaRevenue(price, currencyCode);
            // Without a receipt, revenue is reported with price and currency only.
            if (product.receipt != null) {
                YandexAppMetricaReceipt yamReceipt;
                yamReceipt = new YandexAppMetricaReceipt();
                // The receipt is parsed twice: the outer JSON into Receipt, then its Payload
                // string into PayloadAndroid. Fields missing from either JSON stay null.
                Receipt receipt = JsonUtility.FromJson<Receipt>(product.receipt);
                PayloadAndroid payload = JsonUtility.FromJson<PayloadAndroid>(receipt.Payload);
                yamReceipt.Signature = payload.Signature;
                yamReceipt.Data = payload.Json;
                yamRevenue.Receipt = yamReceipt;
            }

            // Reported through AppMetrica.Instance directly, not through the _yandexMetrica set in
            // Init.
            AppMetrica.Instance.ReportRevenue(yamRevenue);
        }

        public void PurchaseCompleteEvent(string itemid, string currency, float price) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_IAP_ID, itemid);
            parameters.Add(EVENT_PARAM_IAP_CUR, currency);
            parameters.Add(EVENT_PARAM_IAP_PRICE, price);
            SendCustomEvent(EVENT_IAP, parameters);
        }

        public void GearCraft(string gearID) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_GEAR_ID, gearID);
            SendCustomEvent(EVENT_CRAFT_GEAR, parameters);
        }

        /// <summary>
        /// Sell, upgrade, repair, break and add each send only the gear rarity under "gear_rarity",
        /// so the event name alone identifies the action.
        /// </summary>
        public void GearSell(string gearRarity) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_GEAR_RARITY, gearRarity);
            SendCustomEvent(EVENT_SELL_GEAR, parameters);
        }

        public void GearUpgrade(string gearRarity) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_GEAR_RARITY, gearRarity);
            SendCustomEvent(EVENT_UPGRADE_GEAR, parameters);
        }

        public void GearRepair(string gearRarity) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_GEAR_RARITY, gearRarity);
            SendCustomEvent(EVENT_REPAIR_GEAR, parameters);
        }

        public void GearBreak(string gearRarity) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_GEAR_RARITY, gearRarity);
            SendCustomEvent(EVENT_BREAK_GEAR, parameters);
        }

        public void GearAdd(string gearRarity) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_GEAR_RARITY, gearRarity);
            SendCustomEvent(EVENT_ADD_GEAR, parameters);
        }


        /// <summary>
        /// Reports the mission uid together with its maximum progress value.
        /// </summary>
        public void MissionClaimReward(string uid, int maxProgress) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_MISSION_ID, uid);
            parameters.Add(EVENT_PARAM_MISSION_PROGRESS, maxProgress);
            SendCustomEvent(EVENT_MISSION_CLAIM, parameters);
        }

        public void StartMission(string uid) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_MISSION_ID, uid);
            SendCustomEvent(EVENT_MISSION_START, parameters);
        }

        public void AchievementEnd(string achID, int level) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_ACH_ID, achID);
            parameters.Add(EVENT_PARAM_ACH_LEVEL, level);
            SendCustomEvent(EVENT_ACH_END, parameters);
        }


        /// <summary>
        /// Uses the same keys as QuestClaimReward, so only the event name separates starting a
        /// quest from claiming its reward.
        /// </summary>
        public void QuestStart(string questID, int difficulty) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_QUEST_ID, questID);
            parameters.Add(EVENT_PARAM_QUEST_DIFFICULTY, difficulty);
            SendCustomEvent(EVENT_QUEST_START, parameters);
        }

        public void QuestClaimReward(string questID, int difficulty) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_QUEST_ID, questID);
            parameters.Add(EVENT_PARAM_QUEST_DIFFICULTY, difficulty);
            SendCustomEvent(EVENT_QUEST_CLAIM, parameters);
        }


        public void DailyBonus(string type, string id) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EVENT_PARAM_DAILY_TYPE, type);
            // The id argument is reported under the "day" key.
            parameters.Add(EVENT_PARAM_DAILY_DAY, id);
            SendCustomEvent(EVENT_DAILY_BONUS, parameters);
        }

        public void DailyOffer(string uid, string offerType, int price, string currency) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The offer id goes under "item_id", the same key that the IAP and currency events
            // use.
            parameters.Add(EVENT_PARAM_OFFER_ID, uid);
            parameters.Add(EVENT_PARAM_OFFER_CATEGORY, offerType);
            parameters.Add(EVENT_PARAM_OFFER_PRICE, price);
            parameters.Add(EVENT_PARAM_OFFER_CURRENCY, currency);
            SendCustomEvent(EVENT_DAILY_OFFER, parameters);
        }

        #endregion

        /// <summary>
        /// Single exit for every custom event. It does nothing until Init has set _yandexMetrica,
        /// then merges the global profile values into the same dictionary.
        /// </summary>
        private void SendCustomEvent(string eventName, Dictionary<string, object> parameters) {
            if (_yandexMetrica != null) {
                // Global keys are added to the caller's dictionary itself. Add throws on a key
                // already present, so event parameter names must differ from the global ones.
                AddGlobalParameters(ref parameters);
                _yandexMetrica.ReportEvent(eventName, parameters);
            }
        }

        private void AddGlobalParameters(ref Dictionary<string, object> parameters) {
            // Without a running NordeRen instance and user, events go out with only their own
            // parameters.
            if (NordeRen.Exist && NordeRen.Instance.User != null) {
                TypeDefs.General.UserProfile pdata = NordeRen.Instance.User.Profile;
                parameters.Add(EVENT_PARAM_GLOBAL_PROFILE_ID, pdata.ID);
                // For example, 5 wins, 1 draw and 2 defeats make 8 games, reported as 6. One game
                // gives -1, which is clamped to 0, and 0 stays 0.
                int games = pdata.Stats.wins + pdata.Stats.draws + pdata.Stats.defeats;
                if (games != 0)
                    games -= 2; //2 початкові тренувальні бої
                if (games < 0)
                    games = 0;
                parameters.Add(EVENT_PARAM_GLOBAL_BATTLES, games);
                // True only when a FacebookID is stored and the social manager reports a logged-in
                // session.
                parameters.Add(EVENT_PARAM_GLOBAL_SOCIAL, !string.IsNullOrEmpty(pdata.FacebookID) && SocialManager.Instance.IsLoggedIn);
                // Any clan uid above zero counts as being in a clan.
                parameters.Add(EVENT_PARAM_GLOBAL_CLAN_STATUS, pdata.clanUID > 0);
                parameters.Add(EVENT_PARAM_GLOBAL_PREMIUM, pdata.Subscription != TypeDefs.Shop.ShopEntry.SubscriptionType.NONE);
                parameters.Add(EVENT_PARAM_GLOBAL_LEAGUE, pdata.LeagueUID);
                parameters.Add(EVENT_PARAM_GLOBAL_TROPHIES, NordeRen.Instance.User.GetResCount(TypeDefs.Resources.ResType.RATING));
                // The registration time is sent as formatted text rather than as a date value.
                string regDate = string.Format("{0:yyyy-MM-dd hh:mm:ss}", pdata.Created);
                parameters.Add(EVENT_PARAM_GLOBAL_REG_DATE, regDate);
                // The payer flag comes from LastDonate alone, compared with default(DateTime).
                int payer = pdata.LastDonate != default(System.DateTime) ? 1 : 0;
                parameters.Add(EVENT_PARAM_GLOBAL_PAYER, payer);
            }
        }

        #region Constants

        /// <summary>
        /// Several parameter names share a string value: "hero", "source", "item_id", "price",
        /// "currency", "result", "action" and "type" each serve more than one event. Within any one
        /// dictionary, each key is still added once.
        /// </summary>
        private const string EVENT_STARTING_HERO = "starting_hero";
        private const string EVENT_PARAM_HERO = "hero";
        private const string EVENT_TUTORIAL = "tutorial";
        private const string EVENT_PARAM_STEP = "step";
        private const string EVENT_CLAN_CREATE = "clan_сreate";
        private const string EVENT_PARAM_CLAN_ID = "clan_id";
        /// <summary>
        /// These names are used by LevelUp.
        /// </summary>
        private const string EVENT_CLAN_LVL_UP = "level_up";
        private const string EVENT_PARAM_CLAN_NEW_LVL = "new_lvl";
        private const string EVENT_PARAM_CLAN_HARD_CUR = "hard_balance";
        private const string EVENT_PARAM_CLAN_SOFT_CUR = "soft_balance";

        private const string EVENT_CARD_UGP = "card_upgrade";
        private const string EVENT_PARAM_SM_NAME = "card_name";
        private const string EVENT_PARAM_SM_LVL = "card_level";
        private const string EVENT_PARAM_SM_RARITY = "card_rarity";

        private const string EVENT_HERO_NAME_CHANGE = "hero_name_change";

        private const string EVENT_HC = "hard_currency";
        private const string EVENT_SC = "soft_currency";
        private const string EVENT_PARAM_CUR_ITEMID = "item_id";
        private const string EVENT_PARAM_CUR_VALTUE = "value";

        private const string EVENT_MATCHMAKING = "matchmaking";
        private const string EVENT_PARAM_MATCH_TIME = "wait_time";
        private const string EVENT_PARAM_MATCH_RES = "result";
        private const string EVENT_PARAM_GAMEMODE = "game_mode";

        private const string EVENT_BATTLE_START = "player_battle_start";
        private const string EVENT_PARAM_BATTLEID = "battle_id";
        private const string EVENT_BOTS_AMOUNT = "bot_amount";
        private const string EVENT_BATTLE_END = "player_battle_end";
        private const string EVENT_PARAM_BATTLE_TIME = "duration";
        private const string EVENT_PARAM_BATTLE_RES = "player_result";
        private const string EVENT_PARAM_BATTLE_SC = "soft_reward";
        private const string EVENT_PARAM_BATTLE_WINSTREAK = "win_streak";
        private const string EVENT_PARAM_SM = "deck";
        private const string EVENT_PARAM_SM_LVLS = "deck_levels";
        private const string EVENT_PARAM_CONSUMS = "abilities";
        private const string EVENT_PARAM_CONSUMS_LVL = "abilities_usage";
        private const string EVENT_PARAM_GEARS = "gear";
        private const string EVENT_PARAM_FINISH_REASON = "finish_reason";
        private const string FINISH_REASON_BATTLEFINISHED = "finished";

        private const string EVENT_BATTLE_PERF = "battle_perfomance";
        private const string EVENT_PARAM_BATTLE_AVG_FPS = "average_fps";
        private const string EVENT_PARAM_BATTLE_MIN_FPS = "min_fps";
        private const string EVENT_PARAM_BATTLE_AVG_PING = "average_ping";
        private const string EVENT_PARAM_BATTLE_MAX_PING = "max_ping";

        private const string EVENT_FB_ACTION = "fb_action";
        private const string EVENT_PARAM_FB_ACTION = "action";
        private const string FB_CONNECT = "connect";
        private const string FB_DISCONNECT = "disconnect";

        private const string EVENT_OPEN_CHEST = "open_chest";
        private const string FB_PARAM_CHEST_TYPE = "type";
        private const string AM_PARAM_REASON_TYPE = "open_reason";

        private const string EVENT_VIP = "vip_activation";
        private const string AM_PARAM_VIP_TYPE = "type";
        private const string AM_PARAM_VIP_SOURCE = "source";
        private const string AM_PARAM_VIP_SOURCE_BANK = "bank";
        private const string AM_PARAM_VIP_SOURCE_OTHER = "other";

        private const string EVENT_CHAR_RECIEVED = "hero_receive";
        private const string EVENT_SKIN_RECIEVED = "skin_receive";
        private const string EVENT_EQUIP_SKIN = "equip_skin";
        private const string AM_PARAM_SOURCE = "source";
        private const string AM_PARAM_HERO = "hero";
        private const string AM_PARAM_SKIN = "skin_id";
        private const string AM_PARAM_SKIN_NAME = "skin_name";
        private const string AM_PARAM_SKIN_DEFAULT = "default";

        private const string EVENT_VIDEO_ADS_WATCH = "video_ads_watch";
        private const string AM_PARAM_AD_PLACEMENT = "placement";
        private const string AM_PARAM_AD_RESULT = "result";

        private const string EVENT_CLAN_ACTION = "clan_action";
        private const string AM_PARAM_CLAN_ACTION = "action";

        private const string EVENT_NEW_LEAGUES = "league_change";
        private const string AM_PARAM_LEAGUE = "league_id";

        private const string EVENT_IAP = "in_app_purchase";
        private const string EVENT_PARAM_IAP_ID = "item_id";
        private const string EVENT_PARAM_IAP_CUR = "currency";
        private const string EVENT_PARAM_IAP_PRICE = "price";

        private const string EVENT_CRAFT_GEAR = "craft_gear";
        private const string EVENT_PARAM_GEAR_ID = "gear_id";
        private const string EVENT_SELL_GEAR = "sell_gear";
        private const string EVENT_PARAM_GEAR_RARITY = "gear_rarity";
        private const string EVENT_UPGRADE_GEAR = "upgrade_gear";
        private const string EVENT_REPAIR_GEAR = "repair_gear";
        private const string EVENT_BREAK_GEAR = "break_gear";
        private const string EVENT_ADD_GEAR = "add_gear";

        private const string EVENT_MISSION_CLAIM = "mission_claim";
        private const string EVENT_PARAM_MISSION_ID = "mission_id";
        private const string EVENT_PARAM_MISSION_PROGRESS = "max_progress";
        private const string EVENT_MISSION_START = "mission_start";

        private const string EVENT_ACH_END = "achievement_end";
        private const string EVENT_PARAM_ACH_ID = "achievement_id";
        private const string EVENT_PARAM_ACH_LEVEL = "level";

        private const string EVENT_QUEST_START = "quest_start";
        private const string EVENT_QUEST_CLAIM = "quest_claim";
        private const string EVENT_PARAM_QUEST_ID = "quest_id";
        private const string EVENT_PARAM_QUEST_DIFFICULTY = "difficulty";

        private const string EVENT_DAILY_BONUS = "daily_bonus";
        private const string EVENT_PARAM_DAILY_TYPE = "daily_type";
        private const string EVENT_PARAM_DAILY_DAY = "day";

        private const string EVENT_DAILY_OFFER = "daily_offer";
        private const string EVENT_PARAM_OFFER_ID = "item_id";
        private const string EVENT_PARAM_OFFER_CATEGORY = "category";
        private const string EVENT_PARAM_OFFER_PRICE = "price";
        private const string EVENT_PARAM_OFFER_CURRENCY = "currency";

        private const string EVENT_PARAM_GLOBAL_PROFILE_ID = "profileID"; //профиль айди
        private const string EVENT_PARAM_GLOBAL_BATTLES = "battles"; //кількість матчів
        private const string EVENT_PARAM_GLOBAL_SOCIAL = "social"; //чи привязана сотоаль сеть
        private const string EVENT_PARAM_GLOBAL_CLAN_STATUS = "clan_status"; //чи в клані?
        private const string EVENT_PARAM_GLOBAL_PREMIUM = "premium_status"; //клуб грайливих
        private const string EVENT_PARAM_GLOBAL_LEAGUE = "league"; //поточна ліга
        private const string EVENT_PARAM_GLOBAL_TROPHIES = "trophies"; //кількість трофеїв
        private const string EVENT_PARAM_GLOBAL_REG_DATE = "reg_date"; //рег дата акка
        private const string EVENT_PARAM_GLOBAL_PAYER = "payer"; //поле щоб розрізняти на тих що платили донат 1 хоч раз за всю гру, і тих що не платили 0 ніколи не платив.

        #endregion
    }
}
