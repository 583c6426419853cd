using System;
using System.Collections.Generic;

namespace TypeDefs.Activities.Achievs
{
    /// <summary>
    /// Platform (play games) achievement ids by "type_level", e.g. "KILLS_3". The platform's ids
    /// are not part of these sources, so the table is empty and no level maps to an id.
    /// </summary>
    public static class AchievesConstList
    {
        public static readonly Dictionary<string, string> IDs = new Dictionary<string, string>();
    }
}
