/*
 * Shows the attack preview for one tower point: the player's character, the defender or a
 * placeholder when the trap hides it, and the trap's details. Init wires the buttons and builds
 * these views. The battle button asks the clan module to attack and starts listening for the
 * server's MatchFound event. A successful match switches the panel to a loading state and stops
 * listening, while a failed one returns to the clan page and shows an error. OnDestroy removes the
 * listener in case no match event arrived.
 */
using TypeDefs.Character;
using TypeDefs.Clans;
using TypeDefs.Clans.ClanData;
using TypeDefs.Codes;
using TypeDefs.General.Matchmaking;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

namespace NordeRen
{
	public class ClanSearchEnemyPanel : MonoBehaviour
	{
		public Text              nameLabel;
		public Transform         team1Parent;
		public Transform         team2Parent;

		public GameObject        loadingLabel;
		public SearchEnemyConsums searchEnemyConsums;
		public Button            backButton;
		public Button            battleButton;
		public Button 			 waitButton;
		public Transform 	     characterViewPrefab;

		public Transform         trapContainer;
		public BattleSpecialMoveInfoPanel trapInfoPanel;

		private void OnDestroy()
		{
			if (VServer.Exist)
			{
				VServer.Instance.RemoveEventCallback(EventCode.MatchFound, OnGameEvent);
			}
		}
		
		public void Init(TypeDefs.Character.Character myCharacter, TypeDefs.Character.Character opponentCharacter, string trapUID, int chosenTowerLevel, int chosenSlotID, UnityAction closeCallback)
		{
			// Party state from earlier matchmaking is cleared before a new attack can start.
			NordeRen.Instance.MM.ResetPartyVariables();
			if (closeCallback != null)
			{
				backButton.onClick.AddListener(closeCallback);
			}
			// The lambda captures the character UID, tower level and slot passed to Init, so the
			// click needs no other state.
			battleButton.onClick.AddListener(()=> OnBattleButtonClick(myCharacter.UID, chosenTowerLevel, chosenSlotID));
			nameLabel.text = VLocale.Instance.Text("SID_TOWER_POINT_ATTACK");
			// The defender is hidden only when trapUID is exactly "TRAP_INVISIBLE"; a null or
			// empty UID still shows it.
			InitAllCharacters(myCharacter, opponentCharacter, trapUID != "TRAP_INVISIBLE");
			searchEnemyConsums.Init();
			if (!string.IsNullOrEmpty(trapUID))
			{
				InitTrapInfo(trapUID);
			}
		}

		private void InitAllCharacters(TypeDefs.Character.Character playerCharacter, TypeDefs.Character.Character opponentCharacter, bool isVisible)
		{
			CharIconView playerPanel = CreateCharaсterView(true, playerCharacter.Level, playerCharacter.UID, NordeRen.Instance.User.Profile.Name, team1Parent, this.characterViewPrefab);
			playerPanel.ShowAvatar(0.3f);
			if (isVisible)
			{
				CharIconView enemyPanel = CreateCharaсterView(false, opponentCharacter.Level, opponentCharacter.UID, opponentCharacter.Name, team2Parent, this.characterViewPrefab);
				enemyPanel.ShowAvatar(0.3f);
			}
			else
			{
				// The placeholder uses level -1, the UID "RANDOM" and a question-mark name in
				// place of the hidden defender.
				CharIconView enemyPanel = CreateCharaсterView(false, -1, "RANDOM", VLocale.Instance.Text("SID_QUESTION_MARK"), team2Parent, this.characterViewPrefab);
				enemyPanel.ShowAvatar(0.3f);
			}
		}
		
		private void InitTrapInfo(string trapUID)
		{
			trapContainer.gameObject.SetActive(true);
			SMInfo trapInfo = VConfigs.Instance.GetClanTrapInfo(trapUID);
			if (trapInfo == null)
			{
				GameLogger.Log(string.Format("SMInfo not found for {0} trap", trapUID), GameLogger.LogLevel.ERROR);
				return;
			}
			// The trap's details are shown at level 0.
			SMBase trapBase = new SMBase(trapInfo, 0);
			trapInfoPanel.Init(trapBase, -1, false, false);
		}
		
		private CharIconView CreateCharaсterView(bool isPlayerTeam, int charLevel, string charUID, string userName, Transform parent, Transform prefab)
		{
			Transform charView = Instantiate(prefab, parent, false);
			CharIconView charPanel = charView.GetComponent<CharIconView>();
			charPanel.Init(isPlayerTeam, charLevel, charUID, -1, userName, null, PartyPlayerInfo.Status.READY);
			charPanel.HideCloseButton();
			charPanel.ShowAvatar(0.3f);
			
			if (!isPlayerTeam)
			{
				// The enemy view is moved to the front of its parent's children.
				charView.transform.SetAsFirstSibling();
			}

			return charPanel;
		}
		
		private void ChangeToMatchFoundState()
		{
			backButton.gameObject.SetActive(false);
			battleButton.gameObject.SetActive(false);
			waitButton.gameObject.SetActive(false);
			loadingLabel.SetActive(true);
			searchEnemyConsums.gameObject.SetActive(false);
		}
		
		private void GoBackToMyClanPage()
		{
			SocialPanel socialPanel = VUI.Instance.OverlayCanvas.GetComponentInChildren<SocialPanel>(true);
			// Panels are closed only when the social panel exists and its active tab index is 2;
			// otherwise the current panels stay open.
			if (socialPanel != null && socialPanel.ActiveTabIndex == 2)
			{
				VUI.Instance.CloseAllFullPanelsAbove(socialPanel.PanelID, false);
			}
		}
		
		private void OnGameEvent(EventCode eCode, Dictionary<byte, object> parameters)
		{
			switch (eCode)
			{
				case EventCode.MatchFound:
				{
					bool isOK = NordeRen.Instance.MM.ProcessMatchFoundEvent(parameters);
					if (!isOK)
					{
						GoBackToMyClanPage();
						VUI.Instance.ShowInfoPanel(VLocale.Instance.Text("SID_OOPS"),
							VLocale.Instance.Text("SID_MATCH_CANT_BE_STARTED"), -1);
						return;
					}
					ChangeToMatchFoundState();
					if (VServer.Exist)
					{
						VServer.Instance.RemoveEventCallback(EventCode.MatchFound, OnGameEvent);
					}
				}
				break;
			}
		}

		private void OnBattleButtonClick(string myCharacterUID, int chosenTowerLevel, int chosenSlotID)
		{
			backButton.gameObject.SetActive(false);
			battleButton.gameObject.SetActive(false);
			waitButton.gameObject.SetActive(true);
			// The listener is registered before the attack request is sent, so a MatchFound reply
			// to that request is handled.
			VServer.Instance.AddEventCallback(EventCode.MatchFound, OnGameEvent);
			NordeRen.Instance.Clan.AttackTowerPoint(myCharacterUID, chosenTowerLevel, chosenSlotID);
		}

		public static GameObject GetPrefab()
		{
			return VAssets.Instance.GetMainScenePrefab("ClanSearchEnemyPanel");
		}
	}
}
