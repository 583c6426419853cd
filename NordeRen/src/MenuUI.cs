/*
 * Drives the main menu panel: it fades in and out through its CanvasGroup, turns raycast blocking
 * on or off after a delay, and routes fight choices into matchmaking. The fight button opens a
 * fight-type chooser; a PVP or challenge pick creates a party of the matching combat type and
 * opens the enemy search panel, whose buttons start, stop or leave the party search. Tapping fight
 * disables the button and the character click handler, and OnEnable turns them back on, so the
 * menu re-arms each time it becomes active.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using DG.Tweening;

using TypeDefs.Combat;


namespace NordeRen
{
	public class MenuUI : GeneralPanelShowHide
	{
		public BottomMenuPanel bottomMenuPanel;
		public Button fightButton;
		public Button settingsButton;
		public CanvasGroup canvasGroup;

		public Transform mainPage;
		public CharacterInfoContainer charInfoContainer;
		public SaleButton saleButton;
		public ChatsMailButton chatsMailButton;
		public BoostsButton boostsButton;

		void Start()
		{
			bottomMenuPanel.Init();

			fightButton.onClick.AddListener(OnFightClick);
			settingsButton.onClick.AddListener(OnSettingsClick);
			boostsButton.Init();
		}

		void OnEnable()
		{
			// With no active character the container shows its default character.
			charInfoContainer.InitCharInfo(NordeRen.Instance.User.ActiveCharacter?.UID);
			GetComponent<MenuCharacterClick>().enabled = true;
			fightButton.enabled = true;
		}

		public void SetClickability(bool isClickable, float delaySec)
		{
			// The delay runs as a coroutine on this object; with a delay of 0 or less the value is
			// set before StartCoroutine returns.
			StartCoroutine(WaitCoroutine(delaySec, () => canvasGroup.blocksRaycasts = isClickable));
		}

		public void UpdateSMNotification()
		{
			charInfoContainer.EnableNotification(NordeRen.Instance.User.ActiveCharacter);
		}

		public override void Show()
		{
			// Unity's null check is also true for a destroyed object, so Show does nothing once
			// the object is gone.
			if(gameObject == null)
			{
				return;
			}

			if(IsHiding)
			{
				StopHiding();
			}

			// Activation comes after StopHiding, because a completed hide deactivates the object
			// and would otherwise leave it hidden.
			gameObject.SetActive(true);
			canvasGroup.DOFade(1f, 0.3f);
		}

		public override void Hide(bool isDestroy)
		{
			if(IsHiding)
			{
				return;
			}
			// The flag keeps a second Hide from starting another fade or destroy while one is
			// running.
			IsHiding = true;

			if(isDestroy)
			{
				// The destroy path skips the fade and runs the completion hook at once.
				OnCompleteHide();
				Destroy(gameObject);
			}
			else
			{
				canvasGroup.DOFade(0f, 0.3f).OnComplete(() =>
				{
					OnCompleteHide();
					gameObject.SetActive(false);
				});
			}
		}

		public void SetChatsNotification(bool haveNew)
		{
			chatsMailButton.SetNotification(haveNew);
		}

		protected override void StopHiding()
		{
			// Passing true completes the running fade before killing it, so a pending hide
			// finishes immediately and its completion callback runs.
			canvasGroup.DOKill(true);
		}

		private IEnumerator WaitCoroutine(float waitSec, UnityAction callback)
		{
			if(callback == null)
			{
				yield break;
			}

			if(waitSec > 0f)
			{
				yield return new WaitForSeconds(waitSec);
			}

			callback();
		}

		void StartGroupFight()
		{
			// Group, brawl and luck fights differ only in combat type, and all use the FULL_RANDOM
			// subtype; the party is created even when there is no active character, but the search
			// panel is shown only when there is one.
			NordeRen.Instance.MM.CreateParty(ArenaProperties.CombatType.GROUP, ArenaProperties.CombatSubType.FULL_RANDOM);

			if(NordeRen.Instance.User.ActiveCharacter != null)
			{
				VUI.Instance.ShowSearchEnemyPanel(NordeRen.Instance.MM.IsPartyLeader, NordeRen.Instance.User.ActiveCharacter, NordeRen.Instance.MM.ArenaProps, null, null,
					OnSearchMatchClick,
					OnStopSearchMatchClick,
					OnCloseSearchEnemyPanelClick
					);
			}
			else
			{
				GameLogger.Log("You need to have ActiveCharacter!", GameLogger.LogLevel.ERROR);
			}
		}

		public void StartBrawlFight()
		{
			NordeRen.Instance.MM.CreateParty(ArenaProperties.CombatType.DUEL, ArenaProperties.CombatSubType.FULL_RANDOM);

			if(NordeRen.Instance.User.ActiveCharacter != null)
			{
				VUI.Instance.ShowSearchEnemyPanel(NordeRen.Instance.MM.IsPartyLeader, NordeRen.Instance.User.ActiveCharacter, NordeRen.Instance.MM.ArenaProps, null, null,
					OnSearchMatchClick,
					OnStopSearchMatchClick,
					OnCloseSearchEnemyPanelClick
					);
			}
			else
			{
				GameLogger.Log("You need to have ActiveCharacter!", GameLogger.LogLevel.ERROR);
			}
		}
		public void StartTestYourLuckFight()
		{
			NordeRen.Instance.MM.CreateParty(ArenaProperties.CombatType.PVP, ArenaProperties.CombatSubType.FULL_RANDOM);

			if(NordeRen.Instance.User.ActiveCharacter != null)
			{
				VUI.Instance.ShowSearchEnemyPanel(NordeRen.Instance.MM.IsPartyLeader, NordeRen.Instance.User.ActiveCharacter, NordeRen.Instance.MM.ArenaProps, null, null,
					OnSearchMatchClick,
					OnStopSearchMatchClick,
					OnCloseSearchEnemyPanelClick
					);
			}
			else
			{
				GameLogger.Log("You need to have ActiveCharacter!", GameLogger.LogLevel.ERROR);
			}
		}


		public void OnFightClick()
		{
			// Both are turned off so further taps cannot reopen panels while the chooser is up;
			// OnEnable restores them.
			fightButton.enabled = false;
			GetComponent<MenuCharacterClick>().enabled = false;
			VUI.Instance.ShowChooseFightTypePanel(OnPVPClick, OnStoriesClick, OnChallengeClick);
		}

		void OnPVPClick()
		{
			// While a tutorial is in progress, no party is created; tutorial arena properties are
			// set instead.
			if(TutorialManager.Exist && TutorialManager.Instance.TutorialIsInProgress)
			{
				TutorialManager.Instance.SendAnalytics(25);
				NordeRen.Instance.MM.SetTutorialArenaProps();
			}
			else
			{
				NordeRen.Instance.MM.CreateParty(ArenaProperties.CombatType.PVP, ArenaProperties.CombatSubType.NONE);
			}

			if(NordeRen.Instance.User.ActiveCharacter != null)
			{
				VUI.Instance.ShowSearchEnemyPanel(NordeRen.Instance.MM.IsPartyLeader, NordeRen.Instance.User.ActiveCharacter, NordeRen.Instance.MM.ArenaProps, null, null,
					OnSearchMatchClick,
					OnStopSearchMatchClick,
					OnCloseSearchEnemyPanelClick
					);
			}
			else
			{
				GameLogger.Log("You need to have ActiveCharacter!", GameLogger.LogLevel.ERROR);
			}
		}

		void OnStoriesClick()
		{
			VUI.Instance.ShowActiveStoryPanel();
		}

		void OnChallengeClick(TypeDefs.Challenge.ChallengeInfo challengeInfo)
		{
			// Challenge types other than these three start nothing.
			switch(challengeInfo.type)
			{
				case TypeDefs.Challenge.ChallengeInfo.ChallengeType.TEAM:
					StartGroupFight();
					break;
				case TypeDefs.Challenge.ChallengeInfo.ChallengeType.BRAWL:
					StartBrawlFight();
					break;
				case TypeDefs.Challenge.ChallengeInfo.ChallengeType.TEST_TOUR_LUCK:
					StartTestYourLuckFight();
					break;
			}
		}

		void OnSettingsClick()
		{
			VUI.Instance.ShowSettingsPanel();
		}

		void OnStopSearchMatchClick()
		{
			NordeRen.Instance.MM.StopSearchPartyMatch();
		}

		void OnSearchMatchClick()
		{
			// During a tutorial, search starts the tutorial's second combat instead of
			// matchmaking.
			if(TutorialManager.Exist)
			{
				if(TutorialManager.Instance.TutorialIsInProgress)
				{
					TutorialManager.Instance.StartSecondCombat();
					return;
				}
			}

			NordeRen.Instance.MM.FindPartyMatch();
		}

		void OnCloseSearchEnemyPanelClick()
		{
			// Closing the search panel leaves the party created when the fight was chosen.
			NordeRen.Instance.MM.LeaveParty(false);
		}
	}
}
