/*
 * Gathers the crafting machine configuration: modifier counts, league numbers, gear naming,
 * per-league craft settings, repair and upgrade settings, and craft presets.
 */
using System.Collections.Generic;

using TypeDefs.Craft.Upgrade;
using TypeDefs.Utils;

namespace TypeDefs.Craft
{
	[System.Serializable]
	public class CraftMachineInfo : Serializable<CraftMachineInfo>
	{
		public int numBaseMFs { get; set; }
		public int numBuffMFs { get; set; }
		public int buffMfLeague { get; set; }
		public int addEffectLeague { get; set; }
		public int upgradeLeague { get; set; }

		public List<GearSpriteNameInfo> namesInfo { get; set; }

		public List<CraftInfo> craftInfo { get; set; }

		public CraftRepairInfo repairInfo {get;set;}

		public CraftUpgradeInfo upgradeInfo { get; set; }

		public List<CraftPreset> craftScenario { get; set; }
	}
}
