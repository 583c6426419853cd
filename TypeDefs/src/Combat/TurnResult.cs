using System;
using TypeDefs.Utils;

namespace TypeDefs.Combat
{
    /// <summary>
    /// Outcome of one attack: the turn that was played and how each side came out.
    /// </summary>
    [Serializable]
    public class TurnResult : Serializable<TurnResult>
    {
        [Serializable]
        public class TurnData
        {
            public PlayerTurnResult offenderResult;
            public PlayerTurnResult defenderResult;
            /// <summary>
            /// The result shown for the attack as a whole.
            /// </summary>
            public PlayerTurnResult.ResultType finalResult;
        }

        public PlayerTurn offense;
        public TurnData data;
        /// <summary>
        /// Set when this attack may end the battle, so it can be played in slow motion.
        /// </summary>
        public bool couldBeLastTurn;
    }
}
