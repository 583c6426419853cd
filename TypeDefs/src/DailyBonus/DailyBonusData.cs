/*
 * Daily bonus configuration: firstBonuses give one resource per day, while days give a list of
 * resources per day.
 */
using TypeDefs.Resources;
using TypeDefs.Utils;

using System.Collections.Generic;

namespace TypeDefs.DailyBonus
{
	[System.Serializable]
	public class DailyBonusData : Serializable<DailyBonusData>
	{
		public List<FirstDailyBonusInfo> firstBonuses {get;set;}
		public List<DailyBonusInfo> days {get;set;}
	}

	[System.Serializable]
	public class DailyBonusInfo : Serializable<DailyBonusInfo>
	{
		public int day { get; set; }
		public List<Resource> resources {get;set;}
	}

	[System.Serializable]
	public class FirstDailyBonusInfo : Serializable<FirstDailyBonusInfo>
	{
		public int day {get;set;}
		public Resource resource {get;set;}
	}
}
