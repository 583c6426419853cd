/*
 * Defines the one-byte request codes, plus a coarse category enum. Members take implicit values in
 * declaration order, so each region's codes are numbered one after another from 0, and a line's
 * position fixes its code. TEST_CODES, GAME_CODES, COMBAT_CODES and END_OF_OP_CODES are ordinary
 * members placed at the start of groups and at the end.
 */
namespace TypeDefs.Codes
{
    /// <summary>
    /// OperationCodeType is int-backed, with NONE as 0, TEST 1, GAME 2 and COMBAT 3. It has no
    /// member for logic, matchmaking or chat requests.
    /// </summary>
    public enum OperationCodeType
    {
        NONE, 
        TEST, GAME, COMBAT
    }

    /// <summary>
    /// Worked values: UpdateSettings is 0, TEST_CODES 8, GAME_CODES 11, Login 12, COMBAT_CODES 82
    /// and BanUserInChat 116, well under the byte limit of 255. Adding or removing any line shifts
    /// every code after it.
    /// </summary>
    public enum OperationCode : byte
    {
        #region Logic
        UpdateSettings,
        GetServersInfo,
        PrepareGameServerToTearDown,
        ForceLogOffUser,
        InitServerSettings,
        DeleteUser,
        UpdateSale,
        RemoveSale,
        #endregion

        #region Test
        TEST_CODES, TEST_CODE_1, TEST_CODE_2,
        #endregion

        #region Game
        GAME_CODES,

        Login,
        ReestablishConnection,
        GetConfigMD5,
        GetConfig,
        GetGameServerInfo,
        GetClientVersionCode,
        MigrateProfile,

        ChooseCharacter,
      
        GetTutorialStep,

        GetUserProfile,
        GetCharacterInfo,
        GetCharacterCollection,
        GetInventory,

        SetSpecials,
        SetActiveHandID,
        BuyCharacterSkin,

        SetActiveConsumables,
        SetActiveGears,
        BuyCharacter,
        BuyShopEntry,
        UpgradeSpecial,
        SetActiveCharacter,
        SellGear,

        StartOpenChest,
        GetChestContent,
        SpeedUpChest,

        SetFacebookID,

        GetDailyBonus,
        ClaimDailyBonus,

        ReadNews,
        ClaimNews,
        GetAllNews,

        GetAllUserGifts,
        ClaimUserGift,

        AdView,

        ChangeName,
        ChangeCharacterName,

        AddFriend,
        ConfirmFriendInvite,
        RejectFriendInvite,
        GetFriendList,
        RemoveFriend,

        GetLeagueTop,
        GetFriendsTop,

        GetPlayerInfo,
        Craft,

        GetMissionReward,

        CheckShopEntry,
        GetAvailableSales,

        GetActiveStory,
        StartStoryQuest,
        ClaimQuestReward,

        GetStoryCharacter,
        
        CreateClan,
        RefreshClanData,
        JoinLeaveClan,
        InviteUserToClan,
        ProcessJoinClanRequest,
        ProcessClanInvite,
        ChangeMemberRole,

        ClaimClanReward,

        SendMessageToClan,

        RequestSm,
        DonateSm,

        DonateCharToTower,
        SetCharToTowerPoint,
        SetTrapToTowerLevel,
        AttackTowerPoint,

        GetTopClans,
        GetClanList,
        #endregion

        #region Combat

        #region Combat
        COMBAT_CODES,

        BattleLoadingComplete,
        SelectOpponent,
        Turn,
        UseSpecialMove,
        UseConsumable,
        SendSticker,

        GetCombatState,

        #endregion

        #region MatchMaking

        /// <summary>
        /// The matchmaking codes continue right after GetCombatState (89), so CreateParty is 90.
        /// The nested region lines have no effect on numbering.
        /// </summary>
        CreateParty,
        AddPlayerToParty,
        KickPlayerFromParty,
        ConfirmPartyInvite,
        RejectPartyInvite,
        LeaveParty,
        PlayerReadyToBattle,
        ChangePartyCapacity,
        FindPartyMatch,
        StopSearchPartyMatch,
        ChallengeFriend,
        AcceptChallenge,
        CancelChallenge,
        #endregion

       
        #endregion

        #region ChatServer
          /// <summary>
          /// The chat server codes start at 103 with LoginOnFriendsServer.
          /// </summary>
          LoginOnFriendsServer,
          ConnectToChatRoom,
          DisconnectFromChatRoom,
          SendMessageToChatRoom,
          GetActiveChallenge,
          SendPersonalMessage,
          DeletePersonalMessage,
          GetPersonalMessages,

        #endregion

        #region ChallengeMod
         GetChallengeRatings,
         DonateSmToTrap,
        #endregion

        #region Achievements
         GetUserAchievements,
         UpdateAchievements,
         GetAchievementReward,
        #endregion

        #region BAN
         BanUserInChat,
        #endregion

         /// <summary>
         /// END_OF_OP_CODES is 117, one past BanUserInChat.
         /// </summary>
         END_OF_OP_CODES

    }
}
