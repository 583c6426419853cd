/*
 * SMInfo defines a skill: its uid, a disable flag, its SMType, the league it belongs to, its mana
 * cost and its per-level data. It also reports whether it fits a list of allowed types.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using TypeDefs.Character;
using TypeDefs.Combat;
using TypeDefs.General;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    [System.Serializable]
    public class SMInfo : Serializable<SMInfo>
    {
        [System.Serializable]
        public enum SMType
        {
            /// <summary>
            /// Only the first three members have explicit values; TANK and later take 3, 4 and so
            /// on in declaration order, so inserting a member shifts every later value.
            /// </summary>
            NONE = 0,
            COMMON = 1,
            CRIT = 2,
            TANK,
            DODGE,
            EPIC,
            EPIC_CRIT,
            EPIC_DODGE,
            EPIC_TANK,
            LEGENDARY,
            ACTIVE,
            ATTACK,
            BATTLE_CRY,
            BRAWL_EPIC,
            BRAWL_NORMAL,
            BUFF,
            CLASS,
            CLASS_1,
            CLASS_2,
            CLASS_3,
            CLASS_4,
            COMBO,
            DEFENSE,
            DMG,
            DRAIN_HP,
            INTENAL,
            MANA,
            OUTTERNAL,
            RAGE,
            SHOT,
            ULT
        }

        public string uid { get; set; }
        public bool disable { get; set; }
        public SMType type { get; set; }
        public int league { get; set; }
        public int manaCost { get; set; }
        public List<SMLevel> levels { get; set; }

        public bool Available(List<SMType> sms)
        {
            // A skill with no level data, or a null or empty type list, is never available;
            // otherwise it is available when its type is in the list.
            if (levels == null || levels.Count == 0)
                return false;
            if (sms == null || sms.Count == 0)
                return false;
            return sms.Contains(type);
        }

        public override string ToString()
        {
            return string.Format("SMInfo: {0} ", uid);
        }
    }
}
