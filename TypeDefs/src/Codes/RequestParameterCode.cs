/*
 * Lists one-byte keys for parameters in requests, covering identity, purchase, clan, combat turn
 * and party data.
 */
using System;

namespace TypeDefs.Codes
{
    public enum RequestParameterCode : byte
    {
        /// <summary>
        /// Only ConfigName is fixed, at 0, and the later keys count up from it: UserID is 8,
        /// ClanUID 33 and StickerType 42. Any insertion renumbers every key below it.
        /// </summary>
        ConfigName = 0,
        GameServerID,

        HostName,

        TutorialStepNum,

        String,
        Bool,
        Long,
        Int,

        UserID,
        IMEI,

        FacebookID,

        FBAccessToken,

        GPGS_ID,
        GameCenterID,

        DeleteUserID,
        SpecialUIDs,
        ConsumableUIDs,
        GearsUIDs,

        FriendID,
        FriendIDs,

        UserName,
        CharacterName,
        ResourceType,

        NewsID,
        UserGiftID,
        AdRewardType,

        LongArray,
        /// <summary>
        /// Info
        /// </summary>
        UserInfo,

        StoreName,
        PurchaseInfo,
        Signature,
        TransactionID,

        ClanBaseData,
        ClanUID,

        CharacterID,

        PlayerTurn, 
        SelectOpponent,
        UseMove,
        IntCount,
        
        ShopEntryID,
        ShopEntryType, 

        PartyCapacity,
        StickerType
    }
}
