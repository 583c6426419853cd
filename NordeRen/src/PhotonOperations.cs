/*
 * Turns the client's gameplay, clan, party, shop, social and login actions into Photon operation
 * requests. The operation methods fill a byte-keyed parameter dictionary with ParameterCode keys,
 * or pass null when there is nothing to send, and hand it to SendOp with an OperationCode and an
 * optional OnOpResponse callback. SendOp drops the request when VServer.Instance.OpDuplicates
 * reports the code. Otherwise it records the request in BuyForGemsOperation, sends it reliably on
 * the PhotonPeer given to Init, and registers any non-null callback with VServer.Instance under
 * that code. RepeatLastBuy later reuses the recorded request, forces its MOD entry to true and
 * sends it again.
 */
namespace NordeRen
{
    using System.Collections.Generic;
    using ExitGames.Client.Photon;
    using TypeDefs;
    using TypeDefs.Character;
    using TypeDefs.Clans;
    using TypeDefs.Codes;
    using Codes = TypeDefs.Codes;
    using ClanData = TypeDefs.Clans.ClanData;
    using TypeDefs.Combat;
    using TypeDefs.Combat.Logic;
    using TypeDefs.General;
    using TypeDefs.News;
    using TypeDefs.Shop;
    using TypeDefs.Stories;
    using UnityEngine;

