/*
 * Client-side model of the player's clan. It caches the current clan's data, chat, member info and
 * war data, and sends clan requests through VServer.Instance.OPS. Server events come back through
 * one dispatcher, OnClanEvent, which routes each event code to a parser. Each parser reads
 * byte-array payloads from the parameter dictionary, replaces or edits the cached objects, updates
 * the user's profile, inventory or characters, and then raises a C# event so listeners can read
 * the refreshed getters. Some requests pass a response callback; that callback acts and raises its
 * event only when the error flag is false.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using ExitGames.Client.Photon;
using TypeDefs.Clans;
using TypeDefs.Clans.ClanData;
using TypeDefs.Clans.Chat;
using TypeDefs.Resources;
using TypeDefs.Utils;
using TypeDefs.Consumables;
using TypeDefs.Codes;
using TypeDefs.Character;
using TypeDefs.Craft;
using TypeDefs.General;

namespace NordeRen
{
    /// <summary>
    /// One instance holds all clan state for the local user. The caches start null and are filled
    /// only by the server-event parsers below, so callers must handle null until the first clan
    /// update arrives.
    /// </summary>
    public class ClanController
    {
        /// <summary>
        /// Registering in the constructor means events are routed only if VServer exists at
        /// construction time. Nothing in this class retries the subscription later.
        /// </summary>
        public ClanController()
        {
            SubscribeToClanEvents();
        }

        /// <summary>
        /// Removes the same sixteen event-code callbacks that the constructor registered, again
        /// only when VServer exists at that moment.
        /// </summary>
        ~ClanController()
        {
            UnsubscribeFromClanEvent();
        }

        #region Public variables
        #region Events
        /// <summary>
        /// Every event below is raised only after a null check, so it fires only while it has at
        /// least one subscriber. Parsers update the cached fields before raising, so a listener
        /// that reads a getter sees the new state. onClansTopEvent is raised from two parsers.
        /// </summary>
        public event UnityAction<ClanData> onCreateClanEvent;
        public event UnityAction<ClanData> onEditClanEvent;
        public event UnityAction<ClanDataResponse> onGetClanDataEvent;
        public event UnityAction<ClanMsgA> onNewClanMessageEvent;
        public event UnityAction onClanEventUpdateEvent;
        public event UnityAction onTowerUpdateEvent;
        public event UnityAction onWarDataUpdateEvent;
        public event UnityAction<ClanMsgA, Resource> onClanMessageUpdateEvent;
        public event UnityAction<string> onDonateSmEvent;
        public event UnityAction onCharAssignedEvent;
        public event UnityAction<string, bool> onDonateCharEvent;
        public event UnityAction<Character> onGetCharacterEvent;
        public event UnityAction<StringIntIntPair> onTrapUpgradeEvent;
        public event UnityAction<bool, ClanMember> onMemberRelatedActionEvent;
        public event UnityAction onClanRewardClaimedEvent;
        public event UnityAction<ClanTopCollection> onClansTopEvent;
        public event UnityAction<ShortClanInfoCollection> onClanListByNameEvent;
        public event UnityAction<ShortClanInfoCollection> onRecommendedClansEvent;
        #endregion
        #endregion

        #region Getters
        /// <summary>
        /// Returns the cached field as the parsers last set it. It is null before any clan payload
        /// arrives and after LeaveClan clears it.
        /// </summary>
        public ClanData ClanData
        {
            get { return _clanData; }
        }

        public ClanChat ClanChat
        {
            get { return _clanChat; }
        }

        public WarData WarData
        {
            get { return _warData; }
        }

        public ClanUserInfoCollection ClanUserInfoCollection
        {
            get { return _clanUserInfoCollection; }
        }
        #endregion

        #region Private variables
        /// <summary>
        /// These four caches are replaced whole when a payload arrives. They are edited in place
        /// only for tower data, chat messages, join requests, members and traps, and LeaveClan
        /// resets all four to null together.
        /// </summary>
        private ClanData _clanData;
        private ClanChat _clanChat;
        private ClanUserInfoCollection _clanUserInfoCollection;
        private WarData _warData;
        #endregion

        #region Public methods
        /// <summary>
        /// No callback is passed here. The reply is handled by the ClansTop event parser, which
        /// raises onClansTopEvent.
        /// </summary>
        public void GetTopClans()
        {
            VServer.Instance.OPS.GetTopClans();
        }

        /// <summary>
        /// No callback is passed here. Results are read by ProcessClanListByNameServerEvent and
        /// delivered through onClanListByNameEvent.
        /// </summary>
        public void GetClanList(string clanName)
        {
            VServer.Instance.OPS.GetClanList(clanName);
        }

        public void ProcessJoinClanRequest(long userID, bool isAccept)
        {
            // The request is dropped from the cached join-request list before the server call is
            // made, for both accept and reject, and nothing in this class puts it back. A later
            // clan update can replace the whole ClanData.
            _clanData.requests.Remove(userID); 
            VServer.Instance.OPS.ProcessJoinClanRequest(userID, isAccept);
        }

        public void ProcessClanInvite(long clanUID, bool isAccept)
        {
            // Nothing local changes here. The profile's clanUID is set only by the member-related
            // and clan-created parsers.
            VServer.Instance.OPS.ProcessClanInvite(clanUID, isAccept);
        }

        public void CreateClan(ClanBaseData clanBaseData)
        {
            // The callback is null. The resulting ClanCreated event decides between "created" and
            // "edited" by comparing clan UIDs.
            VServer.Instance.OPS.CreateClan(clanBaseData, null);
        }

        public void JoinLeaveClan(bool isJoin, long clanUID)
        {
            VServer.Instance.OPS.JoinLeaveClan(isJoin, clanUID);
        }

        public void ChangeMemberRole(long subjectID, int newRole)
        {
            // The int is cast to the Role enum only for the log text. The raw int is sent to the
            // server unchanged.
            Debug.Log("Changing user " + subjectID + " to " + ((ClanMember.Role)newRole).ToString());
            VServer.Instance.OPS.ChangeMemberRole(subjectID, newRole);
        }

        public void SendMessageToClan(string message)
        {
            VServer.Instance.OPS.SendMessageToClan(message);
        }

        public void RequestSm(string smUID)
        {
            VServer.Instance.OPS.RequestSm(smUID);
        }

        /// <summary>
        /// Only reqUserID goes to the server. The lambda captures smUID so that OnDonateSmResponse
        /// knows which item to remove from the inventory once the reply succeeds.
        /// </summary>
        public void DonateSm(long reqUserID, string smUID)
        {
            VServer.Instance.OPS.DonateSm(reqUserID, 
                (response, error) => 
                { 
                    OnDonateSmResponse(response, error, smUID); 
                });
        }

        public void RefreshMyClanData(bool requestCollection = false)
        {
            // Always asks for the fixed type list 1 through 5 for the clan in the profile. After
            // LeaveClan that UID is 0, and the request still goes out with 0.
            GetClanData(NordeRen.Instance.User.Profile.clanUID, requestCollection, new int[] { 1, 2, 3, 4, 5 });
        }

        /// <summary>
        /// Because of params, a call with no types sends an empty array, not null. The reply is
        /// handled by the ClanUpdate parser, which stores it only when it belongs to the user's own
        /// clan.
        /// </summary>
        public void GetClanData(long clanUID, bool requestCollection, params int[] typesArray)
        {
            VServer.Instance.OPS.RefreshClanData(clanUID, typesArray, requestCollection, null);
        }

        public void InviteUserToClan(long userID)
        {
            VServer.Instance.OPS.InviteUserToClan(userID);
            // The analytics action is logged right after the request is sent, without waiting for
            // any server result.
            VAnalytics.Instance.ClanAction(VAnalytics.ClanActionType.INVITE);
        }

        public ClanMember GetMember(long uid)
        {
            // Returns null when no clan data is cached. Otherwise the lookup is delegated to the
            // members object, which is assumed non-null here.
            if (_clanData != null)
            {
                return _clanData.members.GetMember(uid);
            }

            return null;
        }

        public ClanUserInfo GetMemberClanUserInfo(long uid)
        {
            // The three checks make a missing collection, a missing dictionary or an unknown uid
            // all return null instead of throwing KeyNotFoundException.
            if (ClanUserInfoCollection != null && ClanUserInfoCollection.collection != null && ClanUserInfoCollection.collection.ContainsKey(uid))
            {
                return ClanUserInfoCollection.collection[uid];
            }

            return null;
        }

        /// <summary>
        /// Looks up the local user in the cached members. A LEADER is always true. A CO_LEADER is
        /// true only when coLeaderIncluded is set, and false when it is not. Any other role, or no
        /// cached membership, gives false.
        /// </summary>
        public bool IsLeader(bool coLeaderIncluded = false)
        {
            long currentUID = NordeRen.Instance.User.Profile.ID;

            ClanMember currentMember = GetMember(currentUID);
            if (currentMember != null)
            {
                if (coLeaderIncluded && currentMember.role == ClanMember.Role.CO_LEADER)
                {
                    return true;
                }
                return currentMember.role == ClanMember.Role.LEADER;
            }

            return false;
        }

        public ClanMember.Role GetUserRole(long uid)
        {
            // Unlike GetMember, this reads the role from the user info collection, not from the
            // member list, so the two can disagree until both are refreshed. Any missing link
            // gives GUEST.
            if (_clanUserInfoCollection != null && _clanUserInfoCollection.collection != null && _clanUserInfoCollection.collection.ContainsKey(uid) && _clanUserInfoCollection.collection[uid] != null)
            {
                return _clanUserInfoCollection.collection[uid].clanMemberInfo.role;
            }

            return ClanMember.Role.GUEST;
        }

        /// <summary>
        /// Takes any ClanData, not only the cached one, so it also works for other clans' data. It
        /// returns 0 when the data or its allMembers list is null; otherwise it returns
        /// MemberAmount.
        /// </summary>
        public int GetNumClanMembers(ClanData clanData)
        {
            if (clanData != null && clanData.members.allMembers != null)
            {
                return clanData.members.MemberAmount;
            }


            return 0;
        }

        public void DonateCharacter(string uid, bool getBack)
        {
            // The lambda captures uid and getBack so that the success handler can pass both to
            // onDonateCharEvent. The same call covers donating and taking back, depending on
            // getBack.
            VServer.Instance.OPS.DonateCharacter(uid, getBack,
                (response, error) =>
                {
                    OnDonateCharacterResponse(response, error, uid, getBack);
                });
        }

        public void GetCharacterInfo(long userId, string UID)
        {
            // The result arrives in OnGetCharacterResponse, which deserializes the character and
            // raises onGetCharacterEvent.
            VServer.Instance.OPS.GetCharacterInfo(userId, UID, OnGetCharacterResponse);
        }

        public void AssignCharacterToTower(int towerNum, int slotNum, int charID)
        {
            // The argument order differs between the two calls. This method takes tower, slot and
            // character, but the server call takes character, tower and slot.
            VServer.Instance.OPS.AssignCharacterToTower(charID, towerNum, slotNum, OnAssignCharacterResponse);
        }

        public void SetAnActiveTrapToTower(string trapUID, int levelIndex)
        {
            // No callback is passed, and the cached tower is not changed here. Tower state changes
            // only when a ClanTowerUpdate event arrives.
            VServer.Instance.OPS.SetAnActiveTrapToTower(trapUID, levelIndex, null);
        }

        public void AttackTowerPoint(string charID, int levelIndex, int slotIndex)
        {
            // Fire-and-forget with a null callback, and no local state is touched.
            VServer.Instance.OPS.AttackTowerPoint(charID, levelIndex, slotIndex, null);
        }

        public void ClaimClanReward()
        {
            // The chest and the new clan data arrive later through the ClanRewardEvent parser.
            VServer.Instance.OPS.ClaimClanReward();
        }

        /// <summary>
        /// Builds a Character from config for the tower drone whose level matches exactly. It
        /// returns null, with a log entry, when the config list is empty or no level matches.
        /// </summary>
        public Character GetDronCharacterByLevel(int level)
        {
            var towerDrons = VConfigs.Instance.GetClansGeneralInfo().towerDrons;
            if (towerDrons == null || towerDrons.Count == 0)
            {
                GameLogger.Log("No tower drones!", GameLogger.LogLevel.ERROR);
                return null;
            }

            NPCCharacter drone = null;

            // Linear search, where the first match wins. For example, with drone levels [1, 3, 5]
            // and level 3, the second entry is used; level 2 finds nothing and returns null.
            for(int i = 0; i < towerDrons.Count; i++)
            {
                if(towerDrons[i].level == level)
                {
                    drone = towerDrons[i];
                    break;
                }
            }

            if(drone == null)
            {
                GameLogger.Log("Not found NPCCharacter for level " + level, GameLogger.LogLevel.VERBOSE);
                return null;
            }

            CharInfo char_info = VConfigs.Instance.GetCharInfoByUID(drone.characterUID);

            // The display name is the locale text for "SID_CHAR_" plus the character UID. Stats
            // come from the char info's MFS for the drone's level.
            var rv = new Character(drone.characterUID, VLocale.Instance.Text("SID_CHAR_" + drone.characterUID),
                drone.level,
                char_info.GetMFSForLevel (drone.level), char_info.sms, null, 0, "default", null);

            // The owner is set to -1 rather than to a user ID.
            rv.ownerID = -1;

            List<Gear> gears_1 = new List<Gear> ();
            // Gear UIDs that the config does not know are skipped, so the character may carry
            // fewer gears than the drone lists.
            foreach(var gear_uid in drone.gears)
            {
                var _gear = VConfigs.Instance.GetGearByUID(gear_uid);
                if (_gear != null)
                {
                    gears_1.Add(_gear);
                }
            }

            rv.SetGears(gears_1);
            // An empty or null skin falls back to "default", the same value passed to the
            // constructor.
            if (!string.IsNullOrEmpty(drone.characterSkin))
                rv.ActiveSkinID = drone.characterSkin;
            else
                rv.ActiveSkinID = "default";

            return rv;
        }

        /// <summary>
        /// Among ClanSmRequest messages sent by the local user, returns the one with the largest
        /// end value. Because the comparison is strict, ties keep the earlier message. For example,
        /// ends 100, 250, 250 give the first 250. A null list, or no request from this user, gives
        /// null.
        /// </summary>
        public ClanMsgA GetFarthestPlayerSmRequest(List<ClanMsgA> messagesList)
        {
            long currentUID = NordeRen.Instance.User.Profile.ID;

            ClanMsgA result = null;

            if (messagesList != null)
            {
                foreach (ClanMsgA msg in messagesList)
                {
                    if (msg is ClanSmRequest)
                    {
                        if (currentUID == msg.userID)
                        {
                            if (result == null || msg.end > result.end)
                            {
                                result = msg;
                            }
                        }
                    }
                }
            }

            return result;
        }

        public void UpgradeTrap(string smUID, string trapUID)
        {
            // If either UID is null or empty, nothing is sent and the caller gets no signal.
            if(!string.IsNullOrEmpty(smUID) && !string.IsNullOrEmpty(trapUID))
            {
                VServer.Instance.OPS.UpgradeTrap(smUID, trapUID, OnUpgradeTrapResponse);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Single handler registered for every clan event code. Each case passes the raw parameter
        /// dictionary to one parser, and codes not listed in the switch are ignored.
        /// </summary>
        private void OnClanEvent(EventCode eCode, Dictionary<byte, object> parameters)
        {
            GameLogger.Log("New clan event: " + eCode, GameLogger.LogLevel.VERBOSE);

            switch (eCode)
            {
                case EventCode.ClanCreated:
                    {
                        ProcessClanCreatedServerEvent(parameters);
                        break;
                    }

                case EventCode.ClanUpdate:
                    {
                        ProcessClanUpdateServerEvent(parameters);
                        break;
                    }

                case EventCode.NewClanMessage:
                    {
                        ProcessNewClanMessageServerEvent(parameters);
                        break;
                    }

                case EventCode.ClanMessageUpdate:
                    {
                        ProcessClanMessageUpdateServerEvent(parameters);
                        break;
                    }

                case EventCode.MemberRelatedEvent:
                    {
                        ProcessMemberRelatedServerEvent(parameters);
                        break;
                    }

                case EventCode.ClanEventUpdate:
                    {
                        ProcessClanEventUpdateServerEvent(parameters);
                        break;
                    }

                case EventCode.ClanRewardEvent:
                    {
                        ProcessClanRewardServerEvent(parameters);
                        break;
                    }

                case EventCode.ClanTowerUpdate:
                    {
                        ProcessClanTowerUpdate(parameters);
                        break;
                    }

                case EventCode.ClanWarUpdate:
                    {
                        ProcessWarUpdateEvent(parameters);
                        break;
                    }

                case EventCode.NewSmDonate:
                    {
                        ProcessNewSmDonateServerEvent(parameters);
                        break;
                    }

                case EventCode.CLANWAR_ATTACK:
                    {
                        break;
                    }

                case EventCode.CLANWAR_SMUPDATE:
                    {
                        break;
                    }

                case EventCode.ClansTop:
                    {
                        ProcessClansTopServerEvent(parameters);

                        break;
                    }

                case EventCode.ClanListByName:
                    {
                        ProcessClanListByNameServerEvent(parameters);

                        break;
                    }

                case EventCode.RecommendedClans:
                    {
                        ProcessRecommendedClansServerEvent(parameters);

                        break;
                    }

                case EventCode.DonatedToTrap:
                    {
                        ProcessTrapUpgradeEvent(parameters);

                        break;
                    }
            }
        }

        private void SubscribeToClanEvents()
        {
            // Every code is routed to the same OnClanEvent, so adding a new event means adding
            // both a registration here and a case in the switch, plus its removal below.
            if (VServer.Exist)
            {
                VServer.Instance.AddEventCallback(EventCode.ClanCreated, OnClanEvent);
                VServer.Instance.AddEventCallback(EventCode.ClanEventUpdate, OnClanEvent);
                VServer.Instance.AddEventCallback(EventCode.ClanRewardEvent, OnClanEvent);
                VServer.Instance.AddEventCallback(EventCode.NewClanMessage, OnClanEvent);
                VServer.Instance.AddEventCallback(EventCode.ClanUpdate, OnClanEvent);
                VServer.Instance.AddEventCallback(EventCode.NewSmDonate, OnClanEvent);
                VServer.Instance.AddEventCallback(EventCode.ClanMessageUpdate, OnClanEvent);
                VServer.Instance.AddEventCallback(EventCode.MemberRelatedEvent, OnClanEvent);
                VServer.Instance.AddEventCallback(EventCode.ClanTowerUpdate, OnClanEvent);
                VServer.Instance.AddEventCallback(EventCode.ClanWarUpdate, OnClanEvent);
                VServer.Instance.AddEventCallback(EventCode.CLANWAR_ATTACK, OnClanEvent);
                VServer.Instance.AddEventCallback(EventCode.CLANWAR_SMUPDATE, OnClanEvent);
                VServer.Instance.AddEventCallback(EventCode.ClansTop, OnClanEvent);
                VServer.Instance.AddEventCallback(EventCode.ClanListByName, OnClanEvent);
                VServer.Instance.AddEventCallback(EventCode.RecommendedClans, OnClanEvent);
                VServer.Instance.AddEventCallback(EventCode.DonatedToTrap, OnClanEvent);
            }
        }

        private void UnsubscribeFromClanEvent()
        {
            // Mirrors SubscribeToClanEvents code for code, so the two lists must be kept in step.
            if (VServer.Exist)
            {
                VServer.Instance.RemoveEventCallback(EventCode.ClanCreated, OnClanEvent);
                VServer.Instance.RemoveEventCallback(EventCode.ClanEventUpdate, OnClanEvent);
                VServer.Instance.RemoveEventCallback(EventCode.ClanRewardEvent, OnClanEvent);
                VServer.Instance.RemoveEventCallback(EventCode.NewClanMessage, OnClanEvent);
                VServer.Instance.RemoveEventCallback(EventCode.ClanUpdate, OnClanEvent);
                VServer.Instance.RemoveEventCallback(EventCode.NewSmDonate, OnClanEvent);
                VServer.Instance.RemoveEventCallback(EventCode.ClanMessageUpdate, OnClanEvent);
                VServer.Instance.RemoveEventCallback(EventCode.MemberRelatedEvent, OnClanEvent);
                VServer.Instance.RemoveEventCallback(EventCode.ClanTowerUpdate, OnClanEvent);
                VServer.Instance.RemoveEventCallback(EventCode.ClanWarUpdate, OnClanEvent);
                VServer.Instance.RemoveEventCallback(EventCode.CLANWAR_ATTACK, OnClanEvent);
                VServer.Instance.RemoveEventCallback(EventCode.CLANWAR_SMUPDATE, OnClanEvent);
                VServer.Instance.RemoveEventCallback(EventCode.ClansTop, OnClanEvent);
                VServer.Instance.RemoveEventCallback(EventCode.ClanListByName, OnClanEvent);
                VServer.Instance.RemoveEventCallback(EventCode.RecommendedClans, OnClanEvent);
                VServer.Instance.RemoveEventCallback(EventCode.DonatedToTrap, OnClanEvent);
            }
        }

        private void OnDonateSmResponse(OperationResponse response, bool error, string smUID)
        {
            // On error, the inventory is left unchanged and no event is raised.
            if (error)
            {
                return;
            }

            // Removes the donated item from the local inventory only after the server has accepted
            // the donation.
            NordeRen.Instance.User.Inventory.Donate(smUID);

            if (onDonateSmEvent != null)
            {
                onDonateSmEvent(smUID);
            }
        }

        private void OnDonateCharacterResponse(OperationResponse response, bool error, string uid, bool getBack)
        {
            // Nothing is cached for character donations. Listeners get the uid and direction only
            // on success.
            if (error)
            {
                return;
            }

            if (onDonateCharEvent != null)
            {
                onDonateCharEvent(uid, getBack);
            }
        }

        private void OnGetCharacterResponse(OperationResponse response, bool error)
        {
            if (error)
            {
                return;
            }

            // Raises the event only when the reply carries CHAR_INFO. A successful reply without
            // it is silently dropped.
            if (response.Parameters.ContainsKey((byte)ParameterCode.CHAR_INFO))
            {
                Character data = Serializable<Character>.FromByteArray((byte[])response.Parameters[(byte)ParameterCode.CHAR_INFO]);

                if (onGetCharacterEvent != null)
                {
                    onGetCharacterEvent(data);
                }
            }
        }

        private void OnAssignCharacterResponse(OperationResponse response, bool error)
        {
            if (error)
            {
                return;
            }

            // No local tower state changes here. The assignment shows up in the cache only through
            // the next ClanTowerUpdate event.
            if (onCharAssignedEvent != null)
            {
                onCharAssignedEvent();
            }
        }

        private void OnUpgradeTrapResponse(OperationResponse response, bool error)
        {
            if (error)
            {
                return;
            }
        }

        /// <summary>
        /// Clears the profile's clanUID to 0 and all four caches together, so the getters return
        /// null and the lookups above fall back to null, GUEST or false.
        /// </summary>
        private void LeaveClan()
        {
            NordeRen.Instance.User.Profile.clanUID = 0;
            _clanData = null;
            _clanChat = null;
            _clanUserInfoCollection = null;
            _warData = null;
        }

        /// <summary>
        /// Linear search by Guid that returns the first match. It returns null for a null list or
        /// when no message matches.
        /// </summary>
        private ClanMsgA GetClanMsg(System.Guid guid, List<ClanMsgA> clanMsgList)
        {
            if (clanMsgList != null)
            {
                foreach (ClanMsgA msg in clanMsgList)
                {
                    if (msg.Guid == guid)
                    {
                        return msg;
                    }
                }
            }

            return null;
        }
        #endregion

        #region Server events parsers
        private void ProcessRecommendedClansServerEvent(Dictionary<byte, object> parameters)
        {
            // Two payload shapes share this event. The raw key 24 holds a ShortClanInfoCollection
            // for recommendations; otherwise a CLANS_TOP payload is treated as a top list. Key 24
            // is checked first, so only the recommendation event fires when both keys are present.
            byte responseP = 24;
            byte eventP = (byte)ParameterCode.CLANS_TOP;
            if (parameters.ContainsKey(responseP))
            {
                if (onRecommendedClansEvent != null)
                {
                    onRecommendedClansEvent(Serializable<ShortClanInfoCollection>.FromByteArray((byte[])parameters[responseP]));
                }
            }
            else if (parameters.ContainsKey(eventP))
            {
                if (onClansTopEvent != null)
                {
                    onClansTopEvent(Serializable<ClanTopCollection>.FromByteArray((byte[])parameters[eventP]));
                }
            }
        }

        private void ProcessClanListByNameServerEvent(Dictionary<byte, object> parameters)
        {
            // Reads the same raw key 24 as the recommended-clans parser, as a
            // ShortClanInfoCollection.
            byte p = 24;
            if (parameters.ContainsKey(p))
            {
                if (onClanListByNameEvent != null)
                {
                    onClanListByNameEvent(Serializable<ShortClanInfoCollection>.FromByteArray((byte[])parameters[p]));
                }
            }
        }

        private void ProcessClansTopServerEvent(Dictionary<byte, object> parameters)
        {
            // Forwards the deserialized top list without caching it.
            byte p = (byte)ParameterCode.CLANS_TOP;
            if (parameters.ContainsKey(p))
            {
                if (onClansTopEvent != null)
                {
                    onClansTopEvent(Serializable<ClanTopCollection>.FromByteArray((byte[])parameters[p]));
                }
            }
        }

        private void ProcessWarUpdateEvent(Dictionary<byte, object> parameters)
        {
            byte p = (byte)ParameterCode.WAR_DATA;
            if (parameters.ContainsKey(p))
            {
                // The war data is replaced whole. The event carries no argument, so listeners read
                // the WarData getter.
                _warData = Serializable<WarData>.FromByteArray((byte[])parameters[p]);
                if (onWarDataUpdateEvent != null)
                {
                    onWarDataUpdateEvent();
                }
            }
        }

        private void ProcessClanCreatedServerEvent(Dictionary<byte, object> parameters)
        {
            // The resource list is applied before the clan data, so the user's resources are
            // already updated when the create or edit event fires.
            byte res = (byte)ParameterCode.RESOURCES_LIST;
            if (parameters.ContainsKey(res))
            {
                ResourceList resList = Serializable<ResourceList>.FromByteArray((byte[])parameters[res]);
                NordeRen.Instance.User.SetResourceList(resList.ress, true);
            }

            byte cd = (byte)ParameterCode.CLAN_DATA;
            if (parameters.ContainsKey(cd))
            {
                ClanData newClanData = Serializable<ClanData>.FromByteArray((byte[])parameters[cd]);
                if (newClanData != null)
                {
                    // With no cached clan, the old UID counts as 0. For example, no cache and a
                    // new UID of 57 differ, so this is a creation: the profile gets 57 and
                    // onCreateClanEvent fires. The same UID counts as an edit, and so would a new
                    // UID of 0 with no cache.
                    long oldUID = _clanData == null ? 0 : _clanData.baseData.uid;
                    _clanData = newClanData;
                    if (oldUID != newClanData.baseData.uid)
                    {
                        NordeRen.Instance.User.Profile.clanUID = newClanData.baseData.uid;
                        VAnalytics.Instance.ClanCreate(_clanData.baseData.uid);
                        if (onCreateClanEvent != null)
                        {
                            onCreateClanEvent(_clanData);
                        }
                    }
                    else
                    {
                        VAnalytics.Instance.ClanAction(VAnalytics.ClanActionType.UPDATE);
                        if (onEditClanEvent != null)
                        {
                            onEditClanEvent(_clanData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every payload piece is optional and missing pieces stay null. The cache is updated only
        /// for the user's own clan, but the event and the character collection update happen for
        /// any clan.
        /// </summary>
        private void ProcessClanUpdateServerEvent(Dictionary<byte, object> parameters)
        {
            ClanData newClanData = null;
            ClanUserInfoCollection newClanUserInfoCollection = null;
            ClanChat newClanChat = null;
            ClanTowerData newClanTowerData = null;
            long clanUid = 0;

            byte cd = (byte)ParameterCode.CLAN_DATA;
            if (parameters.ContainsKey(cd))
            {
                newClanData = Serializable<ClanData>.FromByteArray((byte[])parameters[cd]);
            }

            byte uf = (byte)ParameterCode.CLAN_USER_INFO_COLLECTION;
            if (parameters.ContainsKey(uf))
            {
                newClanUserInfoCollection = Serializable<ClanUserInfoCollection>.FromByteArray((byte[])parameters[uf]);
            }

            byte msg = (byte)ParameterCode.CLAN_MESSAGES;
            if (parameters.ContainsKey(msg))
            {
                newClanChat = Serializable<ClanChat>.FromByteArray((byte[])parameters[msg]);
            }

            byte tw = (byte)ParameterCode.CLAN_TOWER_DATA;
            if (parameters.ContainsKey(tw))
            {
                newClanTowerData = Serializable<ClanTowerData>.FromByteArray((byte[])parameters[tw]);
                // Tower data is attached to the new ClanData only when both arrive together.
                // Alone, it reaches listeners only through ClanDataResponse and is not cached.
                if (newClanData != null)
                {
                    newClanData.tower = newClanTowerData;
                }
            }

            byte uid = (byte)ParameterCode.USER_ID;
            if (parameters.ContainsKey(uid))
            {
                // The value stored under USER_ID is compared with the profile's clan UID. If the
                // key is absent, clanUid stays 0 and matches only a user whose clanUID is 0.
                clanUid = (long)parameters[uid];
            }

            // The caches are updated only for the player's own clan, so data fetched for another
            // clan through GetClanData does not overwrite them. Only non-null pieces replace
            // cached ones.
            if (clanUid == NordeRen.Instance.User.Profile.clanUID)
            {
                if (newClanData != null)
                {
                    _clanData = newClanData;
                }

                if (newClanUserInfoCollection != null)
                {
                    _clanUserInfoCollection = newClanUserInfoCollection;
                }

                if (newClanChat != null)
                {
                    _clanChat = newClanChat;
                }
            }

            byte c = (byte)ParameterCode.CHARACTER_COLLECTION;
            if (parameters.ContainsKey(c))
            {
                CharactersCollection col = Serializable<CharactersCollection>.FromByteArray((byte[])parameters[c]);
                // The character collection is applied whether or not the clan matched.
                NordeRen.Instance.User.UpdateMyCollection(col);
            }

            if (onGetClanDataEvent != null)
            {
                // Raised for every ClanUpdate, including other clans' data. Pieces absent from the
                // payload come through as null in the response.
                onGetClanDataEvent(new ClanDataResponse(newClanData, newClanChat, newClanUserInfoCollection, newClanTowerData));
            }
        }

        /// <summary>
        /// Updates an existing chat message in place, for example a request whose state changed.
        /// Any attached resource is added to the user first.
        /// </summary>
        private void ProcessClanMessageUpdateServerEvent(Dictionary<byte, object> parameters)
        {
            Resource res = null;
            byte r = (byte)ParameterCode.RESOURCE;
            if (parameters.ContainsKey(r))
            {
                res = Serializable<Resource>.FromByteArray((byte[])parameters[r]);
                // The resource is credited before the message is handled, so listeners receive it
                // alongside the message.
                NordeRen.Instance.User.AddRes(res, true);
            }

            byte cm = (byte)ParameterCode.CLAN_CHAT_MSG;
            if (parameters.ContainsKey(cm))
            {
                ClanMsgA chatMsg = Serializable<ClanMsgA>.FromByteArray((byte[])parameters[cm]);
                if (chatMsg != null)
                {
                    if (_clanChat != null)
                    {
                        // When GetMessages returns null, the Guid search and removal run on a new
                        // empty list and have no effect.
                        List<ClanMsgA> chatMsgList = _clanChat.GetMessages();
                        if (chatMsgList == null)
                        {
                            chatMsgList = new List<ClanMsgA>();
                        }

                        // remove older message if any
                        ClanMsgA oldMsg = GetClanMsg(chatMsg.Guid, chatMsgList);
                        if (oldMsg != null)
                        {
                            chatMsgList.Remove(oldMsg);
                        }

                        // Removing by Guid first means a resent message replaces its older copy
                        // instead of appearing twice.
                        _clanChat.AddMessage(chatMsg);
                    }

                    // Raised even when no chat is cached, so listeners still get the message and
                    // resource.
                    if (onClanMessageUpdateEvent != null)
                    {
                        onClanMessageUpdateEvent(chatMsg, res);
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes which of the user's characters are donated to the tower or placed in it. It
        /// returns early, without raising the event, when no clan data is cached.
        /// </summary>
        private void ProcessClanTowerUpdate(Dictionary<byte, object> parameters)
        {
            if (_clanData == null)
            {
                GameLogger.Log("No _clanData in ProcessClanTowerUpdate!", GameLogger.LogLevel.ERROR);
                return;
            }

            byte p = (byte)ParameterCode.CLAN_TOWER_DATA;
            if (parameters.ContainsKey(p))
            {
                ClanTowerData newTowerData = Serializable<ClanTowerData>.FromByteArray((byte[])parameters[p]);
                if (newTowerData != null)
                {
                    // A null deserialization keeps the old tower, and the flags below are then
                    // rebuilt from that old tower.
                    _clanData.tower = newTowerData;
                }

                // Cleanup all possible donated or in-tower characters info
                foreach (Character ch in NordeRen.Instance.User.Characters.Values)
                {
                    // All flags are cleared first, so characters no longer listed in the tower
                    // lose their donated or inTower state.
                    ch.TowerSpecific.donated = false;
                    ch.TowerSpecific.inTower = false;
                }

                // Check donated characters
                if (_clanData.tower != null)
                {
                    if (_clanData.tower.donatedCharacters != null)
                    {
                        for (int i = 0; i < _clanData.tower.donatedCharacters.Count; i++)
                        {
                            CharacterShortData charInfo = _clanData.tower.donatedCharacters[i];
                            // Only entries owned by the local user mark characters, looked up by
                            // their character UID.
                            if (charInfo.ownerID == NordeRen.Instance.User.Profile.ID)
                            {
                                NordeRen.Instance.User.GetMyCharacter(charInfo.characterUID).TowerSpecific.donated = true;
                            }
                        }
                    }

                    // Check assigned characters
                    if (_clanData.tower.levels != null)
                    {
                        for (int i = 0; i < _clanData.tower.levels.Count; i++)
                        {
                            TowerLevelData levelData = _clanData.tower.levels[i];
                            // Each level's points are scanned. A point counts only when it holds a
                            // character short record owned by the local user.
                            for (int k = 0; k < levelData.levelPoints.Count; k++)
                            {
                                TowerPointData pointData = levelData.levelPoints[k];
                                if (pointData != null && pointData.characterShort != null && pointData.characterShort.ownerID == NordeRen.Instance.User.Profile.ID)
                                {
                                    NordeRen.Instance.User.GetMyCharacter(pointData.characterShort.characterUID).TowerSpecific.inTower = true;
                                }
                            }
                        }
                    }
                }
            }

            // Raised whenever clan data is cached, even if the payload had no tower key.
            if (onTowerUpdateEvent != null)
            {
                onTowerUpdateEvent();
            }
        }

        /// <summary>
        /// Replaces clan data on a clan event update. When the current event type changes, it first
        /// closes overlapping UI and refreshes the character collection.
        /// </summary>
        private void ProcessClanEventUpdateServerEvent(Dictionary<byte, object> parameters)
        {
            byte cd = (byte)ParameterCode.CLAN_DATA;
            if (parameters.ContainsKey(cd))
            {
                ClanData newClanData = Serializable<ClanData>.FromByteArray((byte[])parameters[cd]);
                if (newClanData != null)
                {
                    // Event change
                    if (_clanData == null || _clanData.currentEvent.type != newClanData.currentEvent.type)
                    {
                        if (NordeRen.Instance.User.Profile.clanUID > 0)
                        {
                            SocialPanel currentSocialPanel = VUI.Instance.OverlayCanvas.GetComponentInChildren<SocialPanel>(true);
                            // Panels are closed only for a user in a clan whose social panel is
                            // open on the clan tab. Full panels above it and all modal panels
                            // close; the social panel itself stays.
                            if(currentSocialPanel != null && currentSocialPanel.ActiveTabIndex == SocialPanel.CLAN_TAB)
                            {
                                VUI.Instance.CloseAllFullPanelsAbove(currentSocialPanel.PanelID, false);
                                VUI.Instance.CloseAllModalPanels();
                            } 
                        }

                        // Update collection in case of event refresh
                        NordeRen.Instance.User.UpdateMyCollection();
                    }

                    _clanData = newClanData;
                }
            }

            // Both the event and the notification check run even when the payload has no clan
            // data.
            if (onClanEventUpdateEvent != null)
            {
                onClanEventUpdateEvent();
            }

            if (VUI.Exist)
            {
                VUI.Instance.CheckClanNotification();
            }
        }

        private void ProcessClanRewardServerEvent(Dictionary<byte, object> parameters)
        {
            byte cd = (byte)ParameterCode.CLAN_DATA;
            if (parameters.ContainsKey(cd))
            {
                ClanData newClanData = Serializable<ClanData>.FromByteArray((byte[])parameters[cd]);
                if (newClanData != null)
                {
                    // A null payload leaves the old clan data in place.
                    _clanData = newClanData;
                }
            }

            byte p = (byte)ParameterCode.CHEST_CONTENT;
            if (parameters.ContainsKey(p))
            {
                ChestContent fromBuffer = Serializable<ChestContent>.FromByteArray((byte[])parameters[p]);

                // The chest goes to analytics, then to an animation if the main scene controller
                // exists, and finally into the user's inventory through ProcessChestContent.
                VAnalytics.Instance.OpenReceivedChest(fromBuffer.type.ToString(), "clan_reward");

                if (MainSceneVisualCTR.Exist)
                {
                    MainSceneVisualCTR.Instance.ShowChestAnimation(fromBuffer);
                }

                NordeRen.Instance.User.ProcessChestContent(fromBuffer, false);
            }

            // Raised even without a chest payload.
            if (onClanRewardClaimedEvent != null)
            {
                onClanRewardClaimedEvent();
            }
        }

        private void ProcessNewSmDonateServerEvent(Dictionary<byte, object> parameters)
        {
            byte collectionKey = (byte)ParameterCode.USER_SMSCOLLECTION;
            if (parameters.ContainsKey(collectionKey))
            {
                UserSMSCollection coll = Serializable<UserSMSCollection>.FromByteArray((byte[])parameters[collectionKey]);
                if (coll != null)
                {
                    // Replaces the user's collected SMS collection. No C# event is raised for this
                    // code.
                    NordeRen.Instance.User.Inventory.SetCollectedSMS(coll);
                }
            }
        }

        /// <summary>
        /// Handles join, leave and role-change notices. Cached clan data is replaced first, and
        /// then the member payload is applied both to the local user's profile and to the cached
        /// member list.
        /// </summary>
        private void ProcessMemberRelatedServerEvent(Dictionary<byte, object> parameters)
        {
            byte cd = (byte)ParameterCode.CLAN_DATA;
            if (parameters.ContainsKey(cd))
            {
                ClanData newClanData = Serializable<ClanData>.FromByteArray((byte[])parameters[cd]);
                if (newClanData != null)
                {
                    _clanData = newClanData;
                }
            }

            byte b = (byte)ParameterCode.BOOL;
            byte m = (byte)ParameterCode.CLAN_USER_INFO_CLAN_MEMBER;

            // Both the BOOL flag and the member payload are required. Without either one, only the
            // clan data replacement above takes effect and no event fires.
            if (parameters.ContainsKey(b) && parameters.ContainsKey(m))
            {
                bool isInvite = (bool)parameters[b];
                ClanMember member = Serializable<ClanMember>.FromByteArray((byte[])parameters[m]);
                if (member.userID == NordeRen.Instance.User.Profile.ID)
                {
                    // A true flag means a join: the profile's clan UID is set from the member. A
                    // false flag with the GUEST role means the user left or was removed.
                    if (isInvite)
                    {
                        NordeRen.Instance.User.Profile.clanUID = member.clanUID;

                        VAnalytics.Instance.ClanAction(VAnalytics.ClanActionType.JOIN);
                    }
                    else
                    {
                        if (member.role == ClanMember.Role.GUEST)
                        {
                            // LeaveClan nulls _clanData here, even if it was just replaced above,
                            // so the member-list block below is skipped for the local user's own
                            // leave.
                            LeaveClan();
                            VAnalytics.Instance.ClanAction(VAnalytics.ClanActionType.LEAVE);
                        }
                    }
                }

                // For the cached clan: an invite adds the member. A GUEST role removes the member
                // and their user info. Any other role updates the user info entry in place.
                if (_clanData != null && _clanData.members != null)
                {
                    if (isInvite)
                    {
                        _clanData.members.AddMember(member);
                    }
                    else
                    {
                        if (member.role == ClanMember.Role.GUEST)
                        {
                            _clanData.members.RemoveMember(member);
                            if (_clanUserInfoCollection != null)
                            {
                                _clanUserInfoCollection.collection.Remove(member.userID);
                            }
                        }
                        else
                        {
                            if (_clanUserInfoCollection != null && _clanUserInfoCollection.collection != null && _clanUserInfoCollection.collection.ContainsKey(member.userID) && _clanUserInfoCollection.collection[member.userID] != null)
                            {
                                // Only a role change reaches here. A member without an entry in
                                // the user info collection is skipped.
                                _clanUserInfoCollection.collection[member.userID].clanMemberInfo = member;
                            }
                        }
                    }
                }

                // Raised for every complete notice, whether or not it concerned the local user.
                if (onMemberRelatedActionEvent != null)
                {
                    onMemberRelatedActionEvent(isInvite, member);
                }
            }
        }

        private void ProcessNewClanMessageServerEvent(Dictionary<byte, object> parameters)
        {
            byte cm = (byte)ParameterCode.CLAN_CHAT_MSG;
            if (parameters.ContainsKey(cm))
            {
                ClanMsgA chatMsg = Serializable<ClanMsgA>.FromByteArray((byte[])parameters[cm]);
                if (chatMsg != null)
                {

                    // The message is appended only when a chat and its message list exist. The
                    // event below still fires without a cached chat.
                    if (_clanChat != null && _clanChat.GetMessages() != null)
                    {
                        _clanChat.AddMessage(chatMsg);
                    }

                    if (onNewClanMessageEvent != null)
                    {
                        onNewClanMessageEvent(chatMsg);
                    }
                }
            }
        }

        /// <summary>
        /// Applies a donation to a trap in three independent steps: removing the donated item from
        /// the inventory, updating the local member's donation fields, and updating the trap's pair
        /// values.
        /// </summary>
        private void ProcessTrapUpgradeEvent(Dictionary<byte, object> parameters)
        {
            // Delete source SM
            byte s = (byte)ParameterCode.UID;
            if(parameters.ContainsKey(s))
            {
                // The UID parameter is converted with ToString and used as the inventory key for
                // Donate.
                var smCol = parameters[s].ToString();
                NordeRen.Instance.User.Inventory.Donate(smCol);
            }

            byte p = (byte)ParameterCode.CLAN_USER_INFO_CLAN_MEMBER;
            if (parameters.ContainsKey(p))
            {
                ClanMember member = Serializable<ClanMember>.FromByteArray((byte[])parameters[p]);
                // Only the local user's own record is refreshed, by copying trapDonated and
                // lastTrapDonate into the cached member found by user ID.
                if (member != null && member.userID == NordeRen.Instance.User.Profile.ID)
                {
                    _clanData.members.GetMember(member.userID).trapDonated = member.trapDonated;
                    _clanData.members.GetMember(member.userID).lastTrapDonate = member.lastTrapDonate;
                }
            }

            byte np = (byte)ParameterCode.UID_INT_INT_PAIRS;
            if (parameters.ContainsKey(np))
            {
                StringIntIntPair data = Serializable<StringIntIntPair>.FromByteArray((byte[])parameters[np]);
                // The trap is looked up by UID in the cached trap collection, and its first and
                // second values are overwritten. An unknown UID is logged as an error and no event
                // fires.
                if(ClanData.trapCollection.Traps.ContainsKey(data.uid))
                {
                    ClanData.trapCollection.Traps[data.uid].first = data.first;
                    ClanData.trapCollection.Traps[data.uid].second = data.second;

                    if (onTrapUpgradeEvent != null)
                    {
                        onTrapUpgradeEvent(data);
                    }
                }
                else
                {
                    GameLogger.Log("Trap was not found in the collection! " + data.uid, GameLogger.LogLevel.ERROR);
                }
            }
        }
        #endregion
    }
}
