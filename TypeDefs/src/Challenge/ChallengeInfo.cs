/*
 * Holds a challenge's type, its UTC window and the seconds left, which UpdateRemainedTime
 * recomputes.
 */
using System;
using TypeDefs.Utils;

namespace TypeDefs.Challenge {
    [Serializable]
    public class ChallengeInfo : Serializable<ChallengeInfo> {
        public enum ChallengeType {
            TEAM,
            BRAWL,
            TEST_TOUR_LUCK 
        }

        public ChallengeType type;
        public DateTime starTime;
        public DateTime endTime;
        public int timeRemainedSeconds;

        public void UpdateRemainedTime() {
            // The seconds are truncated toward zero, so 90.7 becomes 90, and the value goes
            // negative once endTime has passed.
            timeRemainedSeconds = (int)(endTime - DateTime.UtcNow).TotalSeconds;
        }

    }
}
