using System;
using System.Collections.Generic;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    /// <summary>
    /// Values of one effect: its uid, whether it helps or harms, its order among effects, its icon
    /// and its numbers.
    /// </summary>
    [Serializable]
    public class EValsBase : Serializable<EValsBase>
    {
        public enum Impact
        {
            NEGATIVE,
            POSITIVE,
            Negative = NEGATIVE,
        }

        /// <summary>
        /// The side an arena condition's effects go to; no caller names a value yet.
        /// </summary>
        public enum AimType
        {
        }

        public string eUID { get; set; }
        public Impact impact { get; set; }
        public int priority { get; set; }
        public string spriteName { get; set; }
        public bool irremovable { get; set; }
        public List<int> vals { get; set; }
    }
}
