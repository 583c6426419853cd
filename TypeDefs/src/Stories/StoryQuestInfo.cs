/*
 * Describes one story quest: its arena properties, ally and opponent NPCs and a Reward, as held in
 * the difficulty lists of StoryInfo.
 */
using System;
using System.Collections.Generic;
using TypeDefs.General;
using TypeDefs.Character;
using TypeDefs.Combat;
using TypeDefs.Utils;

namespace TypeDefs.Stories
{
    [System.Serializable]
    public class StoryQuestInfo : TypeDefs.Utils.Serializable<StoryQuestInfo>
    {
        public string uid { get; set; }

        public ArenaProperties arenaProps { get; set; }

        public List<NPCCharacter> allies { get; set; }
        public List<NPCCharacter> opponents { get; set; }

        public Reward reward { get; set; }
    }
}
