/*
 * Holds two UserInfo lists for a challenge leaderboard, top and near, both created empty so
 * callers can add to them without null checks.
 */
using System.Collections.Generic;
using TypeDefs.General;
using TypeDefs.Utils;

namespace TypeDefs.Challenge {
    [System.Serializable]
    public class ChallengeRating : Serializable<ChallengeRating> {

        public List<UserInfo> top;
        public List<UserInfo> near;

        public ChallengeRating() {
            this.top = new List<UserInfo>();
            this.near = new List<UserInfo>();
        }
    }
}
