/*
 * Wraps the list of AchievementInfo entries, one for each achievement type with all its levels.
 */
using System.Collections.Generic;
using TypeDefs.Utils;

namespace TypeDefs.Activities.Achievs
{

    [System.Serializable]
    public class AchievementsData : Serializable<AchievementsData>
    {
        public List<AchievementInfo> info { get; set; }
    }
}
