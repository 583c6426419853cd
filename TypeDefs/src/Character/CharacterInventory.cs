using System;
using System.Collections.Generic;
using TypeDefs.Craft;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    /// <summary>
    /// What a character carries: three hands of special moves, consumables and equipped gear.
    /// </summary>
    [Serializable]
    public class CharacterInventory : Serializable<CharacterInventory>
    {
        /// <summary>
        /// Hands are only replaced, never added, so all three exist from the start.
        /// </summary>
        public List<List<string>> smHands;
        public List<string> consumables;
        public List<Gear> gears;

        public CharacterInventory()
        {
            smHands = new List<List<string>> { new List<string>(), new List<string>(), new List<string>() };
            consumables = new List<string>();
            gears = new List<Gear>();
        }

        /// <summary>
        /// The boosts of all gears summed by modifier type, e.g. two gears with DMG 5 and DMG 3
        /// give DMG 8.
        /// </summary>
        public Modifiers GetBoostMFS()
        {
            Modifiers result = new Modifiers();
            foreach (Gear gear in gears)
            {
                if (gear.boost == null) continue;
                foreach (Modifier mf in gear.boost)
                {
                    if (result.data.ContainsKey((int)mf.type))
                        result.data[(int)mf.type].amount += mf.amount;
                    else
                        result.data.Add((int)mf.type, new Modifier(mf));
                }
            }
            return result;
        }
    }
}
