/*
 * Pairs a day number with the resource granted on that day.
 */
using System;

using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.DailyBonus
{
	[Serializable]
	public class DailyBonus : Serializable<DailyBonus>
	{
		public int day { get; set; }
		public Resource res { get; set; }

		public DailyBonus(int day, Resource res)
		{
			this.day = day;
			this.res = res;
		}

	}
}
