/*
 * Lists one-byte keys for parameters in responses, from error and server info through profile,
 * inventory, clan, combat and achievement data.
 */
namespace TypeDefs.Codes
{
    public enum ResponseParameterCode : byte
    {
        /// <summary>
        /// Error is fixed at 0, which is also default(ResponseParameterCode). The rest count up
        /// implicitly, so UserProfile is 17, CombatState 45 and AchievementList 51.
        /// </summary>
        Error = 0,

        ServersInfo,
        ServerUnavailableReason,

        ServerSettings,

        OnlineUserCollection,

        VersionCode,

        GameServerHostName,
        GameClientPort,

        ConfigMD5List,
        ConfigName,
        ConfigObject,

        BoolData,
        StringData,
        IntData,

        Gear,        

        ChestContent,

        StoryInfo,  

        UserProfile,
        UserBoosts,
        UserInventory,
        
        UseMove,

        CharactersCollection,
        Character,
        Friends,

        ResourceList,
        ConsumList,
        GearsList,
        UserSM,

        Reward,

        LeagueTop,
        FriendsTop,

        ModifierList,


        GiftRes,
        GiftConsum,

        DailyBonus,
        NewsList,
        SaleList,
        UserGifts,
        UserAd,

        MigrateInfo,

        ClanData,

        MatchInfo, 

        ArenProperties,

        CombatCharacterID,        
        CombatCharacter,

        CombatState,

        PartyInfo,

        UserID,
        UserInfo,
        Info,
        Messages,

        AchievementList
    }
}
