using System;
using TypeDefs.General;
using TypeDefs.Utils;

namespace TypeDefs.Combat
{
    /// <summary>
    /// End of a battle for one player: the outcome, the winning team, the rewards and the win
    /// streak.
    /// </summary>
    [Serializable]
    public class CombatResult : Serializable<CombatResult>
    {
        /// <summary>
        /// The lower-case names are the client's other spellings of the same results.
        /// </summary>
        public enum Result
        {
            WIN,
            LOSE,
            DRAW,
            FATAL_ERROR,
            win = WIN,
            lose = LOSE,
            draw = DRAW,
        }

        public Result result;
        public int winTeamID;
        public Reward reward;
        public Reward bonusReward;
        public int winStreak;
    }
}
