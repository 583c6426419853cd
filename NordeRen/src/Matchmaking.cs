/*
 * Runs the client side of parties, friend challenges and match search against a server singleton.
 * Public methods send operations through VServer's OPS object with response callbacks, while
 * pushed server events all arrive at OnGameEvent, which dispatches them by event code. Invite and
 * challenge codes are registered in the constructor for the object's lifetime. Party and match
 * codes are added by SubscribeToEvents and removed by UnsubscribeFromEvents around each party.
 * ArenaProps, PartyInfo, MatchInfo, IsPartyLeader and _matchmakingTime are shared state:
 * operations set it, incoming events overwrite it and ResetPartyVariables clears it. A found match
 * stores arena and match data, reports analytics and loads the battle scene, and SceneLoaded then
 * tells the server that the combat scene is up.
 */
using DG.Tweening;
using ExitGames.Client.Photon;
using System;
using System.Collections.Generic;
using TypeDefs;
using TypeDefs.Challenge;
using TypeDefs.Codes;
using TypeDefs.Combat;
using TypeDefs.Combat.Logic;
using TypeDefs.General;
using TypeDefs.General.Matchmaking;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// A plain class rather than a component. Listeners attach to the five events below, and every
    /// raise site checks for a null invocation list before invoking.
    /// </summary>
    public class Matchmaking
    {
        /// <summary>
        /// The int is the capacity from the ArenaProps held before the update, or 0 when the update
        /// itself created the arena properties.
        /// </summary>
        public event UnityAction<PartyInfo, int> partyUpdateEvent;
        /// <summary>
        /// Raised after ArenaProps and MatchInfo have been replaced and before analytics and the
        /// battle scene load.
        /// </summary>
        public event UnityAction matchFoundEvent;
        public event UnityAction<MatchInfo> matchUpdateEvent;
        public event UnityAction challengeCancelledEvent;
        public event UnityAction<ChallengeRating> challengeRatingEvent;

        /// <summary>
        /// Registers the five invite and challenge codes once per instance. They stay active
        /// between parties, unlike the four party codes that SubscribeToEvents adds and removes.
        /// </summary>
        public Matchmaking()
        {
            AMonoSingleton<VServer>.Instance.AddEventCallback(TypeDefs.Codes.EventCode.InviteToParty, OnGameEvent);
            AMonoSingleton<VServer>.Instance.AddEventCallback(TypeDefs.Codes.EventCode.FriendChallenge, OnGameEvent);
            AMonoSingleton<VServer>.Instance.AddEventCallback(TypeDefs.Codes.EventCode.CancelChallenge, OnGameEvent);
            AMonoSingleton<VServer>.Instance.AddEventCallback(TypeDefs.Codes.EventCode.FriendRoomReady, OnGameEvent);
            AMonoSingleton<VServer>.Instance.AddEventCallback(TypeDefs.Codes.EventCode.ChallengeRating, OnGameEvent);
        }

        /// <summary>
        /// Runs when the runtime collects the object. The Exist check skips removal when no VServer
        /// singleton is present, so Instance is not touched then.
        /// </summary>
        ~Matchmaking()
        {
            if (AMonoSingleton<VServer>.Exist)
            {
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(TypeDefs.Codes.EventCode.InviteToParty, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(TypeDefs.Codes.EventCode.FriendChallenge, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(TypeDefs.Codes.EventCode.CancelChallenge, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(TypeDefs.Codes.EventCode.FriendRoomReady, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(TypeDefs.Codes.EventCode.ChallengeRating, OnGameEvent);
            }
        }

        #region Public
        /// <summary>
        /// The lambda carries the caller's callback into the response handler, which turns the
        /// server reply into a can-play flag.
        /// </summary>
        public void AddFriendToParty(long friendID, UnityAction<bool> callback)
        {
            AMonoSingleton<VServer>.Instance.OPS.AddFriendToParty(friendID, (response, error) => { OnAddFriendToPartyResponse(response, error, callback); });
        }

        public void ConfirmPartyInvite(long friendID)
        {
            // Clearing ArenaProps first means the PartyUpdate that follows takes the null branch
            // in ProcessPartyUpdateEvent, which marks this client as non-leader and opens the
            // search panel.
            ResetPartyVariables();
            AMonoSingleton<VServer>.Instance.OPS.ConfirmPartyInvite(friendID, OnConfirmPartyInviteResponse);
        }

        public void CreateParty(ArenaProperties.CombatType cType, ArenaProperties.CombatSubType subType)
        {
            // SubscribeToEvents calls ResetPartyVariables itself, so it has to run before the
            // fields below are set. Reversing the order would wipe the leader flag and the new
            // properties.
            SubscribeToEvents();
            IsPartyLeader = true;
            // Arena and party data are built locally right away. OnCreatePartyResponse does
            // nothing with the server reply.
            ArenaProps = CreateArenaProperties(cType, subType);
            PartyInfo = CreatePartyInfo(cType, subType);
            // Zero marks that no timed search is running, so the analytics calls in the stop and
            // match-found paths stay silent.
            _matchmakingTime = 0;
            AMonoSingleton<VServer>.Instance.OPS.CreateParty(cType, subType, OnCreatePartyResponse);
        }

        /// <summary>
        /// The search timer starts only for GROUP or BRAWL subtypes. Other subtypes leave
        /// _matchmakingTime as it was, which is 0 after CreateParty.
        /// </summary>
        public void FindPartyMatch()
        {
            AMonoSingleton<VServer>.Instance.OPS.FindPartyMatch(OnFindPartyMatchResponse);

            if (ArenaProps != null)
            {
                if (ArenaProps.combatSubType == ArenaProperties.CombatSubType.GROUP ||
                    ArenaProps.combatSubType == ArenaProperties.CombatSubType.BRAWL)
                {
                    // Time.time is in seconds since startup. For example, a search started at 30.0
                    // and matched at 42.5 is reported as 12.5 seconds.
                    _matchmakingTime = Time.time;
                }
            }
        }

        public void KickFriendFromParty(long friendID)
        {
            AMonoSingleton<VServer>.Instance.OPS.KickFriendFromParty(friendID, OnKickFriendFromPartyResponse);
        }

        /// <summary>
        /// The guard returns only when both PartyInfo and ArenaProps are null. If either one is
        /// set, local state is still reset and the party events are unsubscribed.
        /// </summary>
        public void LeaveParty(bool isKicked = false)
        {
            if (PartyInfo == null && ArenaProps == null)
            {
                GameLogger.Log("Can't leave party. It's already NULL!", GameLogger.LogLevel.WARNING);
                return;
            }

            // ProcessKickedFromPartyEvent passes true, so no LeaveParty operation is sent on that
            // path. The close-panel handler passes false and does send it.
            if (isKicked == false)
            {
                AMonoSingleton<VServer>.Instance.OPS.LeaveParty(OnLeavePartyResponse);
            }

            ResetPartyVariables();
            UnsubscribeFromEvents();
        }

        public void PlayerReadyToBattle()
        {
            AMonoSingleton<VServer>.Instance.OPS.PlayerReadyToBattle(OnPlayerReadyToBattleResponse);
        }

        public void RejectPartyInvite(long friendID)
        {
            AMonoSingleton<VServer>.Instance.OPS.RejectPartyInvite(friendID, OnRejectPartyInviteResponse);
        }

        public void StopSearchPartyMatch()
        {
            AMonoSingleton<VServer>.Instance.OPS.StopSearchPartyMatch(OnStopSearchPartyMatchResponse);
        }

        /// <summary>
        /// HasUnfinishedMatch is set first so that the next Combat scene load in SceneLoaded asks
        /// the server for combat state instead of reporting that loading is complete.
        /// </summary>
        public void SetUnfinishedBattle(Dictionary<byte, object> parameters)
        {
            HasUnfinishedMatch = true;
            byte mArenaPropsCode = 42;
            // Key 42 is required. Indexing a missing key throws KeyNotFoundException before
            // MatchInfo is read.
            ArenaProps = Serializable<ArenaProperties>.FromByteArray((byte[])parameters[mArenaPropsCode]);

            byte mParameterCode = 41;

            // Key 41 is optional. When it is absent, MatchInfo keeps its previous value and an
            // error is logged.
            if (parameters.ContainsKey(mParameterCode))
            {
                MatchInfo = Serializable<MatchInfo>.FromByteArray((byte[])parameters[mParameterCode]);
            }
            else
            {
                GameLogger.Log("MatchInfo is not sent!", GameLogger.LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Sets up a solo arena with no server call and no event subscription.
        /// CreateArenaProperties gives NONE a capacity of 2, and CreatePartyInfo gives a party size
        /// of 1.
        /// </summary>
        public void SetTutorialArenaProps()
        {
            IsPartyLeader = true;
            ArenaProps = CreateArenaProperties(ArenaProperties.CombatType.NONE, ArenaProperties.CombatSubType.SOLO);
            PartyInfo = CreatePartyInfo(ArenaProps.combatType, ArenaProps.combatSubType);
        }

        /// <summary>
        /// Only the FRIENDLY subtype is acted on. Any other subtype returns without a state change
        /// or UI change.
        /// </summary>
        public void SetUpFriendChallengeParams(MatchInfo matchInfo)
        {
            if (matchInfo.combatSubType == ArenaProperties.CombatSubType.FRIENDLY)
            {
                SubscribeToEvents();

                IsPartyLeader = false;

                // SubscribeToEvents has just reset ArenaProps, so a FRIENDLY arena of type NONE
                // with a capacity of 2 is built here.
                if (ArenaProps == null)
                {
                    ArenaProps = CreateArenaProperties(ArenaProperties.CombatType.NONE, ArenaProperties.CombatSubType.FRIENDLY);
                }

                PartyInfo = CreatePartyInfo(ArenaProps.combatType, ArenaProps.combatSubType);

                // Closes whatever panel is on top before the search panel opens.
                AMonoSingleton<VUI>.Instance.CloseTopPanel();

                // Opens as non-leader with no not-ready handler. Closing the panel leads to
                // LeaveParty(false).
                AMonoSingleton<VUI>.Instance.ShowSearchEnemyPanel(IsPartyLeader,
                                                                    null, 
                                                                    ArenaProps,
                                                                    matchInfo, 
                                                                    PartyInfo, 
                                                                    OnReadyButtonClick, 
                                                                    null, 
                                                                    OnCloseSearchEnemyPanelClick);
            }
        }

        /// <summary>
        /// No response callback is passed. Ratings reach listeners through ChallengeRating events
        /// and ProcessChallengeRatingEvent.
        /// </summary>
        public void GetChallengeRatings()
        {
            AMonoSingleton<VServer>.Instance.OPS.GetChallengeRatings(null);
        }

        /// <summary>
        /// Needs both ArenaProps and MatchInfo. When either is null, the method logs and sends
        /// nothing.
        /// </summary>
        public void SendAnalytics()
        {
            string matchType = "NONE";

            if (ArenaProps == null || MatchInfo == null)
            {
                GameLogger.Log("Cant find MM info!!!", GameLogger.LogLevel.ERROR);
                return;
            }

            // BRAWL matches are labelled by combat type; every other subtype is labelled by its
            // own name.
            switch (ArenaProps.combatSubType)
            {
                case ArenaProperties.CombatSubType.BRAWL:
                    {
                        matchType = ArenaProps.combatType.ToString();
                        break;
                    }
                default:
                    {
                        matchType = ArenaProps.combatSubType.ToString();
                        break;
                    }
            }

            // Players whose userID is 0 or negative count as bots. For example, teams of {5, 0}
            // and {-1, 9} give botsCount 2.
            int botsCount = 0;

            foreach (List<PartyPlayerInfo> team in MatchInfo.teams.Values)
            {
                foreach (PartyPlayerInfo player in team)
                {
                    if (player.pInfo.userID <= 0)
                    {
                        botsCount++;
                    }
                }
            }

            AMonoSingleton<VAnalytics>.Instance.CombatStart(MatchInfo.guid.ToString(), matchType, botsCount);
        }

        #endregion

        #region Responses

        /// <summary>
        /// Party events are unsubscribed on both the success and the error path. On error the Main
        /// scene is loaded directly through SceneManager.
        /// </summary>
        private void OnBattleLoadingCompleteResponse(OperationResponse response, bool error)
        {
            UnsubscribeFromEvents();

            if (error == true)
            {
                GameLogger.Log("Reloading Main Scene on error", GameLogger.LogLevel.ERROR);
                SceneManager.LoadScene("Main");
                return;
            }

            GameLogger.Log("READY TO BATTLE RESPONSE", GameLogger.LogLevel.VERBOSE);
        }

        /// <summary>
        /// On error this reloads through the NordeRen singleton's LoadMainScene with an argument of
        /// 1.0f, not through SceneManager directly.
        /// </summary>
        private void OnCombatStateInfoResponse(OperationResponse response, bool error)
        {
            if (error == true)
            {
                GameLogger.Log("Reloading Main Scene on error", GameLogger.LogLevel.ERROR);
                AMonoSingleton<NordeRen>.Instance.LoadMainScene(1.0f);
                return;
            }

            byte mKillsCode = 43;
            byte mEffectsCode = 45;

            // Both keys have to be present. The two values are copied under the KILLS and EFFECTS
            // parameter codes and passed on as a StartCombat event.
            if ((response.Parameters.ContainsKey(mKillsCode) == true) &&
                (response.Parameters.ContainsKey(mEffectsCode) == true))
            {
                Dictionary<byte, object> trParam = new Dictionary<byte, object>();
                trParam.Add((byte)ParameterCode.KILLS, response.Parameters[mKillsCode]);
                trParam.Add((byte)ParameterCode.EFFECTS, response.Parameters[mEffectsCode]);
                // Expects a CombatStateCTR in the loaded scene. FindObjectOfType returns null when
                // there is none.
                UnityEngine.Object.FindObjectOfType<CombatStateCTR>().ProcessStartCombatEvent(new CombatEvent(EventCode.StartCombat, trParam));
            }
        }

        private void OnFindPartyMatchResponse(OperationResponse response, bool error)
        {
            if (error == true)
            {
                return;
            }
        }

        private void OnCreatePartyResponse(OperationResponse respons, bool error)
        { }

        /// <summary>
        /// On error the caller's callback is not invoked at all.
        /// </summary>
        private void OnAddFriendToPartyResponse(OperationResponse response, bool error, UnityAction<bool> callback)
        {
            if (error == true)
            {
                return;
            }

            // If INVITATION_RESULT is missing, the callback receives false and no info panel is
            // shown.
            bool mPlayerCanPlay = false;

            if (response.Parameters.ContainsKey((byte)ParameterCode.INVITATION_RESULT))
            {
                mPlayerCanPlay = (bool)response.Parameters[(byte)ParameterCode.INVITATION_RESULT]; //false - player can't play; true - player can play

                // A false result shows a localized info panel, and the callback still receives
                // false.
                if (mPlayerCanPlay == false)
                {
                    AMonoSingleton<VUI>.Instance.ShowInfoPanel(AMonoSingleton<VLocale>.Instance.Text("SID_OOPS"),
                       AMonoSingleton<VLocale>.Instance.Text("SID_YOU_CANT_PLAY_WITH_THIS_USER"),
                       -1);
                }
            } 

            if (callback != null)
            {
                callback(mPlayerCanPlay);
            }
        }

        private void OnChangePartyCapacityResponse(OperationResponse response, bool error)
        {
        }

        private void OnConfirmPartyInviteResponse(OperationResponse response, bool error)
        {
        }

        private void OnKickFriendFromPartyResponse(OperationResponse response, bool error)
        {
        }

        private void OnLeavePartyResponse(OperationResponse response, bool error)
        {
        }

        private void OnPlayerReadyToBattleResponse(OperationResponse response, bool error)
        {
        }

        private void OnRejectPartyInviteResponse(OperationResponse response, bool error)
        {
        }

        /// <summary>
        /// The error flag is not checked. The timer result is reported with the label "left" and
        /// then zeroed, so a later MatchFound will not report the same search again.
        /// </summary>
        private void OnStopSearchPartyMatchResponse(OperationResponse response, bool error)
        {
            if (ArenaProps != null)
            {
                if (_matchmakingTime > 0)
                {
                    string combatSubType = String.Empty;

                    if (ArenaProps.combatSubType == ArenaProperties.CombatSubType.BRAWL)
                    {
                        combatSubType = ArenaProps.combatType.ToString();
                    }
                    else
                    {
                        combatSubType = ArenaProps.combatSubType.ToString();
                    }
                    AMonoSingleton<VAnalytics>.Instance.Matchmaking(Time.time - _matchmakingTime, combatSubType, "left");
                }

                _matchmakingTime = 0;
            }
        }

        /// <summary>
        /// Only a STATUS of true together with a PHOTON_APP_ID moves the client to a new game
        /// server. A false status is logged only.
        /// </summary>
        private void OnFriendAcceptedResponse(OperationResponse response, bool error)
        {
            if (error == true)
            {
                return;
            }

            bool mResult = false;

            byte mParameterCode = (byte)ParameterCode.STATUS;

            if (response.Parameters.ContainsKey(mParameterCode))
            {
                mResult = (bool)response.Parameters[mParameterCode];

                if (mResult == false)
                {
                    GameLogger.Log("OnFriendAcceptedResponse returned false", GameLogger.LogLevel.ERROR);
                }
                else
                {
                    mParameterCode = (byte)ParameterCode.PHOTON_APP_ID;
                    // The address is read under ADDRESS without its own ContainsKey check.
                    byte photonIp = (byte)ParameterCode.ADDRESS;

                    if (response.Parameters.ContainsKey(mParameterCode))
                    {
                        // The pause state is set before the server switch is requested.
                        AMonoSingleton<NordeRen>.Instance.SetPauseState();
                        AMonoSingleton<VServer>.Instance.SetNewGameServer(response.Parameters[mParameterCode].ToString(), response.Parameters[photonIp].ToString());
                    }
                }
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// The signature matches the SceneManager.sceneLoaded handler. Only the scene named
        /// "Combat" is handled, and other scenes are ignored.
        /// </summary>
        public void SceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name.Equals("Combat"))
            {
                if (HasUnfinishedMatch)
                {
                    AMonoSingleton<VServer>.Instance.OPS.GetCombatStateInfo(OnCombatStateInfoResponse);
                    // The flag is cleared so that the next Combat load takes the normal
                    // loading-complete path.
                    HasUnfinishedMatch = false;
                }
                else
                {
                    AMonoSingleton<VServer>.Instance.OPS.BattleLoadingComplete(OnBattleLoadingCompleteResponse);
                }
            }
        }

        /// <summary>
        /// One dispatcher serves all nine codes. Which codes actually arrive depends on
        /// registration: five from the constructor, plus four while SubscribeToEvents is in effect.
        /// Other codes fall through the switch with no action.
        /// </summary>
        private void OnGameEvent(EventCode eCode, Dictionary<byte, object> parameters)
        {
            switch (eCode)
            {
                case EventCode.PartyUpdate:
                    {
                        ProcessPartyUpdateEvent(parameters);
                        break;
                    }

                case EventCode.InviteToParty:
                    {
                        ProcessInviteToPartyEvent(parameters);
                        break;
                    }
                case EventCode.KickedFromParty:
                    {
                        ProcessKickedFromPartyEvent(parameters);
                        break;
                    }
                case EventCode.MatchFound:
                    {
                        ProcessMatchFoundEvent(parameters);
                        break;
                    }
                case EventCode.MatchUpdate:
                    {
                        ProcessMatchUpdateEvent(parameters);
                        break;
                    }
                case EventCode.FriendChallenge:
                    {
                        ProcessChallengeInviteEvent(parameters);
                        break;
                    }
                case EventCode.CancelChallenge:
                    {
                        ProcessCancelChallengeEvent(parameters);
                        break;
                    }
                case EventCode.FriendRoomReady:
                    {
                        ProcessFriendRoomReadyEvent(parameters);
                        break;
                    }
                case EventCode.ChallengeRating:
                    {
                        ProcessChallengeRatingEvent(parameters);
                        break;
                    }
            }
        }

        /// <summary>
        /// Invites are dropped silently unless the active scene is Main.
        /// </summary>
        private void ProcessInviteToPartyEvent(Dictionary<byte, object> parameters)
        {
            byte mUserIDCode = (byte)ParameterCode.USER_ID;
            byte mNameCode = (byte)ParameterCode.NAME;

            if (SceneManager.GetActiveScene().name.Equals("Main") == false)
            {
                return;
            }

            // Both the user ID and the name key must exist. A null name becomes an empty string
            // and is logged.
            if (parameters.ContainsKey(mUserIDCode) == true &&
                parameters.ContainsKey(mNameCode) == true)
            {
                long mUserID = (long)parameters[mUserIDCode];
                string mName = string.Empty;

                if (parameters[mNameCode] != null)
                {
                    mName = parameters[mNameCode].ToString();
                }
                else
                {
                    GameLogger.Log("User " + mUserID.ToString() + " dont have name", GameLogger.LogLevel.VERBOSE);
                }

                string message = AMonoSingleton<VLocale>.Instance.Text("SID_INVEV_TEXT");
                // The player's accept or decline answer goes to
                // OnButtonInInviteToCombatReceivedPanelClicked.
                AMonoSingleton<VUI>.Instance.ShowAcceptRequestPanel(mUserID, mName, message, OnButtonInInviteToCombatReceivedPanelClicked);

            }
        }

        /// <summary>
        /// The received party data always replaces PartyInfo, whichever branch runs.
        /// </summary>
        private void ProcessPartyUpdateEvent(Dictionary<byte, object> parameters)
        {
            byte mParameterCode = (byte)ParameterCode.PARTY_INFO;

            if (parameters.ContainsKey(mParameterCode) == true)
            {
                PartyInfo pInfo = Serializable<PartyInfo>.FromByteArray((byte[])parameters[mParameterCode]);
                PartyInfo = pInfo;

                int maxPlayers = 0;

                // With no arena properties held, as after ConfirmPartyInvite resets them, this
                // client becomes non-leader and the search panel opens. The listener then receives
                // a capacity of 0.
                if (ArenaProps == null)
                {
                    ArenaProps = CreateArenaProperties(pInfo.cType, pInfo.cSubType);
                    IsPartyLeader = false;
                    AMonoSingleton<VUI>.Instance.ShowSearchEnemyPanel(IsPartyLeader,
                                                                        null,
                                                                        ArenaProps,
                                                                        null,
                                                                        pInfo,
                                                                        OnReadyButtonClick,
                                                                        OnNotReadyButtonClick,
                                                                        OnCloseSearchEnemyPanelClick);
                }
                else
                {
                    // The old capacity is captured before the rebuild. For example, a GROUP party
                    // with groupPartySize 3 reports 6 here, and ArenaProps is then rebuilt from
                    // the party's type.
                    maxPlayers = ArenaProps.maxPlayers;
                    ArenaProps = CreateArenaProperties(pInfo.cType, pInfo.cSubType);
                }

                if (partyUpdateEvent != null)
                {
                    partyUpdateEvent(pInfo, maxPlayers);
                }
            }
        }

        /// <summary>
        /// The panel, the LeaveParty(true) call and the unsubscription happen only while a
        /// SearchEnemyPanel exists. PartyInfo is cleared either way, but without a panel ArenaProps
        /// and the party subscriptions remain.
        /// </summary>
        private void ProcessKickedFromPartyEvent(Dictionary<byte, object> parameters)
        {
            SearchEnemyPanel panel = UnityEngine.Object.FindObjectOfType<SearchEnemyPanel>();

            if (panel != null)
            {
                AMonoSingleton<VUI>.Instance.CloseTopGeneralPanel();
                LeaveParty(true);
            }

            PartyInfo = null;
        }

        /// <summary>
        /// Returns false only when CAN_COMBAT_START is present and false. It returns true in every
        /// other case, including when ARENA_PROPS is absent and nothing else happens.
        /// </summary>
        public bool ProcessMatchFoundEvent(Dictionary<byte, object> parameters)
        {
            byte mParameterCode = (byte)ParameterCode.ARENA_PROPS;
            byte mMatchInfoParameterCode = (byte)ParameterCode.MATCH_INFO;
            byte mCanCombatStartParameterCode = (byte)ParameterCode.CAN_COMBAT_START;

            if (parameters.ContainsKey(mCanCombatStartParameterCode))
            {
                bool startCombat = (bool)parameters[mCanCombatStartParameterCode];

                if (startCombat == false)
                {
                    return false;
                }
            }

            if (parameters.ContainsKey(mParameterCode) == true)
            {
                ArenaProps = Serializable<ArenaProperties>.FromByteArray((byte[])parameters[mParameterCode]);

                if (parameters.ContainsKey(mMatchInfoParameterCode))
                {
                    MatchInfo = Serializable<MatchInfo>.FromByteArray((byte[])parameters[mMatchInfoParameterCode]);
                }
                else
                {
                    GameLogger.Log("No MatchInfo in MatchFoundEvent!", GameLogger.LogLevel.ERROR);
                    // MatchInfo is set to null so that SendAnalytics logs an error instead of
                    // reporting stale match data.
                    MatchInfo = null;
                }

                if (matchFoundEvent != null)
                {
                    matchFoundEvent();
                }

                // Combat analytics are skipped while a TutorialManager exists.
                if (AMonoSingleton<TutorialManager>.Exist == false)
                {
                    SendAnalytics();
                }

                AMonoSingleton<VConfigs>.Instance.ResetStoryChallengeInfo();

                // A running search timer is reported with the label "matched". It is zeroed
                // afterwards whether or not a report was sent.
                if (_matchmakingTime > 0)
                {
                    string combatSubType = String.Empty;

                    if (ArenaProps.combatSubType == ArenaProperties.CombatSubType.BRAWL)
                    {
                        combatSubType = ArenaProps.combatType.ToString();
                    }
                    else
                    {
                        combatSubType = ArenaProps.combatSubType.ToString();
                    }
                    AMonoSingleton<VAnalytics>.Instance.Matchmaking(Time.time - _matchmakingTime, combatSubType, "matched");
                }

                _matchmakingTime = 0;
                
                // The scene load comes last, so SceneLoaded finds ArenaProps and MatchInfo already
                // set.
                AMonoSingleton<NordeRen>.Instance.LoadBattleScene();
            }

            return true;
        }

        /// <summary>
        /// The update goes to listeners only. The MatchInfo property is left unchanged.
        /// </summary>
        private void ProcessMatchUpdateEvent(Dictionary<byte, object> parameters)
        {
            byte mMatchInfoParameterCode = (byte)ParameterCode.MATCH_INFO;

            if (parameters.ContainsKey(mMatchInfoParameterCode))
            {
                MatchInfo mMatchInfo = Serializable<MatchInfo>.FromByteArray((byte[])parameters[mMatchInfoParameterCode]);

                if (matchUpdateEvent != null)
                {
                    matchUpdateEvent(mMatchInfo);
                }
            }
        }

        private void ProcessChallengeInviteEvent(Dictionary<byte, object> parameters)
        {
            byte paramCode = (byte)ParameterCode.UFO;

            if (SceneManager.GetActiveScene().name.Equals("Main") == false)
            {
                return;
            }

            // The sender arrives as a serialized UserInfo under the UFO key.
            if (parameters.ContainsKey(paramCode))
            {
                UserInfo userInfo = Serializable<UserInfo>.FromByteArray((byte[])parameters[paramCode]);

                if (SceneManager.GetActiveScene().name.Equals("Main"))
                {
                    AMonoSingleton<VUI>.Instance.ShowAcceptRequestPanel(userInfo.UserID,
                                                    userInfo.Name,
                                                    AMonoSingleton<VLocale>.Instance.Text("SID_FR_CHALLENGE_ACCEPT"),
                                                    OnFriendChallengeAcceptClick, 
                                                    true);

                    // Marks the accept panel as open, so that ProcessCancelChallengeEvent knows to
                    // close it.
                    _invitationPending = true;
                }
            }
        }

        /// <summary>
        /// Listeners are notified first. Then a nonzero InvitedToChallengeID is cleared, or else an
        /// open challenge panel is closed. PartyInfo is cleared in every case.
        /// </summary>
        private void ProcessCancelChallengeEvent(Dictionary<byte, object> parameters)
        {
            if (challengeCancelledEvent != null)
            {
                challengeCancelledEvent();
            }

            if (AMonoSingleton<NordeRen>.Instance.User.InvitedToChallengeID > 0)
            {
                AMonoSingleton<NordeRen>.Instance.User.InvitedToChallengeID = 0;
            }
            else if(_invitationPending)
            {
                AMonoSingleton<VUI>.Instance.CloseTopPanel();
                _invitationPending = false;
            }

            PartyInfo = null;
        }

        /// <summary>
        /// Any tutorial is destroyed first, even if the event carries no match info.
        /// </summary>
        private void ProcessFriendRoomReadyEvent(Dictionary<byte, object> parameters)
        {
            byte mMatchInfoCode = (byte)ParameterCode.MATCH_INFO;

            if (AMonoSingleton<TutorialManager>.Exist)
            {
                AMonoSingleton<TutorialManager>.Instance.DestroyTutorial();
            }

            if (parameters.ContainsKey(mMatchInfoCode) == true)
            {
                MatchInfo mMatchInfo = Serializable<MatchInfo>.FromByteArray((byte[])parameters[mMatchInfoCode]);
                // SetUpFriendChallengeParams ignores match info that is not FRIENDLY.
                SetUpFriendChallengeParams(mMatchInfo);
            }
        }

        /// <summary>
        /// Ratings are deserialized and forwarded only. Nothing is stored in this class.
        /// </summary>
        private void ProcessChallengeRatingEvent(Dictionary<byte, object> parameters)
        {
            byte mChallengeRatingCode = (byte)ParameterCode.CHALLENGE_RATING;

            if (parameters.ContainsKey(mChallengeRatingCode) == true)
            {
                ChallengeRating cr = Serializable<ChallengeRating>.FromByteArray((byte[])parameters[mChallengeRatingCode]);

                if (challengeRatingEvent != null)
                {
                    challengeRatingEvent(cr);
                }
            }
        }

        #endregion

        #region Utils

        /// <summary>
        /// Clears only the party fields. MatchInfo, _matchmakingTime, HasUnfinishedMatch and the
        /// event subscriptions are left as they are.
        /// </summary>
        public void ResetPartyVariables()
        {
            ArenaProps = null;
            IsPartyLeader = false;
            PartyInfo = null;
        }

        #endregion

        #region Factory
        /// <summary>
        /// Capacity defaults to 2. BRAWL_V2 takes brawlSize from the challenge config, and GROUP
        /// doubles groupPartySize, so a size of 3 gives 6.
        /// </summary>
        private ArenaProperties CreateArenaProperties(ArenaProperties.CombatType cType, ArenaProperties.CombatSubType subType)
        {
            int maxPlayers = 2;

            if (cType == ArenaProperties.CombatType.BRAWL_V2)
            {
                maxPlayers = AMonoSingleton<VConfigs>.Instance.GetChallengesData().brawlInfo.brawlSize;
            }
            else if (cType == ArenaProperties.CombatType.GROUP)
            {
                maxPlayers = AMonoSingleton<VConfigs>.Instance.GetCombatSettings().groupPartySize * 2;
            }

            ArenaProperties aProps = new ArenaProperties
            {
                combatType = cType,
                maxPlayers = maxPlayers,
                combatSubType = subType
            };

            return aProps;
        }

        /// <summary>
        /// Party size is 1 unless the type is GROUP, which uses groupPartySize. New parties start
        /// in the CREATED status.
        /// </summary>
        private PartyInfo CreatePartyInfo(ArenaProperties.CombatType cType, ArenaProperties.CombatSubType subType)
        {
            int partySize = 1;
            if (cType == ArenaProperties.CombatType.GROUP)
            {
                partySize = AMonoSingleton<VConfigs>.Instance.GetCombatSettings().groupPartySize;
            }

            PartyInfo pInfo = new PartyInfo(cType, subType, partySize);
            pInfo.status = PartyInfo.Status.CREATED;
            return pInfo;
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// On accept, any current party is left on the server before local state is reset, and the
        /// server reply is handled by OnFriendAcceptedResponse. On decline, the panel closes and
        /// the rejection is sent without a callback.
        /// </summary>
        private void OnFriendChallengeAcceptClick(long friendID, bool isAccepted)
        {
            if (isAccepted)
            {
                if (PartyInfo != null)
                {
                    AMonoSingleton<VServer>.Instance.OPS.LeaveParty(OnLeavePartyResponse);
                }

                ResetPartyVariables();

                AMonoSingleton<VServer>.Instance.OPS.AcceptFriendChallenge(OnFriendAcceptedResponse);
            }
            else
            {
                AMonoSingleton<VUI>.Instance.CloseTopPanel();
                AMonoSingleton<VServer>.Instance.OPS.RejectFriendChallenge(null);
            }
        }

        /// <summary>
        /// Also resets the party fields. Callers have to set leader and arena state after calling
        /// this, not before.
        /// </summary>
        public void SubscribeToEvents()
        {
            AMonoSingleton<VServer>.Instance.AddEventCallback(TypeDefs.Codes.EventCode.PartyUpdate, OnGameEvent);
            AMonoSingleton<VServer>.Instance.AddEventCallback(TypeDefs.Codes.EventCode.KickedFromParty, OnGameEvent);
            AMonoSingleton<VServer>.Instance.AddEventCallback(TypeDefs.Codes.EventCode.MatchFound, OnGameEvent);
            AMonoSingleton<VServer>.Instance.AddEventCallback(TypeDefs.Codes.EventCode.MatchUpdate, OnGameEvent);
            ResetPartyVariables();
        }

        /// <summary>
        /// Removes only the four party codes. The constructor's invite and challenge codes stay
        /// registered, and no state is reset here.
        /// </summary>
        public void UnsubscribeFromEvents()
        {
            if (AMonoSingleton<VServer>.Exist)
            {
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(TypeDefs.Codes.EventCode.PartyUpdate, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(TypeDefs.Codes.EventCode.KickedFromParty, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(TypeDefs.Codes.EventCode.MatchFound, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(TypeDefs.Codes.EventCode.MatchUpdate, OnGameEvent);
            }
        }


        /// <summary>
        /// Subscribing before confirming means the PartyUpdate that follows the confirmation
        /// reaches OnGameEvent. ConfirmPartyInvite then resets the party fields again.
        /// </summary>
        private void OnButtonInInviteToCombatReceivedPanelClicked(long senderUserID, bool isAccepted)
        {
            if (isAccepted)
            {
                SubscribeToEvents();
                ConfirmPartyInvite(senderUserID);
            }
            else
            {
                RejectPartyInvite(senderUserID);
            }
        }

        private void OnReadyButtonClick()
        {
            PlayerReadyToBattle();
        }

        private void OnNotReadyButtonClick()
        {
        }

        /// <summary>
        /// Passing false makes LeaveParty send the LeaveParty operation to the server.
        /// </summary>
        private void OnCloseSearchEnemyPanelClick()
        {
            LeaveParty(false);
        }

        #endregion

        #region Properties
        /// <summary>
        /// Set when the challenge accept panel is shown, and cleared when a cancel closes that
        /// panel.
        /// </summary>
        private bool _invitationPending;
        /// <summary>
        /// Holds Time.time at the start of a GROUP or BRAWL search. Zero means no timed search is
        /// running.
        /// </summary>
        private float _matchmakingTime;

        public bool storyCombat;
        /// <summary>
        /// Only this class assigns ArenaProps. Outside code can read it but cannot set it.
        /// </summary>
        public ArenaProperties ArenaProps
        {
            get;
            private set;
        }

        public bool IsPartyLeader
        {
            get;
            set;
        }

        public PartyInfo PartyInfo
        {
            get;
            set;
        }

        public MatchInfo MatchInfo
        {
            get;
            set;
        }
        /// <summary>
        /// Set by SetUnfinishedBattle and cleared in SceneLoaded once combat state has been
        /// requested.
        /// </summary>
        public bool HasUnfinishedMatch
        {
            get;
            set;
        }
        #endregion

    }
}
