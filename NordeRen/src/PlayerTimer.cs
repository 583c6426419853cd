/*
 * Runs the turn timer ring taken from the child HealthBarPanel's turnTimerImage. TurnIndicationOn
 * subtracts the time elapsed since turnResultTime from the allowed seconds and starts a coroutine.
 * That coroutine counts down in one-second steps to a warning point, plays the timer voice, then
 * drains the ring's fill in 0.05 s steps. The public methods run Init lazily when no ring has been
 * found yet.
 */
using System;
using System.Collections;
using TypeDefs.Combat;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
	public class PlayerTimer : MonoBehaviour
	{
		private float _currentTime;
		private float _time;
		private bool _isPlaying;
		private float _warningTimePercent;

		private Transform ancorPoint;

		Image circle;
		public Sprite[] phaseSprites;

		private Coroutine _timerCoroutine;
		
		void Start()
		{
			ancorPoint = transform.parent;
			Init();
		}

		private void LateUpdate()
		{
			if(circle == null)
			{
				return;
			}
			// Keeps the ring under the parent's x and z while leaving its own height unchanged.
			Vector3 tempPos = new Vector3(ancorPoint.position.x, circle.transform.position.y, ancorPoint.position.z);
			circle.transform.position =  tempPos;
		}

		public void Init()
		{
			if(gameObject.GetComponentInChildren<HealthBarPanel>() != null)
			{
				circle = gameObject.GetComponentInChildren<HealthBarPanel>().turnTimerImage;
				// Fraction of the remaining time at which the warning starts.
				_warningTimePercent = AMonoSingleton<VConfigs>.Instance.GetCombatSettings().timeoutWarning;
			}
		}

		public void TurnIndicationOn(int time, DateTime turnResultTime)
		{
			if(circle == null)
			{
				Init();
			}

			if(time <= 0)
			{
				GameLogger.Log("Time is 0!", GameLogger.LogLevel.VERBOSE);
			}

			if(!_isPlaying)
			{
				// DateTime.Now is local time, so turnResultTime must be local too. For example, 30
				// s allowed with 5 s elapsed gives 25. No coroutine starts if no time is left, and
				// calls made while a timer runs are ignored.
				_time = (float)(time - (DateTime.Now - turnResultTime).TotalSeconds);
				if(_time > 0f)
					_timerCoroutine = StartCoroutine(TimerCoroutine());
			}
		}

		public void TurnIndicationOff()
		{
			if(circle == null)
			{
				Init();
			}
			StopTimer();

			if(_timerCoroutine != null) {
				StopCoroutine(_timerCoroutine);
				_timerCoroutine = null;
			}
		}

		public void SetIndication(CombatCharacter.Phase phase)
		{
			if(circle == null)
			{
				Init();
			}

			// Phases not listed leave the ring unchanged.
			switch(phase)
			{
				case CombatCharacter.Phase.WAIT:
				case CombatCharacter.Phase.NOT_YET:
				circle.enabled = false;
				break;

				case CombatCharacter.Phase.ON_TURN:
				case CombatCharacter.Phase.DEFENSE:
				circle.sprite = phaseSprites[0];
				circle.enabled = true;
				circle.fillAmount = 1;
				break;

				case CombatCharacter.Phase.OFFENSE:
				circle.sprite = phaseSprites[1];
				circle.enabled = true;
				circle.fillAmount =1.0f;
				break;
			}
		}

		private void StopTimer()
		{
			_isPlaying = false;
			circle.fillAmount = 1.0f;
		}

		private IEnumerator TimerCoroutine()
		{
			// With 25 s remaining and a warning fraction of 0.2, the silent phase runs from 25
			// down to 5, about 20 s; the ring then drains from 4/5 over roughly 4 s.
			var warningTime = _warningTimePercent * _time;
			_isPlaying = true;
			_currentTime = _time;
			while (_currentTime > warningTime && _isPlaying)
			{
				_currentTime--;
				yield return new WaitForSeconds(1);
			}
			_currentTime--;

			if (_isPlaying)
			{
				AMonoSingleton<VSound>.Instance.PlayVoiceSound(CombatSFX.VoiceSound.TIMER);
			}
			
			while (_currentTime > .01f && _isPlaying)
			{
				circle.fillAmount = _currentTime / warningTime;
				_currentTime = _currentTime - 0.05f;
				yield return new WaitForSeconds(0.05f);
			}
			StopTimer();
		}
	}
}
