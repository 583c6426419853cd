/*
 * Tracks progress through one story: its uid, difficulty, quest index, and the reward and chest
 * flags.
 */
using TypeDefs.Utils;

namespace TypeDefs.General.User
{
	[System.Serializable]
	public class UserStoryProgress : Serializable<UserStoryProgress>
	{
		//Which story is in progress
		public string storyUID { get; set; }

		//Current diffuciulty level 0..
		public int diffuculty { get; set; }

		public int questIndex { get; set; }

		public bool unclaimedQuestReward { get; set; }

		//Bool for chest
		public bool chestClaimed { get; set; }

		/// <summary>
		/// Starts a story from scratch, resetting difficulty, quest index and both flags.
		/// </summary>
		public void NewStory(string uid)
		{
			storyUID = uid;
			diffuculty = 0;
			questIndex = 0;
			unclaimedQuestReward = false;
			chestClaimed = false;
		}

		/// <summary>
		/// Difficulty is not part of the text.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Story progress: Story: {0} quest: {1} chestClaimed: {2} claimedReward: {3}", storyUID, questIndex, chestClaimed, unclaimedQuestReward);
		}
	}
}
