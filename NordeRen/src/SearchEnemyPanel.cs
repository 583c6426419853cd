/*
 * Shows the local player's team and the enemy side as rows of character icon views while
 * matchmaking runs. One of four public Init methods builds the views into one of two container
 * pairs, one view per side or many per side, chosen by team size. Each then calls the shared Init,
 * which subscribes to the matchmaking object's party, match-found and match-update events and
 * wires the buttons. Those events fill or clear views by user ID and drive UpdateState, which
 * swaps the visible buttons, labels and canvas groups. The four view lists are shared state,
 * picked by GetListOfViews from side and team size.
 */
using System.Collections.Generic;
using TypeDefs;
using TypeDefs.Character;
using TypeDefs.Combat;
using TypeDefs.General;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TypeDefs.General.Matchmaking;

namespace NordeRen
{
	public class SearchEnemyPanel : MonoBehaviour
	{
		/// <summary>
		/// Panel states; _currentState starts at NONE, the enum's default, and UpdateState ignores
		/// a request for the state it is already in.
		/// </summary>
		private enum State
		{
			NONE = 0,
			CREATE = 1,
			SEARCH = 2,
			WAITING_SEARCH = 3,
			WAITING_CANCEL = 4,
			MATCH_FOUND = 5,
		}
		
		public Transform panel;
		public Transform team1ManyContainer;
		public Transform team2ManyContainer;
		public Transform team1OneContainer;
		public Transform team2OneContainer;
		public CanvasGroup canvasGroup;
		public Button stopSearchMatchButton;
		public Text stopSearchMatchLabel;
		public Button searchMatchButton;
		public Button backButton;
		public Text searchMatchLabel;
		public Text battleTypeLabel;
		public CanvasGroup part2CanvasGroup;
		public Transform characterViewPrefab;
		public Transform characterViewSmallPrefab;
		public GameObject getReadyLabel;
		public GameObject hintsLabel;
		public GameObject loadingLabel;
		public SearchEnemyConsums searchEnemyConsums;
		public Button challengeRatingButton;
		
		/// <summary>
		/// Views built per side; the One lists hold the views when a team has one player, the Many
		/// lists when it has more. InitForFriendChallenge adds to the One lists without recreating
		/// them, so they must already be non-null lists by then.
		/// </summary>
		public List<CharIconView> _team1OneList;
		public List<CharIconView> _enemy1OneList;

		public List<CharIconView> _team1ManyList;
		public List<CharIconView> _enemy1ManyList;

		private State _currentState;

		/// <summary>
		/// Set only by InitForFriendChallenge; while true, party updates stop moving the state
		/// between SEARCH and CREATE.
		/// </summary>
		private bool _isFriendChallenge;

		/// <summary>
		/// Runs on every enable and attaches the reconnection handler only when the NordeRen
		/// singleton exists.
		/// </summary>
		private void OnEnable()
		{
			if (NordeRen.Exist)
			{
				NordeRen.Instance.reestablishConnectionEvent += OnReestablishConnection;
			}
		}

		/// <summary>
		/// Detaches the three matchmaking handlers attached in Init plus the reconnection handler;
		/// when MM is null none of them is removed.
		/// </summary>
		private void OnDestroy()
		{
			if (NordeRen.Exist && NordeRen.Instance.MM != null)
			{
				NordeRen.Instance.MM.partyUpdateEvent -= OnPartyUpdateEventEvent;
				NordeRen.Instance.MM.matchFoundEvent -= OnMatchFoundEvent;
				NordeRen.Instance.MM.matchUpdateEvent -= OnMatchUpdateEvent;
				NordeRen.Instance.reestablishConnectionEvent -= OnReestablishConnection;
			}
		}

