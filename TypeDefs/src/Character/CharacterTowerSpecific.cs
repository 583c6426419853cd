using System;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    /// <summary>
    /// A character's state in the clan tower: placed in it, donated to it, and fights left.
    /// </summary>
    [Serializable]
    public class CharacterTowerSpecific : Serializable<CharacterTowerSpecific>
    {
        public bool inTower;
        public bool donated;
        public int fightsCount;
    }
}
