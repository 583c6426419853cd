/*
 * Tracks a player's match counts, win streak and wins in the current UTC day, all updated from
 * combat results.
 */
using System;
using TypeDefs.Combat;
using TypeDefs.Combat.Logic;
using TypeDefs.Utils;

namespace TypeDefs.General
{
    [System.Serializable]
    public class UserStats : Serializable<UserStats>
    {
        [NonSerialized]
        public long ID;

        public int wins { get; set; }

        public int defeats { get; set; } 

        public int draws { get; set; } 

        public int winStreak { get; set; } 

        public int chestTries { get; set; }

        public int todayWins { get; set; }

        public int missionsChestCounter { get; set; }

        public DateTime lastStatsUpdate { get; set; }

        public UserStats()
        {
            wins = 0;
            defeats = 0;
            draws = 0;
            winStreak = 0;
            // chestTries starts at -1, not 0.
            chestTries = -1;
        }

        public void UpdateTodayWins(CombatResult.Result result)
        {
            DateTime now = DateTime.UtcNow;
            // The default lastStatsUpdate, DateTime.MinValue, is earlier than today, so the first
            // call resets. Likewise, a win at 00:10 after a last update at 23:50 the day before
            // restarts todayWins at 1.
            if (lastStatsUpdate < now.Date)
            {
                todayWins = 0;
            }
            lastStatsUpdate = now;
            if (result == CombatResult.Result.WIN)
            {
                todayWins++;
            }
        }

        public void Update(CombatResult.Result result, ArenaProperties props)
        {
            switch (result)
            {
                case CombatResult.Result.WIN:
                    ++wins;
                    break;
                case CombatResult.Result.DRAW:
                    ++draws;
                    break;
                case CombatResult.Result.LOSE:
                    ++defeats;
                    break;
            }
            // Wins, draws and defeats count in every mode, but the streak moves only in PVP and
            // tutorial fights, where a draw or loss resets it to 0; props must not be null.
            if(props.combatSubType == ArenaProperties.CombatSubType.PVP ||
                props.combatSubType == ArenaProperties.CombatSubType.TUTORIAL)
            {
                if (result == CombatResult.Result.WIN)
                {
                    ++winStreak;
                }
                else
                {
                    winStreak = 0;
                }
            }
        }

        public int GetWinsWithoutEasyAndTutor(int easyBattleAmount, int tutorAmount)
        {
            int res = wins - easyBattleAmount - tutorAmount;
            // Stops at zero: 10 wins minus 3 easy and 2 tutorial gives 5, while 2 wins minus 3
            // easy gives 0.
            return res >= 0 ? res : 0;
        }
    }
}