		/// <summary>
		/// Builds views for a normal single or group search: the leader fills one friendly slot
		/// with its own character, party members fill the next ones, remaining friendly slots and
		/// every enemy slot become empty placeholders.
		/// </summary>
		public void InitForSingleAndGroup(bool isForLeader, 
			ArenaProperties props,
			PartyInfo partyInfo, 
			UnityAction closeButtonCallback,
			UnityAction searchMatchClick, 
			UnityAction stopSearchClick)
		{
			_team1OneList = new List<CharIconView>();
			_enemy1OneList = new List<CharIconView>();

			_team1ManyList = new List<CharIconView>();
			_enemy1ManyList = new List<CharIconView>();

			// Integer division, so maxPlayers 2 gives 1 per side, 6 gives 3, and an odd 5 rounds
			// down to 2.
			int teamSize = props.maxPlayers / 2;
			int playersTeam1Left = teamSize;
			int playersTeam2Left = teamSize;
			
			// The lists are fetched after being recreated above, because GetListOfViews returns
			// whichever list object the field holds at the moment of the call.
			Transform playersTeam1Parent = GetParentForCharaсterView(true, teamSize);
			List<CharIconView> playersTeam1Views = GetListOfViews(true, teamSize);
			
			Transform playersTeam2Parent = GetParentForCharaсterView(false, teamSize);
			List<CharIconView> playersTeam2Views = GetListOfViews(false, teamSize);

			// Group layouts with more than one player per side use the small view prefab.
			Transform prefab = teamSize > 1 ? characterViewSmallPrefab : characterViewPrefab;

			// Only the leader gets its own view up front with SELECTED status; a non-leader's own
			// view comes only from the partyInfo entries.
			if (isForLeader)
			{
				Character playerCharacter = NordeRen.Instance.User.ActiveCharacter;
				
				CharIconView charView = CreateCharaсterView(true,
					playerCharacter.Level,
					playerCharacter.UID,
					NordeRen.Instance.User.Profile.ID,
					NordeRen.Instance.User.Profile.Name,
					PartyPlayerInfo.Status.SELECTED, 
					playersTeam1Parent, 
					prefab);
				
				charView.ShowAvatar(0.3f);
				
				playersTeam1Views.Add(charView);

				playersTeam1Left--;
			}

			// InitCharViewList gets the slots still free, for example 2 when teamSize is 3 and the
			// leader took one, and adds placeholders only for slots not covered by party entries.
			if (playersTeam1Left > 0)
			{
				playersTeam1Views.AddRange(InitCharViewList(true, partyInfo, playersTeam1Left, playersTeam1Parent, prefab));
			}
			
			if (playersTeam2Left > 0)
			{
				// The enemy side always starts as placeholders; OnMatchUpdateEvent fills them
				// later.
				playersTeam2Views.AddRange(InitCharViewList(false, null, playersTeam2Left, playersTeam2Parent, prefab));
			}
			
			// Init must run after the views exist, because its switch to CREATE walks the view
			// lists to clear or reset them.
			Init(searchMatchClick, stopSearchClick, teamSize, closeButtonCallback);

			if (props.combatSubType == ArenaProperties.CombatSubType.TEAM_RATED)
			{
				InitChallengeButton(props.combatType, props.combatSubType);
			}

			// && binds tighter than ||, so a leader gets a clickable button only when IsAllReady
			// holds, while a non-leader's button is always clickable.
			SetSearchMatchButtonInteraction(isForLeader && IsAllReady() || !isForLeader);
		}

		/// <summary>
		/// Builds a one-against-one layout: the local player as READY on the left, and as enemy the
		/// first player of the first team whose first entry is not the local user; only each team's
		/// first entry is looked at.
		/// </summary>
		public void InitForFriendChallenge(MatchInfo mInfo, 
			UnityAction closeButtonCallback, 
			UnityAction readyButtonClick, 
			UnityAction notReadyButtonClick)
		{
			_isFriendChallenge = true;
			
			// Sets the friend-challenge buttons and labels before Init, which may switch to CREATE
			// and rewrite some of them.
			DisableFriendChallengeUI();

			CharIconView playerView = CreateCharaсterView(true, 
				NordeRen.Instance.User.ActiveCharacter.Level, 
				NordeRen.Instance.User.ActiveCharacter.UID,
				NordeRen.Instance.User.Profile.ID, 
				NordeRen.Instance.User.Profile.Name,
				PartyPlayerInfo.Status.READY, 
				team1OneContainer,
				characterViewPrefab);
			
			playerView.ShowAvatar(0.3f);
			
			_team1OneList.Add(playerView);
			
			foreach (List<PartyPlayerInfo> playerInfo in mInfo.teams.Values)
			{
				if (playerInfo[0].pInfo.userID == NordeRen.Instance.User.Profile.ID)
					continue;

				PlayerInfo enemyInfo = playerInfo[0].pInfo;
				
				CharIconView enemyView = CreateCharaсterView(false,
					enemyInfo.character.Level,
					enemyInfo.character.UID,
					enemyInfo.userID,
					enemyInfo.name,
					PartyPlayerInfo.Status.READY, 
					team2OneContainer, 
					characterViewPrefab);
				
				enemyView.ShowAvatar(0.3f);
				
				_enemy1OneList.Add(enemyView);
				// Stops after the first opponent found, so at most one enemy view is created.
				break;
			}
			
			// The ready callback takes the search-button slot; with a null stop callback the stop
			// button gets only the internal leader or not-ready handler.
			Init(readyButtonClick, null, 1, closeButtonCallback);
		}

