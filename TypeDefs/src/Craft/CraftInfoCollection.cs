/*
 * Maps league ids to crafting settings and holds shared repair and upgrade settings and league
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TypeDefs.Craft.Upgrade;
using TypeDefs.Utils;

namespace TypeDefs.Craft
{
	[Serializable]
	public class CraftInfoCollection : Serializable<CraftInfoCollection>
	{
		public Dictionary<int, CraftInfo> collection;

		public CraftRepairInfo repairInfo;
		public CraftUpgradeInfo upgradeInfo;

		public int buffMfLeague;
		public int addEffectLeague;
		public int upgradeLeague;

		public CraftInfoCollection()
		{
			this.collection = new Dictionary<int, CraftInfo>();
		}

		/// <summary>
		/// An unknown league falls back to the first entry in dictionary enumeration order.
		/// </summary>
		public CraftInfo Get(int leagueUID)
		{
			if (collection.ContainsKey(leagueUID))
			{
				return collection[leagueUID];
			}
			else
			{
				return collection.First().Value;
			}
		}
	}
}
