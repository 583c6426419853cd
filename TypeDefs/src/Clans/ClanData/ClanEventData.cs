using System;
using TypeDefs.Clans.InfoSettings;

namespace TypeDefs.Clans.ClanData
{
    /// <summary>
    /// A clan event as it runs: its kind and when it ends (UTC).
    /// </summary>
    [Serializable]
    public class ClanEventData
    {
        public enum EventType
        {
            CHEST_EVENT_NOT_STARTED,
            CHEST_EVENT_IN_PROGRESS,
            CLAN_WAR_AVAILABLE_MATCHMAKING,
            CLAN_WAR_INPROGRESS,
            TOWER,
            WAR,
            ATTACK,
            TOURNAMENT
        }

        public EventType type { get; set; }
        public DateTime end { get; set; }

        public ClanEventData()
        {
        }

        /// <summary>
        /// The run of a scheduled event that is going on now, or else the next one. Runs start at
        /// info.start and then every info.period (a period of zero means one run only); each lasts
        /// info.duration.
        /// </summary>
        public static ClanEventData GetNextOrCurrentEvent(ClanEventInfo info)
        {
            DateTime now = DateTime.UtcNow;
            DateTime runStart = info.start;

            if (info.period > TimeSpan.Zero && now > runStart)
            {
                long runs = (now - runStart).Ticks / info.period.Ticks;
                runStart = runStart.AddTicks(runs * info.period.Ticks);
                if (runStart + info.duration <= now)
                {
                    runStart = runStart + info.period;
                }
            }

            ClanEventData result = new ClanEventData();
            result.type = info.type;
            result.end = runStart + info.duration;
            return result;
        }
    }
}
