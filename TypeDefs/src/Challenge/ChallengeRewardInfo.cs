/*
 * Pairs an IntIntPair range with the Reward granted for it in a challenge.
 */
using System;
using TypeDefs.Utils;
using TypeDefs.Resources;
using TypeDefs.General;

namespace TypeDefs.Challenge
{
    [Serializable]
    public class ChallengeRewardInfo : Serializable<ChallengeRewardInfo>
    {
        public IntIntPair range { get; set; }
        public Reward reward { get; set; }

    }
}
