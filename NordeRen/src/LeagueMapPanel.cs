using System.Collections.Generic;
using DG.Tweening;
using TypeDefs.League;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// Horizontal map of all leagues, one LeagueView per league in UID order, scrolled to the
    /// player's league. Opened for a new league, it slides from the league before the fight
    /// (User.CombatRewards) to the new one and then reveals the new league's card.
    /// </summary>
    public class LeagueMapPanel : MonoBehaviour
    {
        private const float SLIDE_TIME_PER_LEAGUE = 0.3f;

        public ScrollRect scrollRect;
        public Transform leaguesContainer;
        public LeagueView leagueViewPrefab;

        public bool InitForNewLeague { get; set; }

        private Dictionary<int, LeagueView> _leagueViews;
        private int _firstLeague;
        private int _lastLeague;

        private void Start()
        {
            Dictionary<int, LeagueInfo> leagues = AMonoSingleton<VConfigs>.Instance.GetLeagueCollectionDict();
            List<int> leagueUIDs = new List<int>(leagues.Keys);
            leagueUIDs.Sort();
            _firstLeague = leagueUIDs[0];
            _lastLeague = leagueUIDs[leagueUIDs.Count - 1];

            int userLeague = AMonoSingleton<NordeRen>.Instance.User.Profile.LeagueUID;
            _leagueViews = new Dictionary<int, LeagueView>();
            LeagueInfo prevLeagueInfo = null;
            for (int i = 0; i < leagueUIDs.Count; i++)
            {
                LeagueInfo leagueInfo = leagues[leagueUIDs[i]];
                // -1 marks the top league, which has no next rating goal.
                int nextLeagueReqRating = i + 1 < leagueUIDs.Count ? leagues[leagueUIDs[i + 1]].ratingReq : -1;

                LeagueView view = Instantiate(leagueViewPrefab, leaguesContainer, false);
                view.Init(leagueInfo, nextLeagueReqRating, InitForNewLeague && leagueInfo.uid == userLeague, prevLeagueInfo);
                _leagueViews.Add(leagueInfo.uid, view);
                prevLeagueInfo = leagueInfo;
            }

            var combatRewards = AMonoSingleton<NordeRen>.Instance.User.CombatRewards;
            if (InitForNewLeague && combatRewards != null)
            {
                SlideLeagueMap(combatRewards.oldLeague, userLeague, () => _leagueViews[userLeague].UpdateOnNewLeague());
            }
            else
            {
                scrollRect.horizontalNormalizedPosition = GetMapPosition(userLeague);
            }

            // The tutorial's last step slides this map (TutorialManager.SLIDE_LEAGUE).
            if (AMonoSingleton<TutorialManager>.Exist && AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress)
            {
                AMonoSingleton<TutorialManager>.Instance.leagueMapPanel = this;
            }
        }

        /// <summary>
        /// Jumps to fromLeague and slides to toLeague, 0.3 s per league, then calls the callback.
        /// Leagues outside the map stop at its ends.
        /// </summary>
        public void SlideLeagueMap(int fromLeague, int toLeague, UnityAction callback)
        {
            scrollRect.horizontalNormalizedPosition = GetMapPosition(fromLeague);
            DOTween.To(() => scrollRect.horizontalNormalizedPosition, delegate(float x)
            {
                scrollRect.horizontalNormalizedPosition = x;
            }, GetMapPosition(toLeague), SLIDE_TIME_PER_LEAGUE * Mathf.Abs(toLeague - fromLeague)).OnComplete(() =>
            {
                if (callback != null)
                    callback();
            });
        }

        /// <summary>
        /// 0 is the first league, 1 the last.
        /// </summary>
        private float GetMapPosition(int league)
        {
            return Mathf.Clamp((float)(league - _firstLeague) / (_lastLeague - _firstLeague), 0f, 1f);
        }
    }
}
