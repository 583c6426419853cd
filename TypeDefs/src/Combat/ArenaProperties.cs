using System;
using System.Collections.Generic;
using TypeDefs.Utils;

namespace TypeDefs.Combat
{
    /// <summary>
    /// What kind of battle is fought and where: mode, sub mode, player count, scene and arena
    /// rules.
    /// </summary>
    [Serializable]
    public class ArenaProperties : Serializable<ArenaProperties>
    {
        /// <summary>
        /// The names after C1st are the other spellings the client uses for the same modes.
        /// </summary>
        public enum CombatType
        {
            NONE,
            DUEL,
            GROUP,
            PVP,
            BRAWL_V2,
            TEST_YOUR_LUCK,
            LEAGUE,
            WORLD,
            CChallenge,
            C1st,
            single = DUEL,
            Arena = DUEL,
            group = GROUP,
            pvp = PVP,
            brawl = BRAWL_V2,
            Brawl = BRAWL_V2,
            TEST_LUCK = TEST_YOUR_LUCK,
        }

        /// <summary>
        /// The names after riftArena are the other spellings the client uses for the same modes.
        /// </summary>
        public enum CombatSubType
        {
            NONE,
            SOLO,
            FRIENDLY,
            FRIEND_CHALLENGE,
            FULL_RANDOM,
            SQUAD,
            GROUP,
            BRAWL,
            PVP,
            TUTORIAL,
            NORMAL,
            TEAM_RATED,
            SINGLE_RATING,
            TRAINING_TRY_YOUR_LUCK,
            MY_CLAN_BOSS,
            rankedArena,
            riftArena,
            randomArena = FULL_RANDOM,
            ArenaBrawl = BRAWL,
        }

        public CombatType combatType;
        public CombatSubType combatSubType;
        public int maxPlayers;
        /// <summary>
        /// Name of the scene the battle is shown in.
        /// </summary>
        public string environment;
        public List<ArenaConditionsInfo> conditions;
    }
}
