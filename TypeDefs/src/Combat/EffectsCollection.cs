/*
 * Lookup table from string ids to EInfo definitions.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Utils;

namespace TypeDefs.Combat
{
    [System.Serializable]
	public class EffectsCollection : Serializable<EffectsCollection>
	{
		public Dictionary<string, EInfo> collection;

		public EffectsCollection()
		{
			collection = new Dictionary<string, EInfo>();
		}

		/// <summary>
		/// Null, empty or unknown ids give null.
		/// </summary>
		public EInfo Get(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}
			else if (collection.ContainsKey(id))
			{
				return collection[id];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Keeps the first value for a key; later adds with the same key return false and change
		/// nothing.
		/// </summary>
		public bool Add(string key, EInfo value)
		{
			if (!collection.ContainsKey(key))
			{
				collection.Add(key, value);
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
