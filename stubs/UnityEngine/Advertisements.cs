// Stands in for the Unity engine's ads service (UnityEngine.Advertisements): no ad is ever ready and Show
// reports Failed, unless a test's own call sets the result.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        private static ShowResult? testResult;

        /// <summary>For tests only: ads become ready and Show reports result; null makes them unavailable again.</summary>
        public static void SetResultForTests(ShowResult? result) { testResult = result; }

        public static bool isShowing { get { return false; } }

        public static void Initialize(string gameId, bool testMode) { }

        public static bool IsReady() { return testResult.HasValue; }

        public static bool IsReady(string placementId) { return testResult.HasValue; }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (showOptions != null && showOptions.resultCallback != null)
                showOptions.resultCallback(testResult ?? ShowResult.Failed);
        }
    }
}
