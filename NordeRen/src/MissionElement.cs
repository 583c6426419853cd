/*
 * Builds one row of the missions or achievements list from a Task or an Achievement, and handles
 * collecting its reward. Init and InitForAchieve compare progress and reward fields to pick a
 * layout: in progress, complete with a pick-up button, collected, or top level.
 * SetUpRewardContainer then fills in the reward icons. A pick-up click asks NordeRen.Instance.User
 * for the reward. For a mission the response destroys the row; for an achievement it redraws the
 * row through InitForAchieve with the returned Achievement and also reports it to the Social API
 * and analytics.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TypeDefs.Activities.Achievs;
using TypeDefs.Activities;
using TypeDefs.Resources;
using UnityEngine.SocialPlatforms;

namespace NordeRen
{
	public class MissionElement: MonoBehaviour
	{
		public GameObject resourcePrefab;
		public Image missionImage;
		public Text missionName;
		public Text missionDescText;
		public Button pickUpBtn;
		public Transform rewardBlockContainer;
		public Transform missionCompleteBlockContainer;
		public GameObject missionActiveBlock;
		public GameObject completeLabel;
		public GameObject nameProgressPart;
		public GameObject rewardPart;
		public GameObject missionCompleteGO;
		public GameObject rewardGO;
		public GameObject achievementImageContainer;
		public Image achievementImage;
		public Text achievementLvl;
		public GameObject progressContainer;
		public Slider missionProgressBar;
		public Text missionProgressText;
		public GameObject progressCompleteContainer;
		public Text missionProgressCompleteText;

		/// <summary>
		/// True only while the row shows an achievement whose reward can be picked up;
		/// InitForAchieve sets it and the reward response clears it.
		/// </summary>
		public bool IsUncollectedAchieve { get; private set; }

		/// <summary>
		/// Called with the uid or type and a level after a reward is collected; InitForAchieve
		/// keeps the earlier value when it is passed null.
		/// </summary>
		private UnityAction<string, int> _collectCallback;

		#region Mission

		/// <summary>
		/// A null reward means the task is done and collected, so the row is greyed out. Otherwise
		/// a count at or above maxCount shows the pick-up layout, and a lower count shows the
		/// progress bar.
		/// </summary>
		public void Init(Task task, UnityAction<string, int> collectCallback)
		{
			_collectCallback = collectCallback;
			missionName.text = VLocale.Instance.Text(task.title);
			missionDescText.text = VLocale.Instance.Text(task.description);
			
			if(task.reward != null)
			{
				if(task.progress.count >= task.progress.maxCount)
				{
					//Complete block
					SetUpCompleteBlock(task);
				}
				else
				{
					// The count is cast to float before dividing so the ratio is not truncated:
					// count 3 of maxCount 10 gives 0.3 and the text "3/10".
					missionProgressBar.value = (float)task.progress.count / task.progress.maxCount;
					missionProgressText.text = task.progress.count.ToString() + "/" + task.progress.maxCount.ToString();
				}
				
				// This runs for both the complete and the in-progress case, so a completed task
				// gets reward icons in rewardBlockContainer as well as in
				// missionCompleteBlockContainer.
				SetUpRewardContainer(task.reward, rewardBlockContainer);
			}
			else
			{
				//Complete and reward collected block
				SetUpEmptyBlock();			
			}
			missionImage.sprite = VAssets.Instance.GetIconForMission(task.uid);

		}
		
		#endregion

		#region Achievement

		/// <summary>
		/// Layout choice, traced: level 3 with consumedReward 1 differs by 2, so the complete block
		/// is shown and the row is marked uncollected. Level 2, consumedReward 2 and count 12 of 10
		/// shows the top-level view. Level 2, consumedReward 1 and count 5 of 10 shows the bar at
		/// 0.5.
		/// </summary>
		public void InitForAchieve(Achievement achievement, UnityAction<string, int> collectCallback)
		{
			IsUncollectedAchieve = false;
			// Null keeps the stored callback; OnGetAchievementReward relies on this when it
			// redraws the row.
			if (collectCallback != null)
			{
				_collectCallback = collectCallback;
			}

			// The text keys are built from the type, so type X uses SID_X_TITLE and SID_X_DESC.
			missionName.text = VLocale.Instance.Text("SID_" + achievement.type + "_TITLE");
			missionDescText.text = VLocale.Instance.Text("SID_" + achievement.type + "_DESC");
			
			if (achievement.reward != null)
			{
				// A count equal to maxCount does not take this branch; only a strictly greater
				// count or a level gap above one does.
				if (achievement.level - achievement.consumedReward > 1 || achievement.progress.count > achievement.progress.maxCount)
				{
					if (achievement.level == achievement.consumedReward)
					{
						SetUpMaxAchieveLevel(achievement);
					}
					else
					{
						//Complete block
						SetUpCompleteBlock(achievement);
						IsUncollectedAchieve = true;
					}
				}
				else
				{
					SetUpRewardContainer(achievement.reward, rewardBlockContainer);
					missionProgressBar.value = (float)achievement.progress.count / achievement.progress.maxCount;
					missionProgressText.text = achievement.progress.count.ToString() + "/" + achievement.progress.maxCount.ToString();
					rewardGO.SetActive(true);
					missionCompleteGO.SetActive(false);
				}
			}
			else
			{
				// Complete and reward collected block
				GameLogger.Log("Reward is null", GameLogger.LogLevel.ERROR);
			}
			// These steps run on every path, including a null reward, so the achievement badge
			// always replaces the mission image. The badge base and the level text both come from
			// consumedReward.
			missionImage.enabled = false;
			achievementImageContainer.SetActive(true);
			achievementImageContainer.GetComponent<Image>().sprite = VAssets.Instance.GetAchieveBase(achievement.consumedReward);
			achievementImage.sprite = VAssets.Instance.GetIconForMission(achievement.type);
			achievementLvl.text = achievement.consumedReward.ToString();
		}

		#endregion

		#region Inner

		/// <summary>
		/// Clears the container and adds one resourcePrefab instance per resource, so an empty list
		/// leaves it empty. Destroy is deferred to the end of the frame, so the old children sit
		/// beside the new ones until then.
		/// </summary>
		private void SetUpRewardContainer(List<Resource> rewardList, Transform parentTransform)
		{
			if (resourcePrefab == null)
			{
				GameLogger.Log("No resource prefab!", GameLogger.LogLevel.ERROR);
				return;
			}
			foreach(Transform ob in parentTransform)
			{
				Destroy(ob.gameObject);
			}
			
			for(int i = 0; i < rewardList.Count; i++)
			{
				GameObject g = Instantiate(resourcePrefab, parentTransform, false);
				g.GetComponent<ResourceContainer>().Init(rewardList[i],false,true,false);
			}	
		}
		
		/// <summary>
		/// Collected state: hides the progress and reward parts, shows the complete label, and
		/// switches off the row's Button plus any animation and click-sound components so the row
		/// can no longer be pressed.
		/// </summary>
		private void SetUpEmptyBlock()
		{
			nameProgressPart.SetActive(false);
			rewardPart.SetActive(false);
			completeLabel.SetActive(true);
			
			if(missionActiveBlock.GetComponent<ButtonAnimation>() != null)
				missionActiveBlock.GetComponent<ButtonAnimation>().enabled = false;
			if(missionActiveBlock.GetComponent<ButtonClickSound>() != null)
				missionActiveBlock.GetComponent<ButtonClickSound>().enabled = false;
			
			missionActiveBlock.GetComponent<Button>().enabled = false;
		}

		/// <summary>
		/// Ready-to-collect state for a mission. The text always reads maxCount/maxCount, and both
		/// pickUpBtn (when assigned) and the whole missionActiveBlock button request the reward.
		/// This method adds the ButtonAnimation and ButtonClickSound components that
		/// SetUpEmptyBlock looks for.
		/// </summary>
		private void SetUpCompleteBlock(Task task)
		{
			missionCompleteGO.SetActive(true);
			rewardGO.SetActive(false);
			progressContainer.SetActive(false);
			progressCompleteContainer.SetActive(true);
			
			SetUpRewardContainer(task.reward, missionCompleteBlockContainer);
			
			missionProgressCompleteText.text = task.progress.maxCount.ToString() + "/" + task.progress.maxCount.ToString();
			
			if (pickUpBtn != null)
				pickUpBtn.onClick.AddListener(delegate {
					OnPickUpClick(task);
				});
			
			missionActiveBlock.AddComponent<ButtonAnimation>();
			missionActiveBlock.AddComponent<ButtonClickSound>();
			missionActiveBlock.GetComponent<Button>().onClick.AddListener( delegate { OnPickUpClick(task); } );
			
		}
		
		/// <summary>
		/// The reward and target come from the config entry that VConfigs matches to the user's
		/// consumedReward, while the count comes from the user's record. If no entry is found, the
		/// method logs and returns without changing the layout.
		/// </summary>
		private void SetUpCompleteBlock(Achievement userAchieve)
		{
			Achievement achieveInfo = VConfigs.Instance.GetAchievementByConsumedReward(userAchieve);
			if (achieveInfo == null)
			{
				GameLogger.Log("Can't find Achievement info for " + userAchieve.type, GameLogger.LogLevel.ERROR);
				return;
			}
			rewardGO.SetActive(false);
			missionCompleteGO.SetActive(true);
			
			SetUpRewardContainer(achieveInfo.reward, missionCompleteBlockContainer);
			missionProgressBar.value = (float)userAchieve.progress.count / achieveInfo.progress.maxCount;
			missionProgressText.text = userAchieve.progress.count.ToString() + "/" + achieveInfo.progress.maxCount.ToString();
			
			if (pickUpBtn != null)
			{
				// Earlier listeners are cleared so that repeated InitForAchieve calls on the same
				// row leave one request per click.
				pickUpBtn.onClick.RemoveAllListeners();
				pickUpBtn.onClick.AddListener(delegate
				{
					OnPickUpClick(userAchieve.type);
				});
			}
		}
		
		/// <summary>
		/// Top-level state: shows the progress numbers and the complete label, with neither the
		/// reward section nor the pick-up section visible.
		/// </summary>
		private void SetUpMaxAchieveLevel(Achievement achievement)
		{
			missionProgressBar.value = (float)achievement.progress.count / achievement.progress.maxCount;
			missionProgressText.text = achievement.progress.count.ToString() + "/" + achievement.progress.maxCount.ToString();
			missionCompleteGO.SetActive(false);
			rewardGO.SetActive(false);
			completeLabel.SetActive(true);

		}

		#endregion

		#region Rewards

		/// <summary>
		/// Sends the task uid and maxCount; the reply arrives in OnGetMissionRewardResponse.
		/// </summary>
		private void OnPickUpClick(Task task)
		{
			NordeRen.Instance.User.GetMissionReward(task.uid, task.progress.maxCount, OnGetMissionRewardResponse);
		}

		/// <summary>
		/// Plays the resources-added effect, notifies the owner, then destroys this row, so a
		/// collected mission leaves the list.
		/// </summary>
		private void OnGetMissionRewardResponse(string uid, int level)
		{
			VUI.Instance.ShowResourcesAddedVFX(missionCompleteBlockContainer);
			if(_collectCallback != null) {_collectCallback(uid, level);}
			GameObject.Destroy(gameObject);
		}
		
		/// <summary>
		/// Sends only the achievement type; the reply carries the updated Achievement.
		/// </summary>
		private void OnPickUpClick(string achievementType)
		{
			NordeRen.Instance.User.GetAchievementReward(achievementType, OnGetAchievementReward);
		}

		private void OnGetAchievementReward(Achievement achievement)
		{
			// Unity's overloaded equality treats a destroyed object as null, so a reply that
			// arrives after the row is gone is ignored.
			if (this == null)
			{
				return;
			}
			IsUncollectedAchieve = false;
			VUI.Instance.ShowResourcesAddedVFX(missionCompleteBlockContainer);
			// Redraws the row from the returned achievement, which may show the next level's
			// progress or the complete view again; passing null keeps the stored callback.
			InitForAchieve(achievement, null);
			if (_collectCallback != null)
			{
				_collectCallback(achievement.type, achievement.consumedReward);
			}
			
			ReportAchievement(achievement);
			
			VAnalytics.Instance.AchievementEnd(achievement.type, achievement.consumedReward);
		}
		

		/// <summary>
		/// Looks up the platform ID for the type and consumedReward and reports it at 100 percent,
		/// but only when the local user is signed in. A missing ID or a user who is not signed in
		/// only logs a warning.
		/// </summary>
		private void ReportAchievement(Achievement achieve)
		{
			GameLogger.Log(GetAchievementGPGSID(achieve.type, achieve.consumedReward), GameLogger.LogLevel.VERBOSE);
            if (Social.localUser.authenticated)
            {
                // unlock achievement (achievement ID "Achievement_ID" from the signed-in player's list of achievements)
                string achievementId = GetAchievementGPGSID(achieve.type, achieve.consumedReward);
                if (!string.IsNullOrEmpty(achievementId))
                {
                    Debug.Log(achievementId);
                    Social.ReportProgress(achievementId, 100, (bool result) =>
                    {
						GameLogger.Log(result ? "Reported achievement" : "Failed to report achievement", GameLogger.LogLevel.VERBOSE);
                    });
                }
                else
                {
                    GameLogger.Log("No achievement for !" + achieve.type + " level " + achieve.consumedReward, GameLogger.LogLevel.WARNING);
                }
            }
            else
            {
				GameLogger.Log("User is not authenticated!", GameLogger.LogLevel.WARNING);
            }		               
		}
		
		/// <summary>
		/// Loads the user's achievements through the Social API and logs each one's id, percent,
		/// completed flag and last reported date in a single message.
		/// </summary>
		private void LogAllAchievements()
		{
			Social.LoadAchievements( (IAchievement[] achievements) =>
			{
				if (achievements.Length > 0)
				{
					GameLogger.Log("Got " + achievements.Length + " achievement instances", GameLogger.LogLevel.ERROR);
					string myAchievements = "My achievements:\n";
					foreach (IAchievement achievement in achievements)
					{
						myAchievements += "\t" + achievement.id + " " + achievement.percentCompleted + " " + achievement.completed + " " + achievement.lastReportedDate + "\n";
					}

					GameLogger.Log(myAchievements, GameLogger.LogLevel.ERROR);
				}
				else
				{
					GameLogger.Log("No achievements returned", GameLogger.LogLevel.ERROR);
				}
			});		
		}

		/// <summary>
		/// Builds the key type_consumedReward, so type X at consumedReward 2 gives X_2. TryGetValue
		/// sets result to null when the key is absent, which the caller's IsNullOrEmpty check
		/// covers.
		/// </summary>
		private string GetAchievementGPGSID(string type, int consumedReward)
		{
			string result = string.Empty;
			AchievesConstList.IDs.TryGetValue(type + "_" + consumedReward.ToString(), out result);
			return result;
		}
		
		#endregion
	}
}
