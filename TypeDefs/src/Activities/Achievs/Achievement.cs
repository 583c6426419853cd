/*
 * Achievement describes one level of an achievement: a type string, a level number, reward
 * resources, a progress resource with current and maximum counts, and a consumedReward counter.
 * The copy constructor builds a new reward list and a new Resource for each reward entry and for
 * progress, so it does not share the source's objects.
 */
using System.Collections.Generic;
using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Activities.Achievs
{
    [System.Serializable]
    public class Achievement : Serializable<Achievement>
    {
        public string type { get; set; }
        public int level { get; set; }
        public List<Resource> reward { get; set; }
        public Resource progress { get; set; }
        public int consumedReward { get; set; }

        public Achievement()
        {

        }

        public Achievement(Achievement other)
        {
            this.type = other.type;
            this.level = other.level;
            this.reward = new List<Resource>();
            if (other.reward != null)
            {
                foreach (Resource r in other.reward)
                {
                    this.reward.Add(new Resource(r));
                }
            }
            this.progress = new Resource(other.progress);
        }

        public override string ToString()
        {
            return string.Format("Achievement: {0} lvl: {1} progress: {2} / {3}  {4}",
                type , level, progress.count, progress.maxCount, consumedReward);
        }
    }
}