		/// <summary>
		/// Builds a free-for-all layout: the player's own view on the left, then maxPlayers - 1
		/// placeholders alternating between the enemy and player containers, all of them kept in
		/// the enemy list.
		/// </summary>
		public void InitForBrawl(Character playerCharacter, ArenaProperties props, UnityAction searchMatchClick, UnityAction stopSearchClick)
		{
			int teamSize = props.maxPlayers / 2;
		
			_team1ManyList = new List<CharIconView>();
			_enemy1ManyList = new List<CharIconView>();

			Transform prefab = characterViewSmallPrefab;
			
			CharIconView charView = CreateCharaсterView(true, 
				playerCharacter.Level,
				playerCharacter.UID,
				NordeRen.Instance.User.Profile.ID,
				NordeRen.Instance.User.Profile.Name,
				PartyPlayerInfo.Status.SELECTED, 
				GetParentForCharaсterView(true, teamSize), 
				prefab);
			
			charView.ShowAvatar(0.3f);

			GetListOfViews(true, teamSize).Add(charView);
			
			bool isTeam1 = false;
			
			// Trace for maxPlayers 6: i = 0, 2, 4 go to the enemy container and i = 1, 3 to the
			// player container, giving 3 right, 2 left and all 5 in the enemy list.
			for (int i = 0; i < props.maxPlayers - 1; i++)
			{
				GetListOfViews(false, teamSize).AddRange(InitCharViewList(isTeam1, null, 1, GetParentForCharaсterView(isTeam1, teamSize), prefab));
				isTeam1 = !isTeam1;
			}

			// No close callback, so the back button only closes the top panel.
			Init(searchMatchClick, stopSearchClick, teamSize, null);

			// Set after Init so it replaces the group title Init writes when teamSize is above 1.
			battleTypeLabel.text = VLocale.Instance.Text("SID_BRAWL_TITLE");

			InitChallengeButton(props.combatType, props.combatSubType);
			
			// No leader check here, unlike the other initializers.
			SetSearchMatchButtonInteraction(IsAllReady());
		}

		/// <summary>
		/// Same build as InitForSingleAndGroup except that the leader's view carries no character
		/// (level 0, null UID) and the title is set afterwards.
		/// </summary>
		public void InitForTestYourLuck( 
			bool isForLeader, 
			ArenaProperties props,
			PartyInfo partyInfo, 
			UnityAction closeButtonCallback,
			UnityAction searchMatchClick, 
			UnityAction stopSearchClick)
		{
			_team1OneList = new List<CharIconView>();
			_enemy1OneList = new List<CharIconView>();

			_team1ManyList = new List<CharIconView>();
			_enemy1ManyList = new List<CharIconView>();

			int teamSize = props.maxPlayers / 2;
			int playersTeam1Left = teamSize;
			int playersTeam2Left = teamSize;
			
			Transform playersTeam1Parent = GetParentForCharaсterView(true, teamSize);
			List<CharIconView> playersTeam1Views = GetListOfViews(true, teamSize);
			
			Transform playersTeam2Parent = GetParentForCharaсterView(false, teamSize);
			List<CharIconView> playersTeam2Views = GetListOfViews(false, teamSize);

			Transform prefab = teamSize > 1 ? characterViewSmallPrefab : characterViewPrefab;

			if (isForLeader)
			{
				// Level 0 and a null UID match what placeholders get, but this view keeps the
				// user's ID and name and has SELECTED status, so FindCharView can still match it.
				CharIconView charView = CreateCharaсterView(true,
					0,
					null,
					NordeRen.Instance.User.Profile.ID,
					NordeRen.Instance.User.Profile.Name,
					PartyPlayerInfo.Status.SELECTED, 
					playersTeam1Parent, 
					prefab);
				
				charView.ShowAvatar(0.3f);
				
				playersTeam1Views.Add(charView);

				playersTeam1Left--;
			}

			if (playersTeam1Left > 0)
			{
				playersTeam1Views.AddRange(InitCharViewList(true, partyInfo, playersTeam1Left, playersTeam1Parent, prefab));
			}
			
			if (playersTeam2Left > 0)
			{
				playersTeam2Views.AddRange(InitCharViewList(false, null, playersTeam2Left, playersTeam2Parent, prefab));
			}
			
			Init(searchMatchClick, stopSearchClick, teamSize, closeButtonCallback);

			// Written after Init so it replaces the group title.
			battleTypeLabel.text = VLocale.Instance.Text("SID_TEST_TOUR_LUCK");
			
			if (props.combatSubType == ArenaProperties.CombatSubType.TEAM_RATED)
			{
				InitChallengeButton(props.combatType, props.combatSubType);
			}

			SetSearchMatchButtonInteraction(isForLeader && IsAllReady() || !isForLeader);
		}

