/*
 * Lists one-byte keys for parameters carried inside events, from plain values such as Integer
 * through clan, combat, party and chat payloads.
 */
using System;

namespace TypeDefs.Codes
{
    /// <summary>
    /// No member sets a value, so each key takes its position counted from 0: Integer is 0, ClanUID
    /// is 15 and ClansTop is 51. Inserting a line shifts every key after it.
    /// </summary>
    public enum EventParameterCode : byte
    {
        Integer,
        String,
        Bool,
        Long,

        CharacterObj,

        LeagueUID,

        Resource,
        ResourceList,
        Reward,

        UserProfile,
        UserInventory,
        UserCollection,

        ChestSlot,
        ChestContent,

        Task,

        ClanUID,
        ClanChat,
        ClanMessage,
        ClanData,
        ClanMember,
        ClanEventProgress,
        ClanTowerData,
        ClanUsers,
        ClanWarData,
        ClanDataCollection,

        ArenaProperties,
        EffectObj,
        EffectAffect,
        TurnResult,

        CombatCharID,
        UseMove,

        SelectOpponentInfo,  
        CombatCharObject,

        SMBaseObj,
        GearObj,
        StickerType,

        CombatState,
        CombatResult,

        Name,

        PartyInfo,
        MatchInfo,

        Friend,

        CpuUsage,

        UserID,

        UpdatedSettings,

        HostName,

        LongArray,

        Msg,

        Ratings,

        Info,

        Trap,

        ClansTop
 }
}
