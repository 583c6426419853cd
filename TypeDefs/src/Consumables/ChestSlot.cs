/*
 * Tracks one numbered chest slot: which chest sits in it and the UTC window after which it opens,
 * with remainedTime derived from that window.
 */
using System;

using TypeDefs.Utils;

namespace TypeDefs.Consumables
{
	[Serializable]
	public class ChestSlot : Serializable<ChestSlot>
	{
		//Ordinal number
		public int num;
		//Show the indicator
		public bool free;
		//Current chest and it's content
		public ChestInfo.ChestType cType;
		public int remainedTime;
		//Start timestamp
		public DateTime startTime;
		//End - to be on server tiem gettng chest
		public DateTime endTime;

		public ChestSlot(int slotNum, ChestInfo.ChestType type = ChestInfo.ChestType.NONE)
		{
			num = slotNum;
			free = (type == ChestInfo.ChestType.NONE);
			cType = type;
		}

		/// <summary>
		/// Sets -1 while either time is unset. Otherwise stores the whole seconds left until
		/// endTime, measured against UtcNow, truncated toward zero and negative once endTime has
		/// passed.
		/// </summary>
		public void UpdateRemainedTime()
		{
			if (startTime == default(DateTime) || endTime == default(DateTime))
			{
				remainedTime = -1;
			}
			else
			{
				remainedTime = (int)(this.endTime - DateTime.UtcNow).TotalSeconds;
			}
		}

		/// <summary>
		/// Moves both times back by sec, so the remaining time drops by sec and the window length
		/// is unchanged.
		/// </summary>
		public void SpeedUp(int sec)
		{
			startTime = startTime.AddSeconds(-sec);
			endTime = endTime.AddSeconds(-sec);
			UpdateRemainedTime();
		}

		public override string ToString()
		{
			return string.Format("ChestSlot {0} {1}  {2} -> {3} {4} free: {5}", num, cType, startTime, endTime, remainedTime, free);
		}
	}

}
