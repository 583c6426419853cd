/*
 * Describes one consumable kind by its uid and the list of effects it applies.
 */
using System;
using System.Collections.Generic;

using TypeDefs.Character;
using TypeDefs.Utils;

namespace TypeDefs.Consumables
{
	[Serializable]
	public class ConsumableData : Serializable<ConsumableData>
	{
		public string uid { get; set; }
		public List<EVals> effects { get; set; }
	}
}
