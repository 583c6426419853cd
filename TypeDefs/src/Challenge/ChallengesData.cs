/*
 * Groups the challenge configuration: brawl settings, the schedule and rewards for each of the
 * three event kinds, and the rewards for a win, a draw and a loss.
 */
using System;
using TypeDefs.Resources;
using TypeDefs.Utils;
using TypeDefs.General;

namespace TypeDefs.Challenge
{
    [Serializable]
    public class ChallengesData : Serializable<ChallengesData>
    {
        public BrawlSettingsInfo brawlInfo {get; set;}
        public ChallengeEventInfo teamEventInfo { get; set; }
        public ChallengeEventInfo brawlEventInfo { get; set; }
        public ChallengeEventInfo testYourLuckEventInfo { get; set; }

        public Reward win { get; set; }
        public Reward draw { get; set; }
        public Reward lose { get; set; }
    }
}
