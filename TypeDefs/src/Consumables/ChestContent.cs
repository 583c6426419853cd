/*
 * Holds the rolled result of opening a chest: the chest type, a Reward with what was won, and the
 * skin chance taken from the chest definition.
 */
using System;

using TypeDefs.General;
using TypeDefs.Utils;

namespace TypeDefs.Consumables
{
	[Serializable]
	public class ChestContent : Serializable<ChestContent>
	{
		public ChestInfo.ChestType type { get; set; }
		public Reward reward { get; set; }
		public int skinChance { get; set; }

		public ChestContent()
		{
			reward = new Reward();
		}

		/// <summary>
		/// Raises by one the weight of each consumable entry whose uid matches. A uid not already
		/// in the reward is not added, and a null reward or null list changes nothing.
		/// </summary>
		public void AddConsum(string consUID)
		{
			if (reward == null)
			{
				return;
			}

			if (reward.consums != null)
			{
				for (int i = 0; i < reward.consums.Count; i++)
				{
					if (reward.consums[i].uid.Equals(consUID))
					{
						reward.consums[i].weight += 1;
					}
				}

			}
		}
	}
}
