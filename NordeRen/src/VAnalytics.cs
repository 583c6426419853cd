/*
 * Routes game events to analytics backends: Facebook app events, an AppsFlyer component added in
 * Init, and an AppMetrica component that exists only after InitAppMetrica has run. Most public
 * methods forward their arguments to the AppMetrica wrapper and do nothing while it is null, so
 * that backend drops events sent before InitAppMetrica. A few methods shape data first.
 * ProcessCurrencySpent turns resource lists into signed gold and gem amounts with a normalized
 * reason. CombatEnd and CheckBattleEnd share the BattleEndReason stored in VConfigs, and
 * SetUserProfileUpdate builds a profile snapshot from the current User. Combat events are skipped
 * while a TutorialManager exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TypeDefs.Activities;
using TypeDefs.Character;
using TypeDefs.Clans;
using TypeDefs.Combat;
using TypeDefs.Consumables;
using TypeDefs.Requests.Responses.FriendshipHandling;
using TypeDefs.Resources;
using TypeDefs.Shop;
using UnityEngine;
using UnityEngine.Purchasing;
using Facebook.Unity;


namespace NordeRen
{
    public class VAnalytics : AMonoSingleton<VAnalytics>
    {
        #region PRIVATE_FIELDS

        /// <summary>
        /// Added in Init, so it exists from startup; PurchaseCompelete relies on it being present.
        /// </summary>
        private VAppsFlyer _appsFlyer;
        /// <summary>
        /// Null until InitAppMetrica finds and instantiates the prefab; every AppMetrica event is
        /// dropped while it is null.
        /// </summary>
        private VAppMetrica _appMetrica;
        /// <summary>
        /// Set in InitAppMetrica; SetUserProfileUpdate sends nothing while it is null.
        /// </summary>
        private IYandexAppMetrica _yandex;

        #endregion

        #region OVERRIDES

        protected override bool DontDOnLoad => true;

        protected override void Init()
        {
            base.Init();
            _appsFlyer = gameObject.AddComponent<VAppsFlyer>();
        }

        #endregion

        #region PUBLIC_METHODS

        /// <summary>
        /// Same hero report that TutorialEnd sends, but with the caller's ID.
        /// </summary>
        public void StartingHero(string UID)
        {
            if (_appMetrica != null)
            {
                _appMetrica.StartingHero(UID);
            }
        }
        
        public void TutorialEnd()
        {
            if (FB.IsInitialized)
            {
                FB.LogAppEvent("fb_mobile_tutorial_completion");
            }
            
            // Both the AppMetrica hero report and the AppsFlyer completion sit inside this check,
            // so neither is sent while the AppsFlyer component is missing. The Facebook event
            // above is not affected.
            if (_appsFlyer != null)
            {
                // Fallback when the game object, user or profile is missing, or the active
                // character ID is empty.
                string charUid = "undefined";
                if (NordeRen.Exist
                    && NordeRen.Instance.User != null
                    && NordeRen.Instance.User.Profile != null
                    && !string.IsNullOrEmpty(NordeRen.Instance.User.Profile.ActiveCharID))
                {
                    charUid = NordeRen.Instance.User.Profile.ActiveCharID;
                }

                if (_appMetrica != null)
                {
                    _appMetrica.StartingHero(charUid);
                }

                _appsFlyer.TrackTutorialComplete(charUid);
            }
        }

        public void TutorialStep(int step)
        {
            if (_appMetrica != null)
            {
                // step is used to look up the reported step in TutorAnalytics.AnalyticsSteps
                // rather than being sent as is.
                _appMetrica.TutorialStep(TutorAnalytics.AnalyticsSteps[step]);
            }
        }

        /// <summary>
        /// Reports only gold (soft) and gems (hard); other resource types in the list are ignored.
        /// With newInvValue false each count is a change: receiving 30 gold gives +30 and spending
        /// 30 gives -30. Nothing happens for a null list or before AppMetrica exists.
        /// </summary>
        public void ProcessCurrencySpent(List<Resource> ress, string reason, bool isReceived, bool newInvValue = false)
        {
            if (ress == null || _appMetrica == null)
            {
                return;
            }

            int multiplier = isReceived ? 1 : -1;
            // The reason is normalized once and shared by every entry.
            CheckSKU(ref reason);
            for (int i = 0; i < ress.Count; i++)
            {
                int value = 0;
                if (ress[i].type == ResType.GOLD)
                {
                    if (newInvValue)
                    {
                        // Here count is the new balance, and the delta is taken against the local
                        // balance. The call must therefore come before the local count is updated:
                        // a new balance of 150 with 100 held gives +50.
                        value = ress[i].count - NordeRen.Instance.User.GetResCount(ResType.GOLD);
                    }
                    else
                    {
                        value = ress[i].count * multiplier;
                    }
                    // Gold goes to the soft-currency event; gems below go to the hard-currency
                    // one.
                    _appMetrica.SoftCurrency(reason, value);
                }
                else if (ress[i].type == ResType.GEMS)
                {
                    if (newInvValue)
                    {
                        value = ress[i].count - NordeRen.Instance.User.GetResCount(ResType.GEMS);
                    }
                    else
                    {
                        value = ress[i].count * multiplier;
                    }
                    _appMetrica.HardCurrency(reason, value);
                }
            }
        }

        /// <summary>
        /// Rewrites the reason in place. "DAILY_" is six characters, so Substring(6) drops them and
        /// "DAILY_OFFER" becomes "daily/OFFER". A reason containing the store product prefix gets
        /// "inapp/" in front, and any other reason is left as it is.
        /// </summary>
        private void CheckSKU(ref string reason)
        {
            if (reason.Contains("DAILY_"))
            {
                reason = "daily/" + reason.Substring(6, reason.Length - 6);
            }   
            else if(reason.Contains("com.elmevex.vrss"))
            {
                reason = "inapp/" + reason;
            }
        }

        public void HardCurrency(int value, string reason)
        {
            if (_appMetrica != null)
            {
                _appMetrica.HardCurrency(reason, value);
            }
        }
        public void SoftCurrency( )
        {
        }

        public void LevelUp(int newLevel)
        {
            if (_appMetrica != null)
            {
                _appMetrica.LevelUp(newLevel);
            }
        }

        public void SMUpgrade(string uid, int level)
        {
            if (_appMetrica != null)
            {
                SMInfo info = VConfigs.Instance.GetSMInfo(uid);
                // The SM type comes from config; an unknown uid is reported with type "NONE".
                string type = "NONE";
                if (info != null)
                {
                    type = info.type.ToString();
                }

                _appMetrica.SMUpgrade(uid, level, type);
            }
        }

        public void Matchmaking(float seconds, string battleType, string result)
        {
            if (_appMetrica != null)
            {
                _appMetrica.Matchmaking(seconds, battleType, result);
            }
        }

        public void CombatStart(string guid, string game_mode, int botAmount)
        {
            // Combat events are not sent while a TutorialManager exists.
            if (_appMetrica != null && !TutorialManager.Exist)
            {
                _appMetrica.CombatStart(guid, game_mode, botAmount);
            }
        }

        public void CombatEnd(string guid, string game_mode, int botAmount, string charUID, int battleTime, string result, int softReward,
            string sms, string smLvls, string consums, string consumLvls,string gears, int winstreak)
        {
            // The stored end reason is cleared before reporting, even when the event is not sent.
            // A later CheckBattleEnd therefore reads an empty reason for this battle.
            VConfigs.Instance.BattleEndReason = string.Empty;
            if (_appMetrica != null && !TutorialManager.Exist)
            {
                _appMetrica.CombatEnd(guid, game_mode, botAmount, charUID, battleTime, result, softReward,
                    sms, smLvls, consums, consumLvls,gears, winstreak);
            }
        }

        public void BattlePerf(string guid, int averageFPS, int minFPS, int averagePing, int maxPing)
        {
            if (_appMetrica != null)
            {
                _appMetrica.BattlePerf(guid, averageFPS, minFPS, averagePing, maxPing);
            }
        }

        /// <summary>
        /// Sends a reason-only CombatEnd when no match is left unfinished and the tutorial is not
        /// running. The reason is cleared either way, so each stored reason is reported at most
        /// once.
        /// </summary>
        public void CheckBattleEnd(bool hasUnfinishedMatch)
        {
            if (!hasUnfinishedMatch && !TutorialManager.Exist && _appMetrica != null)
            {
                _appMetrica.CombatEnd(VConfigs.Instance.BattleEndReason);
            }

            VConfigs.Instance.BattleEndReason = string.Empty;
        }

        public void FBAction(bool isConnect)
        {
            if (_appMetrica != null)
            {
                _appMetrica.FBAction(isConnect);
            }
        }

        public void VIPActivation(string uid, bool isBank = true)
        {
            if (_appMetrica != null)
            {
                _appMetrica.VIPActivation(uid, isBank);
            }
        }

        public void CharacterRecieved(string uid, CharBoughtSource source, string skinID = "default")
        {
            if (_appMetrica != null)
            {
                // The source is sent as its enum name, for example "CHEST".
                _appMetrica.CharacterRecieved(uid, skinID, source.ToString());
            }
        }

        public void SkinRecieved(string uid, CharBoughtSource source, string skinID)
        {
            if (_appMetrica != null)
            {
                _appMetrica.SkinRecieved(uid, skinID, source.ToString());
            }
        }

        public void EquipSkin(string charUID, string skinUID)
        {
            if (_appMetrica != null)
            {
                _appMetrica.EquipSkin(charUID, skinUID);
            }
        }

        public void ChangeCharacterName()
        {
            if (_appMetrica != null)
            {
                _appMetrica.ChangeCharacterName();
            }
        }

        public void ClanCreate(long clanID)
        {
            if (_appMetrica != null)
            {
                _appMetrica.ClanCreate(clanID);
            }
        }

        public void ClanAction(ClanActionType clanAction)
        {
            if (_appMetrica != null)
            {
                _appMetrica.ClanAction(clanAction.ToString());
            }
        }

        /// <summary>
        /// Each of the three backends is guarded separately, so the others still get the league
        /// when one is missing.
        /// </summary>
        public void NewLeague(int leagueNum)
        {
            if (FB.IsInitialized)
            {
                FB.LogAppEvent("New League!", leagueNum);
            }

            if (_appsFlyer != null)
            {
                _appsFlyer.TrackNewLeagueEvent(leagueNum);
            }

            if (_appMetrica != null)
            {
                _appMetrica.NewLeague(leagueNum);
            }
        }

        public void BlackMarketAction()
        {
        }

        public void OpenChestSpeedUp(string type, int gems)
        {
            if (_appMetrica != null)
            {
                // Any positive gem cost counts as a crystal speed-up and zero counts as an ad
                // view. The cost is then sent as a negative hard-currency change: 20 gems gives
                // -20 and an ad gives 0.
                _appMetrica.OpenChest(type: type, source: gems > 0 ? "crystals" : "ad_watched");
                _appMetrica.HardCurrency("speed_up", -gems);
            }
        }

        public void OpenChestByTimeout(string type)
        {
            if (_appMetrica != null)
            {
                _appMetrica.OpenChest(type: type, source: "timer_end");
            }
        }

        public void OpenAllChests(int gems)
        {
            if (_appMetrica != null)
            {
                _appMetrica.OpenChest(type: "all", source: "crystals");
                // The total gems for opening every chest are reported as one negative amount.
                _appMetrica.HardCurrency("speed_up_all", -gems);
            }
        }

        public void OpenReceivedChest(string type, string source)
        {
            if (_appMetrica != null)
            {
                _appMetrica.OpenChest(type: type, source: source);
            }
        }

        /// <summary>
        /// VAds calls this with placement "chest" and the name of the show result.
        /// </summary>
        public void AdWatched(string placement, string result)
        {
            if (_appMetrica != null)
            {
                _appMetrica.AdWatched(placement, result);
            }
        }

        public void DailyBonus(string type, string id)
        {
            if (_appMetrica != null)
            {
                _appMetrica.DailyBonus(type, id);
            }
        }

        public void DailyOffer(string uid, string offerType, int price, string currency)
        {
            if (_appMetrica != null)
            {
                _appMetrica.DailyOffer(uid, offerType, price, currency);
            }
        }


        public void PurchaseInit(string sku)
        { }

        /// <summary>
        /// Reports a purchase to Facebook, AppsFlyer and AppMetrica only when the product has a
        /// definition, metadata and a non-empty store-specific id without "subs_week"; otherwise
        /// nothing is reported.
        /// </summary>
        public void PurchaseCompelete(Product product)
        {
            if (product != null && product.definition != null)
            {
                string pid = product.definition.storeSpecificId;

                if (!string.IsNullOrEmpty(pid) && !pid.Contains("subs_week"))
                {
                    if (product.metadata != null)
                    {
                        if (FB.IsInitialized)
                        {
                            // The decimal localized price is narrowed to float for the Facebook
                            // and AppsFlyer calls.
                            FB.LogPurchase((float) product.metadata.localizedPrice, product.metadata.isoCurrencyCode);
                        }
                        
                        if (!string.IsNullOrEmpty(product.definition.storeSpecificId) && product.metadata != null)
                        {
                            _appsFlyer.TrackPurchase(product.definition.storeSpecificId, "inAppPurchase", product.metadata.isoCurrencyCode, (float) product.metadata.localizedPrice);
                            
                            if (_appMetrica != null)
                            {
                                _appMetrica.OnPurchaseComplete(product);
                            }
                        }
                    }
                }
            }
        }

        public void GearCraft(string gearID)
        {
            if (_appMetrica != null)
            {
                _appMetrica.GearCraft(gearID);
            }
        }

        public void GearSell(string gearRarity)
        {
            if (_appMetrica != null)
            {
                _appMetrica.GearSell(gearRarity);
            }
        }

        public void GearUpgrade(string gearRarity)
        {
            if (_appMetrica != null)
            {
                _appMetrica.GearUpgrade(gearRarity);
            }
        }

        public void GearRepair(string gearRarity)
        {
            if (_appMetrica != null)
            {
                _appMetrica.GearRepair(gearRarity);
            }
        }

        public void GearBreak(string gearRarity)
        {
            if (_appMetrica != null)
            {
                _appMetrica.GearBreak(gearRarity);
            }
        }

        public void GearAdd(string gearRarity)
        {
            if (_appMetrica != null)
            {
                _appMetrica.GearAdd(gearRarity);
            }
        }

        public void MissionClaimReward(string uid, int level)
        {
            if (_appMetrica != null)
            {
                _appMetrica.MissionClaimReward(uid, level);
            }
        }

        public void AchievementEnd(string achID, int level)
        {
            if (_appMetrica != null)
            {
                _appMetrica.AchievementEnd(achID, level);
            }
        }

        /// <summary>
        /// Reports every active mission as started, but only when the last online time is before
        /// the start of today. This avoids repeating the report within the same day.
        /// </summary>
        public void MissionStart()
        {
            if (NordeRen.Exist && _appMetrica != null)
            {
                var user = NordeRen.Instance.User;
                // DateTime.Today is local midnight, so a LastOnline from any earlier day passes
                // the check.
                if (user != null
                    && user.Profile != null
                    && user.Profile.ActiveMissions != null
                    && user.Profile.LastOnline < DateTime.Today)
                {
                    for (int i = 0; i < user.Profile.ActiveMissions.Count; i++)
                    {
                        Task mission = user.Profile.ActiveMissions[i];
                        _appMetrica.StartMission(mission.uid);
                    }
                }
            }
        }

        public void QuestStart(string questID, int difficulty)
        {
            if (_appMetrica != null)
            {
                _appMetrica.QuestStart(questID, difficulty);
            }
        }

        public void QuestClaimReward(string questID, int difficulty)
        {
            if (_appMetrica != null)
            {
                _appMetrica.QuestClaimReward(questID, difficulty);
            }
        }

        /// <summary>
        /// Loads the "AppMetrica" prefab from Resources and instantiates it under this object. The
        /// VAppMetrica component on the copy becomes the event backend, and the AppMetrica
        /// singleton becomes the profile backend. If the prefab is missing, both stay null and an
        /// error is logged.
        /// </summary>
        public void InitAppMetrica()
        {
            bool initStatus = false;
            GameObject prefab = Resources.Load<GameObject>("AppMetrica");
            if (prefab != null)
            {
                GameObject gObject = Instantiate(prefab, gameObject.transform);
                if (gObject != null)
                {
                    _yandex = AppMetrica.Instance;
                    initStatus = true;
                    _appMetrica = gObject.GetComponent<VAppMetrica>();
                    _appMetrica.Init();
                    // The profile is sent right away, so NordeRen.Instance.User and its profile
                    // must already be loaded; SetUserProfileUpdate reads them without null checks.
                    SetUserProfileUpdate();
                    GameLogger.Log("Yandex AppMetrica is INITIALIZED!", GameLogger.LogLevel.ERROR);
                }
            }

            if (!initStatus)
            {
                GameLogger.Log("Yandex AppMetrica is NOT INITIALIZED!", GameLogger.LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Builds a snapshot of the current user as profile attributes and reports them in one
        /// call. It can be called again later to refresh them.
        /// </summary>
        public void SetUserProfileUpdate()
        {
            if (_yandex != null)
            {
                YandexAppMetricaUserProfile userProfile = new YandexAppMetricaUserProfile();
                List<YandexAppMetricaUserProfileUpdate> attributes = new List<YandexAppMetricaUserProfileUpdate>();
                User user = NordeRen.Instance.User;
                // The battle count is wins + draws + defeats, less 2 once the total reaches 2. For
                // example, 10 wins, 1 draw and 3 defeats give 14 - 2 = 12, while a total of 1
                // stays 1.
                double battlesAmount = user.Profile.Stats.wins + user.Profile.Stats.draws + user.Profile.Stats.defeats;
                if (battlesAmount >= 2)
                {
                    battlesAmount -= 2;
                }

                attributes.Add(new YandexAppMetricaNumberAttribute("battles")
                    .WithValue(battlesAmount));

                // In a clan when clanUID is positive.
                attributes.Add(new YandexAppMetricaBooleanAttribute("clan_status")
                    .WithValue(user.Profile.clanUID > 0));

                // Social status needs both a stored Facebook ID and a live login through
                // SocialManager.
                attributes.Add(new YandexAppMetricaBooleanAttribute("social_status")
                    .WithValue(!string.IsNullOrEmpty(user.Profile.FacebookID) && SocialManager.Instance.IsLoggedIn));

                // Any subscription type other than NONE counts as premium.
                attributes.Add(new YandexAppMetricaBooleanAttribute("premium_status")
                    .WithValue(user.Profile.Subscription != ShopEntry.SubscriptionType.NONE));

                attributes.Add(new YandexAppMetricaNumberAttribute("league")
                    .WithValue(user.Profile.LeagueUID));

                attributes.Add(new YandexAppMetricaNumberAttribute("trophies")
                    .WithValue(user.GetResCount(ResType.RATING)));

                attributes.Add(new YandexAppMetricaNumberAttribute("hard_currency_balance")
                    .WithValue(user.GetResCount(ResType.GEMS)));

                attributes.Add(new YandexAppMetricaNumberAttribute("soft_currency_balance")
                    .WithValue(user.GetResCount(ResType.GOLD)));

                string reg_data = string.Format("{0:yyyy-MM-dd hh:mm:ss}", user.Profile.Created);
                attributes.Add(new YandexAppMetricaStringAttribute("reg_date")
                    .WithValue(reg_data));

                // LastDonate still at default(DateTime) means no donation is recorded, so payer is
                // 0; any other date gives 1.
                int paying_status = user.Profile.LastDonate == default(DateTime) ? 0 : 1;
                attributes.Add(new YandexAppMetricaNumberAttribute("payer")
                    .WithValue(paying_status));

                // ApplyFromArray applies every attribute to the empty profile before the report.
                _yandex.ReportUserProfile(userProfile.ApplyFromArray(attributes));
            }
        }

        #endregion

        #region PUBLIC_ENUMS

        /// <summary>
        /// Sent to AppMetrica by name through ToString.
        /// </summary>
        public enum CharBoughtSource
        {
            CHEST,
            COLLECTION,
            OTHER
        }

        /// <summary>
        /// Also sent by name; ClanAction passes ToString() of the value.
        /// </summary>
        public enum ClanActionType
        {
            JOIN,
            LEAVE,
            PROMOTION,
            KICK,
            UPDATE,
            DESTROY,
            CHAT,
            DONATE_CARD,
            ASK_FOR_CARD,
            INVITE,
        }

        #endregion
    }
}
