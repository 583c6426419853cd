/*
 * Story entry on the fight type screen, showing the active story's image, title and countdown, a
 * lock with the required rating when the player's league is below the unlock league, or a no-story
 * label. Each enable re-reads ActiveStoryInfo. If the story is missing or expired, it shows the
 * loader, subscribes and requests the active story, and the response fills the view. When the
 * countdown runs out, the same request is sent again. Clicks reach the callback given to Init
 * unless the no-story state is set.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using TypeDefs;
using Resources	= TypeDefs.Resources;
using League	= TypeDefs.League;
using Stories	= TypeDefs.Stories;
using TimeSpan	= System.TimeSpan;

namespace NordeRen
{
	public class FightTypeStoryView: MonoBehaviour
	{
		public Button button;
		public GameObject innerPart;
		public GameObject storyInfoContainer;
		public GameObject noStoryLabel;

		public Image storyImage;
		public Text  storyTitleLabel;
		public Text  timerLabel;
		public GameObject timerContainer;

		public GameObject lockPart;
		public ResourceContainer lockedNeedRes;
		public Material grayscaleMaterial;

		public GameObject    loaderPart;
		public Loader        loader;

		UnityAction _clickCallback;
		/// <summary>
		/// Set only by ShowNoStory and never cleared in this class, so clicks stay ignored once it
		/// is set.
		/// </summary>
		bool _isNoStory;

		void OnEnable()
		{
			Init();
		}

		void OnDisable()
		{
			if (VConfigs.Exist)
				VConfigs.Instance.onGetActiveStoryEvent -= OnGetActiveStoryResponse;
		}

		/// <summary>
		/// Adds a listener on every call, so repeated calls invoke OnButtonClick repeatedly per
		/// click.
		/// </summary>
		public void Init(UnityAction clickCallback)
		{
			_clickCallback = clickCallback;
			button.onClick.AddListener(OnButtonClick);
		}

		void InitWithData(Stories.StoryInfo storyInfo)
		{
			// A response may be null or already expired, and either case shows the no-story state.
			if (IsStoryOk(storyInfo))
				SetStoryPart(storyInfo);
			else
				ShowNoStory();
		}

		void Init()
		{
			Stories.StoryInfo storyInfo = VConfigs.Instance.ActiveStoryInfo;

			if (IsStoryOk(storyInfo))
			{
				SetLoading(false);
				InitWithData(storyInfo);
			}
			else
			{
				SetLoading(true);
				VConfigs.Instance.onGetActiveStoryEvent += OnGetActiveStoryResponse;
				VConfigs.Instance.GetActiveStory();
			}
		}

		bool IsStoryOk(Stories.StoryInfo storyInfo)
		{
			// A story is usable only when it exists and its end date, converted to local time, is
			// still ahead of now.
			return (storyInfo != null) && (DateTime.Now < storyInfo.endDate.ToLocalTime());
		}

		void SetStoryPart(Stories.StoryInfo storyInfo)
		{
			if (!string.IsNullOrEmpty(storyInfo.titleSprite))
			{
				Sprite sprite = VAssets.Instance.GetStorySprite(storyInfo.titleSprite);

				if (sprite != null)
				{
					storyImage.sprite = sprite;
				}
			}
			else
			{
				GameLogger.Log("titleSprite for story " + storyInfo.UID + " is empty", GameLogger.LogLevel.ERROR);
			}

			// A locked story gets no title and no countdown, so TimeEnded never fires for it.
			if(NordeRen.Instance.User.Profile.LeagueUID < VConfigs.Instance.GetSettings().storyUnlockLeague)
			{
				ShowLockedStory();
			}
			else
			{
				storyTitleLabel.text = VLocale.Instance.Text ("SID_STORY_" + storyInfo.UID + "_NAME");

				StartCoroutine(TimerCoroutine((storyInfo.endDate.ToLocalTime() - DateTime.Now).TotalSeconds));
			}
		}

		void OnGetActiveStoryResponse(Stories.StoryInfo storyInfo)
		{
			VConfigs.Instance.onGetActiveStoryEvent -= OnGetActiveStoryResponse;

			// After unsubscribing, a response that arrives while the object is inactive is
			// dropped.
			if (!gameObject.activeSelf)
				return;

			SetLoading(false);
			InitWithData(storyInfo);
		}

		/// <summary>
		/// Counts down from timeSec, one per second. For example, 0.5 shows "00h 00m 00s" once,
		/// then the next value, -0.5, ends the loop and TimeEnded requests a fresh story.
		/// </summary>
		IEnumerator TimerCoroutine(double timeSec)
		{
			string[] timeIds = { "d", "h", "m", "s" };
			if (Application.systemLanguage == SystemLanguage.Russian)
			{
				timeIds = new[] { "д", "ч", "м", "с" };
			}

			while (timeSec >= 0)
			{
				TimeSpan sec = TimeSpan.FromSeconds(timeSec);
				if (sec.Days == 0)
				{
					timerLabel.text = string.Format("{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1}",
						sec.Hours, timeIds[1], sec.Minutes, timeIds[2], sec.Seconds, timeIds[3]);
				}
				else
				{
					timerLabel.text =
						string.Format("{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}",
							sec.Days, timeIds[0], sec.Hours, timeIds[1], sec.Minutes, timeIds[2], sec.Seconds, timeIds[3]);
				}
				timeSec--;
				yield return new WaitForSeconds(1);
			}

			TimeEnded();
		}

		void ShowLockedStory()
		{
			int lockLeague = VConfigs.Instance.GetSettings().storyUnlockLeague;
			League.LeagueInfo lockLeagueInfo = VConfigs.Instance.GetLeagueInfo(lockLeague);
			SetButton(button, false);

			if(lockLeagueInfo != null)
			{
				storyImage.material = grayscaleMaterial;
				timerContainer.SetActive(false);
				storyTitleLabel.gameObject.SetActive(false);
				lockPart.SetActive (true);
				// Shows the locked league's rating requirement as the needed resource.
				lockedNeedRes.Init (new Resources.Resource (Resources.ResType.RATING, lockLeagueInfo.ratingReq, -1), false, true, false);
			}
		}

		void ShowNoStory()
		{
			_isNoStory = true;

			storyInfoContainer.SetActive(false);
			noStoryLabel.SetActive(true);
		}

		void TimeEnded()
		{
			SetLoading(true);
			VConfigs.Instance.onGetActiveStoryEvent += OnGetActiveStoryResponse;
			VConfigs.Instance.GetActiveStory();
		}

		/// <summary>
		/// The button and its animation and sound components are also switched off while the loader
		/// is shown.
		/// </summary>
		void SetLoading(bool isEnable)
		{
			innerPart.SetActive(!isEnable);
			loaderPart.SetActive(isEnable);
			if (isEnable)
				loader.EnableLoader();
			SetButton(button, !isEnable);
		}

		/// <summary>
		/// Expects ButtonAnimation and ButtonClickSound components on the button.
		/// </summary>
		void SetButton(Button button, bool isEnable)
		{
			button.enabled = isEnable;
			button.GetComponent<ButtonAnimation>().enabled = isEnable;
			button.GetComponent<ButtonClickSound>().enabled = isEnable;
		}

		void OnButtonClick()
		{
			if(!_isNoStory && _clickCallback != null)
				_clickCallback();
		}
	}
}
