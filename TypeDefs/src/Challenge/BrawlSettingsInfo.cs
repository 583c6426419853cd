/*
 * Holds the settings for a brawl challenge: search time, size, character and skill levels, gem
 * cost and battle rewards.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Resources;
using TypeDefs.Utils;
using TypeDefs.General;

namespace TypeDefs.Challenge
{
    [System.Serializable]
    public class BrawlSettingsInfo : Serializable<BrawlSettingsInfo>
    {
        public int brawlSearchTime { get; set; }
        public int brawlSize { get; set; }
        public int charLvl { get; set; }
        public int commonSMLvl { get; set; }
        public int classSMLvl { get; set; }
        public int epicSMLvl { get; set; }
        public int gemsCost { get; set; }
        public List<Reward> battleRewardList {get; set;}

        /// <summary>
        /// Builds fallback settings with fixed values and an empty reward list; brawlSearchTime is
        /// not set, so it stays 0.
        /// </summary>
        public static BrawlSettingsInfo GetDefaultBrawlSettingsInfo() 
		{
			return new BrawlSettingsInfo {
				brawlSize = 6, 
				charLvl = 5, 
				commonSMLvl = 7,
				classSMLvl = 5,
				epicSMLvl = 2,
				gemsCost = 1,
				battleRewardList = new List<Reward>(),
			};
			
		}
			
	}
}
