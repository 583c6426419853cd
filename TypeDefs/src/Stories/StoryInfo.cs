/*
 * Describes a story with a title sprite, chest rewards, easy, medium and hard quest lists, and
 * start and end dates.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Consumables;
using TypeDefs.Utils;

namespace TypeDefs.Stories
{
    [System.Serializable]
    public class StoryInfo : TypeDefs.Utils.Serializable<StoryInfo>
    {
        public string UID { get; set; }

        public string titleSprite { get; set; }

        public List<ChestInfo.ChestType> chestReward { get; set; }

        public List<StoryQuestInfo> easy { get; set; }
        public List<StoryQuestInfo> medium { get; set; }
        public List<StoryQuestInfo> hard { get; set; }

        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }

        public StoryInfo()
        { }

        /// <summary>
        /// Shallow copy: the reward and quest lists are the same List objects as those in other, so
        /// changing one story's lists changes both. other must not be null.
        /// </summary>
        public StoryInfo(StoryInfo other)
        {
            this.UID = other.UID;
            this.titleSprite = other.titleSprite;

            this.chestReward = other.chestReward;

            this.easy = other.easy;
            this.medium = other.medium;
            this.hard = other.hard;

            this.startDate = other.startDate;
            this.endDate = other.endDate;
        }
    }

}
