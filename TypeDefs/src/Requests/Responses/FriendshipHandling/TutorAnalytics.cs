using System;
using System.Linq;

namespace TypeDefs.Requests.Responses.FriendshipHandling
{
    /// <summary>
    /// Name sent to analytics for each tutorial step number. The tutorial sends steps 1 to 31;
    /// each step is named by its number.
    /// </summary>
    public static class TutorAnalytics
    {
        public static readonly string[] AnalyticsSteps = Enumerable.Range(0, 32).Select(i => i.ToString()).ToArray();
    }
}