    /// <summary>
    /// A MonoBehaviour that defines no Unity lifecycle methods of its own. Its only state is the
    /// peer and the last recorded request, so both live exactly as long as this component instance.
    /// </summary>
    public class PhotonOperations
        : MonoBehaviour
    {
        /// <summary>
        /// Handler shape for responses: the server's OperationResponse plus an error flag. Handlers
        /// are never invoked in this class; they are passed to VServer.Instance.AddOpCallback under
        /// the operation code they were sent with.
        /// </summary>
        public delegate void OnOpResponse(OperationResponse response, bool error);

        /// <summary>
        /// Holds the latest request that got past the duplicate check in SendOp, whatever operation
        /// it was, not only purchases. A request sent with null parameters leaves a record with
        /// null parameters, so RepeatLastBuy does nothing until a request carrying a dictionary is
        /// sent.
        /// </summary>
        public LastBuyInfo BuyForGemsOperation { get; private set; }

        /// <summary>
        /// Connection used by SendOp, RepeatLastBuy and GetPing. It stays null until Init runs, so
        /// any request that passes the duplicate check before then throws a NullReferenceException
        /// at OpCustom.
        /// </summary>
        private PhotonPeer _peer;

        /// <summary>
        /// Must run before any operation method. Calling it again points later requests at the new
        /// peer but leaves BuyForGemsOperation as it was.
        /// </summary>
        public void Init(PhotonPeer peer) => _peer = peer;

        /// <summary>
        /// Common send path. The order is fixed: duplicate check, then record, then send, then
        /// register the callback.
        /// </summary>
        private void SendOp(Codes.OperationCode opCode, Dictionary<byte, object> parameters, OnOpResponse callback)
        {
            // A duplicate returns before anything changes: nothing is sent, the callback is never
            // registered and so never fires for this call, and BuyForGemsOperation keeps the
            // previous request.
            if (VServer.Instance.OpDuplicates(opCode))
                return;
            // Recorded before sending so RepeatLastBuy can resend this code, parameter set and
            // callback. Every request that is not a duplicate overwrites the previous record.
            BuyForGemsOperation = new(opCode, parameters, callback);
            // OpCustom takes the operation code as a byte, hence the cast. The final true asks
            // Photon for reliable delivery. A null dictionary is passed through unchanged for
            // operations without parameters.
            _peer.OpCustom((byte)opCode, parameters, true);
            // The callback is registered only after the request has been handed to the peer. With
            // a null callback the operation is fire-and-forget on the client side.
            RegisterCallback(opCode, callback);
        }

        /// <summary>
        /// Shared by SendOp and RepeatLastBuy, so an original send and a resend register handlers
        /// in the same way.
        /// </summary>
        private void RegisterCallback(Codes.OperationCode opCode, OnOpResponse callback)
        {
            // Null callbacks are skipped, so calls such as JoinLeaveClan or SendMessageToChatRoom
            // leave nothing waiting in VServer for their response.
            if (callback != null)
                VServer.Instance.AddOpCallback(opCode, callback);
        }


        /// <summary>
        /// Operation 33. Set active character.
        /// </summary>
        public void SetActiveCharacter(string charID, string skinID, OnOpResponse callback)
        {
            // Both IDs go out as given, with no null or empty check. A null skinID is still added
            // under SKIN_ID, with a null value.
            Dictionary<byte, object> parameters = new();
            parameters.Add((byte)ParameterCode.CHARACTER_ID, charID);
            parameters.Add((byte)ParameterCode.SKIN_ID, skinID);

            SendOp(Codes.OperationCode.SetActiveCharacter, parameters, callback);
        }

        /// <summary>
        /// Operation 27. Buy/unlock character skin
        /// </summary>
        public void BuyCharacterSkin(string charID, string skinID, OnOpResponse callback)
        {
            // Same two keys as SetActiveCharacter; only the operation code tells the two requests
            // apart.
            Dictionary<byte, object> parameters = new();
            parameters.Add((byte)ParameterCode.CHARACTER_ID, charID);
            parameters.Add((byte)ParameterCode.SKIN_ID, skinID);

            SendOp(Codes.OperationCode.BuyCharacterSkin, parameters, callback);
        }

        /// <summary>
        /// Operation 48. Change character name.
        /// </summary>
        public void ChangeCharacterName(string charID, string newCharName, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new();
            parameters.Add((byte)ParameterCode.CHARACTER_ID, charID);
            parameters.Add((byte)ParameterCode.CHARACTER_NAME, newCharName);
            // MOD is fixed at false here. If this request is still the recorded one, RepeatLastBuy
            // resends it with MOD set to true.
            parameters.Add((byte)ParameterCode.MOD, false);

            SendOp(Codes.OperationCode.ChangeCharacterName, parameters, callback);
        }

        /// <summary>
        /// Operation 30. Buy character.
        /// </summary>
        public void BuyCharacter(string charID, string skin, bool useGems, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new();
            parameters.Add((byte)ParameterCode.CHARACTER_ID, charID);
            // useGems travels under MOD. For example, BuyCharacter("c1", "s1", false, cb) followed
            // by RepeatLastBuy sends the same character and skin again, but with MOD true.
            parameters.Add((byte)ParameterCode.MOD, useGems);
            parameters.Add((byte)ParameterCode.SKIN_ID, skin);

            SendOp(Codes.OperationCode.BuyCharacter, parameters, callback);
        }

        /// <summary>
        /// Operation 72. Claim clan reward.
        /// </summary>
        public void ClaimClanReward()
            => SendOp(Codes.OperationCode.ClaimClanReward, null, null);

        /// <summary>
        /// Operation 73. Send message to the clan.
        /// </summary>
        public void SendMessageToClan(string message)
        {
            // The message text goes under the SKIN_ID key, the same key other methods use for
            // skin, trap, task and achievement IDs. No callback is registered.
            Dictionary<byte, object> parameters = new Dictionary<byte, object>
            {
                { (byte)ParameterCode.SKIN_ID, message }
            };

            SendOp(Codes.OperationCode.SendMessageToClan, parameters, null);
        }

        /// <summary>
        /// Operation 74. Request to supports me.
        /// </summary>
        public void RequestSm(string smUID)
        {
            // The smUID is sent under SKIN_ID with no callback, so the client hears nothing back
            // through this call.
            Dictionary<byte, object> parameters = new Dictionary<byte, object>
            {
                { (byte)ParameterCode.SKIN_ID, smUID }
            };

            SendOp(Codes.OperationCode.RequestSm, parameters, null);
        }

        /// <summary>
        /// Operation 65. Create new clan.
        /// </summary>
        public void CreateClan(ClanData.ClanBaseData clanBaseData, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The clan's base data is serialized with its own ToByteArray and sent as one byte
            // array under USER_INFO. A null clanBaseData throws here, before anything is sent.
            parameters.Add((byte)ParameterCode.USER_INFO, clanBaseData.ToByteArray());

            SendOp(Codes.OperationCode.CreateClan, parameters, callback);
        }

        /// <summary>
        /// Operation 75. Donate support me.
        /// </summary>
        public void DonateSm(long reqUserID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The requesting user's ID goes under TARGET_USER_ID. The request is sent as operation
            // DonateSm.
            parameters.Add((byte)ParameterCode.TARGET_USER_ID, reqUserID);

            SendOp(Codes.OperationCode.DonateSm, parameters, callback);
        }

        /// <summary>
        /// Operation 76. Donate character.
        /// </summary>
        public void DonateCharacter(string uid, bool getBack, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            parameters.Add((byte)ParameterCode.CHARACTER_ID, uid);
            // getBack travels under MOD, so a false value becomes true if RepeatLastBuy later
            // resends this request. The operation code sent is DonateCharToTower.
            parameters.Add((byte)ParameterCode.MOD, getBack);

            SendOp(Codes.OperationCode.DonateCharToTower, parameters, callback);
        }

        /// <summary>
        /// Operation 77. Assign character to a clan tower line slot.
        /// </summary>
        public void AssignCharacterToTower(int id, int towerLineId, int slotID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Here the character id is an int under CHARACTER_ID, while other methods put string
            // IDs under that key. The line goes under LEVEL_INDEX, the slot under SLOT_ID, and the
            // code is SetCharToTowerPoint.
            parameters.Add((byte)ParameterCode.CHARACTER_ID, id);
            parameters.Add((byte)ParameterCode.LEVEL_INDEX, towerLineId);
            parameters.Add((byte)ParameterCode.SLOT_ID, slotID);

            SendOp(Codes.OperationCode.SetCharToTowerPoint, parameters, callback);
        }

        /// <summary>
        /// Operation 78. Set trap to clan tower line slot.
        /// </summary>
        public void SetAnActiveTrapToTower(string trapUID, int levelIndex, OnOpResponse callback)
        {
            // Collection-initializer form of the same pattern. The level index and trap UID go out
            // together as SetTrapToTowerLevel.
            Dictionary<byte, object> parameters = new Dictionary<byte, object>
            {
                { (byte)ParameterCode.LEVEL_INDEX, levelIndex },
                { (byte)ParameterCode.SKIN_ID, trapUID }
            };

            SendOp(Codes.OperationCode.SetTrapToTowerLevel, parameters, callback);
        }

        /// <summary>
        /// Operation 79. Attack clan tower point.
        /// </summary>
        public void AttackTowerPoint(string charID, int levelIndex, int slotIndex, OnOpResponse callback)
        {
            // Logged at VERBOSE level before the dictionary is built, so the choice is logged even
            // when SendOp then drops the request as a duplicate.
            GameLogger.Log($"Chosen {charID} on {levelIndex} line at {slotIndex} slot", GameLogger.LogLevel.VERBOSE);
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            parameters.Add((byte)ParameterCode.CHARACTER_ID, charID);
            parameters.Add((byte)ParameterCode.LEVEL_INDEX, levelIndex);
            parameters.Add((byte)ParameterCode.SLOT_ID, slotIndex);

            SendOp(Codes.OperationCode.AttackTowerPoint, parameters, callback);
        }

        /// <summary>
        /// Operation 66. Refresh clan overall data.
        /// </summary>
        public void RefreshClanData(long clanUID, int[] typesArray, bool requestCollection, OnOpResponse callback)
        {
            // Returns early on a null or empty type list. For example, new int[0] sends nothing,
            // registers no callback, and the caller's callback never runs.
            if (typesArray == null || typesArray.Length == 0)
                return;

            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The whole int array is sent as one value under LEVEL_INDEX, next to the clan ID and
            // the requestCollection flag under MOD.
            parameters.Add((byte)ParameterCode.LEVEL_INDEX, typesArray);
            parameters.Add((byte)ParameterCode.CLAN_ID, clanUID);
            parameters.Add((byte)ParameterCode.MOD, requestCollection);

            SendOp(Codes.OperationCode.RefreshClanData, parameters, callback);
        }

        /// <summary>
        /// Operation 67. Join leave clan.
        /// </summary>
        public void JoinLeaveClan(bool isJoin, long clanUID)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The single flag under MOD selects join or leave. No callback is registered for this
            // request.
            parameters.Add((byte)ParameterCode.MOD, isJoin);
            parameters.Add((byte)ParameterCode.CLAN_ID, clanUID);

            SendOp(Codes.OperationCode.JoinLeaveClan, parameters, null);
        }

