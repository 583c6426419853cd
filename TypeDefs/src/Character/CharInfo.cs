/*
 * Static description of a character: its purchase cost and required league, skins and skin cost,
 * skill types, talent effects and per-level data.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Combat;
using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    [Serializable]
    public class CharInfo: Serializable<CharInfo>
    {
        public string uid;
        public int reqLeague;
        public Resource cost;
        public List<string> availableSkins;
        public Resource skinCost;
        public List<SMInfo.SMType> sms;
        public List<EVals> talent;
        public List<CharLevelInfo> levels;

        public CharInfo()
        {
        }

        /// <summary>
        /// A character counts as buyable only when it has a cost with a positive count.
        /// </summary>
        public bool AvailableToBuy()
        {
            return cost != null && cost.count > 0;
        }

        /// <summary>
        /// The level is 1-based: with three levels, level 3 returns levels[2].mfs, while level 4
        /// returns a fresh Modifiers instead of failing.
        /// </summary>
        public Modifiers GetMFSForLevel(int level)
        {
            if(levels.Count < level)
                return new Modifiers();
            else
            {
                level -= 1;
                return levels[level].mfs;               
            }
        }
    }
}
