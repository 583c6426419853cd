/*
 * Defines the one-byte codes that tag event notifications, grouped by region into game, clan,
 * combat, matchmaking, logic, chat, challenge, timer, ban and client areas. Every member has an
 * explicit value, and together they cover 0 through 69 with no gaps. Because of this, a code's
 * number does not depend on where its line sits in the file, and moving lines changes nothing.
 */
namespace TypeDefs.Codes
{
    /// <summary>
    /// The byte base type limits values to 0 through 255. C# accepts two members with the same
    /// value without error, so any new code must be checked by hand against the numbers already
    /// used here.
    /// </summary>
    public enum EventCode : byte
    {
        #region Test
        /// <summary>
        /// Test is 0, which is also the value of default(EventCode) and of any EventCode field left
        /// unset.
        /// </summary>
        Test                  = 0,
        #endregion

        #region Game
        AddFriend             = 1,
        ConfirmFriendInvite   = 2,
        CharacterLevelUp      = 3,
        OnLeagueUpdate        = 4,
        SMUpgradeComplete     = 5,

        NotEnoughRess         = 6,

        ChestTimerStart       = 7,
        ChestTimerElapsed     = 8,

        MissionProgressUpdate = 9,
        #endregion

        #region Clan
        ClanCreated           = 10,
        ClanUpdate            = 11,    
        
        NewClanMessage        = 12,
        ClanMessageUpdate     = 13,

        MemberRelatedEvent    = 14,
        ClanEventUpdate       = 15,
        ClanRewardEvent       = 16,

        ClanTowerUpdate       = 17,
        ClanWarUpdate         = 18,
        NewSmDonate           = 19,

        NewJoinRequest        = 20,
        InviteToClan          = 21,

        ClansTop              = 22,
        ClanListByName        = 23,

        RecommendedClans      = 24,
        #endregion

        #region Combat
        /// <summary>
        /// The combat codes run without gaps from 25 (StartCombat) to 40 (SendSticker). Region
        /// markers only group lines and never change values.
        /// </summary>
        StartCombat           = 25,
        OnAddMana             = 26,
        OnTurnResult          = 27,
        OnSelectOpponent      = 28,
        OnNextTurn            = 29,
        OnUseSpecialMove      = 30,
        OnUseConsumable       = 31,
        OnAddEffect           = 32,
        OnRemoveEffect        = 33,
        OnEffectAffect        = 34,
        OnAddSpecials         = 35,
        OnRemoveSpecials      = 36,
        OnCombatEnd           = 37,
        KickFromRoom          = 38,
        GearBreak             = 39,
        SendSticker           = 40,
        #endregion

        #region MatchMaking
        PartyUpdate           = 41,
        InviteToParty         = 42,
        KickedFromParty       = 43,
        MatchFound            = 44,
        MatchUpdate           = 45,
        FriendRoomReady       = 46,
        FriendChallenge       = 47,
        CancelChallenge       = 48,
        #endregion

        #region Logic
        /// <summary>
        /// The logic codes 49 to 58 continue directly after the matchmaking block, which ends at
        /// 48.
        /// </summary>
        UpdateGameServerWorkload    = 49,
        UserLogin                   = 50,
        UpdateSettings              = 51,
        ForceLogOff                 = 52,
        UserLogOff                  = 53,
        UserCollectionLogin         = 54,
        UserCollectionLogoff        = 55,
        DeleteUser                  = 56,
        UpdateSale                  = 57,
        RemoveSale                  = 58,
        #endregion

        #region ChatServer
        ConnectedToChatRoom         = 59,
        NewChatMessage              = 60,
        NewPersonalMessage          = 61,
        #endregion

        #region ChallengeMod
        ChallengeRating             = 62,
        ActiveChallenge             = 63,
        DonatedToTrap               = 64,
        #endregion

        #region DiffTimers
        BoostTimerElapsed           = 65,
        #endregion

        #region Ban
        /// <summary>
        /// The highest code in use is 69; adding a member without an explicit value would give it
        /// 70.
        /// </summary>
        UserBannedInChat            = 66,
        #endregion

        #region Client
        /// <summary>
        /// The client region holds 67 to 69, the highest values assigned so far.
        /// </summary>
        TutorialCompleted           = 67,
        CLANWAR_ATTACK              = 68,
        CLANWAR_SMUPDATE            = 69,
        #endregion

    }
}
