using System;
using TypeDefs.Utils;

namespace TypeDefs.Combat
{
    /// <summary>
    /// How one side of an attack came out.
    /// </summary>
    [Serializable]
    public class PlayerTurnResult : Serializable<PlayerTurnResult>
    {
        /// <summary>
        /// fight marks a burst attack; DOGE is the client's other spelling of DODGE.
        /// </summary>
        public enum ResultType
        {
            WIN,
            HIT,
            MISS,
            CRIT,
            DODGE,
            DEFENDED,
            fight,
            DOGE = DODGE,
        }

        public ResultType resultType;
    }
}
