/*
 * Keeps a list of owned consumables, each pairing a ConsumableData with an amount and an id.
 */
using System;
using System.Collections.Generic;

using TypeDefs.Utils;

namespace TypeDefs.Consumables
{
	[Serializable]
	public class ConsumableList : Serializable<ConsumableList>
	{
		public List<Consumable> items = new List<Consumable>();
	}

	[Serializable]
	public class Consumable : Serializable<Consumable>
	{
		public long id;
		public ConsumableData data;
		public int amount;

		public Consumable() {  }

		public Consumable(ConsumableData cData, int count=1)
		{
			this.data = cData;
			this.amount = count; 
		}

		/// <summary>
		/// Reads data.uid, so data must be set before formatting.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Consumable: {0} {1}", this.data.uid, this.amount);
		}
	}
}
