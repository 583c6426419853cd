/*
 * Holds a talent's base effect values and an optional list of further effects. Each constructor
 * sets only eValsBase, either directly or from a SpawnEffectInfo's values, and leaves moreEffects
 * null.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Combat;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    [System.Serializable]
    public class EVals : Serializable<EVals>
    {
        public EValsBase eValsBase { get; set; }
        public List<EValsBase> moreEffects { get; set; }

        public EVals() { }

        public EVals(SpawnEffectInfo sei)
        {
            this.eValsBase = sei.values;
        }

        public EVals(EValsBase mev)
        {
            this.eValsBase = mev;
        }
    }
}
