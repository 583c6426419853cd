using System;
using TypeDefs.Utils;

namespace TypeDefs.Combat
{
    /// <summary>
    /// One attack: the fighter who ends the turn and the fighter it aims at, by in-combat id.
    /// </summary>
    [Serializable]
    public class PlayerTurn : Serializable<PlayerTurn>
    {
        public int playerID;
        public int aimID;
    }
}
