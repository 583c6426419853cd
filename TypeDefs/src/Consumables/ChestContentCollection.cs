/*
 * Wraps a list of unboxed chest contents for serialization; the list constructor keeps the given
 * list itself rather than a copy.
 */
using System;
using System.Collections.Generic;

using TypeDefs.Utils;

namespace TypeDefs.Consumables
{
	[Serializable]
	public class ChestContentCollection : Serializable<ChestContentCollection>
	{
		public List<ChestContent> collection = new List<ChestContent>();

		public ChestContentCollection() { }

		public ChestContentCollection(List<ChestContent> items)
		{
			this.collection = items;
		}
	}
}
