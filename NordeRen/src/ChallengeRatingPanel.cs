/*
 * Shows the ratings table for a challenge type, together with its localized description, a
 * countdown to the active challenge's end, and buttons that open the rules and rewards panels.
 * Init fills the labels, starts the timer, hides the content behind the loader and asks MM for
 * ratings, which arrive through the challengeRatingEvent subscribed in OnEnable.
 * OnChallengeRatingEvent builds one row per top entry, an optional spacer and one row per near
 * entry. With a logged-in social session, it then requests names and pictures for rows that have a
 * FacebookID and fills them in when the reply comes.
 */
#region usings

using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using TypeDefs;
using TypeDefs.General;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

#endregion

namespace NordeRen
{

    public class ChallengeRatingPanel : MonoBehaviour
    {
        public Loader loader;
        public GameObject innerPart;
        public RatingEntryView ratingEntryViewPrefab;
        public Transform ratingListSpacerPrefab;        
        public Text challengeDescriptionLabel;        
        public Transform ratingsContainer;
        public Color oddColor;
        public Text timerLabel;
        public Button rewardsButton;
        public Button infoButton;

        /// <summary>
        /// Rows built from the last ratings reply, in display order; null until a reply arrives.
        /// </summary>
        [UsedImplicitly] private List<RatingEntryView> _viewsList;
        [UsedImplicitly] private ModalPanel _panel;
        /// <summary>
        /// True once ratings have been shown; it is set and cleared only through SetLoading.
        /// </summary>
        private bool _init;
        private TypeDefs.Combat.ArenaProperties.CombatType _challengeType;
        private TypeDefs.Combat.ArenaProperties.CombatSubType _combatSubType;

        // Unity Methods

        void OnEnable()
        {
            // The handler is removed only in OnDestroy, so once ratings are shown a re-enable
            // skips adding it a second time.
            if (_init)
                return;

            NordeRen.Instance.MM.challengeRatingEvent += OnChallengeRatingEvent;
        }
        
        void OnDestroy()
        {
            // Guarded so that nothing is unsubscribed if the singleton or its MM no longer exists
            // at destroy time.
            if (NordeRen.Exist && NordeRen.Instance.MM != null)            
                NordeRen.Instance.MM.challengeRatingEvent -= OnChallengeRatingEvent;                      
        }

        // implementation

        public void Init(TypeDefs.Combat.ArenaProperties.CombatType challengeType,
                         TypeDefs.Combat.ArenaProperties.CombatSubType combatSubType, 
                         ModalPanel panel)
        {
            _challengeType = challengeType;
            _combatSubType = combatSubType;
            _panel = panel;

            int activeLeagueUid = NordeRen.Instance.User.Profile.LeagueUID;
            // Only TEST_LUCK with the NORMAL subtype uses its own key; every other case builds the
            // key from the enum name, so LEAGUE reads SID_LEAGUE_DESC.
            bool currentCombatIsTestYourLuck = challengeType == TypeDefs.Combat.ArenaProperties.CombatType.TEST_LUCK &&
                                               combatSubType == TypeDefs.Combat.ArenaProperties.CombatSubType.NORMAL;
            var combatName = currentCombatIsTestYourLuck ? "SID_TEST_TOUR_LUCK" : $"SID_{challengeType}";
            challengeDescriptionLabel.text = VLocale.Instance.Text(combatName + "_DESC");
            infoButton.onClick.AddListener(OnInfoButtonClick);
            rewardsButton.onClick.AddListener(OnRewardsButton);

            // Without an active challenge no countdown runs, and timerLabel keeps its prefab text.
            if (VConfigs.Exist && VConfigs.Instance.ActiveChallenge != null)
            {
                StartCoroutine(TimerCoroutine());
            }
            
            innerPart.SetActive(false);
            // Content stays hidden until OnChallengeRatingEvent calls SetLoading(false).
            SetLoading(true);
            NordeRen.Instance.MM.GetChallengeRatings();
        }

        private void OnRewardsButton()
        {
            VUI.Instance.ShowChallengeRewardsPanel(_challengeType, _combatSubType);
        }

        private void OnInfoButtonClick()
        {
            // Keys follow the type name; for example, LEAGUE gives SID_LEAGUE_RULES_T and
            // SID_LEAGUE_RULES_D.
            string titleKey = $"SID_{_challengeType}_RULES_T";
            string msgKey = $"SID_{_challengeType}_RULES_D";
            VUI.Instance.ShowInfoPanel(VLocale.Instance.Text(titleKey), VLocale.Instance.Text(msgKey), 
                                       TooltipId.AGE);
        }
        
        private void SetLoading(bool isLoading)
        {
            innerPart.SetActive(!isLoading);
            _init = !isLoading;
            if (isLoading)
                loader.EnableLoader();
            else
                loader.gameObject.SetActive(false);
        }

        private void OnChallengeRatingEvent(TypeDefs.Challenge.ChallengeRating challengeRating)
        {
            _viewsList = InitInner(challengeRating);

            // Social lookups run only on mobile or in the editor and need a logged-in session;
            // otherwise rows stay without social info.
            if (Application.isMobilePlatform || Application.isEditor)
            {
                if (SocialManager.Instance.IsLoggedIn)
                {
                    List<string> socIDList = new List<string>();
                    foreach (RatingEntryView entryView in _viewsList)
                    {
                        if (string.IsNullOrEmpty(entryView.FacebookID)) continue;
                        // Only rows with a FacebookID get a loader and go into the request.
                        entryView.EnableLoader();
                        socIDList.Add(entryView.FacebookID);
                    }
                    
                    if (socIDList != null && socIDList.Count > 0)
                        SocialManager.Instance.GetUsersInfo(socIDList.ToArray(), 
                                                            new[]{"id", "picture", "name"}, false, 
                                                            OnGetUsersInfoResponse);
                }
            }
            SetLoading(false);
        }

