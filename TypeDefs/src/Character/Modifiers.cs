/*
 * Modifiers keeps one Modifier per type, keyed by the type's integer value. A set can be built
 * empty, as a deep copy of another set, or from a list.
 */
using System.Collections.Generic;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    [System.Serializable]
    public class Modifiers : Serializable<Modifiers>
    {
        /// <summary>
        /// This initializer runs before every constructor, so data is never null inside them, and
        /// every new set, copies included, starts with a DMG entry of 0.
        /// </summary>
        public Dictionary<int, Modifier> data = new Dictionary<int, Modifier>()
        {
            { 0, new Modifier(Modifier.ModifierType.DMG, 0) }
        };

        public Modifiers()
        {
            if (data == null)
                data = new Dictionary<int, Modifier>();
        }

        public Modifiers(Modifiers other)
        {
            if (data == null)
                data = new Dictionary<int, Modifier>();
            if (other.data != null)
            {
                foreach (KeyValuePair<int, Modifier> pair in other.data)
                {
                    // Each entry is copied, so the new set shares no Modifier objects with the
                    // source.
                    if (data.ContainsKey(pair.Key))
                        data[pair.Key] = new Modifier(pair.Value);
                    else
                        data.Add(pair.Key, new Modifier(pair.Value));
                }
            }
        }

        public Modifiers(List<Modifier> mfList)
        {
            if (data == null)
                data = new Dictionary<int, Modifier>();
            InitUsingMFList(mfList);
        }

        public Modifier GetMF(Modifier.ModifierType type)
        {
            // A missing type returns a new zero-amount modifier that is not stored, so changing it
            // does not affect the set.
            if (data.ContainsKey((int)type))
                return data[(int)type];
            return new Modifier(type, 0);
        }

        private void InitUsingMFList(List<Modifier> mfList)
        {
            for (int i = 0; i < mfList.Count; i++)
            {
                Modifier mf = mfList[i];
                // For existing keys only the amount is overwritten, but new keys store the list's
                // own object. From [DMG 5, HP 100], the result holds the initial DMG entry with
                // amount 5 and the very HP object from the list.
                if (data.ContainsKey((int)mf.type))
                    data[(int)mf.type].amount = mf.amount;
                else
                    data.Add((int)mf.type, mf);
            }
        }
    }
}
