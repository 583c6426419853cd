/*
 * Shows the current group challenge on the fight-type menu. Each enable reads
 * VConfigs.ActiveChallenge. If that is null or past its end time, the view shows a loader,
 * subscribes to onGetActiveChallengeEvent and requests it again; the handler unsubscribes before
 * drawing. A valid challenge gets an icon, labels and, once the user's league reaches the team PvP
 * unlock league, a countdown that refetches at zero. Below that league the view is greyed out and
 * shows the rating needed. Taps reach the callback from Init(callback) unless ShowNoChallenge has
 * run.
 */
using System;
using System.Collections;
using TypeDefs.Challenge;
using TypeDefs.General;
using TypeDefs.Resources;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
	public class FightTypeChallengeView : MonoBehaviour
	{
		public Button button;
		public GameObject innerPart;
		public GameObject noChallengeLabel;
		public Image challengeImage;
		public Text timerLabel;
		public GameObject timerContainer;
		public GameObject lockedChallengeContainer;
		public ResourceContainer lockedNeedRes;
		public Text challengeTypeLabel;
		public Text challengeTypeMiniLabel;
		public Material grayscaleMaterial;
		public GameObject loaderPart;
		public Loader loader;

		private UnityAction<ChallengeInfo> _clickCallback;

		private bool _noActiveChallenge;
		
		private ChallengeInfo _challengeInfo;
		
		private void OnEnable()
		{
			Init();
		}

		/// <summary>
		/// Unsubscribing keeps a late response from drawing into a disabled view; the Exist check
		/// covers teardown when VConfigs is already gone.
		/// </summary>
		private void OnDisable()
		{
			if (VConfigs.Exist)
			{
				VConfigs.Instance.onGetActiveChallengeEvent -= OnGetActiveChallengeResponse;
			}
		}

		/// <summary>
		/// Public setup that stores the click target; the parameterless Init runs on every enable
		/// to load the challenge.
		/// </summary>
		public void Init(UnityAction<ChallengeInfo> clickCallback)
		{
			_clickCallback = clickCallback;
			button.onClick.AddListener(OnButtonClick);
		}

		private void Init()
		{
			_challengeInfo = VConfigs.Instance.ActiveChallenge;

			if (CheckChallengeDate(_challengeInfo))
			{
				SetLoading(false);
				InitWithData(_challengeInfo);
			}
			else
			{
				
				SetLoading(true);
				VConfigs.Instance.onGetActiveChallengeEvent += OnGetActiveChallengeResponse;
				VConfigs.Instance.GetActiveChallenge();
			}
		}

		/// <summary>
		/// The fetched challenge is checked again because the server may return none or an expired
		/// one, which leads to the no-challenge view.
		/// </summary>
		private void InitWithData(ChallengeInfo challengeInfo)
		{
			if (CheckChallengeDate(challengeInfo))
			{
				SetChallengeDescription(challengeInfo);
			}
			else
			{
				ShowNoChallenge();
			}
		}

		private bool CheckChallengeDate(ChallengeInfo challengeInfo)
		{
			// The end time is compared in local time against DateTime.Now.
			return challengeInfo != null && DateTime.Now < challengeInfo.endTime.ToLocalTime();
		}

		private void SetChallengeDescription(ChallengeInfo challengeInfo)
		{
			Sprite icon = VAssets.Instance.GetChallengeSprite(challengeInfo.type.ToString());
			if (icon != null)
			{
				challengeImage.sprite = icon;
			}

			challengeTypeMiniLabel.text = VLocale.Instance.Text("SID_GROUP_BATTLE");

			// The localization key is built from the type name, so type X reads "SID_X".
			challengeTypeLabel.text = VLocale.Instance.Text($"SID_{challengeInfo.type.ToString()}");

			if (CheckChallengeIsUnlocked())
			{
				StartCoroutine(TimerCoroutine((challengeInfo.endTime.ToLocalTime() - DateTime.Now).TotalSeconds));
			}
		}

		private void OnGetActiveChallengeResponse(ChallengeInfo challengeInfo)
		{
			VConfigs.Instance.onGetActiveChallengeEvent -= OnGetActiveChallengeResponse;
			_challengeInfo = challengeInfo;
			// When deactivated, the challenge is only stored; the next OnEnable reads
			// VConfigs.ActiveChallenge again instead.
			if (!gameObject.activeSelf)
			{
				return;
			}

			SetLoading(false);
			InitWithData(challengeInfo);
		}

		/// <summary>
		/// Under a day the day part is dropped; 90061 seconds shows "01d 01h 01m 01s". Russian
		/// system language switches to Cyrillic unit letters. Once time runs out, TimeEnded fetches
		/// the next challenge.
		/// </summary>
		private IEnumerator TimerCoroutine(double timeSec)
		{
			string[] timeIds = new[] {"d", "h", "m", "s"};
			if (Application.systemLanguage == SystemLanguage.Russian)
			{
				timeIds = new[] {"д", "ч", "м", "с"};
			}

			while (timeSec >= 0)
			{
				TimeSpan sec = TimeSpan.FromSeconds(timeSec);

				if (sec.Days == 0)
				{
					timerLabel.text = $"{sec.Hours:D2}{timeIds[1]} {sec.Minutes:D2}{timeIds[2]} {sec.Seconds:D2}{timeIds[3]}";
				}
				else
				{
					timerLabel.text = $"{sec.Days:D2}{timeIds[0]} " +
					                  $"{sec.Hours:D2}{timeIds[1]} " +
					                  $"{sec.Minutes:D2}{timeIds[2]} " +
					                  $"{sec.Seconds:D2}{timeIds[3]}";
				}

				timeSec--;
				yield return new WaitForSeconds(1);
			}

			TimeEnded();
		}

		/// <summary>
		/// Besides answering, a locked result greys the image, swaps the timer for the requirement
		/// and disables the button.
		/// </summary>
		private bool CheckChallengeIsUnlocked()
		{
			int teamPvPLeagueUnlock = VConfigs.Instance.GetSettings().teamPvPUnlockLeague;
			if (NordeRen.Instance.User.Profile.LeagueUID < teamPvPLeagueUnlock)
			{
				challengeImage.material = grayscaleMaterial;
				timerContainer.SetActive(false);
				lockedChallengeContainer.SetActive(true);
				// The requirement shown is the rating needed for the unlock league.
				lockedNeedRes.Init(new Resource(ResType.RATING, VConfigs.Instance.GetLeagueInfo(teamPvPLeagueUnlock).ratingReq));
				SetButton(button, false);
				return false;
			}
			else
			{
				return true;
			}
		}

		private void ShowNoChallenge()
		{
			// This flag is never cleared, so taps stay ignored for the rest of this component's
			// life.
			_noActiveChallenge = true;
			timerContainer.transform.parent.gameObject.SetActive(false);
			noChallengeLabel.SetActive(true);
		}

		private void TimeEnded()
		{
			SetLoading(true);
			VConfigs.Instance.onGetActiveChallengeEvent += OnGetActiveChallengeResponse;
			VConfigs.Instance.GetActiveChallenge();
		}

		/// <summary>
		/// Loading disables the button and finishing re-enables it, so SetLoading(false) must run
		/// before CheckChallengeIsUnlocked, which may disable it again.
		/// </summary>
		private void SetLoading(bool isEnable)
		{
			innerPart.SetActive(!isEnable);
			loaderPart.SetActive(isEnable);
			if (isEnable)
			{
				loader.EnableLoader();
			}

			SetButton(button, !isEnable);
		}

		/// <summary>
		/// The animation and sound components are turned off with the Button so a disabled button
		/// gives no feedback; both must exist on the button's object.
		/// </summary>
		private void SetButton(Button button, bool isEnable)
		{
			button.enabled = isEnable;
			button.GetComponent<ButtonAnimation>().enabled = isEnable;
			button.GetComponent<ButtonClickSound>().enabled = isEnable;
		}

		private void OnButtonClick()
		{
			if (!_noActiveChallenge && _clickCallback != null)
			{
				_clickCallback.Invoke(_challengeInfo);
			}
		}
	}
}
