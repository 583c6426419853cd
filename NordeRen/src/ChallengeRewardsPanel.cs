/*
 * Lists the rewards of one challenge type by creating a ChallengeRewardView for each configured
 * reward entry, then scrolls the list to its top.
 */
using System.Collections;
using System.Collections.Generic;
using TypeDefs;
using TypeDefs.Combat;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{    
    public class ChallengeRewardsPanel : MonoBehaviour
    {
        public ChallengeRewardView ChallengeRewardViewPrefab;
        public Transform container;
        public ScrollRect scrollView;
        public Scrollbar scrollbar;
        
        public void Init(TypeDefs.Combat.ArenaProperties.CombatType challengeType, TypeDefs.Combat.ArenaProperties.CombatSubType combatSubType)
        {
            var challengesData = VConfigs.Instance.GetChallengesData();
            List<TypeDefs.Challenge.ChallengeRewardInfo> challengeRewardInfos = null;
            // LEAGUE uses brawlEventInfo, TEST_LUCK uses testYourLuckEventInfo, and every other
            // type falls back to teamEventInfo.
            if (challengeType == ArenaProperties.CombatType.LEAGUE)            
                challengeRewardInfos = challengesData.brawlEventInfo.rewards;
            else if (challengeType == ArenaProperties.CombatType.TEST_LUCK)            
                challengeRewardInfos = challengesData.testYourLuckEventInfo.rewards;
            else            
                challengeRewardInfos = challengesData.teamEventInfo.rewards;

            foreach (TypeDefs.Challenge.ChallengeRewardInfo rewardInfo in challengeRewardInfos)
            {
                // Views are created in config order under container.
                ChallengeRewardView view = Instantiate(ChallengeRewardViewPrefab, container, false);
                view.Init(rewardInfo);
            }
            
            StartCoroutine(SetScrollViewPositionCoroutine(1f));
        }

        private IEnumerator SetScrollViewPositionCoroutine(float verticalPosition)
        {
            // Waiting two frames gives the layout time to size the new children before the
            // position is set; a normalized vertical position of 1 is the top of a ScrollRect.
            yield return null;
            yield return null;
            scrollView.verticalNormalizedPosition = verticalPosition;
        }
        
        /// <summary>
        /// Loads this panel's prefab by name from the main scene assets.
        /// </summary>
        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("ChallengeRewardsPanel");
        }
    }
}
