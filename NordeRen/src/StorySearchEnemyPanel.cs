/*
 * Shows the setup screen for a story quest: its name and description, the player and NPC allies on
 * one side, the opponents on the other, and consumables. Pressing battle registers for the
 * MatchFound server event and asks the server to start the quest. The start response may log
 * analytics and sets story combat. MatchFound switches the panel to a loading state and hands the
 * event parameters to matchmaking. The callback is removed after the first MatchFound or when the
 * panel is destroyed.
 */
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Codes;
using TypeDefs.General.Matchmaking;
using TypeDefs.Stories;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;

namespace NordeRen
{
	public class StorySearchEnemyPanel : MonoBehaviour
	{
		public Text questNameLabel, questDescrLabel;
		public Transform team1ManyContainer, team2ManyContainer;
		public Transform team1OneContainer, team2OneContainer;
		public GameObject loadingLabel;
		public SearchEnemyConsums searchEnemyConsums;
		public Button backButton, battleButton, waitButton;
		public Transform characterViewPrefab, characterViewSmallPrefab;

		private StoryQuestInfo _storyQuestInfo;


		private void OnDestroy()
		{
			if (VServer.Exist)
			{
				VServer.Instance.RemoveEventCallback(EventCode.MatchFound, OnGameEvent);
			}
		}

		public void Init(StoryQuestInfo storyQuestInfo, UnityEngine.Events.UnityAction closeCallback)
		{
			_storyQuestInfo = storyQuestInfo;

			// Party state from earlier matchmaking is cleared before the screen is built.
			NordeRen.Instance.MM.ResetPartyVariables();

			if (closeCallback != null)
			{
				backButton.onClick.AddListener(closeCallback);
			}
			
			battleButton.onClick.AddListener(OnBattleButtonClick);

			// For example, uid "q1" reads "SID_QUEST_q1_NAME" and "SID_QUEST_q1_DESC".
			questNameLabel.text = VLocale.Instance.Text("SID_QUEST_" + storyQuestInfo.uid + "_NAME");
			questDescrLabel.text = VLocale.Instance.Text("SID_QUEST_" + storyQuestInfo.uid + "_DESC");

			InitAllCharacters(NordeRen.Instance.User.ActiveCharacter, storyQuestInfo.allies, storyQuestInfo.opponents);

			searchEnemyConsums.Init();
		}

		private void InitAllCharacters(
			Character playerCharacter, 
			List<NPCCharacter> allies, 
			List<NPCCharacter> opponents
		)
		{
			// For small panel
			var viewPrefab = characterViewSmallPrefab;
			var team1Parent = team1ManyContainer;
			var team2Parent = team2ManyContainer;

			// For one-on-one panel
			if (allies.Count == 0 && opponents.Count == 1)
			{
				viewPrefab = characterViewPrefab;
				team1Parent = team1OneContainer;
				team2Parent = team2OneContainer;
			}

			// Example: 2 allies and 4 opponents give teamSize 3, raised to 4. Team one gets the
			// player, 2 allies and 1 placeholder; team two gets the 4 opponents.
			int teamSize = allies.Count + 1; // +1 для игрока
			if (opponents.Count > teamSize)
			{
				teamSize = opponents.Count;
			}

			// The player's view is created before the allies, so it comes first in team one.
			var playerCharView = CreateCharaсterView(true, playerCharacter.Level, playerCharacter.UID, 
				NordeRen.Instance.User.Profile.Name, team1Parent, viewPrefab);
			playerCharView.ShowAvatar(0.3f);

			InitCharactersOfTeam(teamSize, allies, true, team1Parent, viewPrefab);
			InitCharactersOfTeam(teamSize, opponents, false, team2Parent, viewPrefab);
		}

