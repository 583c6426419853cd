using System;
using TypeDefs.Utils;

namespace TypeDefs.Combat.Effects
{
    /// <summary>
    /// An effect's change of a fighter's HP, told to the clients.
    /// </summary>
    [Serializable]
    public class EffectAffect : Serializable<EffectAffect>
    {
        /// <summary>
        /// In-combat id of the fighter hit.
        /// </summary>
        public int aim;
        public int deltaHP;
    }
}
