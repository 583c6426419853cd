/*
 * Holds the levels of one achievement type in an ordered list. A level can be looked up by its
 * 1-based number, clamped to the ends of the list, or by which level's progress range contains a
 * given value.
 */
using System.Collections.Generic;
using TypeDefs.Utils;

namespace TypeDefs.Activities.Achievs
{
    [System.Serializable]
    public class AchievementInfo : Serializable<AchievementInfo>
    {
        public string type { get; set; }
        public List<Achievement> levels {get; set;}

        public Achievement GetLevel(int level)
		{
            level--; // levels start on 1, so fix for a valid list index
            // Out-of-range numbers are clamped rather than rejected: with three levels,
            // GetLevel(0) gives levels[0] and GetLevel(5) gives levels[2].
            if (levels == null || levels.Count == 0)
                return null;
            else if (level < 0)
                return levels[0];
			else if (level >= levels.Count)
				return levels[levels.Count - 1];
			return levels[level];
		}

        /// <summary>
        /// Returns the first level whose progress.count is at or below the value and whose
        /// progress.maxCount is above it. For example, progress 10 picks a level with range 10 to
        /// 25 over one with 0 to 10. If no level matches, it falls back to the last level, and it
        /// returns null only when the list is null or empty.
        /// </summary>
        public Achievement GetLevelByProgress(int progress)
        {
            if(levels != null && levels.Count > 0)
            {
                foreach (Achievement acv in levels)
                {
                    if (acv != null && acv.progress != null)
                    {
                        if(acv.progress.count <= progress && acv.progress.maxCount > progress)
                        {
                            return acv;
                        }
                    }
                }
                return levels[levels.Count - 1];
            }
            return null;
        }
    }
}
