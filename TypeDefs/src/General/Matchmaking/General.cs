/*
 * Holds serializable matchmaking records: a party with its combat type, subtype, intended size and
 * members, each member's player and match data with a status and master flag, and a match with its
 * own id and teams. Constructors set the starting state: a party begins CREATED with no players, a
 * member begins NONE and not master, and a match starts with empty teams.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Combat;
using TypeDefs.Utils;

namespace TypeDefs.General.Matchmaking
{
    /// <summary>
    /// Party waiting for or in a match; size is the intended capacity and is not enforced here.
    /// </summary>
    [Serializable]
    public class PartyInfo : Serializable<PartyInfo>
    {
        public enum Status
        {
            CREATED,
            SEARCH,
            BATTLE,
        };

        public ArenaProperties.CombatType cType;
        public ArenaProperties.CombatSubType cSubType;
        public int size;
        public Status status;
        public List<PartyPlayerInfo> players;

        public PartyInfo(ArenaProperties.CombatType cType, ArenaProperties.CombatSubType cSubType, int size)
        {
            this.cType = cType;
            this.cSubType = cSubType;
            this.size = size;
            // The constructor only ever sets CREATED; nothing here moves a party to SEARCH or
            // BATTLE.
            this.status = Status.CREATED;
            this.players = new List<PartyPlayerInfo>();
        }

    }

    [Serializable]
    public class PartyPlayerInfo : Serializable<PartyPlayerInfo>
    {
        public enum Status
        {
            NONE,
            INVITED,
            IN_PARTY,
            READY,
            SELECTED
        };
        public PlayerInfo pInfo;
        /// <summary>
        /// Initialized at declaration, so mInfo is non-null after either constructor unless
        /// reassigned.
        /// </summary>
        public PlayerMatchInfo mInfo = new PlayerMatchInfo();
        public Status status = Status.NONE;
        public bool isMaster = false;

        /// <summary>
        /// Leaves pInfo null; status and isMaster come from the field initializers.
        /// </summary>
        public PartyPlayerInfo() { }

        public PartyPlayerInfo(PlayerInfo pInfo) 
        {
            this.pInfo = pInfo;
        }
    }

    [Serializable]
    public class MatchInfo : Serializable<MatchInfo>
    {
        public Guid guid;
        /// <summary>
        /// Teams are numbered from 1 to teamsCount, not from 0.
        /// </summary>
        public Dictionary<int, List<PartyPlayerInfo>> teams;
        public ArenaProperties.CombatType combatType;
        public ArenaProperties.CombatSubType combatSubType;

        public MatchInfo(ArenaProperties.CombatType combatType, ArenaProperties.CombatSubType combatSubType, int teamsCount)
        {
            this.combatType = combatType;
            this.combatSubType = combatSubType;
            // A new Guid per instance, so two matches built with identical arguments still differ.
            this.guid = Guid.NewGuid();
            this.teams = new Dictionary<int, List<PartyPlayerInfo>>();
            // A teamsCount of zero or less creates no teams.
            for (int tIdx = 1; tIdx <= teamsCount; ++tIdx)
            {
                // For example, teamsCount 2 yields keys 1 and 2, each with an empty list.
                teams.Add(tIdx, new List<PartyPlayerInfo>());
            }
        }
    }
}
