// Stands in for the Unity engine's social platform API (UnityEngine.Social, UnityEngine.SocialPlatforms):
// no platform account off the device: the local user is not authenticated and reports fail.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
        bool completed { get; }
        DateTime lastReportedDate { get; }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        private sealed class LocalUser : ILocalUser
        {
            public string id { get { return ""; } }
            public bool authenticated { get { return false; } }
            public void Authenticate(Action<bool> callback) { callback(false); }
        }

        private static readonly ILocalUser user = new LocalUser();

        public static ILocalUser localUser { get { return user; } }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback(false); }

        public static void LoadAchievements(Action<IAchievement[]> callback) { callback(new IAchievement[0]); }
    }
}
