/*
 * Tracks a daily bonus streak, with currentDay counted from 1 as an index into bonuses.
 */
using TypeDefs.Utils;

using System;
using System.Collections.Generic;

namespace TypeDefs.DailyBonus
{
	[System.Serializable]
	public class DailyBonusList : Serializable<DailyBonusList>
	{
		public int currentDay { get; set; }
		public bool isConsumed { get; set; }
		public List<DailyBonus> bonuses { get; set; }
		public DateTime lastClaim {get;set;}

		public DailyBonusList()
		{
			currentDay = 1;
			isConsumed = false;
			bonuses = new List<DailyBonus>();
			lastClaim = default(DateTime);
		}

		public DailyBonusList(int currentDay, bool isConsumed, List<DailyBonus> bonuses, DateTime lastClaim)
		{
			this.currentDay = currentDay;
			this.isConsumed = isConsumed;
			this.bonuses = bonuses;
			this.lastClaim = lastClaim;
		}

		/// <summary>
		/// Falls back to a day 1 bonus of 1 GEMS when currentDay is outside the list.
		/// </summary>
		public DailyBonus GetCurrent()
		{
			int index = currentDay - 1;
			if (bonuses == null || index < 0 || index >= bonuses.Count)
				return new DailyBonus(1, new Resources.Resource(Resources.ResType.GEMS, 1, -1));
			return bonuses[index];
		}

		/// <summary>
		/// Advances exactly one day, however large the gap, once the bonus is consumed and the last
		/// claim is before today's UTC midnight, then wraps. Example: with 7 bonuses and day 7
		/// claimed yesterday, the day becomes 8, exceeds 7, and resets to 1 with
		/// bonusesFromSettings.
		/// </summary>
		public void Update(List<DailyBonus> bonusesFromSettings)
		{
			//AFK LOGIC
			if (isConsumed && lastClaim < DateTime.UtcNow.Date)
			{
				isConsumed = false;
				currentDay++;
			}
			
			//END BONUSES LOGIC
			if (currentDay > bonuses.Count)
			{
				currentDay = 1;
				bonuses = bonusesFromSettings;
			}
		}
	}
}