		/// <summary>
		/// Each call adds one more click listener; the lambda captures the two values passed in.
		/// The button must carry a ChallengeInfoContainer.
		/// </summary>
		private void InitChallengeButton(ArenaProperties.CombatType combatType, ArenaProperties.CombatSubType combatSubType)
		{
			challengeRatingButton.onClick.AddListener(() => VUI.Instance.ShowChallengeRatingPanel(combatType, combatSubType));
			challengeRatingButton.GetComponent<ChallengeInfoContainer>().Init();
		}

		/// <summary>
		/// Shared tail of every initializer: subscribes to matchmaking events, wires the buttons,
		/// shows the right containers and enters CREATE.
		/// </summary>
		private void Init(UnityAction searchMatchClick, UnityAction stopSearchClick, int teamSize, UnityAction closeButtonCallback)
		{
			NordeRen.Instance.MM.partyUpdateEvent += OnPartyUpdateEventEvent;
            NordeRen.Instance.MM.matchFoundEvent += OnMatchFoundEvent;
            NordeRen.Instance.MM.matchUpdateEvent += OnMatchUpdateEvent;

			// Read once here, so the stop button's role stays fixed: for the leader it asks to
			// cancel the search, for others it returns to CREATE as not ready.
			bool isForLeader = NordeRen.Instance.MM.IsPartyLeader;
			
			// External callbacks are added before the internal handlers, so UnityEvent runs them
			// first on each click.
			if (stopSearchClick != null)
				stopSearchMatchButton.onClick.AddListener(stopSearchClick);

			if (isForLeader)
				stopSearchMatchButton.onClick.AddListener(OnStopSearchMatchClick);
			else
				stopSearchMatchButton.onClick.AddListener(OnNotReadyClick);

			// Without a search callback the search button gets no listener at all.
			if (searchMatchClick != null)
			{
				searchMatchButton.onClick.AddListener(searchMatchClick);
				searchMatchButton.onClick.AddListener(OnSearchMatchClick);
			}

			// The button disables itself first, so further clicks do not run CloseTopGeneralPanel
			// again.
			backButton.onClick.AddListener(() =>
			{
				backButton.enabled = false;
				VUI.Instance.CloseTopGeneralPanel();
			});
			
			if (closeButtonCallback != null)
				backButton.onClick.AddListener(closeButtonCallback);

			TurnOffNotUsedContainers(teamSize);
			
			// Uses the matchmaking object's arena props, not the caller's; for try-your-luck the
			// state stays NONE and the create layout is not applied here.
			if (NordeRen.Instance.MM.ArenaProps.combatSubType != ArenaProperties.CombatSubType.TRAINING_TRY_YOUR_LUCK)
				UpdateState(State.CREATE);

			if (teamSize > 1)
				battleTypeLabel.text = VLocale.Instance.Text("SID_GROUP");
		}

		/// <summary>
		/// Keeps exactly one container active per side, the Many pair for teamSize above 1,
		/// otherwise the One pair.
		/// </summary>
		private void TurnOffNotUsedContainers(int teamSize)
		{
			if (teamSize > 1)
			{
				team1ManyContainer.gameObject.SetActive(true);
				team1OneContainer.gameObject.SetActive(false);
				team2ManyContainer.gameObject.SetActive(true);
				team2OneContainer.gameObject.SetActive(false);
			}
			else
			{
				team1ManyContainer.gameObject.SetActive(false);
				team1OneContainer.gameObject.SetActive(true);
				team2ManyContainer.gameObject.SetActive(false);
				team2OneContainer.gameObject.SetActive(true);

			}
		}

		/// <summary>
		/// Besides interactable, also turns off the click sound and animation and dims the button
		/// to alpha 0.2, adding a CanvasGroup if the button lacks one.
		/// </summary>
		private void SetSearchMatchButtonInteraction(bool isInteractable)
		{
			searchMatchButton.interactable = isInteractable;
			searchMatchButton.GetComponent<ButtonClickSound>().enabled = isInteractable;
			searchMatchButton.GetComponent<ButtonAnimation>().enabled = isInteractable;
			var canvasGroup = searchMatchButton.GetComponent<CanvasGroup>();
			if (canvasGroup == null)
				canvasGroup = searchMatchButton.gameObject.AddComponent<CanvasGroup>();
			canvasGroup.alpha = isInteractable ? 1f : 0.2f;
		}

