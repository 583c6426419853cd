/*
 * Looks up consumable definitions by string key and lists the uids that belong to a given league.
 */
using System;
using System.Collections.Generic;

using TypeDefs.Utils;

namespace TypeDefs.Consumables
{
	[Serializable]
	public class ConsumablesCollection : Serializable<ConsumablesCollection>
	{
		public Dictionary<string, ConsumableInfo> collection;

		public ConsumablesCollection()
		{
			this.collection = new Dictionary<string, ConsumableInfo>();
		}

		/// <summary>
		/// Returns null for a null or empty id or an unknown key.
		/// </summary>
		public ConsumableInfo Get(string id)
		{
			if (collection != null && !string.IsNullOrEmpty(id))
			{
				if (collection.ContainsKey(id))
				{
					return collection[id];
				}
			}
			return null;
		}

		/// <summary>
		/// The first value stored for a key stays; a repeated key returns false and changes
		/// nothing.
		/// </summary>
		public bool Add(string key, ConsumableInfo value)
		{
			if (!this.collection.ContainsKey(key))
			{
				this.collection.Add(key, value);
				return true;
			}
			else
			{
				return false;
			}
		}

		public bool Contains(string uid)
		{
			return this.collection.ContainsKey(uid);
		}

		/// <summary>
		/// Collects data.uid of each definition whose league equals leagueID, in dictionary
		/// enumeration order, skipping null entries and null data. An empty list means none
		/// matched.
		/// </summary>
		public List<string> GetConsForLeague(int leagueID)
		{
			List<string> cons = new List<string>();
			if (collection == null)
			{
				return cons;
			}
			foreach (ConsumableInfo info in collection.Values)
			{
				if (info != null)
				{
					if (info.data != null)
					{
						if (info.league == leagueID)
						{
							cons.Add(info.data.uid);
						}
					}
				}
			}
			return cons;
		}
	}
}
