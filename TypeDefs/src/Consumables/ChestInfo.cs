/*
 * Defines a chest and turns it into a random reward. Unbox rolls each resource count and asks the
 * RandomContainers for weighted picks. It packs the results, plus copied characters, into a new
 * ChestContent. A RandomContainer first draws how many distinct uids to take and picks them one at
 * a time by weight, without replacement. It then splits a randomly drawn total count across the
 * picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Consumables
{
	[Serializable]
	public class ChestInfo : Serializable<ChestInfo>
	{
		public enum ChestType : int
		{
			NONE,
			A,
			B,
			C,
			D,
			E,
			X,
			Y,
			Z,
			ANY,
			FREE,
			COMMON,
			EPIC,
			LEGENDARY,
			LEG_NORMAL,
			LEG_SUPER,
			GEAR_D,
			GEAR_E,
			LOOKALIKE_QUEST,
			Special_1,
			Special_2,
			CHEST_0

		}

		public ChestType type { get; set; }
		public RandomContainer consums { get; set; }
		public List<RandomContainer> sms { get; set; }
		public List<Resource> ress { get; set; }
		public List<string> gears { get; set; }
		public List<string> characters { get; set; }
		public int skinChance { get; set; }

		/// <summary>
		/// Each call rolls afresh, so two unboxes of one chest can differ. sms and consums stay
		/// null when no containers are set; resources are always a list, possibly empty.
		/// </summary>
		public ChestContent Unbox()
		{
			ChestContent content = new ChestContent();
			content.type = type;
			List<Resource> ress = GetRandomRess();
			List<StringINTPair> sms = GetSMSReward();
			List<StringINTPair> cons = GetConsReward();

			content.reward.ress = ress;
			content.reward.sms = sms;
			content.reward.consums = cons;

			// Characters are copied into a new list only when present; otherwise reward.characters
			// keeps what the Reward constructor gave it.
			if (characters != null && characters.Count > 0)
			{
				content.reward.characters = new List<string>();
				foreach (string chars in characters)
				{
					content.reward.characters.Add(chars);
				}
			}

			content.skinChance = skinChance;
			return content;
		}

		private List<Resource> GetRandomRess()
		{
			List<Resource> res = new List<Resource>();
			if (ress != null && ress.Count > 0)
			{
				for (int i = 0; i < ress.Count; i++)
				{
					Resource r = ress[i];
					// The count is drawn between the template's count and maxCount; a roll of zero
					// or less drops that resource from the reward.
					int count = Utils.Utils.GetRandomBetween(r.count, r.maxCount);
					if (count > 0)
					{
						Resource nr = new Resource(r.type, count, -1);
						res.Add(nr);
					}
				}
			}

			return res;
		}

		private List<StringINTPair> GetSMSReward()
		{
			List<StringINTPair> sms = null;
			if (this.sms != null && this.sms.Count > 0)
			{
				sms = new List<StringINTPair>();
				for (int i = 0; i < this.sms.Count; i++)
				{
					RandomContainer rc = this.sms[i];
					if (rc != null)
					{
						List<StringINTPair> content = rc.GetContent();
						if (content != null && content.Count > 0)
						{
							sms.AddRange(content);
						}
					}
				}
			}

			return sms;
		}

		private List<StringINTPair> GetConsReward()
		{
			List<StringINTPair> cons = null;
			if (consums != null)
			{
				cons = consums.GetContent();
			}
			return cons;
		}
	}

	[Serializable]
	public class RandomContainer
	{
		/// <summary>
		/// One generator shared by all containers for the weighted picks.
		/// </summary>
		private static Random _rnd = new Random();

		/// <summary>
		/// min and max bound how many distinct uids are picked; totalMin and totalMax bound the
		/// combined weight spread over them.
		/// </summary>
		public int min { get; set; }
		public int max { get; set; }
		public int totalMin { get; set; }
		public int totalMax { get; set; }
		public List<StringINTPair> chooseFrom { get; set; }

		/// <summary>
		/// Spreads a random total evenly over the picks, raising it to at least one per pick, and
		/// gives any remainder to the first pick. Example: three picks with total 10 get 3 each,
		/// for a sum of 9, and the first gets the extra 1, giving 4, 3, 3. A total of 2 becomes 3,
		/// so each gets 1.
		/// </summary>
		public List<StringINTPair> GetContent()
		{
			List<StringINTPair> data = new List<StringINTPair>();
			List<string> choice = GetRndChoice();
			if (choice != null && choice.Count > 0)
			{
				int total = Utils.Utils.GetRandomBetween(totalMin, totalMax);
				if (total < choice.Count)
					total = choice.Count;
				int spreadWeigth = total / choice.Count;
				if (spreadWeigth <= 0)
					spreadWeigth = 1;
				for (int i = 0; i < choice.Count; i++)
				{
					data.Add(new StringINTPair(choice[i], spreadWeigth));
				}
				int sum = spreadWeigth * choice.Count;
				int remainedWeight = total - sum;
				if (remainedWeight > 0)
				{
					if (data.Count > 0 && data[0] != null)
					{
						data[0].weight += remainedWeight;
					}
				}
			}
			return data;
		}

		/// <summary>
		/// Picks up to numToChoose uids, capped at the candidate count. After each pick, the
		/// matching entry leaves the working copy and the chance table is rebuilt, so the remaining
		/// weights renormalize while chooseFrom stays untouched.
		/// </summary>
		private List<string> GetRndChoice()
		{
			List<string> choise = new List<string>();
			if (chooseFrom == null || chooseFrom.Count == 0)
				return choise;
			int numToChoose = Utils.Utils.GetRandomBetween(min, max);
			if (numToChoose > chooseFrom.Count)
				numToChoose = chooseFrom.Count;

			List<StringINTPair> choosableCopy = new List<StringINTPair>(chooseFrom);
			Dictionary<string, float> chanceTable = ChanceTable(choosableCopy);
			while (numToChoose > 0 && chanceTable != null && chanceTable.Count > 0)
			{
				string pick = GetRandomFromTable(chanceTable);
				if (!string.IsNullOrEmpty(pick))
				{
					choise.Add(pick);
				}
				numToChoose--;
			
				for (int i = 0; i < choosableCopy.Count; i++)
				{
					if (choosableCopy[i].uid.Equals(pick))
					{
						choosableCopy.RemoveAt(i);
						break;
					}
				}
				chanceTable = ChanceTable(choosableCopy);
			}
			return choise;
		}

		/// <summary>
		/// Walks the entries in the dictionary's enumeration order, summing chances until the sum
		/// reaches a draw from [0, 1). Example: A 0.25, B 0.75 with a draw of 0.6 passes A at 0.25
		/// and returns B at 1.0. If rounding leaves the sum under the draw, the first key comes
		/// back.
		/// </summary>
		private string GetRandomFromTable(Dictionary<string, float> weightTable)
		{
			if (weightTable == null || weightTable.Count == 0)
				return null;
			float rnd = (float)_rnd.NextDouble();
			float sum = 0;
			foreach (KeyValuePair<string, float> entry in weightTable)
			{
				sum += entry.Value;
				if (rnd <= sum)
				{
					return entry.Key;
				}
			}
			return weightTable.First().Key;
		}

		/// <summary>
		/// Maps each uid with positive weight to its share of the total weight, so A weight 1 and B
		/// weight 3 become 0.25 and 0.75. Entries with zero or negative weight are left out.
		/// </summary>
		private Dictionary<string, float> ChanceTable(List<StringINTPair> source)
		{
			Dictionary<string, float> res = null;
			if (source != null || source.Count > 0)
			{
				res = new Dictionary<string, float>();
				int totalWeight = 0;
				for (int i = 0; i < source.Count; i++)
				{
					StringINTPair pair = source[i];
					if (!res.ContainsKey(pair.uid) && pair.weight > 0)
					{
						res.Add(pair.uid, 0.0f);
						totalWeight += pair.weight;
					}
				}

				for (int i = 0; i < source.Count; i++)
				{
					StringINTPair pair = source[i];
					float currChance = (float)pair.weight / (float)totalWeight;
					if (res.ContainsKey(pair.uid))
					{
						res[pair.uid] = currChance;
					}
				}
			}

			return res;
		}
	}
}
