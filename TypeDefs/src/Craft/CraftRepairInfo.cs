/*
 * Repair settings: a list of resource costs, a durability loss flag and chance, and a tries
 * amount.
 */
using System.Collections.Generic;

using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Craft
{
	[System.Serializable]
	public class CraftRepairInfo : Serializable<CraftRepairInfo>
	{
		public List<Resource> repairCost { get; set; }
		public bool distibDurLoss { get; set; }
		public int durabilityLostChance { get; set; }
		public int successTriesAmount { get; set; }
	}
}
