/*
 * Keeps one Achievement per type string for a user in a dictionary that is created on the first
 * add. Adding a second achievement of the same type replaces the first one.
 */
using System.Collections.Generic;
using TypeDefs.Utils;

namespace TypeDefs.Activities.Achievs
{
    [System.Serializable]
    public class UserAchievements : Serializable<UserAchievements>
    {
        public Dictionary<string, Achievement> achievs;

        public void AddAchievement(Achievement a)
        {
            if (a == null)
                return;
            if(achievs == null)
            {
                achievs = new Dictionary<string, Achievement>();
            }
            if(!achievs.ContainsKey(a.type))
            {
                achievs.Add(a.type, a);
            }
            else
            {
                achievs[a.type] = a;
            }            
        }
        /// <summary>
        /// Looks up by achievement type; a null or empty key, a dictionary that was never created,
        /// or a missing type all yield null.
        /// </summary>
        public Achievement Get(string UID)
        {
            if (!string.IsNullOrEmpty(UID) && achievs != null && achievs.ContainsKey(UID))
            {
                return achievs[UID];
            }
            return null;
        }
    }
}
