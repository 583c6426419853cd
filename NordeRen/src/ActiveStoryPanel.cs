/*
 * Shows the currently active story event: its name, description, title art, difficulty stars, a
 * countdown to its end, the chest prize for the current difficulty, and either the current quest
 * with its rewards, a chest-claim view or an all-completed view. Init(closeCallback) wires the
 * buttons once; after that, every OnEnable re-runs the private Init. The private Init uses the
 * cached ActiveStoryInfo if it is still valid, otherwise it shows the loader and asks VConfigs for
 * the active story. Quest position and difficulty are read from the user's StoryProgress each
 * time, so the panel redraws from server state after each reward claim or refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using TypeDefs.Stories;
using TypeDefs.General;
using TypeDefs.General.User;
using TypeDefs.Resources;
using TypeDefs.Utils;
using TypeDefs.Craft;
using TypeDefs.Consumables;

namespace NordeRen
{
	public class ActiveStoryPanel : MonoBehaviour
	{
		public GameObject mainPart;
		public Text timerLabel;

		public Image storyImage;
		public Image chestImage;

		public Text storyNameLabel;
		public Text storyDescriptionLabel;

		public Button mainPrizeButton;
		public GameObject chestContainer;
		public Button claimChestButton;
		public Text chestDescText;

		public Transform questsLine;
		public QuestProgressRectView questProgressRectViewPrefab;
		public GameObject questInfoContainer;
		public Text numQuestsLabel;
		public Text questNameLabel;
		public Text questDescrLabel;
		public Transform rewardsContainer;
		public Text rewardLabel;

		public GameObject storyCompleteContainer;

		public GameObject loaderContainer;
		public Loader loader;
		public Text backButtonLabel;
		public Button backButton;
		public Button nextButton;
		public Loader battleButtonLoader;
		public Button collectRewardButton;

		public ResourceContainer resViewPrefab;
		public Transform conumableViewPrefab;
		public CharItemsIcon gearViewPrefab;
		public Color questReadyColor;
		public Color questCompleteColor;
		public Text difficultyText;
		public Image[] starsContainer;
		public Sprite goldStar;
		/// <summary>
		/// Stays false until Init(closeCallback) has run, so an OnEnable that happens before the
		/// panel is configured does nothing.
		/// </summary>
		private bool _isInit = false;

		private TypeDefs.Stories.StoryInfo _storyInfo;
		private List<StoryQuestInfo> _questsList;

		/// <summary>
		/// Persists the UID of the last story shown under the PlayerPrefs key "first_shown", so it
		/// survives restarts; SetupStory writes it only when the UID changes.
		/// </summary>
		public string CurrentStory
		{
			get { return PlayerPrefs.GetString("first_shown", string.Empty); }
			set { PlayerPrefs.SetString("first_shown", value); }
		}

		private void OnEnable()
		{
			if (!_isInit)
				return;

			SetButtonsEnable(true);
			Init();
		}

		/// <summary>
		/// Drops the pending active-story subscription so a response that arrives while the panel
		/// is hidden is not handled.
		/// </summary>
		private void OnDisable()
		{
			if (VConfigs.Exist)
				VConfigs.Instance.onGetActiveStoryEvent -= OnGetActiveStoryResponse;
		}

		/// <summary>
		/// Button listeners are added on every call and never removed in this class.
		/// </summary>
		public void Init(UnityAction closeCallback)
		{
			if (closeCallback != null)
				backButton.onClick.AddListener(closeCallback);
			nextButton.onClick.AddListener(OnNextClick);
			collectRewardButton.onClick.AddListener(OnCollectRewardClick);
			mainPrizeButton.onClick.AddListener(OnChestEntryClick);
			claimChestButton.onClick.AddListener(OnOpenChestClick);

			Init();
		}

		/// <summary>
		/// Either draws the story at once or starts a request, whose result arrives through
		/// OnGetActiveStoryResponse.
		/// </summary>
		private void Init()
		{
			_isInit = true;

			StoryInfo storyInfo = VConfigs.Instance.ActiveStoryInfo;
			if (IsStoryOk(storyInfo))
			{
				SetLoading(false);
				SetupStory(storyInfo);
			}
			else
			{
				SetLoading(true);

				VConfigs.Instance.onGetActiveStoryEvent += OnGetActiveStoryResponse;
				VConfigs.Instance.GetActiveStory();
			}
		}

		/// <summary>
		/// A story counts as usable only if it exists and its end date, converted to local time, is
		/// still in the future.
		/// </summary>
		private bool IsStoryOk(StoryInfo storyInfo)
		{
			return storyInfo != null && DateTime.Now < storyInfo.endDate.ToLocalTime();
		}

		/// <summary>
		/// Picks the quest list for the user's difficulty, fills the texts, restarts the countdown
		/// and chooses which of the three states to show through CheckStoryComplete.
		/// </summary>
		private void SetupStory(StoryInfo storyInfo)
		{
			_storyInfo = storyInfo;
			UserStoryProgress userStoryProgress = NordeRen.Instance.User.Profile.StoryProgress;

			_questsList = VConfigs.Instance.GetQuestListByDifficulty(userStoryProgress.diffuculty);

			string storyUID = _storyInfo.UID;
			if (storyUID != CurrentStory)
			{
				CurrentStory = storyUID;
			}

			storyNameLabel.text = VLocale.Instance.Text("SID_STORY_" + _storyInfo.UID + "_NAME");
			storyDescriptionLabel.text = VLocale.Instance.Text("SID_STORY_" + _storyInfo.UID + "_DESC");
			difficultyText.text = VLocale.Instance.Text("SID_DIFF_" + userStoryProgress.diffuculty);

			// Gilds the first N stars for difficulty N; for example, difficulty 1 gilds only star
			// 0.
			for (int i = 0; i < userStoryProgress.diffuculty; i++)
			{
				starsContainer[i].GetComponent<Image>().sprite = goldStar;
			}

			CheckStoryComplete(userStoryProgress);

			// Stops any countdown from an earlier setup so that only one coroutine writes
			// timerLabel.
			StopAllCoroutines();
			StartCoroutine(TimerCoroutine((_storyInfo.endDate.ToLocalTime() - DateTime.Now).TotalSeconds));

			chestImage.sprite = VAssets.Instance.GetIconForChestInfo(GetChestPrizeByDifficulty());

			if(!string.IsNullOrEmpty(_storyInfo.titleSprite))
			{
				var titleSprite = VAssets.Instance.GetStorySprite(_storyInfo.titleSprite);

				if (titleSprite != null)
				{
					storyImage.sprite = titleSprite;
				}
			}
            else
            {
				GameLogger.Log("titleSprite for story " + storyInfo.UID + " is empty", GameLogger.LogLevel.ERROR);
            }
		}

		private void SetQuestPartFinished()
		{
		}

		/// <summary>
		/// When a reward is still unclaimed, the quest shown is the one before questIndex, the
		/// finished quest whose reward is pending. For example, with questIndex 3 and 5 quests it
		/// shows quest index 2 as "3/5" with the number colored. An index past the end is clamped
		/// to the last quest, and Next and Collect are hidden.
		/// </summary>
		private void SetupQuestInfo()
		{
			UserStoryProgress storyProgress = NordeRen.Instance.User.Profile.StoryProgress;
			bool isPrevRewardNotTaken = storyProgress.unclaimedQuestReward;

			int questIndex = storyProgress.questIndex;
			if (isPrevRewardNotTaken)
				questIndex--;

			bool isAllQuestsClaimed = false;
			if (questIndex >= _questsList.Count)
			{
				questIndex = _questsList.Count - 1;
				nextButton.gameObject.SetActive(false);
				collectRewardButton.gameObject.SetActive(false);

				isAllQuestsClaimed = true;
			}

			// Takes the raw questIndex, not the adjusted one, because the line marks the pending
			// quest as completed rather than current.
			SetupQuestsLine(_questsList.Count, storyProgress.questIndex, isPrevRewardNotTaken);

			string numQuestsText = null;
			if (isPrevRewardNotTaken)
				numQuestsText = "{0} <size=30><color=" + ColorUtils.ColorToHex(questCompleteColor) + ">{1}</color></size>/{2}";
			else
				numQuestsText = "{0} {1}/{2}";

			numQuestsLabel.text = string.Format(numQuestsText,
				VLocale.Instance.Text("SID_QUEST"),
				(questIndex + 1),
				_questsList.Count);

			if (!isPrevRewardNotTaken && storyProgress.questIndex < _questsList.Count)
				questNameLabel.color = questReadyColor;
			else
				questNameLabel.color = questCompleteColor;

			StoryQuestInfo questInfo = _questsList[questIndex];
			questNameLabel.text = VLocale.Instance.Text("SID_QUEST_" + questInfo.uid + "_NAME");
			questDescrLabel.text = VLocale.Instance.Text("SID_QUEST_" + questInfo.uid + "_DESC");
			SetupQuestRewards(questInfo, rewardsContainer);

			collectRewardButton.gameObject.SetActive(isPrevRewardNotTaken);
			backButton.gameObject.SetActive(!isPrevRewardNotTaken);
			// Skipped once every quest is claimed, so Next stays hidden.
			if (!isAllQuestsClaimed)
				nextButton.gameObject.SetActive(!isPrevRewardNotTaken);

			claimChestButton.gameObject.SetActive(false);

			chestDescText.text = VLocale.Instance.Text("SID_COMPLETE_STORY_FOR_CHEST");
		}

		/// <summary>
		/// Difficulty 2 with the chest already claimed shows the final completed view. Otherwise,
		/// if all quests are done and claimed, the chest can be claimed; in any other case the
		/// current quest is shown.
		/// </summary>
		private void CheckStoryComplete(UserStoryProgress userStoryProgress)
		{
			if (userStoryProgress.diffuculty == 2 && userStoryProgress.chestClaimed)
			{
				SetUpStoriesAreCompletedContainer();
			}
			else
			{
				if (AllQuestsClaimed(userStoryProgress))
				{
					SetUpQuestsCompleteContainer();
					EnableClaimChestButton();
				}
				else
				{
					SetupQuestInfo();
				}
			}
		}

		private void SetUpQuestsCompleteContainer()
		{
			questInfoContainer.SetActive(false);

			storyCompleteContainer.SetActive(true);

			nextButton.gameObject.SetActive(false);
			collectRewardButton.gameObject.SetActive(false);
			backButton.gameObject.SetActive(true);

			questsLine.gameObject.SetActive(false);
		}

		private void EnableClaimChestButton()
		{
			claimChestButton.gameObject.SetActive(true);
			chestDescText.text = VLocale.Instance.Text("SID_CONGRATS_REWARD");
		}

		private void SetUpStoriesAreCompletedContainer()
		{
			questsLine.gameObject.SetActive(false);
			mainPrizeButton.gameObject.SetActive(false);
			questInfoContainer.gameObject.SetActive(false);
			nextButton.gameObject.SetActive(false);
			collectRewardButton.gameObject.SetActive(false);
			storyCompleteContainer.SetActive(true);

			// Star index 2 is gilded here because the completed view is reached only at difficulty
			// 2, and the loop in SetupStory gilds only the stars below that index.
			starsContainer[2].GetComponent<Image>().sprite = goldStar;
		}

		/// <summary>
		/// Clears the container, then adds one view per resource, consumable and gear in that
		/// order. A null reward leaves the container empty and logs a warning.
		/// </summary>
		private void SetupQuestRewards(StoryQuestInfo storyQuestInfo, Transform parent)
		{
			rewardLabel.text = VLocale.Instance.Text("SID_REWARD") + ":";

			foreach (Transform child in parent)
			{
				Destroy(child.gameObject);
			}

			Reward reward = storyQuestInfo.reward;

			if (reward == null)
			{
				GameLogger.Log("Reward for quest is null", GameLogger.LogLevel.WARNING);
				return;
			}

			List<Resource> resources = reward.ress;
			if (resources != null)
			{
				foreach (Resource res in resources)
				{
					ResourceContainer resCont = Instantiate(resViewPrefab, parent, false);
					resCont.Init(res, false, true, false);
				}
			}

			List<StringINTPair> consumables = reward.consums;
			if (consumables != null)
			{
				foreach (StringINTPair cons in consumables)
				{
					ResRect consumableView = Instantiate(conumableViewPrefab, parent, false).GetComponent<ResRect> ();
					consumableView.InitConsumable(cons.uid, cons.weight);
					consumableView.SetPreferredSize(120f, 120f);
				}
			}

			List<Gear> gears = reward.gears;
			if (gears != null)
			{
				foreach (Gear item in gears)
				{
					CharItemsIcon charItemsIcon = Instantiate(gearViewPrefab, parent, false);
					charItemsIcon.InitGear(item, null, true, -1, true);
					charItemsIcon.MakeNotClickable();
				}
			}
		}

		/// <summary>
		/// For 5 quests with current index 2 and no pending reward, indexes 0 and 1 are completed,
		/// 2 is current, and 3 and 4 keep the prefab's look. With a pending reward, index 2 also
		/// keeps the prefab's look.
		/// </summary>
		private void SetupQuestsLine(int numQuests, int currentQuestIndex, bool isPrevRewardNotTaken)
		{
			foreach (Transform childGO in questsLine)
				Destroy(childGO.gameObject);

			int curIndex = currentQuestIndex;
			if (curIndex > numQuests)
				curIndex = numQuests;

			for (int i = 0; i < numQuests; i++)
			{
				QuestProgressRectView questView = Instantiate(questProgressRectViewPrefab, questsLine, false);

				if (!isPrevRewardNotTaken && currentQuestIndex == i)
				{
					questView.SetCurrent();
				}
				else
				{
					if (i < currentQuestIndex)
					{
						questView.SetCompleted();
					}
				}
			}
		}

		/// <summary>
		/// Passing true hides the main part, shows the loader, hides Next and Collect, and relabels
		/// Back as waiting while it stops taking raycasts. Passing false reverses all of this, and
		/// Back stays visible either way.
		/// </summary>
		private void SetLoading(bool isEnable)
		{
			mainPart.SetActive(!isEnable);

			loaderContainer.SetActive(isEnable);
			if (isEnable)
			{
				loader.EnableLoader();
			}
			SetButton(nextButton, isEnable);
			nextButton.gameObject.SetActive(!isEnable);
			collectRewardButton.gameObject.SetActive(!isEnable);

			backButton.gameObject.SetActive(true);
			if (backButtonLabel != null)
			{
				if (isEnable)
				{
					backButtonLabel.text = VLocale.Instance.Text("SID_WAITING");
				}
				else
				{
					backButtonLabel.text = VLocale.Instance.Text("SID_BACK");
				}
			}

			CanvasGroup buttonCanvGroup = backButton.GetComponent<CanvasGroup>();
			if (buttonCanvGroup != null)
			{
				buttonCanvGroup.blocksRaycasts = !isEnable;
			}
		}

		/// <summary>
		/// Passing true dims the button to alpha 0.2 and turns off its raycasts; false restores
		/// alpha 1 and input. This only has an effect when the button has a CanvasGroup.
		/// </summary>
		private void SetButton(Button button, bool isEnable)
		{
			if (button == null)
				return;

			CanvasGroup canvasGroup = button.GetComponent<CanvasGroup>();
			if (canvasGroup != null)
			{
				canvasGroup.blocksRaycasts = !isEnable;
				if (isEnable)
				{
					canvasGroup.alpha = 0.2f;
				}
				else
				{
					canvasGroup.alpha = 1;
				}
			}
		}

		/// <summary>
		/// Counts down one second per frame wait from the remaining time and drops the day part
		/// under one day. For example, 3725 s shows as "01h 02m 05s". Once the count goes below
		/// zero, TimeEnded fetches the next story.
		/// </summary>
		private IEnumerator TimerCoroutine(double timeSec)
		{
			string[] timeIds = { "d", "h", "m", "s" };
            if (Application.systemLanguage == SystemLanguage.Russian)
            {
				timeIds = new string[] { "д", "ч", "м", "с" };
			}

			while (timeSec >= 0)
			{
				TimeSpan sec = TimeSpan.FromSeconds(timeSec);

				if (sec.Days == 0)
				{
					timerLabel.text = string.Format ("{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1}", sec.Hours, timeIds[1], sec.Minutes, timeIds[2], sec.Seconds, timeIds[3]);
				}
				else
				{
					timerLabel.text = string.Format ("{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}", sec.Days, timeIds[0], sec.Hours, timeIds[1], sec.Minutes, timeIds[2], sec.Seconds, timeIds[3]);
				}

				timeSec--;
				yield return new WaitForSeconds(1f);
			}

			TimeEnded();
		}

		/// <summary>
		/// Reuses the same loading request as Init, so the response either shows the new story or
		/// closes the panel.
		/// </summary>
		private void TimeEnded()
		{
			SetLoading(true);

			VConfigs.Instance.onGetActiveStoryEvent += OnGetActiveStoryResponse;
			VConfigs.Instance.GetActiveStory();
		}

		private void SetButtonsEnable(bool isEnable)
		{
			backButton.enabled = isEnable;

			nextButton.enabled = isEnable;
			collectRewardButton.enabled = isEnable;
		}

		/// <summary>
		/// True only when questIndex has passed the last quest and no reward is waiting; a pending
		/// reward on the last quest still shows the quest view.
		/// </summary>
		private bool AllQuestsClaimed(UserStoryProgress storyProgress)
		{
			bool prevRewardTaken = !storyProgress.unclaimedQuestReward;
			bool allQuestsComplet = (storyProgress.questIndex >= _questsList.Count);

			bool retValue = prevRewardTaken && allQuestsComplet;

			return retValue;
		}

#region Callbacks
		/// <summary>
		/// Unsubscribes first so each request is handled once. The story is drawn only if it is
		/// still running and matches the UID stored in the user's progress; otherwise the panel
		/// closes.
		/// </summary>
		private void OnGetActiveStoryResponse(StoryInfo storyInfo)
		{
			VConfigs.Instance.onGetActiveStoryEvent -= OnGetActiveStoryResponse;
			UserStoryProgress storyProgress = NordeRen.Instance.User.Profile.StoryProgress;

			if (IsStoryOk(storyInfo))
			{
				if (storyProgress.storyUID == storyInfo.UID)
				{
					SetLoading(false);
					SetupStory(storyInfo);
				}
				else
				{
					GameLogger.Log("UserProfile.StoryProgress.storyUID is NOT equal to storyInfo.UID", GameLogger.LogLevel.ERROR);

					ClosePanel();
				}
			}
			else
			{
				ClosePanel();
			}
		}

		private void ClosePanel()
		{
			VUI.Instance.CloseTopGeneralPanel();
		}

		private void OnChestOpenedResponse(bool isSuccess)
		{
		}

		/// <summary>
		/// Failure re-enables Collect for another try. Success shows the next quest, or the chest
		/// view if none remain. Analytics reports the quest before questIndex, which is the one
		/// whose reward was just claimed.
		/// </summary>
		private void OnClaimQuestRewardResponse(bool isSuccess)
		{
			if (!isSuccess)
			{
				SetButton(collectRewardButton, false);
			}
			else
			{
				collectRewardButton.gameObject.SetActive(false);
				nextButton.gameObject.SetActive(true);

				VUI.Instance.ShowResourcesAddedVFX(rewardsContainer);

				UserStoryProgress storyProgress = NordeRen.Instance.User.Profile.StoryProgress;

				if (storyProgress.unclaimedQuestReward || storyProgress.questIndex < _questsList.Count)
				{
					SetupQuestInfo();
				}
				else
				{
					SetUpQuestsCompleteContainer();
					EnableClaimChestButton();
				}

				VAnalytics.Instance.QuestClaimReward(_questsList[storyProgress.questIndex-1].uid, storyProgress.diffuculty);
			}
		}

		private void OnOpenChestClick()
		{
			NordeRen.Instance.User.GetStoryChest(OnChestOpenedResponse);
		}

		private void OnNextClick()
		{
			VUI.Instance.ShowStorySearchEnemyPanel(_questsList[NordeRen.Instance.User.Profile.StoryProgress.questIndex]);
		}

		/// <summary>
		/// Dims Collect before sending the request so it can't be pressed again until
		/// OnClaimQuestRewardResponse restores or hides it.
		/// </summary>
		private void OnCollectRewardClick()
		{
			SetButton(collectRewardButton, true);
			NordeRen.Instance.User.ClaimQuestReward(OnClaimQuestRewardResponse);
		}

		/// <summary>
		/// For chest type NONE it logs instead of opening the info panel. Otherwise it looks up the
		/// chest info by the user's league and that type.
		/// </summary>
		private void OnChestEntryClick()
		{
			var chestType = GetChestPrizeByDifficulty();

			if(chestType != ChestInfo.ChestType.NONE)
			{
				VUI.Instance.ShowChestInfoPanel(VConfigs.Instance.GetChestInfoCollection().GetInfoLeagueType(NordeRen.Instance.User.Profile.LeagueUID, chestType), null, NordeRen.Instance.User.Profile.LeagueUID, null, null, null, -1f, false);
			}
            else
            {
				GameLogger.Log("ChestReward Is null!", GameLogger.LogLevel.VERBOSE);
			}
		}

		/// <summary>
		/// Indexes chestReward by the difficulty value, so the array needs an entry for every
		/// difficulty a user can reach.
		/// </summary>
		private ChestInfo.ChestType GetChestPrizeByDifficulty()
		{
            int diff = NordeRen.Instance.User.Profile.StoryProgress.diffuculty;
			return _storyInfo.chestReward[diff];
        }
#endregion
		
		public static GameObject GetPrefab()
		{
			return VAssets.Instance.GetMainScenePrefab("ActiveStoryPanel");
		}
	}
}
