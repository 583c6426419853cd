/*
 * Gathers battle performance figures every frame and reports them once. It tracks average and
 * minimum FPS, plus average and maximum ping while a VServer exists. SendAnalytics passes these
 * figures to VAnalytics and then disables the component, which stops further sampling.
 */
using UnityEngine;
namespace NordeRen
{
    public class BattlePerfomance : MonoBehaviour
    {
        int minFps = 9999;

        float averageFps = 0f;
        int maxPing = 0;
        float averagePing = 0;

        long numOfFps = 0;

        void Update()
        {
            // Using unscaled delta time keeps time scale out of the figure. For example, a 0.02 s
            // frame counts as 50 FPS.
            int currentFps = Mathf.RoundToInt(1 / Time.unscaledDeltaTime);
            numOfFps++;
            // This running mean updates with avg += (x - avg) / n and stores no samples. For
            // example, avg 60, n 3 and x 30 give 60 - 10 = 50.
            averageFps += (currentFps - averageFps) / numOfFps;
            if (minFps > currentFps) minFps = currentFps;
            if (AMonoSingleton<VServer>.Exist)
            {
                int currentPing = AMonoSingleton<VServer>.Instance.OPS.GetPing();
                averagePing += (currentPing - averagePing) / numOfFps;
                if (currentPing > maxPing) maxPing = currentPing;
            }
        }

        public void SendAnalytics(string battleGuid)
        {
            if (AMonoSingleton<VAnalytics>.Exist)
            {
                AMonoSingleton<VAnalytics>.Instance.BattlePerf(battleGuid, (int)averageFps, minFps, (int)averagePing, maxPing);
            }
            enabled = false;
        }
    }
}