        private void OnGetUsersInfoResponse(List<SocUserInfo> socUserInfoList)
        {
            // Matches each row to the reply by comparing its FacebookID with uid; a row whose id
            // is absent from the reply gets null.
            foreach (RatingEntryView entryView in _viewsList)
            {
                if(entryView != null && !string.IsNullOrEmpty(entryView.FacebookID))
                    entryView.SetFBInfo(GetSocUserWithFBid(entryView.FacebookID, socUserInfoList));
            }
        }

        private List<RatingEntryView> InitInner(TypeDefs.Challenge.ChallengeRating challengeRating)
        {
            List<UserInfo> topList = challengeRating.top;
            List<UserInfo> nearList = challengeRating.near;

            long activeUserId = NordeRen.Instance.User.Profile.ID;
            UserInfo activeUser = FindPlayer(activeUserId, topList) ??
                                  FindPlayer(activeUserId, nearList);
            
            List<RatingEntryView> viewsList = new List<RatingEntryView>();
            // Row counter starting at 1 that also counts the spacer, so it runs on across the top,
            // spacer and near rows.
            int index = 1;

            // top
            foreach (UserInfo entry in topList)
            {
                RatingEntryView newEntryView = CreateRatingEntryView(index, entry, ratingsContainer);
                viewsList.Add(newEntryView);
                index++;
            }

            // near
            if (nearList == null || nearList.Count == 0)
                return viewsList;

            // spacer
            if (nearList[0].Position > topList[topList.Count - 1].Position + 1)
            {
                // The spacer uses up an index, so the rows after it get numbers one higher.
                CreateSpacer(index);
                index++;
            }

            // near
            foreach (UserInfo entry in nearList)
            {
                RatingEntryView newEntryView = CreateRatingEntryView(index, entry, ratingsContainer);
                viewsList.Add(newEntryView);
                index++;
            }            
            return viewsList;
        }

        private SocUserInfo GetSocUserWithFBid(string fbid, List<SocUserInfo> socUserList)
        {
            foreach(SocUserInfo userInfo in socUserList)
            {
                // The first entry whose uid equals the id wins; null if none does.
                if (fbid == userInfo.uid) return userInfo;
            }
            return null;
        }

        private void CreateSpacer(int index)
        {
            Transform spacer = Instantiate(ratingListSpacerPrefab, ratingsContainer, false);
            // Odd indices get oddColor; even ones keep the prefab color.
            if (index % 2 == 1)
                spacer.GetComponent<Image>().color = oddColor;
        }

        private RatingEntryView CreateRatingEntryView(int index, UserInfo ratingUser, Transform parent)
        {
            RatingEntryView newRatingView = Instantiate(ratingEntryViewPrefab, parent, false);
            newRatingView.Init(index, ratingUser);            
            return newRatingView;
        }

        /// <summary>
        /// Linear search returning the first entry with the given UserID, or null for a null list
        /// or no match.
        /// </summary>
        private UserInfo FindPlayer(long userID, List<UserInfo> ratingList)
        {
            if (ratingList == null) return null;

            foreach (UserInfo entry in ratingList)
            {
                if (entry.UserID == userID)
                    return entry;
            }
            return null;
        }

        private RatingEntryView FindRatingEntryViewWithFBid(string fbId)
        {
            if (_viewsList == null || _viewsList.Count == 0)
                return null;
            
            foreach (RatingEntryView view in _viewsList)            
            {
                if (view.FacebookID == fbId)
                    return view;
            }
            return null;
        }

        [UsedImplicitly]
        private void OnShowComplete()
        {            
            // Unsubscribes itself so it runs once per subscription, then switches on scroll rects
            // for every row built so far.
            _panel.showCompleteEvent -= OnShowComplete;
            
            if (_viewsList == null) return;                        

            foreach (RatingEntryView item in _viewsList)            
                item.SetEnableScrollRect(true);            
        }

        private IEnumerator TimerCoroutine()
        {
            // The end time is read once, and the count then drops by one after each one-second
            // wait, so it is never resynced with the clock.
            float timeLeftSec =
                (float) ((VConfigs.Instance.ActiveChallenge.endTime.ToLocalTime() -
                          DateTime.Now).TotalSeconds);
            // The loop ends once the count falls below zero, leaving the last shown value on the
            // label.
            while (timeLeftSec >= 0)
            {
                TimeSpan timeSpan = TimeSpan.FromSeconds(timeLeftSec);
                timerLabel.text = CreateTimeDateString(timeSpan);
                timeLeftSec--;
                yield return new WaitForSeconds(1);
            }
        }


        private string CreateTimeDateString(TimeSpan time)
        {
            string format;

            // Unit letters follow the system language: Russian gets its own set, and any other
            // language gets d, h, m, s.
            var timeElements = SystemLanguage.Russian == Application.systemLanguage ? new [] {"д", "ч", "м", "с"} : new [] {"d", "h", "m", "s" };

            // Days are dropped when zero: 90061 seconds shows 01d 01h 01m 01s, while 3661 seconds
            // shows 01h 01m 01s.
            if( time.Days == 0 )
                format = "{2:D2}{3} {4:D2}{5} {6:D2}{7}";
            else
                format = "{0:D2}{1} {2:D2}{3} {4:D2}{5} {6:D2}{7}";

            return string.Format(format,
                time.Days,  timeElements[0],
                time.Hours, timeElements[1],
                time.Minutes, timeElements[2],
                time.Seconds, timeElements[3]);
        }

        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("ChallengeRatingPanel");
        }
    }
}
