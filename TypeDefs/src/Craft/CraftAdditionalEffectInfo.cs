/*
 * Holds a cost and a list of extra crafting effects. GetEffect returns a new pair built from the
 * first effect whose first field equals the given name, or null if none does.
 */
using System.Collections.Generic;

using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Craft
{
    [System.Serializable]
    public class CraftAdditionalEffectInfo : Serializable<CraftAdditionalEffectInfo>
    {
        public Resource cost { get; set; }
        public List<StringStringIntPair> effects { get; set; }

        public StringStringIntPair GetEffect(string effect)
        {
            foreach (StringStringIntPair eff in effects)
            {
                if (eff.first == effect)
                    return new StringStringIntPair(eff);
            }
            return null;
        }
    }
}