		private void InitCharactersOfTeam(
			int teamSize, 
			List<NPCCharacter> charsList, 
			bool isPlayerTeam, 
			Transform parent, 
			Transform viewPrefab
		)
		{
			foreach (var npcCharacter in charsList)
			{
				CreateCharaсterView(isPlayerTeam, npcCharacter.level, npcCharacter.characterUID, 
					npcCharacter.name, parent, viewPrefab);
			}

			if (isPlayerTeam)
			{
				// The player takes one slot on their own team.
				--teamSize;
			}

			if (charsList.Count < teamSize)
			{
				for (int j = 0; j < (teamSize - charsList.Count); ++j)
				{
					// Placeholders are invisible and not interactive, and they pad the shorter
					// team to the same length.
					var inst = Instantiate(viewPrefab, parent, false);

					var canvasGroup = inst.gameObject.AddComponent<CanvasGroup>();
					canvasGroup.alpha = 0;
					canvasGroup.interactable = false;

					if (!isPlayerTeam)
					{
						// Each opponent-side view is moved to the front, so that column shows
						// views in reverse order of creation, with the placeholders first.
						inst.SetAsFirstSibling();
					}
				}
			}
		}

		private CharIconView CreateCharaсterView(bool isPlayerTeam, int charLevel, string charUID, string userName, Transform parent, Transform prefab)
		{
			var inst = Instantiate(prefab, parent, false);
			var charIconView = inst.GetComponent<CharIconView>();

			charIconView.Init(isPlayerTeam, charLevel, charUID, -1, userName, null, PartyPlayerInfo.Status.READY);
			charIconView.HideCloseButton();
			charIconView.ShowAvatar(0.3f);

			if (!isPlayerTeam)
			{
				inst.transform.SetAsFirstSibling();
			}

			return charIconView;
		}

		private void ChangeToMatchFoundState()
		{
			backButton.gameObject.SetActive(false);
			battleButton.gameObject.SetActive(false);
			waitButton.gameObject.SetActive(false);
			loadingLabel.SetActive(true);
			searchEnemyConsums.gameObject.SetActive(false);
		}

		private void OnGameEvent(EventCode eCode, Dictionary<byte, object> parameters)
		{
			if (eCode != EventCode.MatchFound)
			{
				return;
			}

			// The UI locks before matchmaking handles the event.
			ChangeToMatchFoundState();
			NordeRen.Instance.MM.ProcessMatchFoundEvent(parameters);

			if (VServer.Exist)
			{
				// Unregistering here means only the first MatchFound is handled.
				VServer.Instance.RemoveEventCallback(EventCode.MatchFound, OnGameEvent);
			}
		}

		private void OnStartStoryQuestResponse(OperationResponse response, bool error)
		{
			if (error || response == null || response.Parameters == null)
			{
				return;
			}

			// IS NEW
			byte key = 11;

			// Analytics fires only when the server reports the quest as new; the value is cast
			// directly to bool.
			if (response.Parameters.ContainsKey(key))
			{
				bool isNew = (bool)response.Parameters[key];

				if (isNew)
				{
					int difficulty = NordeRen.Instance.User.Profile.StoryProgress.diffuculty;
					VAnalytics.Instance.QuestStart(_storyQuestInfo.uid, difficulty);
				}
			}

			// Story combat is flagged after any successful response, whether or not the key is
			// present.
			if (NordeRen.Exist && NordeRen.Instance.MM != null)
			{
				NordeRen.Instance.MM.storyCombat = true;
			}
		}

		private void OnBattleButtonClick()
		{
			backButton.gameObject.SetActive(false);
			battleButton.gameObject.SetActive(false);
			waitButton.gameObject.SetActive(true);

			// The callback is registered before the request is sent, so a MatchFound that follows
			// the request is caught.
			VServer.Instance.AddEventCallback(EventCode.MatchFound, OnGameEvent);
			VServer.Instance.OPS.StartStoryQuest(OnStartStoryQuestResponse);
		}
		
		public static GameObject GetPrefab()
		{
			return VAssets.Instance.GetMainScenePrefab("StorySearchEnemyPanel");
		}
	}
}
