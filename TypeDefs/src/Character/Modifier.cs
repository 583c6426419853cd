/*
 * A Modifier is a single stat adjustment, a ModifierType paired with an integer amount, with a
 * copy constructor that makes independent duplicates.
 */
using System.Xml.Serialization;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    [System.Serializable]
    public class Modifier : Serializable<Modifier>
    {
        [System.Serializable]
        public enum ModifierType
        {
            DMG,
            DODGE,
            CRIT,
            HP,
            A_DODGE,
            A_CRIT,
            MF_CRIT,
            NONE,
            ADD_BUFF_ID,
            CRIT_MULTIPLIER,
            ENERGY_PER_MATCH,
            RATING_BOOST
        }

        public ModifierType type { get; set; }
        public int amount { get; set; }

        public Modifier()
        {
        }

        public Modifier(ModifierType type, int amount = 0)
        {
            this.type = type;
            this.amount = amount;
        }

        public Modifier(Modifier other)
        {
            this.type = other.type;
            this.amount = other.amount;
        }

        public override string ToString()
        {
            return string.Format("MF: [{0}, {1}]", type, amount);
        }
    }
}
