/*
 * Records one use of a special move: its id, owner and aim values, a result flag, the skill type
 * and the level.
 */
using System;
using TypeDefs.Utils;

namespace TypeDefs.Character.Specials {
    [Serializable]
    public class UseMove : Serializable<UseMove> {
        public string moveID;
        public int owner;
        public int aim;
        public bool result;
        public SMInfo.SMType type;
        public int level;
    }
}
