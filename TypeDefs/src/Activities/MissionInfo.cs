/*
 * Configuration data for missions. MissionInfo pairs a template Task with four lists of float
 * coefficients, MissionsInfoData groups the daily mission count, the chest type given as the daily
 * reward, the pool of possible missions and the first missions, and FirstMissionInfo gives a first
 * mission's uid, progress and reward resources.
 */
using System.Collections.Generic;
using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Activities
{
    [System.Serializable]
    public class MissionInfo : Serializable<MissionInfo>
    {
        public enum Dificulty {
            EASY,
            MEDIUM,
            HARD,
        }

        public Task task { get; set; }
        public List<float> diffCoef { get; set; }
        public List<float> rewardCoef { get; set; }
        public List<float> leagueTaskCoef { get; set; }
        public List<float> leagueRewardCoef { get; set; }
    }


    [System.Serializable]
    public class MissionsInfoData : Serializable<MissionsInfoData>
    {
        public int dailyMissionsAmount { get; set; }
        public Consumables.ChestInfo.ChestType dailyReward { get; set; }
        public List<MissionInfo> possibleMissions { get; set; }
        public List<FirstMissionInfo> firstMissions { get; set; }
    }

    [System.Serializable]
    public class FirstMissionInfo : Serializable<FirstMissionInfo>
    {
        public string uid { get; set; }
        public int progress { get; set; }
        public List<Resource> reward { get; set; }
    }
}