        /// <summary>
        /// Operation 69. Process join clan request.
        /// </summary>
        public void ProcessJoinClanRequest(long userID, bool isAccept)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The accept or decline flag goes under MOD and the applicant's ID under USER_ID. No
            // callback is registered.
            parameters.Add((byte)ParameterCode.MOD, isAccept);
            parameters.Add((byte)ParameterCode.USER_ID, userID);

            SendOp(Codes.OperationCode.ProcessJoinClanRequest, parameters, null);
        }

        /// <summary>
        /// Operation 70. Process join clan invite.
        /// </summary>
        public void ProcessClanInvite(long clanUID, bool isAccept)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Same MOD flag pattern as ProcessJoinClanRequest, but the key is the clan ID under
            // CLAN_ID instead of a user ID.
            parameters.Add((byte)ParameterCode.MOD, isAccept);
            parameters.Add((byte)ParameterCode.CLAN_ID, clanUID);

            SendOp(Codes.OperationCode.ProcessClanInvite, parameters, null);
        }

        /// <summary>
        /// Operation 22. Get character info.
        /// </summary>
        public void GetCharacterInfo(long userId, string UID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new();
            // The owner's user ID goes under TARGET_USER_ID and the character UID under SKIN_ID.
            parameters.Add((byte)ParameterCode.TARGET_USER_ID, userId);
            parameters.Add((byte)ParameterCode.SKIN_ID, UID);

            SendOp(Codes.OperationCode.GetCharacterInfo, parameters, callback);
        }

        /// <summary>
        /// Operation 68. Invite user to clan.
        /// </summary>
        public void InviteUserToClan(long userId)
        {
            Dictionary<byte, object> parameters = new();
            // Only the invited user's ID is sent. No callback is registered, so no response
            // handler runs for this call.
            parameters.Add((byte)ParameterCode.USER_ID, userId);

            SendOp(Codes.OperationCode.InviteUserToClan, parameters, null);
        }

        /// <summary>
        /// Operation 80. Get top clan list.
        /// </summary>
        public void GetTopClans()
            => SendOp(Codes.OperationCode.GetTopClans, null, null);

        /// <summary>
        /// Operation 81. Search clans list with clanName.
        /// </summary>
        public void GetClanList(string clanName)
        {
            Dictionary<byte, object> parameters = new();

            // A null or empty name leaves the key out, so an empty dictionary is sent rather than
            // null. For example, GetClanList("") sends {} with no name filter.
            if (!string.IsNullOrEmpty(clanName))
                parameters.Add((byte)ParameterCode.SKIN_ID, clanName);

            SendOp(Codes.OperationCode.GetClanList, parameters, null);
        }

        /// <summary>
        /// Operation 71. Change clan member role.
        /// </summary>
        public void ChangeMemberRole(long subjectID, int newRole)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            parameters.Add((byte)ParameterCode.USER_ID, subjectID);
            // The new role is sent as an int under LEVEL_INDEX, next to the member's ID under
            // USER_ID.
            parameters.Add((byte)ParameterCode.LEVEL_INDEX, newRole);

            SendOp(Codes.OperationCode.ChangeMemberRole, parameters, null);
        }

        /// <summary>
        /// Operation 112. Upgrade trap.
        /// </summary>
        public void UpgradeTrap(string smUID, string trapUID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // smUID goes under the GENDER key and trapUID under SKIN_ID. The request is sent with
            // operation code DonateSmToTrap.
            parameters.Add((byte)ParameterCode.GENDER, smUID);
            parameters.Add((byte)ParameterCode.SKIN_ID, trapUID);

            SendOp(Codes.OperationCode.DonateSmToTrap, parameters, callback);
        }

        /// <summary>
        /// Operation 91. Add friend to party.
        /// </summary>
        public void AddFriendToParty(long friendID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Friend IDs go under the WIN_BONUS_CURRENCY key, the same key used by every friend
            // and party method in this class.
            parameters.Add((byte)ParameterCode.WIN_BONUS_CURRENCY, friendID);

            SendOp(Codes.OperationCode.AddPlayerToParty, parameters, callback);
        }

        /// <summary>
        /// Operation 93. Confirm party invitation.
        /// </summary>
        public void ConfirmPartyInvite(long friendID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Same single-key friend ID payload as AddFriendToParty, sent as ConfirmPartyInvite.
            parameters.Add((byte)ParameterCode.WIN_BONUS_CURRENCY, friendID);

            SendOp(Codes.OperationCode.ConfirmPartyInvite, parameters, callback);
        }

        /// <summary>
        /// Operation 90. Create party.
        /// </summary>
        public void CreateParty(ArenaProperties.CombatType cType, ArenaProperties.CombatSubType subType, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Both enum values are added as enum objects, not cast to int; BuyShopEntry, by
            // contrast, casts its subscription type to int.
            parameters.Add((byte)ParameterCode.LEVEL_INDEX, cType);
            parameters.Add((byte)ParameterCode.SLOT_ID, subType);

            SendOp(Codes.OperationCode.CreateParty, parameters, callback);
        }

        /// <summary>
        /// Operation 98. Find party match for each member.
        /// </summary>
        public void FindPartyMatch(OnOpResponse callback)
            => SendOp(Codes.OperationCode.FindPartyMatch, null, callback);

        /// <summary>
        /// Operation 92. Kick friend from party.
        /// </summary>
        public void KickFriendFromParty(long friendID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Same friend ID payload under WIN_BONUS_CURRENCY, sent as KickPlayerFromParty.
            parameters.Add((byte)ParameterCode.WIN_BONUS_CURRENCY, friendID);

            SendOp(Codes.OperationCode.KickPlayerFromParty, parameters, callback);
        }

        /// <summary>
        /// Operation 95. Leave party.
        /// </summary>
        public void LeaveParty(OnOpResponse callback)
            => SendOp(Codes.OperationCode.LeaveParty, null, callback);

        /// <summary>
        /// Operation 96. Player ready to battle.
        /// </summary>
        public void PlayerReadyToBattle(OnOpResponse callback)
            => SendOp(Codes.OperationCode.PlayerReadyToBattle, null, callback);

        /// <summary>
        /// Operation 94. Reject party invitation.
        /// </summary>
        public void RejectPartyInvite(long friendID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Same friend ID payload, sent as RejectPartyInvite.
            parameters.Add((byte)ParameterCode.WIN_BONUS_CURRENCY, friendID);

            SendOp(Codes.OperationCode.RejectPartyInvite, parameters, callback);
        }

        /// <summary>
        /// Operation 99. Stop party match search.
        /// </summary>
        public void StopSearchPartyMatch(OnOpResponse callback)
            => SendOp(Codes.OperationCode.StopSearchPartyMatch, null, callback);

        /// <summary>
        /// Operation 61. Get active story.
        /// </summary>
        public void GetActiveStory(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetActiveStory, null, callback);

        /// <summary>
        /// Operation 62. Start story.
        /// </summary>
        public void StartStoryQuest(OnOpResponse callback)
            => SendOp(Codes.OperationCode.StartStoryQuest, null, callback);

        /// <summary>
        /// Operation 64. Get story character.
        /// </summary>
        public void GetStoryCharacter(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetStoryCharacter, null, callback);

        /// <summary>
        /// Operation 63. Claim quest reward.
        /// </summary>
        public void ClaimQuestReward(OnOpResponse callback)
            => SendOp(Codes.OperationCode.ClaimQuestReward, null, callback);

        /// <summary>
        /// Operation 107. Get active challengers.
        /// </summary>
        public void GetActiveChallenge(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetActiveChallenge, null, callback);


        /// <summary>
        /// Operation 83. Inform server about battle loaded.
        /// </summary>
        public void BattleLoadingComplete(OnOpResponse callback)
            => SendOp(Codes.OperationCode.BattleLoadingComplete, null, callback);

        /// <summary>
        /// Requests the current combat state with no parameters, using operation code
        /// GetCombatState.
        /// </summary>
        public void GetCombatStateInfo(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetCombatState, null, callback);

        /// <summary>
        /// Operation 84. Choose combat opponent.
        /// </summary>
        public void SelectOpponent(SelectOpponentInfo selectInfo, OnOpResponse callback)
        {
            // The concatenation uses selectInfo's ToString. A null selectInfo logs without error
            // but then throws at ToByteArray below, so nothing is sent.
            GameLogger.Log("Select opponent! " + selectInfo, GameLogger.LogLevel.VERBOSE);

            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The whole selection is serialized into one byte array under MATCH_OPPONENT_INFO.
            parameters.Add((byte)ParameterCode.MATCH_OPPONENT_INFO, selectInfo.ToByteArray());

            SendOp(Codes.OperationCode.SelectOpponent, parameters, callback);
        }
        /// <summary>
        /// Operation 85. Player made a turn.
        /// </summary>
        public void MakeTurn(PlayerTurn turn, OnOpResponse callback)
        {
            GameLogger.Log("Make turn!!!", GameLogger.LogLevel.VERBOSE);

            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The turn is serialized with its ToByteArray and sent under MATCH_TURN_INFO, using
            // operation code Turn.
            parameters.Add((byte)ParameterCode.MATCH_TURN_INFO, turn.ToByteArray());

            SendOp(Codes.OperationCode.Turn, parameters, callback);
        }

        /// <summary>
        /// Operation 86. Player used special ability.
        /// </summary>
        public void UseSpecial(TypeDefs.Character.Specials.UseMove useMove, OnOpResponse callback)
        {
            // Reading useMove.moveID for the log means a null useMove throws here, before any
            // dictionary is built or sent.
            GameLogger.Log("Use special! " + useMove.moveID, GameLogger.LogLevel.VERBOSE);

            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The serialized move goes under MATCH_MOVE_INFO. UseConsumable sends the same payload
            // under the same key and differs only in operation code.
            parameters.Add((byte)ParameterCode.MATCH_MOVE_INFO, useMove.ToByteArray());

            SendOp(Codes.OperationCode.UseSpecialMove, parameters, callback);
        }

        /// <summary>
        /// Operation 87. Player used consumable item.
        /// </summary>
        public void UseConsumable(TypeDefs.Character.Specials.UseMove useMove, OnOpResponse callback)
        {
            GameLogger.Log("Use consumable! " + useMove.moveID, GameLogger.LogLevel.VERBOSE);

            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Same serialized UseMove payload as UseSpecial, sent as UseConsumable.
            parameters.Add((byte)ParameterCode.MATCH_MOVE_INFO, useMove.ToByteArray());

            SendOp(Codes.OperationCode.UseConsumable, parameters, callback);
        }

        /// <summary>
        /// Operation 88. Player used sticker.
        /// </summary>
        public void SendSticker(StickerType stickerType, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The sticker enum is added directly under MATCH_STICKER_INFO, without a cast.
            parameters.Add((byte)ParameterCode.MATCH_STICKER_INFO, stickerType);

            SendOp(Codes.OperationCode.SendSticker, parameters, callback);
        }

        /// <summary>
        /// Operation 102. Reject challenge invite.
        /// </summary>
        public void RejectFriendChallenge(OnOpResponse callback)
            => SendOp(Codes.OperationCode.CancelChallenge, null, callback);

        /// <summary>
        /// Operation 101. Accept challenge invite.
        /// </summary>
        public void AcceptFriendChallenge(OnOpResponse callback)
            => SendOp(Codes.OperationCode.AcceptChallenge, null, callback);

        /// <summary>
        /// Operation 14. Get config files MD5 info.
        /// </summary>
        public void GetConfigMD5Info(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetConfigMD5, null, callback);


        /// <summary>
        /// Operation 15. Get config file.
        /// </summary>
        public void GetConfigFile(string name, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The config name is sent as given under CONFIG_NAME, with no empty check.
            parameters.Add((byte)ParameterCode.CONFIG_NAME, name);

            SendOp(Codes.OperationCode.GetConfig, parameters, callback);
        }

        /// <summary>
        /// Asks for the version with no parameters, using operation code GetClientVersionCode.
        /// </summary>
        public void GetGameVersion(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetClientVersionCode, null, callback);

        /// <summary>
        /// Operation 16. Get game server info.
        /// </summary>
        public void GetGameServerInfo(OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The user ID is read from VConfigs.Instance when the call is made, not captured at
            // Init.
            parameters.Add((byte)ParameterCode.USER_ID, VConfigs.Instance.UserID);

            SendOp(Codes.OperationCode.GetGameServerInfo, parameters, callback);
        }

        /// <summary>
        /// Operation 12. Login.
        /// </summary>
        public void Login(long userID, string facebookID, string fbAccessToken, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();

            // The user ID is included only when it is positive. For example, a first login with
            // userID 0 omits USER_ID and identifies by device and linked accounts alone.
            if (userID > 0)
                parameters.Add((byte)ParameterCode.USER_ID, userID);
            // Always sent, taken from Unity's SystemInfo.deviceUniqueIdentifier rather than from a
            // parameter.
            parameters.Add((byte)ParameterCode.DEVICE_ID, SystemInfo.deviceUniqueIdentifier);
            // The Facebook ID and token are added as a pair only when facebookID is non-empty. The
            // token is then added even if it is null or empty.
            if (!string.IsNullOrEmpty(facebookID))
            {
                parameters.Add((byte)ParameterCode.FB_USER_ID, facebookID);
                parameters.Add((byte)ParameterCode.ACCESS_TOKEN, fbAccessToken);
            }

            // Both platform IDs are read from VConfigs.Instance at call time.
            var gpgsID = VConfigs.Instance.GPGSID;
            var gsID = VConfigs.Instance.GameCenterID;

            // GPGSID is stored under the GAME_CENTER_ID key, and only when it is non-empty.
            if (!string.IsNullOrEmpty(gpgsID))
                parameters.Add((byte)ParameterCode.GAME_CENTER_ID, gpgsID);
            // GameCenterID is stored under the GPGS_ID key, and only when it is non-empty.
            // MigrateProfile uses the same mapping.
            if (!string.IsNullOrEmpty(gsID))
                parameters.Add((byte)ParameterCode.GPGS_ID, gsID);

            SendOp(Codes.OperationCode.Login, parameters, callback);
        }

        /// <summary>
        /// Operation 18. Migrate profile.
        /// </summary>
        public void MigrateProfile(long userID, long deleteUserID, string IMEI, string facebookID, string fbAccessToken, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();

            // Unlike Login, all five values are added unconditionally. A zero user ID or a null
            // Facebook ID or token is still sent under its key.
            parameters.Add((byte)ParameterCode.USER_ID, userID);
            parameters.Add((byte)ParameterCode.OLD_USER_ID, deleteUserID);
            // The device ID comes from the caller here, not from SystemInfo as in Login.
            parameters.Add((byte)ParameterCode.DEVICE_ID, IMEI);
            parameters.Add((byte)ParameterCode.FB_USER_ID, facebookID);
            parameters.Add((byte)ParameterCode.ACCESS_TOKEN, fbAccessToken);

            var gpgsID = VConfigs.Instance.GPGSID;
            var gsID = VConfigs.Instance.GameCenterID;

            // The optional platform IDs follow exactly the same key mapping and empty checks as
            // Login.
            if (!string.IsNullOrEmpty(gpgsID))
                parameters.Add((byte)ParameterCode.GAME_CENTER_ID, gpgsID);
            if (!string.IsNullOrEmpty(gsID))
                parameters.Add((byte)ParameterCode.GPGS_ID, gsID);

            SendOp(Codes.OperationCode.MigrateProfile, parameters, callback);
        }

        /// <summary>
        /// Operation 19. Send choose character response.
        /// </summary>
        public void SendChooseCharacterResponse(string uid, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The chosen character UID is the only parameter, sent as ChooseCharacter.
            parameters.Add((byte)ParameterCode.CHARACTER_ID, uid);

            SendOp(Codes.OperationCode.ChooseCharacter, parameters, callback);
        }

        /// <summary>
        /// Operation 13. Reestablish connection.
        /// </summary>
        public void ReestablishConnection(OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Like GetGameServerInfo, this reads the stored user ID from VConfigs.Instance at the
            // moment of the call.
            parameters.Add((byte)ParameterCode.USER_ID, VConfigs.Instance.UserID);

            SendOp(Codes.OperationCode.ReestablishConnection, parameters, callback);
        }

        /// <summary>
        /// Operation 20. Get tutorial step.
        /// </summary>
        public void GetTutorialStep(int stepNum, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The step number is sent as an int under TUTORIAL_STEP_NUM.
            parameters.Add((byte)ParameterCode.TUTORIAL_STEP_NUM, stepNum);

            SendOp(Codes.OperationCode.GetTutorialStep, parameters, callback);
        }

        /// <summary>
        /// Not a server operation: it returns the peer's RoundTripTime, which Photon reports in
        /// milliseconds. Nothing is sent or recorded, but it still needs Init to have run.
        /// </summary>
        public int GetPing()
            => _peer.RoundTripTime;


        /// <summary>
        /// Operation 23. Get collection.
        /// </summary>
        public void GetCollection(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetCharacterCollection, null, callback);

        /// <summary>
        /// Operation 24. Get inventory.
        /// </summary>
        public void GetInventory(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetInventory, null, callback);

        /// <summary>
        /// Operation 25. Set active specials.
        /// </summary>
        public void SetActiveSpecials(string characterID, string specialUIDs, int smHandID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            parameters.Add((byte)ParameterCode.CHARACTER_ID, characterID);
            // The special UIDs are sent as a single string under GENDER, and the hand slot under
            // SLOT_ID. The operation code is SetSpecials.
            parameters.Add((byte)ParameterCode.GENDER, specialUIDs);
            parameters.Add((byte)ParameterCode.SLOT_ID, smHandID);

            SendOp(Codes.OperationCode.SetSpecials, parameters, callback);
        }

        /// <summary>
        /// Operation 26. Set in hand SM.
        /// </summary>
        public void SetActiveHandID(string characterID, int smHandID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Sends the same character and hand slot keys as SetActiveSpecials, but without the
            // specials string.
            parameters.Add((byte)ParameterCode.CHARACTER_ID, characterID);
            parameters.Add((byte)ParameterCode.SLOT_ID, smHandID);

            SendOp(Codes.OperationCode.SetActiveHandID, parameters, callback);
        }

        /// <summary>
        /// Operation 28. Set active consumables.
        /// </summary>
        public void SetActiveConsumables(string uids, bool isSell, int count, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // uids goes under SPECIAL_UIDS, isSell under MOD and count under SLOT_ID. When isSell
            // is false, RepeatLastBuy resends this request with MOD true.
            parameters.Add((byte)ParameterCode.SPECIAL_UIDS, uids);
            parameters.Add((byte)ParameterCode.MOD, isSell);
            parameters.Add((byte)ParameterCode.SLOT_ID, count);

            SendOp(Codes.OperationCode.SetActiveConsumables, parameters, callback);
        }

        /// <summary>
        /// Operation 29. Set active gears.
        /// </summary>
        public void SetActiveGears(string characterID, string uids, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            parameters.Add((byte)ParameterCode.CHARACTER_ID, characterID);
            // Gear UIDs are sent as one string under GEAR_ID, alongside the character ID.
            parameters.Add((byte)ParameterCode.GEAR_ID, uids);

            SendOp(Codes.OperationCode.SetActiveGears, parameters, callback);
        }

        /// <summary>
        /// Operation 34. Sell or destroy equipment.
        /// </summary>
        public void SellGear(string guid, int isSell, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            parameters.Add((byte)ParameterCode.GEAR_ID, guid);
            // The int isSell travels under LEVEL_INDEX, not MOD. RepeatLastBuy on this request
            // therefore adds a separate MOD entry and leaves this value unchanged.
            parameters.Add((byte)ParameterCode.LEVEL_INDEX, isSell);

            SendOp(Codes.OperationCode.SellGear, parameters, callback);
        }

        /// <summary>
        /// Operation 32. Upgrade special move.
        /// </summary>
        public void UpgradeSpecial(string specialMoveUID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            parameters.Add((byte)ParameterCode.GENDER, specialMoveUID);
            // MOD is fixed at false here, so only RepeatLastBuy sends this upgrade with MOD true.
            parameters.Add((byte)ParameterCode.MOD, false);

            SendOp(Codes.OperationCode.UpgradeSpecial, parameters, callback);
        }

        /// <summary>
        /// Sends the task UID under SKIN_ID, using operation code GetMissionReward.
        /// </summary>
        public void GetMissionReward(string taskUID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            parameters.Add((byte)ParameterCode.SKIN_ID, taskUID);

            SendOp(Codes.OperationCode.GetMissionReward, parameters, callback);
        }

        /// <summary>
        /// Operation 114. Update achievements.
        /// </summary>
        public void UpdateAchievements(OnOpResponse callback)
            => SendOp(Codes.OperationCode.UpdateAchievements, null, callback);

        /// <summary>
        /// Operation 115. Get achievement reward.
        /// </summary>
        public void GetAchievementReward(string achievementUID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The achievement UID is the only parameter, under SKIN_ID.
            parameters.Add((byte)ParameterCode.SKIN_ID, achievementUID);

            SendOp(Codes.OperationCode.GetAchievementReward, parameters, callback);
        }

        /// <summary>
        /// Operation 113. Get achievements.
        /// </summary>
        public void GetUserAchievements(long userID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Any user's ID can be passed. It goes under USER_ID, so the achievements asked for
            // are not tied to the local player.
            parameters.Add((byte)ParameterCode.USER_ID, userID);

            SendOp(Codes.OperationCode.GetUserAchievements, parameters, callback);
        }

        /// <summary>
        /// Operation 57. Craft.
        /// </summary>
        public void Craft(bool useGems, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();

            // useGems under MOD is the only parameter. For example, Craft(false, cb) followed by
            // RepeatLastBuy sends Craft again with MOD true.
            parameters.Add((byte)ParameterCode.MOD, useGems);

            SendOp(Codes.OperationCode.Craft, parameters, callback);
        }

        /// <summary>
        /// Operation 39. Get daily bonus.
        /// </summary>
        public void GetDailyBonus(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetDailyBonus, null, callback);

        /// <summary>
        /// Operation 40. Claim daily bonus.
        /// </summary>
        public void ClaimDailyBonus(OnOpResponse callback)
            => SendOp(Codes.OperationCode.ClaimDailyBonus, null, callback);

        /// <summary>
        /// Operation 36. Open chest slot.
        /// </summary>
        public void OpenChestSlot(int slotID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Opening a slot uses operation code GetChestContent, not a code named after opening.
            parameters.Add((byte)ParameterCode.SLOT_ID, slotID);

            SendOp(Codes.OperationCode.GetChestContent, parameters, callback);
        }

        /// <summary>
        /// Operation 35. Start open chest.
        /// </summary>
        public void StartOpenChest(int slotID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Same single SLOT_ID payload as OpenChestSlot, sent as StartOpenChest.
            parameters.Add((byte)ParameterCode.SLOT_ID, slotID);

            SendOp(Codes.OperationCode.StartOpenChest, parameters, callback);
        }

        /// <summary>
        /// Operation 37. Speed up chest.
        /// </summary>
        public void SpeedUpChest(int slotID, bool all, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // MOD is added only when all is true. A false value leaves the key out rather than
            // sending false, so RepeatLastBuy would add MOD true to such a request.
            if (all)
                parameters.Add((byte)ParameterCode.MOD, all);
            parameters.Add((byte)ParameterCode.SLOT_ID, slotID);

            SendOp(Codes.OperationCode.SpeedUpChest, parameters, callback);
        }
        /// <summary>
        /// Operation 46. Ad watched.
        /// </summary>
        public void AdWatched(AdRewardType type, OnOpResponse callback, int slotID = -1)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The reward type enum goes under RES_AMOUNT without a cast.
            parameters.Add((byte)ParameterCode.RES_AMOUNT, type);
            // SLOT_ID is sent only for CHEST_SPEED_UP. For example,
            // AdWatched(AdRewardType.CHEST_SPEED_UP, cb) with no slot given sends SLOT_ID -1, the
            // parameter's default.
            if (type == AdRewardType.CHEST_SPEED_UP)
                parameters.Add((byte)ParameterCode.SLOT_ID, slotID);

            SendOp(Codes.OperationCode.AdView, parameters, callback);
        }

        /// <summary>
        /// Operation 31. Buy shop entry.
        /// </summary>
        public void BuyShopEntry(
            string shopSKU, string storeName, string transactionID,
            string purchaseInfo, string signature, ShopEntry.ShopEntryType entryType,
            ShopEntry.SubscriptionType subscriptionType, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();

            // The store fields are all added unconditionally, so null strings go out as null
            // values under their keys.
            parameters.Add((byte)ParameterCode.SHOP_ENTRY_UID, shopSKU);
            parameters.Add((byte)ParameterCode.STORE_NAME, storeName);
            parameters.Add((byte)ParameterCode.TRANSACTION_ID, transactionID);
            // purchaseInfo travels under PURCHASE_THROUGH_GOOGLE and signature under
            // DEVELOPER_PAYLOAD.
            parameters.Add((byte)ParameterCode.PURCHASE_THROUGH_GOOGLE, purchaseInfo);
            parameters.Add((byte)ParameterCode.DEVELOPER_PAYLOAD, signature);
            // The entry type enum is added without a cast, unlike the subscription type below.
            parameters.Add((byte)ParameterCode.SHOP_ENTRY_TYPE, entryType);

            // The subscription key is added only when the type is not NONE, cast to int under
            // LEVEL_INDEX.
            if (subscriptionType != ShopEntry.SubscriptionType.NONE)
                parameters.Add((byte)ParameterCode.LEVEL_INDEX, (int)subscriptionType);

            SendOp(Codes.OperationCode.BuyShopEntry, parameters, callback);
        }

        /// <summary>
        /// Operation 59. Check shop entry.
        /// </summary>
        public void CheckShopEntry(string shopSKU, OnOpResponse callback)
        {
            // Returns early on a null or empty SKU: nothing is sent and the callback never runs.
            if (string.IsNullOrEmpty(shopSKU))
                return;
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            parameters.Add((byte)ParameterCode.SHOP_ENTRY_UID, shopSKU);

            SendOp(Codes.OperationCode.CheckShopEntry, parameters, callback);
        }

        /// <summary>
        /// Operation 60. Get available sales.
        /// </summary>
        public void GetAvailableSales(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetAvailableSales, null, callback);

        /// <summary>
        /// Handle if last operation was not complete.
        /// </summary>
        public void RepeatLastBuy()
        {
            // Does nothing when no request has been recorded yet, or when the recorded request was
            // sent with null parameters, such as ClaimClanReward or GetFriendList.
            if (BuyForGemsOperation != null && BuyForGemsOperation.parametrs != null)
            {
                // The ContainsKey check matters because Dictionary.Add throws ArgumentException
                // when the key already exists. For example, a recorded BuyCharacter has MOD false,
                // which is overwritten with true; a recorded GetConfigFile has no MOD key, so one
                // is added.
                if (BuyForGemsOperation.parametrs.ContainsKey((byte)ParameterCode.MOD))
                    BuyForGemsOperation.parametrs[(byte)ParameterCode.MOD] = true;
                else BuyForGemsOperation.parametrs.Add((byte)ParameterCode.MOD, true);
                // Sends straight through the peer, skipping the OpDuplicates check and leaving the
                // record in place. Calling this again resends the same modified request again.
                _peer.OpCustom((byte)BuyForGemsOperation.opCode, BuyForGemsOperation.parametrs, true);

                // The recorded callback is registered again on every resend; a null recorded
                // callback is skipped, as in SendOp.
                RegisterCallback(BuyForGemsOperation.opCode, BuyForGemsOperation.callback);
            }
        }

        /// <summary>
        /// Operation 52. Get friend list.
        /// </summary>
        public void GetFriendList(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetFriendList, null, callback);


        /// <summary>
        /// Operation 49. Add friend to friend list.
        /// </summary>
        public void AddFriend(long friendID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Same WIN_BONUS_CURRENCY friend ID key as the party methods, sent as AddFriend.
            parameters.Add((byte)ParameterCode.WIN_BONUS_CURRENCY, friendID);

            SendOp(Codes.OperationCode.AddFriend, parameters, callback);
        }

        /// <summary>
        /// Operation 53. Remove friend from friend list.
        /// </summary>
        public void RemoveFriend(long friendID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Same friend ID payload, sent as RemoveFriend.
            parameters.Add((byte)ParameterCode.WIN_BONUS_CURRENCY, friendID);

            SendOp(Codes.OperationCode.RemoveFriend, parameters, callback);
        }

        /// <summary>
        /// Operation 50. Confirm friend invite.
        /// </summary>
        public void ConfirmFriendInvite(long friendID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Same friend ID payload, sent as ConfirmFriendInvite.
            parameters.Add((byte)ParameterCode.WIN_BONUS_CURRENCY, friendID);

            SendOp(Codes.OperationCode.ConfirmFriendInvite, parameters, callback);
        }

        /// <summary>
        /// Operation 51. Reject friend invite.
        /// </summary>
        public void RejectFriendInvite(long friendID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Same friend ID payload, sent as RejectFriendInvite.
            parameters.Add((byte)ParameterCode.WIN_BONUS_CURRENCY, friendID);

            SendOp(Codes.OperationCode.RejectFriendInvite, parameters, callback);
        }

        /// <summary>
        /// Operation 100. Send challenge invite to friend.
        /// </summary>
        public void SendChallengeInvite(long friendID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Same friend ID payload, sent with operation code ChallengeFriend.
            parameters.Add((byte)ParameterCode.WIN_BONUS_CURRENCY, friendID);

            SendOp(Codes.OperationCode.ChallengeFriend, parameters, callback);
        }

        /// <summary>
        /// Operation 38. Set and apply user FB ID.
        /// </summary>
        public void SetFacebookID(string facebookID, string fbAccessToken, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Both the ID and the token are sent as given, with no empty check, unlike Login where
            // they depend on facebookID.
            parameters.Add((byte)ParameterCode.FB_USER_ID, facebookID);
            parameters.Add((byte)ParameterCode.ACCESS_TOKEN, fbAccessToken);

            SendOp(Codes.OperationCode.SetFacebookID, parameters, callback);
        }

        /// <summary>
        /// Operation 54. Get top league players.
        /// </summary>
        public void GetLeagueTop(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetLeagueTop, null, callback);

        /// <summary>
        /// Operation 55. Get top friends.
        /// </summary>
        public void GetFriendsTop(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetFriendsTop, null, callback);

        /// <summary>
        /// Operation 111. Get top users by challenge ratings.
        /// </summary>
        public void GetChallengeRatings(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetChallengeRatings, null, callback);


        /// <summary>
        /// Operation 43. Sync user news.
        /// </summary>
        public void GetAllNews(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetAllNews, null, callback);

        /// <summary>
        /// Operation 42. Claim user news id.
        /// </summary>
        public void ClaimNews(long newsID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The news ID is sent as a long under NEWS_ID. ReadNews uses the same key and payload.
            parameters.Add((byte)ParameterCode.NEWS_ID, newsID);

            SendOp(Codes.OperationCode.ClaimNews, parameters, callback);
        }

        /// <summary>
        /// Operation 41. Read user news id.
        /// </summary>
        public void ReadNews(long newsID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Same NEWS_ID payload as ClaimNews, sent as ReadNews.
            parameters.Add((byte)ParameterCode.NEWS_ID, newsID);

            SendOp(Codes.OperationCode.ReadNews, parameters, callback);
        }

        /// <summary>
        /// Operation 44. Get user gifts.
        /// </summary>
        public void GetAllUserGifts(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetAllUserGifts, null, callback);

        /// <summary>
        /// Operation 45. Claim user gifts.
        /// </summary>
        public void ClaimUserGift(long giftID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The gift ID is sent as a long under USER_GIFT_ID.
            parameters.Add((byte)ParameterCode.USER_GIFT_ID, giftID);

            SendOp(Codes.OperationCode.ClaimUserGift, parameters, callback);
        }

        /// <summary>
        /// Operation 104. Connect to chat room.
        /// </summary>
        public void ConnectToChatRoom(int leagueUID)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The league UID is sent as an int under LEVEL_INDEX. No callback is registered.
            parameters.Add((byte)ParameterCode.LEVEL_INDEX, leagueUID);

            SendOp(Codes.OperationCode.ConnectToChatRoom, parameters, null);
        }

        /// <summary>
        /// Operation 105. Disconnect from chat room.
        /// </summary>
        public void DisconnectFromChatRoom()
        {
            // An empty dictionary is sent rather than null. The recorded request therefore has
            // parameters, so RepeatLastBuy after this call resends it with MOD true.
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();

            SendOp(Codes.OperationCode.DisconnectFromChatRoom, parameters, null);
        }

        /// <summary>
        /// Operation 106. Send message to chat room.
        /// </summary>
        public void SendMessageToChatRoom(string message)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The chat text goes under SKIN_ID, as in SendMessageToClan. No callback is
            // registered.
            parameters.Add((byte)ParameterCode.SKIN_ID, message);

            SendOp(Codes.OperationCode.SendMessageToChatRoom, parameters, null);
        }

        /// <summary>
        /// Operation 108. Send private message.
        /// </summary>
        public void SendPersonalMessage(long receiverUserID, string message)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();

            // The receiver's ID goes under TARGET_USER_ID and the text under SKIN_ID.
            parameters.Add((byte)ParameterCode.TARGET_USER_ID, receiverUserID);
            parameters.Add((byte)ParameterCode.SKIN_ID, message);

            SendOp(Codes.OperationCode.SendPersonalMessage, parameters, null);
        }

        /// <summary>
        /// Operation 109. Delete personal message.
        /// </summary>
        public void DeletePersonalMessage(long msgID)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The message ID is sent under TARGET_USER_ID, the key that SendPersonalMessage uses
            // for the receiver.
            parameters.Add((byte)ParameterCode.TARGET_USER_ID, msgID);

            SendOp(Codes.OperationCode.DeletePersonalMessage, parameters, null);
        }

        /// <summary>
        /// Operation 110. Get personal messages.
        /// </summary>
        public void GetPersonalMessages(OnOpResponse callback)
        {
            // A block body around the same null-parameter SendOp call that the one-line methods
            // use.
            SendOp(Codes.OperationCode.GetPersonalMessages, null, callback);
        }

        /// <summary>
        /// Operation 21. Get player's profile.
        /// </summary>
        public void GetUserProfile(OnOpResponse callback)
            => SendOp(Codes.OperationCode.GetUserProfile, null, callback);

        /// <summary>
        /// Operation 56. Get any user info.
        /// </summary>
        public void GetUserInfo(long userID, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // Sends any user's ID under USER_ID, using operation code GetPlayerInfo.
            parameters.Add((byte)ParameterCode.USER_ID, userID);

            SendOp(Codes.OperationCode.GetPlayerInfo, parameters, callback);
        }

        /// <summary>
        /// Operation 47. Change user name.
        /// </summary>
        public void ChangeUserName(string userName, OnOpResponse callback)
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object>();
            // The new name goes under NICK_NAME with MOD fixed at false. If this is the recorded
            // request, RepeatLastBuy resends it as ChangeName with MOD true.
            parameters.Add((byte)ParameterCode.NICK_NAME, userName);
            parameters.Add((byte)ParameterCode.MOD, false);

            SendOp(Codes.OperationCode.ChangeName, parameters, callback);
        }
    }
}