		/// <summary>
		/// teamSize here is the number of slots to fill. A party player without a character is
		/// logged and skipped but still counted, so 3 slots with a party of 2 where one lacks a
		/// character give 1 real view plus 1 placeholder.
		/// </summary>
		private List<CharIconView> InitCharViewList(bool isPlayerTeam, PartyInfo partyInfo, int teamSize, Transform parent, Transform prefab)
		{
			List<CharIconView> viewsList = new List<CharIconView>();
			
			List<PartyPlayerInfo> partyPlayers = null;

			if (partyInfo != null)
				partyPlayers = partyInfo.players;
			
			if (partyPlayers != null)
			{
				foreach (var player in partyPlayers)
				{
					var playerCharacter = player.pInfo.character;
					if (playerCharacter == null)
					{
						GameLogger.Log("User with id = " + player.pInfo.userID + " dont have active character!", GameLogger.LogLevel.ERROR);
						continue;
					}

					CharIconView charView = CreateCharaсterView(isPlayerTeam,
						playerCharacter.Level,
						playerCharacter.UID,
						player.pInfo.userID, 
						player.pInfo.name, 
						player.status, 
						parent, 
						prefab);
					
					// Party member avatars get 0 where the local player's avatar gets 0.3f.
					charView.ShowAvatar(0);
 
					viewsList.Add(charView);
				}
			}

			int existingPlayersCount = partyPlayers == null ? 0 : partyPlayers.Count;
			int playersLeft = teamSize - existingPlayersCount;

			if (playersLeft > 0)
			{
				for (int i = 0; i < playersLeft; i++)
				{
					// Placeholder views have user ID -1, no name, no character and NONE status,
					// which FindCharView never matches and SetupViewList can reuse.
					viewsList.Add(CreateCharaсterView(isPlayerTeam,
						0,
						null,
						-1, 
						null, 
						PartyPlayerInfo.Status.NONE, 
						parent, 
						prefab));
				}
			}

			return viewsList;
		}

		/// <summary>
		/// Picks the container by side and by whether the team has more than one player, the same
		/// rule as GetListOfViews.
		/// </summary>
		private Transform GetParentForCharaсterView(bool isPlayerTeam, int teamSize)
		{
			if (isPlayerTeam)
			{
				if (teamSize > 1)
					return team1ManyContainer;
				return team1OneContainer;
			}

			if (teamSize > 1)
				return team2ManyContainer;
			return team2OneContainer;
		}

		private List<CharIconView> GetListOfViews(bool isPlayerTeam, int teamSize)
		{
			if (isPlayerTeam)
			{
				if (teamSize > 1)
					return _team1ManyList;
				return _team1OneList;
			}

			if (teamSize > 1)
				return _enemy1ManyList;
			return _enemy1OneList;
		}
		
		/// <summary>
		/// Instantiates the prefab under the parent without keeping world position and registers
		/// OnCharaсterViewUIDChanged. Enemy views are moved to first sibling, so later ones sit
		/// before earlier ones. The prefab must carry a CharIconView.
		/// </summary>
		private CharIconView CreateCharaсterView(bool isPlayerTeam, 
			int charLevel,
			string charUID,
			long userID, 
			string userName, 
			PartyPlayerInfo.Status playerStatus, 
			Transform parent, Transform prefab)
		{
			Transform charViewRectTrans = Instantiate(prefab, parent, false);
			CharIconView charView = charViewRectTrans.GetComponent<CharIconView>();
			charView.Init(isPlayerTeam, charLevel, charUID, userID, userName, OnCharaсterViewUIDChanged, playerStatus);
			
			if (!isPlayerTeam)
				charViewRectTrans.transform.SetAsFirstSibling();
			return charView;
		}

		private CharIconView FindCharView(PlayerInfo playerInfo, List<CharIconView> charViewsList)
		{
			foreach (var charView in charViewsList)
			{
				// A view matches on user ID plus an equal or empty name label, and only while its
				// status is not NONE.
				if (charView.UserID == playerInfo.userID && (charView.nameLabel.text == playerInfo.name || string.IsNullOrEmpty(charView.nameLabel.text))
				    && charView.CurrentState != PartyPlayerInfo.Status.NONE)
				{
					return charView;
				}
			}

			return null;
		}

