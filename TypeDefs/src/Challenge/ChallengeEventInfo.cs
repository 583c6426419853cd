/*
 * Turns a weekly schedule into the current challenge window. Each startDuration pair gives a
 * weekday number, compared with DayOfWeek where Sunday is 0, and a length in hours counted from
 * that day's midnight UTC. GetChallengeInfo returns a ChallengeInfo for the first pair whose
 * window contains the present time, or null if none does.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.General;
using TypeDefs.Utils;

namespace TypeDefs.Challenge
{
    [Serializable]
    public class ChallengeEventInfo
    {
        public ChallengeInfo.ChallengeType type { get; set; }
        public List<IntIntPair> startDuration { get; set; }
        public List<ChallengeRewardInfo> rewards { get; set; }

        public ChallengeInfo GetChallengeInfo()
        {
            ChallengeInfo info = new ChallengeInfo();
            info.type = type;
            DateTime now = DateTime.UtcNow;
            foreach (IntIntPair se in startDuration)
            {
                // On the matching weekday only today's window is checked; a window that began on
                // the same weekday a week earlier is not considered.
                if ((int)now.DayOfWeek == se.first)
                {
                    if (now < now.Date.AddHours((double)se.second))
                    {
                        info.starTime = DateTime.UtcNow.Date;
                        info.endTime = info.starTime.AddHours((double)se.second);
                        return info;
                    }
                }
                else
                {
                    info.starTime = now.Date;
                    // Walks back at most six days to the latest date with the pair's weekday. On
                    // Wednesday at 10:00 with pair (1, 72), the start is Monday 00:00 and the end
                    // is Thursday 00:00, so the window still contains now.
                    while ((int)info.starTime.DayOfWeek != se.first)
                        info.starTime = info.starTime.AddDays(-1.0);
                    if (now < info.starTime.AddHours((double)se.second))
                    {
                        info.endTime = info.starTime.AddHours((double)se.second);
                        return info;
                    }
                }
            }
            return null;
        }
    }
}
