/*
 * Holds a resource type with a current count and a maximum, where -1 is the maximum when none is
 * given.
 */
using TypeDefs.Resources;
using System;

namespace TypeDefs.Resources
{
	[System.Serializable]
	public class Resource: TypeDefs.Utils.Serializable<Resource>
	{
		public ResType type{get;set;} 
		public int count{get;set;}
		public int maxCount{get;set;}
		
		public Resource()
		{}
		public Resource(ResType type, int count = 0, int maxCount = -1)
		{
			this.type = type;
			this.count = count;
			this.maxCount = maxCount;
		}

		/// <summary>
		/// Copies all three values from res, which must not be null.
		/// </summary>
		public Resource(Resource res)
		{
			this.type = res.type;
			this.count = res.count;
			this.maxCount = res.maxCount;
		}

		/// <summary>
		/// Example: a GEMS resource with count 5 and no maximum prints as "Res [ GEMS 5 / -1]".
		/// </summary>
		public override string ToString()
		{
			return string.Format("Res [ {0} {1} / {2}]", this.type, this.count, this.maxCount);
		}

	}
}