		/// <summary>
		/// After a non-leader readies, both buttons are hidden so there is nothing left to press.
		/// </summary>
		private void ChangeNonLeaderToReady()
		{
			searchMatchButton.gameObject.SetActive(false);
			stopSearchMatchButton.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// States without a case, such as NONE, are still recorded; WAITING_CANCEL only locks the
		/// stop button and shows a wait label.
		/// </summary>
		private void UpdateState(State state)
		{
			if(_currentState == state)
				return;

			switch (state)
			{
				case State.CREATE:
					ChangeToCreateState();
					break;
				
				case State.WAITING_SEARCH:
					ChangeToWaitingMatchState();
					break;
				
				case State.WAITING_CANCEL:
					stopSearchMatchButton.enabled = false;
					stopSearchMatchLabel.text = VLocale.Instance.Text("SID_SRCH_WAIT");
					break;
				
				case State.SEARCH:
					ChangeToSearchState();
					break;
				
				case State.MATCH_FOUND:
					ChangeToMatchFoundState();
					break;
			}
			_currentState = state;
		}

		/// <summary>
		/// The stop button is shown but disabled while the search request awaits an answer, and the
		/// lower part is hidden and locked.
		/// </summary>
		private void ChangeToWaitingMatchState()
		{
			searchMatchButton.gameObject.SetActive(false);
			backButton.gameObject.SetActive(false);
			stopSearchMatchButton.gameObject.SetActive(true);
			stopSearchMatchButton.enabled = false;
			stopSearchMatchLabel.text = VLocale.Instance.Text("SID_SRCH_WAIT");
			part2CanvasGroup.alpha = 0;
			part2CanvasGroup.interactable = false;
		}

		/// <summary>
		/// Only the leader sees the stop button. Every view on both sides starts its loading
		/// display; the lists are chosen from the arena's maxPlayers / 2, which must equal the team
		/// size used at build time.
		/// </summary>
		private void ChangeToSearchState()
		{
			backButton.gameObject.SetActive(false);
			searchMatchButton.gameObject.SetActive(false);
			stopSearchMatchButton.gameObject.SetActive(NordeRen.Instance.MM.IsPartyLeader);
			stopSearchMatchButton.enabled = true;
			stopSearchMatchLabel.text = VLocale.Instance.Text("SID_SRCH_STOP");
			part2CanvasGroup.alpha = 0;
			part2CanvasGroup.interactable = false;
			hintsLabel.SetActive(true);
			var team2Views = GetListOfViews(false, NordeRen.Instance.MM.ArenaProps.maxPlayers / 2);
			var team1Views = GetListOfViews(true, NordeRen.Instance.MM.ArenaProps.maxPlayers / 2);
			foreach (var charView in team2Views)
			{
				charView.StartLoading();
			}
			foreach (var charView in team1Views)
			{
				charView.StartLoading();
			}
		}

		/// <summary>
		/// The search button is left as it was; the lower part is hidden here only for
		/// try-your-luck.
		/// </summary>
		private void ChangeToMatchFoundState()
		{
			backButton.gameObject.SetActive(false);
			hintsLabel.SetActive(false);
			getReadyLabel.SetActive(true);
			loadingLabel.SetActive(true);
			stopSearchMatchButton.gameObject.SetActive(false);
			searchEnemyConsums.gameObject.SetActive(false);
			searchEnemyConsums.gameObject.SetActive(false);
			if (NordeRen.Instance.MM.ArenaProps.combatSubType ==  ArenaProperties.CombatSubType.TRAINING_TRY_YOUR_LUCK)
			{
				part2CanvasGroup.alpha = 0;
				part2CanvasGroup.interactable = false;
			} 
		}

		/// <summary>
		/// Restores the pre-search layout. On the friendly side the local player's view is kept,
		/// views of users no longer in the party are cleared and the rest stop loading; every enemy
		/// view is cleared.
		/// </summary>
		private void ChangeToCreateState()
		{
			backButton.gameObject.SetActive(true);
			stopSearchMatchButton.gameObject.SetActive(false);
			searchMatchButton.gameObject.SetActive(true);
			getReadyLabel.SetActive(false);
			hintsLabel.SetActive(false);
			loadingLabel.SetActive(false);
			stopSearchMatchLabel.text = VLocale.Instance.Text("SID_SRCH_STOP");
			searchMatchLabel.text = VLocale.Instance.Text(NordeRen.Instance.MM.IsPartyLeader ? "SID_SRCH_SMATCH" : "SID_SRCH_JOINM");
			part2CanvasGroup.alpha = 1;
			part2CanvasGroup.interactable = true;

			long playerID = NordeRen.Instance.User.Profile.ID;
			List<PartyPlayerInfo> partyPlayers = NordeRen.Instance.MM.PartyInfo.players;
			List<CharIconView> team2Views = GetListOfViews(false, NordeRen.Instance.MM.ArenaProps.maxPlayers / 2);
			List<CharIconView> team1Views = GetListOfViews(true, NordeRen.Instance.MM.ArenaProps.maxPlayers / 2);

			foreach (var charView in team1Views)
			{
				if (charView.UserID == playerID)
					continue;
				
				if (!IsUserInTeam(charView.UserID, partyPlayers))
				{
					charView.RemoveUser();
				}
				else
				{
					charView.ResetLoading();
				}
			}
			
			foreach (var charView in team2Views)
			{
				charView.RemoveUser();
			}
			
			searchEnemyConsums.Init();
		}

		/// <summary>
		/// True only when every view on both sides is NONE or SELECTED; one view in any other
		/// status returns false, and empty lists return true.
		/// </summary>
		private bool IsAllReady()
		{
			int teamSize = NordeRen.Instance.MM.ArenaProps.maxPlayers / 2;
			List<CharIconView> team2Players = GetListOfViews(false, teamSize);
			List<CharIconView> team1Players = GetListOfViews(true, teamSize);

			foreach (var player in team1Players)
			{
				if (player.CurrentState != PartyPlayerInfo.Status.NONE
				    && player.CurrentState != PartyPlayerInfo.Status.SELECTED)
				{
					return false;
				}
			}
			
			foreach (var player in team2Players)
			{
				if (player.CurrentState != PartyPlayerInfo.Status.NONE
				    && player.CurrentState != PartyPlayerInfo.Status.SELECTED)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Each view calls this when its character UID changes, recomputing the search button for
		/// leaders and non-leaders alike.
		/// </summary>
		private void OnCharaсterViewUIDChanged()
		{
			SetSearchMatchButtonInteraction(IsAllReady());	
		}

		/// <summary>
		/// Returns the first entry with that user ID, or null when none matches.
		/// </summary>
		private PartyPlayerInfo FindPlayerInfo(long userID, List<PartyPlayerInfo> playersList)
		{
			foreach (PartyPlayerInfo pInfo in playersList)
			{
				if (pInfo.pInfo.userID == userID)
					return pInfo;
			}

			return null;
		}

		private bool IsUserInTeam(long userID, List<PartyPlayerInfo> playersList)
		{
			foreach (var playerInfo in playersList)
			{
				if (playerInfo.pInfo.userID == userID)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the dictionary key of the first team holding the user, or -1 when no team holds
		/// the user.
		/// </summary>
		private int FindTeamOfUser(long userID, MatchInfo matchInfo)
		{
			foreach (var team in matchInfo.teams)
			{
				foreach (var user in team.Value)
				{
					if (user.pInfo.userID == userID)
					{
						return team.Key;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Updates the views from a player list. The leader skips its own entry, since its view is
		/// built locally. Each other player updates the view already showing them, else the first
		/// empty view; with no empty view left that player is not shown.
		/// </summary>
		private void SetupViewList(List<CharIconView> viewsList, List<PartyPlayerInfo> playersList)
		{
			long myID = NordeRen.Instance.User.Profile.ID;
			bool isPartyLeader = NordeRen.Instance.MM.IsPartyLeader;
			foreach (var player in playersList)
			{
				long userID = player.pInfo.userID;
				
				if (isPartyLeader && userID == myID)
					continue;
				
				CharIconView charView = FindCharView(player.pInfo, viewsList);
				if (charView != null)
				{
					charView.Change(player);
				}
				else if (charView == null)
				{
					charView = FindFreeCharView(viewsList);
					if (charView != null)
					{
						charView.Change(player);
					}
				}
			}
		}

		/// <summary>
		/// Returns the first view reporting IsEmpty, or null.
		/// </summary>
		private CharIconView FindFreeCharView(List<CharIconView> charViewsList)
		{
			foreach (var charView in charViewsList)
			{
				if (charView.IsEmpty)
				{
					return charView;
				}
			}

			return null;
		}

		/// <summary>
		/// Does nothing unless the list has fewer players than views; for example 3 views and 3
		/// players return at once. Occupied views whose user is missing are cleared, and during a
		/// search they also restart loading so the slot reads as searching again.
		/// </summary>
		private void CheckLeavedUsers(List<CharIconView> viewsList, List<PartyPlayerInfo> playersList, bool isOnSearching = false)
		{
			if (playersList.Count >= viewsList.Count)
				return;

			foreach (var charView in viewsList)
			{
				// Placeholders are skipped, and during a search so are IN_PARTY views.
				if (charView.CurrentState == PartyPlayerInfo.Status.NONE || 
				    (isOnSearching && charView.CurrentState == PartyPlayerInfo.Status.IN_PARTY))
					continue;
				
				bool find = IsUserInTeam(charView.UserID, playersList);

				if (!find)
				{
					charView.RemoveUser();
					if(isOnSearching)
						charView.StartLoading();
				}
			}
		}

		/// <summary>
		/// Sets up the friend-challenge layout: search button visible as the ready button, stop
		/// button and status labels hidden, challenge title and ready text.
		/// </summary>
		private void DisableFriendChallengeUI()
		{
			stopSearchMatchButton.gameObject.SetActive(false);
			searchMatchButton.gameObject.SetActive(true);
			getReadyLabel.SetActive(false);
			hintsLabel.SetActive(false);
			loadingLabel.SetActive(false);
			stopSearchMatchLabel.text = VLocale.Instance.Text("SID_SRCH_STOP");
			searchEnemyConsums.Init();
			battleTypeLabel.text = VLocale.Instance.Text("SID_FR_CHALLENGE_T");
			searchMatchLabel.text = VLocale.Instance.Text("SID_FR_CHALLENGE_READY");
		}
		
		/// <summary>
		/// Runs after the caller's search callback, which was added to the button first.
		/// </summary>
		private void OnSearchMatchClick()
		{
			UpdateState(State.WAITING_SEARCH);

			if (!NordeRen.Instance.MM.IsPartyLeader)
			{
				ChangeNonLeaderToReady();
			}
		}

		private void OnStopSearchMatchClick()
		{
			UpdateState(State.WAITING_CANCEL);
		}

		private void OnNotReadyClick()
		{
			UpdateState(State.CREATE);
		}

		/// <summary>
		/// Picks the friendly list by the party's size rather than arena maxPlayers, so a party
		/// with more than one player updates the Many list.
		/// </summary>
		private void OnPartyUpdateEventEvent(PartyInfo partyInfo, int numPlayersBeforeTotal)
		{
            List<CharIconView> team1Views = GetListOfViews(true, partyInfo.size);
            SetupViewList(team1Views, partyInfo.players);
            CheckLeavedUsers(team1Views, partyInfo.players);
            if (!_isFriendChallenge)
            {
	            if (partyInfo.status == PartyInfo.Status.SEARCH)
	            {
		            UpdateState(State.SEARCH);
	            }
	            else if (partyInfo.status == PartyInfo.Status.CREATED)
	            {
		            UpdateState(State.CREATE);
	            }
            }

            // A leader's search button tracks IsAllReady; a non-leader's is hidden once their own
            // party entry is SELECTED, which requires that entry to be present.
            if (NordeRen.Instance.MM.IsPartyLeader)
            {
                SetSearchMatchButtonInteraction(IsAllReady());
            }
            else
            {
	            PartyPlayerInfo pInfo = FindPlayerInfo(NordeRen.Instance.User.Profile.ID, partyInfo.players);
	            searchMatchButton.gameObject.SetActive(pInfo.status != PartyPlayerInfo.Status.SELECTED);
            }
		}

		/// <summary>
		/// The panel moves to MATCH_FOUND whenever matchmaking reports a match.
		/// </summary>
		private void OnMatchFoundEvent()
		{
			UpdateState(State.MATCH_FOUND);
		}

		/// <summary>
		/// Splits the match into the local user's team and everyone else, then updates both sides
		/// and clears players who left, in search mode. Removing the user's team modifies the
		/// MatchInfo object passed in.
		/// </summary>
		private void OnMatchUpdateEvent(MatchInfo matchInfo)
		{
			int myTeam = FindTeamOfUser(NordeRen.Instance.User.Profile.ID, matchInfo);

            List<PartyPlayerInfo> team1Info = matchInfo.teams[myTeam];
            
            matchInfo.teams.Remove(myTeam);
            
            List<PartyPlayerInfo> team2Info = new List<PartyPlayerInfo>();
            foreach (var team in matchInfo.teams)
            {

                if (team.Key != myTeam)
                {
                    team2Info.AddRange(team.Value);
                }                
            }

            List<CharIconView> team1Views = GetListOfViews(true, NordeRen.Instance.MM.ArenaProps.maxPlayers / 2);
            List<CharIconView> team2Views = GetListOfViews(false, NordeRen.Instance.MM.ArenaProps.maxPlayers / 2);
            
            SetupViewList(team1Views, team1Info);
            SetupViewList(team2Views, team2Info);

			CheckLeavedUsers(team1Views, team1Info, true);
			CheckLeavedUsers(team2Views, team2Info, true);
		}

		/// <summary>
		/// On reconnection the party is left through LeaveParty(true) when matchmaking exists, and
		/// every panel is closed either way.
		/// </summary>
		private void OnReestablishConnection()
		{
			if (NordeRen.Instance.MM != null)
			{
				NordeRen.Instance.MM.LeaveParty(true);
			}
			VUI.Instance.CloseAllPanels();
		}

		/// <summary>
		/// Loads this panel's prefab by name from the main scene assets.
		/// </summary>
		public static GameObject GetPrefab()
		{
			return VAssets.Instance.GetMainScenePrefab("SearchEnemyPanel");
		}
	}
}
