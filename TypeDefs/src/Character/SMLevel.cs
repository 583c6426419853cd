using System;
using System.Collections.Generic;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    /// <summary>
    /// One level of a special move with the effects it applies.
    /// </summary>
    [Serializable]
    public class SMLevel : Serializable<SMLevel>
    {
        public int lvl { get; set; }
        /// <summary>
        /// Cards of this move needed to reach the next level.
        /// </summary>
        public int nextLevel { get; set; }
        public List<EVals> eVals { get; set; }
    }
}
