/*
 * Shows the user's challenge points and a live countdown to the end of the active challenge. Init
 * turns the view on, adds a ButtonAnimation and starts the timer. After that, each OnEnable
 * restarts the countdown and each OnDisable stops it, so only one timer coroutine runs at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

namespace NordeRen
{
	public class ChallengeInfoContainer : MonoBehaviour {

		public Text timerLabel;

		public Text resText;

		public CanvasGroup canvasGroup;

		public GameObject challengeInfoGO;

		private bool _isInitialized;

		private void OnEnable()
		{
			if (!_isInitialized)
				return;

			if (VConfigs.Exist && VConfigs.Instance.ActiveChallenge != null)
			{
				StartCoroutine(TimerCoroutine());
			}
		}

		private void OnDisable()
		{
			StopAllCoroutines();
		}

		public void Init()
		{
			challengeInfoGO.SetActive(true);
			gameObject.AddComponent<ButtonAnimation>();
			canvasGroup.blocksRaycasts = true;
			timerLabel.transform.parent.gameObject.SetActive(true);

			if (VConfigs.Exist && VConfigs.Instance.ActiveChallenge != null)
			{
				StartCoroutine(TimerCoroutine());
			}

			resText.text = VConfigs.Instance.GetUserChallengePts().ToString();

			_isInitialized = true;
		}

		/// <summary>
		/// Works out the remaining seconds once, then counts down by one per second and stops
		/// quietly below zero.
		/// </summary>
		private IEnumerator TimerCoroutine()
		{
			float timeLeftSec = (float)(VConfigs.Instance.ActiveChallenge.endTime.ToLocalTime() - DateTime.Now).TotalSeconds;

			while (timeLeftSec >= 0)
			{
				TimeSpan sec = TimeSpan.FromSeconds(timeLeftSec);
				timerLabel.text = CreateTimeDateString(sec);

				timeLeftSec--;
				yield return new WaitForSeconds(1f);
			}
		}

		private string CreateTimeDateString(TimeSpan time)
		{
			string[] timeIds = { "d", "h", "m", "s" };
            if (Application.systemLanguage == SystemLanguage.Russian)
            {
				timeIds = new string[] { "д", "ч", "м", "с" };
			}

			// Under one day the format starts at argument 2, so the day values go unused. For
			// example, 1 day 2 h 3 m 4 s shows as "01d 02h 03m 04s".
			string forma = (time.Days == 0) ? "{2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}" : "{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}";
			return string.Format(forma, time.Days, timeIds[0], time.Hours, timeIds[1], time.Minutes, timeIds[2], time.Seconds, timeIds[3]);
		}
	}
}
