/*
 * Wires the five bottom menu buttons to their panels and keeps badges on the missions, craft,
 * collection and social buttons in step with the profile, the clan and achievements. Init hooks up
 * the buttons and, outside the tutorial, asks the server for achievements. The reply can set a
 * flag that the missions check later falls back on. Each enable unlocks the menu and reruns the
 * missions, craft and clan checks, while any button click locks the menu until the next enable.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Activities;
using TypeDefs.Activities.Achievs;
using TypeDefs.Clans.Chat;
using TypeDefs.Clans.ClanData;
using TypeDefs.General;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ConfirmMessage = NordeRen.StaticData.ConfirmMessage;

namespace NordeRen
{
    /// <summary>
    /// Bottom menu buttons with notification badges for missions, crafting, collection and clan.
    /// </summary>
    public class BottomMenuPanel : MonoBehaviour
    {
        /// <summary>
        /// Its interactable flag is the single lock shared by all buttons: OnButtonClicked clears
        /// it and OnEnable sets it back.
        /// </summary>
        public CanvasGroup menuUICanvasGroup;
        public RectTransform buttonsContainer;

        public Button craftButton;
        public Button missionsButton;
        public Button collectionButton;
        public Button friendsButton;
        public Button fightButton;

        /// <summary>
        /// Marker for clan requests, driven only by the clan check and only when the clan chat has
        /// messages; otherwise it keeps its last state.
        /// </summary>
        public GameObject exclamPoint;

        public CharacterAtWarPanel charAtWarPanel;
        /// <summary>
        /// Holds the achievement result between checks. The server reply only ever sets it to true,
        /// while SetUpAchieveNotification can set it either way.
        /// </summary>
        private bool _hasNewAchieves;

        public void Init()
        {
            SetupButtons();

            // The achievement request is skipped while the tutorial manager exists.
            if (!AMonoSingleton<TutorialManager>.Exist)
            {
                // The reply arrives in OnUpdateAchievementsResponse, which OnDestroy removes from
                // the server's callbacks.
                AMonoSingleton<VServer>.Instance.OPS.UpdateAchievements(OnUpdateAchievementsResponse);
            }
        }

        void OnEnable()
        {
            // Re-enables the menu that the button-click handler disabled.
            menuUICanvasGroup.interactable = true;
            CheckNotifications();
        }

        void OnDestroy()
        {
            // Checks Exist first so the callback is removed only while the server singleton is
            // still there.
            if (AMonoSingleton<VServer>.Exist)
            {
                AMonoSingleton<VServer>.Instance.RemoveOpCallback(TypeDefs.Codes.OperationCode.UpdateAchievements, OnUpdateAchievementsResponse);
            }
        }

        private void SetupButtons()
        {
            // The panel action is added before the lock, so on each click the panel opens and then
            // the menu is locked.
            craftButton.onClick.AddListener(AMonoSingleton<VUI>.Instance.ShowCraftPage);
            missionsButton.onClick.AddListener(AMonoSingleton<VUI>.Instance.ShowMissionsPanel);
            collectionButton.onClick.AddListener(AMonoSingleton<VUI>.Instance.ShowCollectionPanel);
            friendsButton.onClick.AddListener(AMonoSingleton<VUI>.Instance.ShowSocialPanel);
            fightButton.onClick.AddListener(AMonoSingleton<VUI>.Instance.FightButtonCkick);

            // Any button click locks the menu until it is enabled again.
            craftButton.onClick.AddListener(OnButtonClicked);
            missionsButton.onClick.AddListener(OnButtonClicked);
            collectionButton.onClick.AddListener(OnButtonClicked);
            friendsButton.onClick.AddListener(OnButtonClicked);
            fightButton.onClick.AddListener(OnButtonClicked);
        }

        private void OnUpdateAchievementsResponse(ExitGames.Client.Photon.OperationResponse response, bool error)
        {
            // An error reply leaves both the flag and the badge as they were.
            if (!error)
            {
                // The data code is used as the shown constant.
                byte dataCode = 51;
                if (response.Parameters.ContainsKey(dataCode))
                {
                    UserAchievements userAchievements = UserAchievements.FromByteArray((byte[])response.Parameters[dataCode]);
                    if (userAchievements != null)
                    {
                        foreach (Achievement achievementType in userAchievements.achievs.Values)
                        {
                            // For example, level 5 with consumedReward 3 leaves 2 unclaimed and
                            // flags. Level 4 with consumedReward 3 leaves 1 and flags only when
                            // consumedReward is maxLevel - 1, e.g. 3 with maxLevel 4, and progress
                            // count exceeds maxCount.
                            int maxLevel = AMonoSingleton<VConfigs>.Instance.GetLevelsAmountForAchieve(achievementType.type);
                            // Flags when two or more levels are unclaimed, or on the last reward
                            // with progress past its maximum.
                            if (achievementType.level - achievementType.consumedReward > 1 ||
                                (achievementType.consumedReward == maxLevel - 1 &&
                                 achievementType.progress.count > achievementType.progress.maxCount))
                            {
                                // give notification
                                _hasNewAchieves = true;
                                SetNotificationMark(missionsButton.transform, true);
                                // One qualifying achievement is enough to show the badge.
                                return;
                            }
                        }
                    }
                }
            }
        }

        public void CheckMissionsNotifications()
        {
            // Each block checks the singletons and the user so the check can run before the user
            // is loaded.
            if (AMonoSingleton<NordeRen>.Exist && AMonoSingleton<NordeRen>.Instance.User != null)
            {
                List<TypeDefs.Activities.Task> allTask = AMonoSingleton<NordeRen>.Instance.User.Profile.ActiveMissions;
                if (allTask != null)
                {
                    for (int i = 0; i < allTask.Count; i++)
                    {
                        // A mission qualifies when it has a reward and its progress count has
                        // reached maxCount, e.g. 10 of 10. The first such mission turns the badge
                        // on and ends the whole check.
                        if (allTask[i].reward != null && allTask[i].progress != null && missionsButton != null && allTask[i].progress.count >= allTask[i].progress.maxCount)
                        {
                            SetNotificationMark(missionsButton.transform, true);
                            return;
                        }
                    }
                }
            }

            // The missions chest counter reaching its threshold also shows the badge.
            if (AMonoSingleton<NordeRen>.Exist && AMonoSingleton<VConfigs>.Exist && AMonoSingleton<NordeRen>.Instance.User != null)
            {
                int missionCount = AMonoSingleton<NordeRen>.Instance.User.Profile.Stats.missionsChestCounter;
                int maxMissionCount = AMonoSingleton<VConfigs>.Instance.GetSettings().missionsTillChest;
                // For example, a counter of 5 with missionsTillChest 5 shows the badge.
                if (missionCount >= maxMissionCount)
                {
                    SetNotificationMark(missionsButton.transform, true);
                    return;
                }
            }

            // Falls back to the achievement flag so the badge is not cleared while unclaimed
            // achievements remain.
            SetNotificationMark(missionsButton.transform, _hasNewAchieves);
        }

        public void CheckClanNotifications()
        {
            // Without a clan or its data, the badge is cleared and the request marker keeps its
            // last state.
            if (AMonoSingleton<NordeRen>.Instance.Clan == null || AMonoSingleton<NordeRen>.Instance.Clan.ClanData == null)
            {
                SetNotificationMark(friendsButton.transform, false);
                return;
            }
            if (AMonoSingleton<NordeRen>.Instance.Clan.ClanChat != null)
            {
                var chatMessages = AMonoSingleton<NordeRen>.Instance.Clan.ClanChat.GetMessages();

                if (chatMessages != null && chatMessages.Count > 0)
                {
                    // check clan sm requests
                    ClanMsgA farthestRequest = AMonoSingleton<NordeRen>.Instance.Clan.GetFarthestPlayerSmRequest(chatMessages);
                    // Compares request end times in local time.
                    var isActive = farthestRequest != null && DateTime.Now < farthestRequest.end.ToLocalTime();
                    // The marker shows when no request is found or the farthest one has ended, and
                    // hides while that request is still open.
                    exclamPoint.SetActive(!isActive);
                }
            }

            ClanData clanData = AMonoSingleton<NordeRen>.Instance.Clan.ClanData;
            // The event comparison runs only for a user with a positive clanUID. A mismatch sets
            // the badge and skips the reward check.
            if (AMonoSingleton<NordeRen>.Instance.User.Profile.clanUID > 0)
            {
                // A clan event other than the configured current one shows the badge.
                if (clanData.currentEvent.type.ToString() != AMonoSingleton<VConfigs>.Instance.CurrentEvent)
                {
                    SetNotificationMark(friendsButton.transform, true);
                    return;
                }
            }

            // Otherwise the badge follows whether this user can claim the clan reward. Missing
            // reward data clears it.
            if (clanData.rewardData != null && clanData.rewardData.CanClaimReward(AMonoSingleton<NordeRen>.Instance.User.Profile.ID))
            {
                SetNotificationMark(friendsButton.transform, true);
            }
            else
            {
                SetNotificationMark(friendsButton.transform, false);
            }
        }

        public void SetUpAchieveNotification(bool active)
        {
            // The flag is stored even when the badge is left alone, so the next missions check
            // still uses it.
            _hasNewAchieves = active;
            Animator anim = missionsButton.transform.GetComponent<Animator>();
            // Updates the badge only when the animator is off, so one already running stays on.
            if (anim != null && !anim.enabled)
            {
                SetNotificationMark(missionsButton.transform, active);
            }
        }

        private void CheckNotifications()
        {
            // Only these three badges are rechecked on enable. The collection badge changes only
            // through SetCollectionNotification.
            CheckMissionsNotifications();
            CheckCraftNotification();
            CheckClanNotifications();
        }

        private void CheckCraftNotification()
        {
            // The badge shows while CraftShown is anything but 1 and MaxGears is above 0, e.g.
            // CraftShown 0 with MaxGears 2.
            if (AMonoSingleton<VConfigs>.Instance.CraftShown != 1 && AMonoSingleton<NordeRen>.Instance.User.Profile.MaxGears > 0)
            {
                SetNotificationMark(craftButton.transform, true);
            }
            else
            {
                SetNotificationMark(craftButton.transform, false);
            }
        }

        /// <summary>
        /// Turns the badge on by default. Pass false to clear it.
        /// </summary>
        public void SetCollectionNotification(bool active = true)
        {
            SetNotificationMark(collectionButton.transform, active);
        }

        /// <summary>
        /// The badge is the button's Animator; turning it off resets the first child's image to
        /// white to clear any blink state.
        /// </summary>
        private void SetNotificationMark(Transform transform, bool active)
        {
            if (transform == null)
            {
                return;
            }
            // A button without an Animator gets no badge change at all.
            Animator anim = transform.GetComponent<Animator>();

            if (anim != null)
            {
                if (active)
                {
                    anim.enabled = true;
                }
                else
                {
                    anim.enabled = false;
                    // Requires the button to have at least one child with an Image.
                    transform.GetChild(0).GetComponent<Image>().color = Color.white;
                }
            }
        }

        private void OnButtonClicked()
        {
            // Locking the canvas group blocks every button at once until OnEnable unlocks it.
            menuUICanvasGroup.interactable = false;
        }
    }
}
