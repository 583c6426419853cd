using System;
using System.Collections.Generic;
using TypeDefs.Utils;

namespace TypeDefs.Combat.Logic
{
    /// <summary>
    /// An offender's choice of opponent: who chooses, from which fighters, and whom they chose,
    /// by in-combat id.
    /// </summary>
    [Serializable]
    public class SelectOpponentInfo : Serializable<SelectOpponentInfo>
    {
        public int offenderID;
        public List<int> possibleOpponents;
        public int selectResult;
    }
}
