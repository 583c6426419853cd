/*
 * SMBase is a snapshot of a skill at one level, taken from an SMInfo: its uid, mana cost, type and
 * the matching level entry.
 */
using System;
using System.Linq;
using TypeDefs.Combat;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    [Serializable]
    public class SMBase : Serializable<SMBase>
    {
        public string uid;
        public int manaCost;
        public SMInfo.SMType type;
        public SMLevel lvl;


        public SMBase(SMInfo info, int level)
        {
            uid = info.uid;
            manaCost = info.manaCost;
            type = info.type;
            // The level is clamped to the range 1 through the number of levels and then used as a
            // 1-based index: with three levels, 0 gives levels[0] and 7 gives levels[2].
            if (level <= 0)
                level = 1;
            if (level > info.levels.Count)
                level = info.levels.Count;
            lvl = info.levels[level - 1];
        }

        public bool CanUse(CombatCharacter cc)
        {
            // Whether the skill can be used depends only on the combat character's HasMana check
            // for manaCost.
            return cc.HasMana(manaCost);
        }

        public override string ToString()
        {
            return string.Format("SM: {0}", uid);
        }
    }
}
