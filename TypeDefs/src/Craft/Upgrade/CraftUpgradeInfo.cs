/*
 * Holds gear upgrade settings and picks the upgrade cost for a gear rarity.
 */
using System;
using System.Collections.Generic;

using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Craft.Upgrade
{
    [System.Serializable]
    public class CraftUpgradeInfo : Serializable<CraftUpgradeInfo>
    {
        public enum GearUpdateSlotType
        {
            NONE,
            MF_UP,
            MF_LOSS,
            EFFECT_UP,
            EFFECT_LOSS,
            DUR_UP,
            DUR_LOSS
        }

        public List<Resource> upgradeCost { get; set; }

        public List<StringINTPair> chances { get; set; }

        public float mfCoef { get; set; }

        public int durCoef { get; set; }

        public List<GearUpdateSlotType> upgradeScenario { get; set; }

        /// <summary>
        /// Indexes upgradeCost by the rarity's ordinal, from COMMON 0 to LEGENDARY 3, so EPIC reads
        /// entry 2. A missing list or out-of-range index gives 999 GEMS instead. The chosen entry
        /// comes back as a new Resource.
        /// </summary>
        public Resource GetUpgradeCostByRarity(Gear.Rarity rarity)
        {
            int i = (int)rarity;
            if (upgradeCost == null)
                //if the content (asset)is null
                return new Resource (ResType.GEMS, 999, -1);
            if (i < 0 || i >= upgradeCost.Count)
                // if it's out of the bacorse rarity can't be out of the list 0..3
                return new Resource(ResType.GEMS, 999, -1);
            return new Resource(upgradeCost[i]);
        }
    }
}
