/*
 * Serializable combat tuning values plus a list of per-league reward settings. Both lookup methods
 * scan entries in list order: one finds an exact league match, and the other falls back to a
 * different league when no exact match exists.
 */
using TypeDefs.Resources;
using TypeDefs.General;
using TypeDefs.Utils;
using System.Collections.Generic;

namespace TypeDefs.Combat
{
    [System.Serializable]
    public class CombatSettingsInfo : Serializable<CombatSettingsInfo>
    {
        public int pvpSearchTimeoutSec { get; set; }
        public int powerCoefDispersion { get; set; }
        public int turnReward { get; set; }
        public int maxMana { get; set; }
        public int turnTimeOutSec { get; set; }
        public float timeoutWarning { get; set; }
        //streak
        public float streakCoef { get; set; }
        public int maxStreak { get; set; }
        public int goldWinsLimit { get; set; }
        public float groupBattleRewardBonusCoef { get; set; }
        public int groupPartySize { get; set; }
        public float k_1 { get; set; }
        public float k_2 { get; set; }
        public int doomsdayTurns { get; set; }

        public List<CombatSettingsOfLeague> entries { get; set; }


        /// <summary>
        /// Returns the first entry with an equal leagueUID, or null when none matches or the list
        /// is empty.
        /// </summary>
        public CombatSettingsOfLeague GetSettingsByLeague(int leagueUID)
        {
            foreach (CombatSettingsOfLeague entry in entries)
            {
                if (entry.leagueUID == leagueUID)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an exact match as soon as it is found. Otherwise keeps the last entry in list
        /// order whose leagueUID is below the target, or the first entry if none is below: with
        /// entries 5, 1, 3, target 4 returns 3 and target 0 returns 5. An empty list gives null.
        /// </summary>
        public CombatSettingsOfLeague GetNearestLeagueSettings(int leagueUID)
        {

            CombatSettingsOfLeague nearest = null;
            

            foreach (CombatSettingsOfLeague entry in entries)
            {
                if (entry.leagueUID == leagueUID)
                {
                    return entry;
                }

                if (nearest == null || entry.leagueUID < leagueUID)
                {
                    nearest = entry;
                }

            }

            return nearest;

        }


    }

    [System.Serializable]
    public class CombatSettingsOfLeague : Serializable<CombatSettingsInfo>
    {
        public int leagueUID { get; set; }
        //win reward
		public Reward win { get; set; }
        //draw reward
		public Reward draw { get; set; }
		//lose reward
		public Reward lose { get; set; }


    }
}
