/*
 * The missions page: lists the user's active missions as MissionElement rows, counts down to the
 * next UTC midnight, and shows progress toward a mission chest that can be collected from the
 * server. The list is built once, on the first OnEnable; later enables only restart the timers
 * that OnDisable stopped. Each collected mission calls back into OnMissionCompleteCollect, which
 * redraws the chest and shows the all-complete view once no rows remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TypeDefs.Consumables;
using TypeDefs.Activities;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;


namespace NordeRen
{
	public class MissionsPanel : BasePage
	{
		public Image chestImage;
		public Text chestNameLabel;
		public Text chestDescrLabel;
		
		public GameObject chestProgressContainer;
		public Transform chestProgressCellContainer;
		public QuestProgressRectView progressCellPrefab;
		public Button chestCollectButton;
		
        public ScrollRect scrollview;
        public GameObject scrollbar;
        public GameObject missionsCompleteContainer;
        public Text missionsCompleteTimerLabel;
        public GameObject missionElementPrefab;
        public Transform missionsContainer;

        public Text timerLabel;

        /// <summary>
        /// The number of rows created in InitMissionsList, lowered by one for each collected
        /// mission; at zero or below, the all-complete view is shown.
        /// </summary>
        private int _numMissions = 0;

        private void OnEnable()
        {
            // _isInit is set at the end of InitMissionsList, so rows are created only once.
            if (_isInit)
            {
                if (_numMissions <= 0)
                {
                    // The all-complete timer runs only when that view is in use.
                    StartCoroutine(TimerCoroutine(missionsCompleteTimerLabel));
                }
                StartCoroutine(TimerCoroutine(timerLabel));
            }
            else
            {
                InitMissionsList();
            }
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        public void InitMissionsList()
        {
            List<Task> missionList = NordeRen.Instance.User.Profile.ActiveMissions;

            for (int i = 0; i < missionList.Count; i++)
            {
                Task task = missionList[i];
                // Skips tasks that are complete and have no reward left; for example, count 10 of
                // 10 with a null reward creates no row.
                if (task.progress.count < task.progress.maxCount || task.reward != null)
                {
                    GameObject go = Instantiate(missionElementPrefab, missionsContainer, false) as GameObject;
                    go.GetComponent<MissionElement>().Init(task, OnMissionCompleteCollect);
                    _numMissions++;
                }
            }

            if (_numMissions <= 0)
            {
                SetAllMissionCompletedAndCollected();
            }

            StartCoroutine(TimerCoroutine(timerLabel));

            // Mission update popups are removed once the panel is built.
            MissionsController missionsController = FindObjectOfType<MissionsController>();
            if (missionsController != null)
            {
                missionsController.DestroyPopUps();
            }

            chestNameLabel.text = VLocale.Instance.Text("SID_MISSIONCHEST_NAME");
			chestDescrLabel.text = VLocale.Instance.Text("SID_MISSIONCHEST_DESC");
			
			chestCollectButton.onClick.AddListener(OnChestCollectClick);
			UpdateChestPart();

            _isInit = true;

        }

        private IEnumerator TimerCoroutine(Text textLabel)
        {
            // Seconds to the next UTC midnight, rounded up: at 23:59:58.3 UTC that is 1.7 seconds,
            // which gives 2.
            TimeSpan untilMidnight = DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow;
            var seconds = Mathf.CeilToInt((float)untilMidnight.TotalSeconds);
            // The first label update waits one frame.
            yield return null;
            // Counts down once per second and stops after showing zero. D2 pads each part to two
            // digits, so 3725 seconds shows 01h 02m 05s; a Russian system language uses Russian
            // unit letters instead.
            while (seconds >= 0)
            {
                var timeSpan = TimeSpan.FromSeconds(seconds);
                if (Application.systemLanguage == SystemLanguage.Russian)
                {
                    textLabel.text = string.Format("{0:D2}ч {1:D2}м {2:D2}с", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                }
                else
                {
                    textLabel.text = string.Format("{0:D2}h {1:D2}m {2:D2}s", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                }
                seconds--;
                yield return new WaitForSeconds(1);
            }
        }
        
		/// <summary>
		/// Below missionsTillChest it draws one cell per required mission, with the first counter
		/// cells completed: counter 2 of 5 gives five cells with two filled. At or above it, the
		/// collect button is shown instead and made clickable again.
		/// </summary>
		private void UpdateChestPart()
		{
			int counter = NordeRen.Instance.User.Profile.Stats.missionsChestCounter;
			int maxCounter = VConfigs.Instance.GetSettings().missionsTillChest;
			if(counter < maxCounter)
			{
				//Progress bar container
				chestCollectButton.gameObject.SetActive(false);
				chestProgressContainer.SetActive(true);
				
				//Clear all
				foreach(Transform tr in chestProgressCellContainer)
				{
					Destroy(tr.gameObject);
				}

                //Cells
                for (int i = 0; i < maxCounter; i++)
				{
					var newInstance = Instantiate(progressCellPrefab, chestProgressCellContainer, false);
					if(i < counter)
					{
						newInstance.SetCompleted();
					}
				}
			
			}
			else
			{
				//Chest image
				chestCollectButton.interactable = true;
				chestCollectButton.gameObject.SetActive(true);
				chestProgressContainer.SetActive(false);
			}
		}
		
		private void OnChestCollectClick()
		{
			// Stops double clicks while the request is pending; it is switched back on when the
			// request fails or when UpdateChestPart shows the button again.
			chestCollectButton.interactable = false;
			VServer.Instance.OPS.GetMissionReward("MISSION_CHEST", OnChestCollectResponse);
		}

        private void OnChestCollectResponse(OperationResponse response, bool error)
        {
            // On failure the button is made clickable again and the counter is left unchanged.
            if (error)
            {
                chestCollectButton.interactable = true;
                return;
            }

            // The counter is reduced locally by one chest's worth, so 6 with missionsTillChest 5
            // becomes 1, and the chest view is redrawn from it.
            NordeRen.Instance.User.Profile.Stats.missionsChestCounter -= VConfigs.Instance.GetSettings().missionsTillChest;
            UpdateChestPart();
            byte rewardKey = 15;

            // Reward content is read only when the reply holds rewardKey. The value is a byte
            // array that is deserialized into a ChestContentCollection, and each entry is added to
            // the user, animated when MainSceneVisualCTR exists, and sent to analytics.
            if(response.Parameters.ContainsKey(rewardKey))
            {
                var serializedReward = (byte[])response.Parameters[rewardKey];

                var contentCollection = Serializable<ChestContentCollection>.FromByteArray(serializedReward);

                if(contentCollection != null)
                {
                    List<ChestContent> rewards = contentCollection.collection;

                    foreach(ChestContent reward in rewards)
                    {
                        NordeRen.Instance.User.ProcessChestContent(reward, true);

                        if(MainSceneVisualCTR.Exist)
                            MainSceneVisualCTR.Instance.ShowChestAnimation(reward);

                        VAnalytics.Instance.OpenReceivedChest(reward.type.ToString(), "mission_reward");
                    }
                }
            }

            // Runs whether or not reward content was present.
            NordeRen.Instance.User.CollectMissionsChest();
        }

        /// <summary>
        /// Turns off scrolling, hides the scrollbar, and shows the complete container with its own
        /// countdown.
        /// </summary>
        private void SetAllMissionCompletedAndCollected()
        {
            scrollview.enabled = false;
            missionsCompleteContainer.SetActive(true);
            StartCoroutine(TimerCoroutine(missionsCompleteTimerLabel));
            scrollbar.SetActive(false);
        }

		/// <summary>
		/// Redraws the chest from the profile counter and lowers the row count; the last collection
		/// switches the page to the all-complete view.
		/// </summary>
		private void OnMissionCompleteCollect(string taskUID, int maxProgress)
		{
            UpdateChestPart();
            _numMissions--;

            if (_numMissions <= 0)
            {
                SetAllMissionCompletedAndCollected();
            }
		}
	}
}
