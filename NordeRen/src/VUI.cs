/*
 * Central singleton that builds, stacks and closes the game's UI panels across scenes. It keeps
 * two stacks. Full-screen panels (GeneralPanelShowHide) sit under the main menu page or the
 * overlay canvas; PushFullPanel and PopFullPanel keep only the top one shown. Modal popups
 * (BaseModalPanel) are created on the overlay canvas by ShowPanel or ShowPanelBig and get
 * increasing IDs. Most Show methods instantiate a content prefab, wrap it in a GeneralPanel or
 * modal, then init the content with CloseTopGeneralPanel, the modal or its ID. SceneLoaded
 * refreshes canvas, menu and loader references on every load, and Init must run first because it
 * creates both stacks.
 */
using UnityEngine.Events;
using UnityEngine;
using TypeDefs.Character;
using TypeDefs.General.Matchmaking;
using TypeDefs.Combat;
using UnityEngine.UI;
using TypeDefs.Utils;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using TypeDefs.Stories;
using TypeDefs.Resources;
using TypeDefs.General;
using System.Collections.Generic;
using TypeDefs.Clans;
using TypeDefs.Consumables;
using TypeDefs.Activities;
using TypeDefs.Craft;
using TypeDefs.Challenge;
using ClanData = TypeDefs.Clans.ClanData;

namespace NordeRen
{
    /// <summary>
    /// Visual Controller for all UI operations in all scenes
    /// Canvas for UI has "OverlayCanvas" tag
    /// </summary>
    public class VUI : AMonoSingleton<VUI>
    {
        #region public members
        /// <summary>
        /// Raised by ShowPanel after the new ModalPanel has been shown and added to _panelsStack,
        /// so handlers can already find it in the stack. ShowPanelBig adds panels without raising
        /// it.
        /// </summary>
        public event UnityAction<BaseModalPanel> modalPanelStartShowEvent;
        /// <summary>
        /// Raised by RemovePanelFromList before the panel is taken out of _panelsStack, so
        /// subscribers still see the closing panel in the stack while they run.
        /// </summary>
        public event UnityAction<BaseModalPanel> modalPanelClosedEvent;
        /// <summary>
        /// Raised by StartRemoveFullPanel just before the panel leaves _fullPanelsStack and is
        /// hidden. Panels that are already hiding or destroyed are skipped and raise nothing.
        /// </summary>
        public event UnityAction<GeneralPanelShowHide> closeFullPanelEvent;

        /// <summary>
        /// Getter returns the cached canvas when there is one, otherwise searches the scene by the
        /// "OverlayCanvas" tag; the setter only stores the value. SceneLoaded and ShowWiFiIcon are
        /// the callers here that assign it.
        /// </summary>
        public Canvas OverlayCanvas
        {
            get
            {
                // Unity's overloaded != treats a destroyed Canvas as null, so a cached canvas from
                // an unloaded scene falls through to the tag search instead of being returned.
                if (_overlayCanvas != null)
                    return _overlayCanvas;
                else //Find overlay canvas on scene
                {
                    // The result of this fallback search is not written back to _overlayCanvas, so
                    // each read before an assignment repeats the tag search and returns null when
                    // no tagged object exists.
                    GameObject canvasGO = GameObject.FindGameObjectWithTag("OverlayCanvas");
                    if (canvasGO == null)
                        return null;
                    else
                        return canvasGO.GetComponent<Canvas>();
                }
            }
            set
            {
                _overlayCanvas = value;
            }
        }
        #endregion

        /// <summary>
        /// Returns true for the base singleton's load-persistence setting; SceneLoaded re-finds the
        /// canvas, menu and loader on every load, which this instance needs if it outlives a scene.
        /// </summary>
        protected override bool DontDOnLoad { get { return true; } }


        #region private members
        /// <summary>
        /// Full-screen panels in the order they were opened. The last live entry is the visible
        /// one. On the Main scene, SceneLoaded pushes MenuUI first, so it sits at index 0 and
        /// PopFullPanel never removes it.
        /// </summary>
        private System.Collections.Generic.List<GeneralPanelShowHide> _fullPanelsStack;
        /// <summary>
        /// Modal popups in creation order. ShowPanel and ShowPanelBig give each new one the ID of
        /// the last entry plus one, starting at 1 on an empty stack. Entries leave only through
        /// RemovePanelFromList or the destroyed-entry pruning in SceneLoaded.
        /// </summary>
        private System.Collections.Generic.List<BaseModalPanel> _panelsStack;

        /// <summary>
        /// Gate read by CloseTopGeneralPanel and CloseAllPanels and set through
        /// CanCloseTopGeneralPanel. While false, both calls do nothing. CloseAllFullPanelsAbove
        /// calls PopFullPanel directly and ignores it.
        /// </summary>
        private bool _canCloseOnBackButton = true;

        /// <summary>
        /// Backing field for OverlayCanvas. Pointer-check popups in the info-panel methods read
        /// this field directly, so they depend on it having been assigned rather than on the
        /// property's tag search.
        /// </summary>
        private Canvas _overlayCanvas;

        /// <summary>
        /// Set on Main scene load and lazily in ShowLeagueListPanel, cleared on every other scene.
        /// Most full-panel methods read _menuUI.mainPage without a null check, so they need the
        /// Main scene to be loaded.
        /// </summary>
        private MenuUI _menuUI;
        /// <summary>
        /// Found under the overlay canvas when Main loads. It holds the news and shop indicators
        /// and the rating icon, and BlockUpperPanel toggles raycasts on its CanvasGroup.
        /// </summary>
        private UpperMenuPart _upperMenu;

        /// <summary>
        /// The single icon created by ShowWiFiIcon. A non-null value stops a second icon being
        /// created, and hiding destroys it.
        /// </summary>
        private GameObject _wifiIcon; //active if we have problems with connection

        /// <summary>
        /// Looked up by the "SceneLoaderLogo" tag on each scene load and kept only when found;
        /// Loader does nothing while it is null.
        /// </summary>
        private SceneLoaderLogo _loaderLogo;
        #endregion

        /// <summary>
        /// Generic init function, call once on start
        /// </summary>
        protected override void Init()
        {
            // Base initialization runs before the stacks are created.
            base.Init();
            // Both stacks are created here, and every push, pop and close method dereferences them
            // without creating them, so those methods require Init to have run.
            _fullPanelsStack = new List<GeneralPanelShowHide>();
            _panelsStack = new System.Collections.Generic.List<BaseModalPanel>();

            //subscribe to scene loading
            SceneManager.sceneLoaded += SceneLoaded;
        }

        /// <summary>
        /// sceneLoaded is a static event, so unsubscribing here stops it from calling SceneLoaded
        /// on a destroyed instance after this object goes away.
        /// </summary>
        void OnDestroy()
        {
            //unsubscribe from scene
            SceneManager.sceneLoaded -= SceneLoaded;
        }

        /// <summary>
        /// Show random search panel
        /// </summary>
        public void ShowSearchEnemyPanel(bool isPartyLeader, Character activeCharacter, ArenaProperties arenaProps, MatchInfo mInfo, PartyInfo partyInfo, UnityAction searchClick, UnityAction stopClick, UnityAction closeCallback)
        {
            // Both the frame prefab and the content prefab must exist before anything is
            // instantiated, so a missing one leaves no half-built panel behind.
            GameObject panelPrefab = GeneralPanel.GetPrefab();
            GameObject searchPrefab = SearchEnemyPanel.GetPrefab();
            if (panelPrefab != null && searchPrefab != null)
            {
                //Create general panel (background & closeButton)
                GameObject panelGO = GameObject.Instantiate(panelPrefab, _menuUI.mainPage, false) as GameObject;

                // The caller's closeCallback goes to the GeneralPanel frame here and is also given
                // to two of the content init paths below.
                GeneralPanel generalPanel = panelGO.GetComponent<GeneralPanel>();
                generalPanel.Init(false, closeCallback);

                //Create content
                GameObject searchGO = GameObject.Instantiate(searchPrefab, generalPanel.content, false) as GameObject;
                // The order of the checks matters. A DUEL arena takes the brawl layout whatever
                // its subtype. FRIEND_CHALLENGE gets the match info and a null second argument.
                // TEST_YOUR_LUCK uses its own layout only with SINGLE_RATING. Every other
                // combination, including TEST_YOUR_LUCK with another subtype, falls to the
                // single/group layout.
                SearchEnemyPanel searchEnemyPanel = searchGO.GetComponent<SearchEnemyPanel>();
                if (arenaProps.combatType == ArenaProperties.CombatType.DUEL) // for premade arena build the window to names of 2 characters
                    searchEnemyPanel.InitForBrawl(activeCharacter, arenaProps, searchClick, stopClick);
                else if (arenaProps.combatSubType == ArenaProperties.CombatSubType.FRIEND_CHALLENGE) // for friend challenge (send request to enemy)
                    searchEnemyPanel.InitForFriendChallenge(mInfo, null, searchClick, stopClick);
                else if (arenaProps.combatType == ArenaProperties.CombatType.TEST_YOUR_LUCK && arenaProps.combatSubType == ArenaProperties.CombatSubType.SINGLE_RATING) //for single without scheme we dont need the make party panel
                    searchEnemyPanel.InitForTestYourLuck(isPartyLeader, arenaProps, partyInfo, closeCallback, searchClick, stopClick);
                else
                    searchEnemyPanel.InitForSingleAndGroup(isPartyLeader, arenaProps, partyInfo, closeCallback, searchClick, stopClick);

                // Pushing hides the previously visible full panel and gives this frame its stack
                // ID.
                PushFullPanel(generalPanel);
            }
            else
            {
                // When both prefabs are missing, only the GeneralPanel message is logged, because
                // this check comes first.
                if (panelPrefab == null)
                    GameLogger.Log("No GeneralPanel prefab.", GameLogger.LogLevel.ERROR);
                else
                    GameLogger.Log("No SearchEnemyPanel prefab.", GameLogger.LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Show view of characters stats
        /// </summary>
        public void ShowCharacterProfilePanel(string charUID, Sprite avatar, UnityAction<Character> buyClickCallback = null)
        {
            //Create general panel (background & closeButton)
            GameObject panelGO = GameObject.Instantiate(GeneralPanel.GetPrefab(), _menuUI.mainPage, false) as GameObject;
            // No prefab null checks are made in this method, unlike ShowSearchEnemyPanel.
            GeneralPanel generalPanel = panelGO.GetComponent<GeneralPanel>();
            generalPanel.Init(false, null);

            //Create content
            GameObject collectionGO = GameObject.Instantiate(CharacterProfilePanel.GetPrefab(), generalPanel.content, false) as GameObject;
            CharacterProfilePanel profilePanel = collectionGO.GetComponent<CharacterProfilePanel>();
            // The profile receives both the static config entry and the user's own character for
            // the same UID. CloseTopGeneralPanel is its close action, so closing it pops the
            // full-panel stack.
            profilePanel.Init(VConfigs.Instance.GetCharInfoByUID(charUID), NordeRen.Instance.User.GetMyCharacter(charUID), avatar, buyClickCallback, CloseTopGeneralPanel);

            PushFullPanel(generalPanel);
        }

        /// <summary>
        /// Show collection of mains and character's var
        /// </summary>
        public void ShowCollectionPanel()
        {
            //Disable notification mark
            if (_menuUI == null)
            {
                // Returning here also skips clearing the collection notification, because the
                // clear and the panel both need MenuUI.
                GameLogger.Log("No MenuUI in scene!", GameLogger.LogLevel.ERROR);
                return;
            } else
                _menuUI.bottomMenuPanel.SetCollectionNotification(false);

            // The collection prefab is itself a GeneralPanelShowHide, so it is pushed directly
            // below instead of being wrapped in a GeneralPanel frame.
            GameObject prefab = VAssets.Instance.GetMainScenePrefab("CollectionPanel");
            if (prefab != null)
            {
                //Create general panel (background & closeButton)
                GameObject panelGO = GameObject.Instantiate(prefab, _menuUI.mainPage, false) as GameObject;
                CollectionPanel collectionPanel = panelGO.GetComponent<CollectionPanel>();
                // Setup gets the user's owned characters and the full character list from config,
                // so the panel can show both owned and unowned entries.
                collectionPanel.Setup(NordeRen.Instance.User.Characters, VConfigs.Instance.AllCharactersInfo.characters, CloseTopGeneralPanel);

                // The collection panel itself receives a stack ID and hides the previous full
                // panel.
                PushFullPanel(collectionPanel);
            }
            else
                GameLogger.Log("CollectionPanel prefab not found!", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// Full panel with list of character's trap & perks selling
        /// </summary>
        public void ShowEditSpecGearsConsumPanel(TypeDefs.Character.Character character, int indexTabOpen = 0)
        {
            // A null character returns without creating anything or logging.
            if (character == null)
                return;

            // A character marked as in the tower cannot be edited. An info panel is shown instead,
            // and font size -1 keeps the prefab's own text size because ShowInfoPanel only applies
            // positive sizes.
            if (character.TowerSpecific.inTower)
            {
                ShowInfoPanel(VLocale.Instance.Text("SID_OOPS"), VLocale.Instance.Text("SID_CHAR_AT_WAR_DESC"), -1);
                return;
            }

            //Create general panel (background & closeButton)
            GameObject panelGO = GameObject.Instantiate(GeneralPanel.GetPrefab(), _menuUI.mainPage, false) as GameObject;
            // The frame is instantiated and initialized before the content prefab is checked, so a
            // missing EditSpecConsumPanel prefab leaves a frame that was never pushed onto the
            // stack.
            GeneralPanel generalPanel = panelGO.GetComponent<GeneralPanel>();
            generalPanel.Init(false, null);

            if (generalPanel != null)
            {
                //Create content
                GameObject craftingGO = EditSpecConsumPanel.GetPrefab();
                if (craftingGO != null)
                {
                    // The content is instantiated under the frame's content area and its component
                    // is taken in one chain.
                    EditSpecConsumPanel chooseTrapsPanel = GameObject.Instantiate(craftingGO, generalPanel.content, false).GetComponent<EditSpecConsumPanel>();
                    // indexTabOpen is passed through unchanged from the caller, with 0 as the
                    // default.
                    chooseTrapsPanel.Init(character, indexTabOpen, CloseTopGeneralPanel);

                    PushFullPanel(generalPanel);
                }
                else
                    GameLogger.Log("EditSpecConsumPanel prefab not found!", GameLogger.LogLevel.ERROR);
            }
            else
                GameLogger.Log("GeneralPanel prefab not found!", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// Full panel for craft
        /// </summary>
        public void ShowCraftPage()
        {
            // The craft page prefab comes from the craft asset group and is checked before the
            // frame is created, so a missing prefab creates nothing.
            GameObject craftingPrefab = VAssets.Instance.GetCraftPrefab("CraftPage");
            if (craftingPrefab != null)
            {
                //Create general panel (background & closeButton)
                GameObject panelGO = GameObject.Instantiate(GeneralPanel.GetPrefab(), _menuUI.mainPage, false) as GameObject;
                GeneralPanel generalPanel = panelGO.GetComponent<GeneralPanel>();
                generalPanel.Init(false, null);

                //Create content
                GameObject craftingGo = GameObject.Instantiate(craftingPrefab, generalPanel.content, false) as GameObject;
                CraftPage craftingPage = craftingGo.GetComponent<CraftPage>();
                // CloseTopGeneralPanel is the page's close action, so closing pops this frame and
                // shows the one beneath it.
                craftingPage.Init(CloseTopGeneralPanel);

                PushFullPanel(generalPanel);
            }
            else
                GameLogger.Log("Craft machine prefab not found!", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// Full panel with  missions
        /// </summary>
        public void ShowMissionsPanel()
        {
            // The content prefab is resolved by name from the main-scene asset group and checked
            // before any object is created.
            GameObject missionsPrefab = VAssets.Instance.GetMainScenePrefab("MissionsAchievementsPanel");
            if (missionsPrefab != null)
            {
                //Create general panel (background & closeButton)
                GameObject panelGO = GameObject.Instantiate(GeneralPanel.GetPrefab(), _menuUI.mainPage, false) as GameObject;
                GeneralPanel generalPanel = panelGO.GetComponent<GeneralPanel>();
                generalPanel.Init(false, null);

                //Create content
                GameObject missionsGO = GameObject.Instantiate(missionsPrefab, generalPanel.content, false) as GameObject;
                MissionsAchievementsPanel missionsPanel = missionsGO.GetComponent<MissionsAchievementsPanel>();
                // The panel gets the shared close action and a fixed second argument of 0.
                missionsPanel.Init(CloseTopGeneralPanel, 0);

                PushFullPanel(generalPanel);
            }
            else
                GameLogger.Log("MissionsAchievementsPanel prefab not found!", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// Full panel with social
        /// </summary>
        public void ShowSocialPanel()
        {
            // The social prefab is resolved by name and checked before the frame is created.
            GameObject socialPrefab = VAssets.Instance.GetMainScenePrefab("SocialPanel");
            if (socialPrefab != null)
            {
                //Create general panel (background & closeButton)
                GameObject panelGO = GameObject.Instantiate(GeneralPanel.GetPrefab(), _menuUI.mainPage, false) as GameObject;
                GeneralPanel generalPanel = panelGO.GetComponent<GeneralPanel>();
                generalPanel.Init(false, null);

                //Create content
                GameObject missionsGO = GameObject.Instantiate(socialPrefab, generalPanel.content, false) as GameObject;
                SocialPanel socialPanel = missionsGO.GetComponent<SocialPanel>();
                // Here the push happens before Init because Init needs generalPanel.ID, which is
                // only assigned by SetID inside PushFullPanel. Before the push the ID has not been
                // set from the stack.
                PushFullPanel(generalPanel);
                socialPanel.Init(CloseTopGeneralPanel, generalPanel.ID);
            }
            else
                GameLogger.Log("Social prefab not found!", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// This button is main for FIGHT and CLAIM
        /// </summary>
        public void FightButtonCkick()
        {
            // Does nothing outside the Main scene, where _menuUI is null.
            if (_menuUI != null)
                _menuUI.OnFightClick();
        }

        /// <summary>
        /// Show simple panel that say gear cannot be used in search/arena because it equipped in tower
        /// </summary>
        public void ShowGearUsedInTowerPanel()
        {
            // Uses the default font size of -1, so the info text keeps the prefab's size.
            ShowInfoPanel(VLocale.Instance.Text("SID_OOPS"), VLocale.Instance.Text("SID_GEARINTOWER_DESC"));
        }


        /// <summary>
        /// SM card choose panel for making request for donation
        /// </summary>
        public void ShowChooseRequestCardPanel(UnityAction<SMBase> choosedCallback)
        {
            //Create content panel
            ChooseRequestCardPanel chooseCardPanel = Instantiate(ChooseRequestCardPanel.GetPrefab()).GetComponent<ChooseRequestCardPanel>();
            //Create modal panel
            ModalPanel panel = ShowPanel(VLocale.Instance.Text("SID_CHOOSEREQUESTC_TITLE"), true, null, chooseCardPanel.transform, true, true, true, false, true, VLocale.Instance.Text("SID_OK"), null, null, null, null);
            //Init panel
            chooseCardPanel.Init(choosedCallback, panel);
        }

        /// <summary>
        /// Full panel with active story
        /// </summary>
        public void ShowActiveStoryPanel()
        {
            // A missing prefab returns silently, unlike most other methods here, which log an
            // error.
            GameObject activeStoryPrefab = ActiveStoryPanel.GetPrefab();
            if (activeStoryPrefab == null)
            {
                return;
            }

            //Create general panel (background & closeButton)
            GameObject panelGO = Instantiate(GeneralPanel.GetPrefab(), _menuUI.mainPage, false) as GameObject;
            GeneralPanel generalPanel = panelGO.GetComponent<GeneralPanel>();
            generalPanel.Init(false, null);

            // The frame is pushed before its content is created. Pushing first gives the frame its
            // ID and hides the previous panel before the content's Init runs.
            PushFullPanel(generalPanel);
            GameObject activeStoryGO = Instantiate(activeStoryPrefab, generalPanel.content, false) as GameObject;
            ActiveStoryPanel activeStoryPanel = activeStoryGO.GetComponent<ActiveStoryPanel>();
            activeStoryPanel.Init(CloseTopGeneralPanel);
        }

        /// <summary>
        /// Full panel for searching enemy of story quest
        /// </summary>
        public void ShowStorySearchEnemyPanel(StoryQuestInfo storyQuestInfo)
        {
            // Same silent return as ShowActiveStoryPanel when the prefab is missing.
            GameObject storySearchEnemyPrefab = StorySearchEnemyPanel.GetPrefab();
            if (storySearchEnemyPrefab == null)
            {
                return;
            }

            //Create general panel (background & closeButton)
            GameObject panelGO = Instantiate(GeneralPanel.GetPrefab(), _menuUI.mainPage, false) as GameObject;
            GeneralPanel generalPanel = panelGO.GetComponent<GeneralPanel>();
            generalPanel.Init(false, null);

            // The frame is pushed before the content is created and initialized, as in
            // ShowActiveStoryPanel.
            PushFullPanel(generalPanel);
            GameObject storySearchEnemyGO = Instantiate(storySearchEnemyPrefab, generalPanel.content, false) as GameObject;
            StorySearchEnemyPanel storySearchEnemyPanel = storySearchEnemyGO.GetComponent<StorySearchEnemyPanel>();
            storySearchEnemyPanel.Init(storyQuestInfo, CloseTopGeneralPanel);
        }

        /// <summary>
        /// Opens the full-screen search screen for a clan tower fight. The chosen tower level, slot
        /// and trap UID go to the content unchanged.
        /// </summary>
        public void ShowClanSearchEnemyPanel(TypeDefs.Character.Character myCharacter, TypeDefs.Character.Character opponentCharacter, string trapUID, int chosenTowerLevel, int chosenSlotID)
        {
            // Returns silently when the prefab is missing.
            GameObject clanSearchEnemyPrefab = ClanSearchEnemyPanel.GetPrefab();
            if (clanSearchEnemyPrefab == null)
            {
                return;
            }

            //Create general panel (background & closeButton)
            GameObject panelGO = Instantiate(GeneralPanel.GetPrefab(), _menuUI.mainPage, false) as GameObject;
            GeneralPanel generalPanel = panelGO.GetComponent<GeneralPanel>();
            generalPanel.Init(false, null);

            PushFullPanel(generalPanel);
            GameObject storySearchEnemyGO = Instantiate(clanSearchEnemyPrefab, generalPanel.content, false) as GameObject;
            ClanSearchEnemyPanel clanSearchEnemyPanel = storySearchEnemyGO.GetComponent<ClanSearchEnemyPanel>();
            // The content receives both characters, the tower choice and CloseTopGeneralPanel as
            // its close action.
            clanSearchEnemyPanel.Init(myCharacter, opponentCharacter, trapUID, chosenTowerLevel, chosenSlotID, CloseTopGeneralPanel);
        }

        /// <summary>
        /// Instantiate mail window, chat part also
        /// </summary>
        public void ShowNewsMailChatPanel()
        {
            // The news content is instantiated without a parent and initialized before it is
            // wrapped in the modal.
            var newsPanel = Instantiate(NewsPanel.GetPrefab()).GetComponent<NewsPanel>();
            newsPanel.Init();

            // No button text is given, so the modal is opened without a button-1 label or
            // callback.
            ShowPanel(VLocale.Instance.Text("SID_NEWSMAILCHAT_T"), true, null, newsPanel.transform, true, true, true, false, true, null, null, null, null, null);
        }

        /// <summary>
        /// Any positive count turns the news marker on and zero or less turns it off. Nothing
        /// happens while _upperMenu is null.
        /// </summary>
        public void UpdateNewsNotification(int count)
        {
            if (_upperMenu != null)
                _upperMenu.SetNewsNotification(count > 0);
        }

        /// <summary>
        /// The count is reduced to a flag the same way: greater than zero means shown. Outside Main
        /// nothing happens.
        /// </summary>
        public void UpdateChatsNotification(int count)
        {
            if (_menuUI != null)
                _menuUI.SetChatsNotification(count > 0);
        }

        /// <summary>
        /// Forwards the flag to the bottom menu only when MenuUI exists.
        /// </summary>
        public void SetAchieveNotification(bool active)
        {
            if (_menuUI != null)
                _menuUI.bottomMenuPanel.SetUpAchieveNotification(active);
        }

        /// <summary>
        /// Does nothing while the upper menu reference is null.
        /// </summary>
        public void DisableShopButtonGlow()
        {
            if (_upperMenu != null)
                _upperMenu.DisableShopGlow();
        }

        /// <summary>
        /// The frame is always created and pushed. A missing content prefab only skips the content,
        /// so an empty frame is shown.
        /// </summary>
        public void ShowChooseFightTypePanel(UnityAction pvpCallback, UnityAction storiesClick, UnityAction<ChallengeInfo> challengeClick)
        {
            GameObject prefab = ChooseFightTypePanel.GetPrefab();
            var generalPanelGO = Instantiate(GeneralPanel.GetPrefab(), _menuUI.mainPage, false);
            var generalPanel = generalPanelGO.GetComponent<GeneralPanel>();
            if (prefab != null)
            {
                var chooseFightTypePanel = Instantiate(prefab, generalPanel.content, false).GetComponent<ChooseFightTypePanel>();
                chooseFightTypePanel.Init(pvpCallback, storiesClick, challengeClick);
            }
            // Unlike most full-panel methods, the frame is initialized after its content has been
            // created.
            generalPanel.Init(false, null);

            PushFullPanel(generalPanel);
        }

        public void ShowHintAnimation(bool active)
        {
            // Reads the hint object from the MainPage component on the main page, so this needs
            // MenuUI to be set.
            var hintAnimationGO = _menuUI.mainPage.GetComponent<MainPage>().hintAnimation;
            if (hintAnimationGO != null)
                hintAnimationGO.SetActive(active);
        }

        /// <summary>
        /// Returns the hint object's own active flag. activeSelf ignores whether its parents are
        /// active, and a missing hint object counts as inactive.
        /// </summary>
        public bool IsHintActive()
        {
            var hintAnimationGO = _menuUI.mainPage.GetComponent<MainPage>().hintAnimation;
            if (hintAnimationGO != null)
            {
                if (hintAnimationGO.activeSelf)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Only forwards the refresh when MenuUI exists, so it does nothing outside the Main scene.
        /// </summary>
        public void UpdateSMNotification()
        {
            if (_menuUI != null)
                _menuUI.UpdateSMNotification();
        }

        /// <summary>
        /// Clan notification state is checked by the bottom menu, and only while MenuUI exists.
        /// </summary>
        public void CheckClanNotification()
        {
            if (_menuUI != null)
                _menuUI.bottomMenuPanel.CheckClanNotifications();
        }

        /// <summary>
        /// Toggles only the enabled flag of the fight button component. The button's GameObject
        /// stays active either way.
        /// </summary>
        public void EnableCharacterForFight(bool isAvailable)
        {
            if (_menuUI != null)
                _menuUI.bottomMenuPanel.fightButton.enabled = isAvailable;
        }

        /// <summary>
        /// Checks the rewards prefab before creating anything and logs an error when it is missing.
        /// </summary>
        public void ShowChallengeRewardsPanel(ArenaProperties.CombatType challengeType, ArenaProperties.CombatSubType combatSubType)
        {
            GameObject prefab = ChallengeRewardsPanel.GetPrefab();
            if (prefab != null)
            {
                var challengePanel = Instantiate(prefab).GetComponent<ChallengeRewardsPanel>();
                ShowPanel(VLocale.Instance.Text("SID_REWARD"), true, null, challengePanel.transform, true, true, true, false, true, null, null, null, null, null);
                // Init runs after ShowPanel with the challenge type and subtype passed through
                // unchanged.
                challengePanel.Init(challengeType, combatSubType);
            }
            else
                GameLogger.Log("There is no ChallengeRewardsPanel prefab", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// Checks the sales prefab first and logs an error when it is missing.
        /// </summary>
        public void ShowSalesPanel()
        {
            GameObject prefab = SalesPanel.GetPrefab();
            if (prefab != null)
            {
                var panel = Instantiate(prefab).GetComponent<SalesPanel>();
                // No title and no close button, and the modal shows only the custom part without
                // its background, so the sales content draws its own frame.
                ModalPanel modalPanel = ShowPanel(null, false, null, panel.transform, true, true, true, true, false, null, null, null, null, null);
                // The sales content keeps the modal so it can close itself.
                panel.Init(modalPanel);
            }
            else
                GameLogger.Log("There is no SalesPanel prefab", GameLogger.LogLevel.ERROR);
        }

        public void ShowChatsMailPanel(int tabTopOpen = 0)
        {
            // There is no null check on the prefab here, unlike ShowSalesPanel.
            GameObject prefab = ChatsMailPanel.GetPrefab();
            ChatsMailPanel chatsMailPanel = Instantiate(prefab).GetComponent<ChatsMailPanel>();
            chatsMailPanel.Init(tabTopOpen);

            // Uses the big modal, which gets an ID from the same stack as ShowPanel but does not
            // raise modalPanelStartShowEvent. The content supplies its own animator controller.
            ModalPanelBig chatsPanel = ShowPanelBig(null, null, false, null, chatsMailPanel.transform, null, null, null, chatsMailPanel.animatorController, null, null);
            // After Init, the big modal is switched to show its frame as well as the content.
            chatsPanel.SetShowOnlyContent(false);
        }

        public void ShowSMUpgradePanel(string specialMoveID, bool isGrayScale)
        {
            // No prefab null check is made before the component is read.
            SMUpgradePanel upgradePanel = Instantiate(SMUpgradePanel.GetPrefab()).GetComponent<SMUpgradePanel>();
            ModalPanel panel = ShowPanel(VLocale.Instance.Text("SID_UPGRP_TITLE"), true, null, upgradePanel.transform, true, true, true, false, true, null, null, null, null, null);
            // The content receives the user's current level for the move and the modal's ID, so it
            // can address its own modal later.
            upgradePanel.Init(specialMoveID, NordeRen.Instance.User.GetSMLevel(specialMoveID), isGrayScale, panel.ID);
        }

        /// <summary>
        /// Instantiate list of all leagues
        /// </summary>
        public void ShowLeagueListPanel(bool initForNewLeague = false)
        {
            // The league flag on the upper menu blocks a second league list while one is open. The
            // close callback on the frame clears it again.
            UpperMenuPart upperMenu = OverlayCanvas.GetComponentInChildren<UpperMenuPart>();
            if (upperMenu.IsLeagueOpened)
                return;
            upperMenu.IsLeagueOpened = true;

            // This is the only full-panel method that looks MenuUI up itself when the field is
            // empty.
            if (_menuUI == null)
                _menuUI = FindObjectOfType<MenuUI>();

            GameObject listLeagueGO = GameObject.Instantiate(GeneralPanel.GetPrefab(), _menuUI.mainPage, false) as GameObject;
            GeneralPanel listLeaguePanel = listLeagueGO.GetComponent<GeneralPanel>();
            // Clearing the flag in the frame's close callback lets the league list open again
            // after this one closes.
            listLeaguePanel.Init(false, () => { upperMenu.IsLeagueOpened = false; });

            GameObject leagueListGO = GameObject.Instantiate(LeagueListPanel.GetPrefab(), listLeaguePanel.content, false) as GameObject;
            LeagueListPanel leagueListPanel = leagueListGO.GetComponent<LeagueListPanel>();
            // With initForNewLeague true, as passed by ShowNewLeaguePanel, the list is set up for
            // picking a new league.
            leagueListPanel.Init(CloseTopGeneralPanel, initForNewLeague);

            PushFullPanel(listLeaguePanel);
        }

        public void ShowChallengeRatingPanel(ArenaProperties.CombatType challengeType, ArenaProperties.CombatSubType combatSubType)
        {
            var challengeRatingPanel = Instantiate(ChallengeRatingPanel.GetPrefab()).GetComponent<ChallengeRatingPanel>();
            // The test-your-luck case is the same TEST_YOUR_LUCK plus SINGLE_RATING pair that
            // ShowSearchEnemyPanel treats separately.
            bool isTestYourLuck = challengeType == ArenaProperties.CombatType.TEST_YOUR_LUCK && combatSubType == ArenaProperties.CombatSubType.SINGLE_RATING;
            // Other types build the title key from the enum name. For example, DUEL gives the key
            // "SID_DUEL".
            string str = isTestYourLuck ? "SID_TEST_TOUR_LUCK" : "SID_" + challengeType;
            ModalPanel panel = ShowPanel(VLocale.Instance.Text(str), true, null, challengeRatingPanel.transform, true, true, true, false, true, null, null, null, null, null);
            // Init runs after ShowPanel and receives the modal so the rating content can reach it.
            challengeRatingPanel.Init(challengeType, combatSubType, panel);
        }


        /// <summary>
        /// Popup panel small sized with SM or Gear info
        /// </summary>
        public ModalPanel ShowBattleSpecialMoveInfoPanel(SMBase specialMoveInfo, int lvl = -1, bool isUsePointerCheck = false, bool isCloseOnOverlay = false, bool isShowNumCards = false, bool isShowMana = true, UnityAction buyBtnCallback = null, Resource resource = null)
        {
            // In pointer-check mode no modal is made. A PopupPointerCheck is added to the overlay
            // canvas at the current mouse position and null is returned. An existing check on the
            // canvas blocks a new one, so only one is active at a time.
            if (isUsePointerCheck)
            {
                if (_overlayCanvas.gameObject.GetComponent<PopupPointerCheck>() == null)
                    _overlayCanvas.gameObject.AddComponent<PopupPointerCheck>().InitForSMInfo(Input.mousePosition, specialMoveInfo, lvl);
                return null;
            }

            // The prefab is checked before anything is instantiated, and a missing prefab returns
            // null after logging an error.
            GameObject prefab = BattleSpecialMoveInfoPanel.GetPrefab();
            if (prefab == null)
            {
                GameLogger.Log("There is no BattleSpecialMoveInfoPanel prefab", GameLogger.LogLevel.ERROR);
                return null;
            }

            GameObject newGameObject = Instantiate(prefab);
            BattleSpecialMoveInfoPanel infoPanel = newGameObject.GetComponent<BattleSpecialMoveInfoPanel>();
            // Lvl defaults to -1. The number of cards and mana flags go to the content unchanged.
            infoPanel.Init(specialMoveInfo, lvl, isShowNumCards, isShowMana);

            // The buy button is set up only when both a callback and a price resource are given.
            // If either is missing, the panel has no buy action.
            if (buyBtnCallback != null && resource != null)
                infoPanel.InitButton(buyBtnCallback, resource);

            // Opened without a title or close button. Tapping the overlay closes it only when
            // isCloseOnOverlay is true.
            ModalPanel modalPanel = AMonoSingleton<VUI>.Instance.ShowPanel(null, false, null, infoPanel.transform, true, isCloseOnOverlay, true, false, true, null, null, null, null, null);
            // The modal is returned so callers can close it or read its ID.
            return modalPanel;
        }


        /// <summary>
        /// Popup panel small sized with SM or Gear info
        /// </summary>
        public ModalPanel ShowGearInfoPanel(Gear gear, bool isUsePointerCheck = false, UnityAction buyBtnCallback = null, Resource resource = null, UnityAction<System.Guid> successSellGearCallback = null)
        {
            // Same pointer-check mode as the move info panel, but the check is initialized for the
            // gear.
            if (isUsePointerCheck)
            {
                if (_overlayCanvas.gameObject.GetComponent<PopupPointerCheck>() == null)
                    _overlayCanvas.gameObject.AddComponent<PopupPointerCheck>().InitForGearInfo(Input.mousePosition, gear);
                return null;
            }

            // Gear info reuses the move info prefab, so the same prefab check and error apply.
            GameObject prefab = BattleSpecialMoveInfoPanel.GetPrefab();
            if (prefab == null)
            {
                GameLogger.Log("There is no BattleSpecialMoveInfoPanel prefab", GameLogger.LogLevel.ERROR);
                return null;
            }

            GameObject newGameObject = Instantiate(prefab);
            BattleSpecialMoveInfoPanel infoPanel = newGameObject.GetComponent<BattleSpecialMoveInfoPanel>();
            // isUsePointerCheck is false by this point because true returned earlier. Both
            // !isUsePointerCheck arguments are therefore true, so tapping the overlay closes the
            // panel and the overlay blocks input.
            ModalPanel modalPanel = AMonoSingleton<VUI>.Instance.ShowPanel(null, false, null, infoPanel.transform, true, !isUsePointerCheck , !isUsePointerCheck, false, true, null, null, null, null, null);
            // Unlike the move variant, Init runs after ShowPanel because the gear content takes
            // the modal and the sell-success callback.
            infoPanel.Init(gear, modalPanel, successSellGearCallback);

            // The buy button again needs both the callback and the resource.
            if (buyBtnCallback != null && resource != null)
                infoPanel.InitButton(buyBtnCallback, resource);

            return modalPanel;
        }

        /// <summary>
        /// Popup panel small sized with consumable info
        /// </summary>
        public ModalPanel ShowConsumableInfoPanel(ConsumableInfo consumableInfo, bool isUsePointerCheck = false, bool isCloseOnOverlay = false)
        {
            // A null consumable returns null before any pointer check or modal is made.
            if (consumableInfo == null)
                return null;

            // Pointer-check mode for consumables follows the same single-instance rule and returns
            // null.
            if (isUsePointerCheck)
            {
                if (_overlayCanvas.gameObject.GetComponent<PopupPointerCheck>() == null)
                    _overlayCanvas.gameObject.AddComponent<PopupPointerCheck>().InitForConsumInfo(Input.mousePosition, consumableInfo);
                return null;
            }

            GameObject prefab = BattleSpecialMoveInfoPanel.GetPrefab();
            if (prefab == null)
            {
                GameLogger.Log("There is no BattleSpecialMoveInfoPanel prefab", GameLogger.LogLevel.ERROR);
                return null;
            }

            GameObject newGameObject = Instantiate(prefab);
            BattleSpecialMoveInfoPanel infoPanel = newGameObject.GetComponent<BattleSpecialMoveInfoPanel>();
            // Consumable content is initialized before the modal is created, because its Init
            // takes only the info.
            infoPanel.Init(consumableInfo);
            ModalPanel modalPanel = AMonoSingleton<VUI>.Instance.ShowPanel(null, false, null, infoPanel.transform, true, isCloseOnOverlay, true, false, true, null, null, null, null, null);

            // During a tutorial the popup's transform is registered with the tutorial manager so
            // clicks can reach it. The Exist check keeps this from creating or touching a missing
            // manager.
            if(AMonoSingleton<TutorialManager>.Exist && AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress)
                AMonoSingleton<TutorialManager>.Instance.AddPopUpToRaycast(modalPanel.transform, true);

            return modalPanel;
        }

        public void ShowSMUpgradeCompletePanel(string specialMoveID)
        {
            // The upgrade-complete panel is placed straight on the overlay canvas and does not
            // enter the modal stack, so the close and count methods ignore it.
            GameObject prefab = SMUpgradeCompletePanel.GetPrefab();
            if (prefab != null)
            {
                SMUpgradeCompletePanel missionUpdate = GameObject.Instantiate(prefab, OverlayCanvas.transform, false)
                        .GetComponent<SMUpgradeCompletePanel>();
                missionUpdate.Init(specialMoveID);
            }
            else
                GameLogger.Log("No SMUpgradeCompletePanel!", GameLogger.LogLevel.ERROR);

            // The level-up sound plays whenever VSound exists, even if the prefab was missing and
            // no panel appeared.
            if (AMonoSingleton<VSound>.Exist)
                AMonoSingleton<VSound>.Instance.PlayUISound(UISFXHelper.UISounds.LEVEL_UP);
        }

        public void ShowChestOpenedPanel(ChestInfo.ChestType chestType, Reward reward)
        {
            // The chest content is created first and wrapped in a big modal with no title,
            // subtitle or buttons set.
            ChestOpenedPanel chestOpenedPanel = Instantiate(ChestOpenedPanel.GetPrefab()).GetComponent<ChestOpenedPanel>();
            ModalPanelBig chestOpenedBig = ShowPanelBig(null, null, false, null, chestOpenedPanel.transform, null, null, null, null, null, null);
            // Like ShowChatsMailPanel, the big modal is switched to show its frame as well as the
            // content.
            chestOpenedBig.SetShowOnlyContent(false);

            // Init returns how many reward items it laid out, and the big modal's ID goes in so
            // the content can close it.
            int numberOfItems = chestOpenedPanel.Init(chestType, reward, chestOpenedBig.ID);
            // Buttons appear after 0.3 seconds plus half a second per item, so three items give
            // 0.3 + 3 × 0.5 = 1.8 seconds.
            chestOpenedBig.ShowButtonsWithAnimation(0.3f + numberOfItems * 0.5f);
        }

        public void ShowChestInfoPanel(ChestInfo chestInfo, Resource cost, int leagueOrChestLevel, UnityAction<ChestInfoPanel> buyClickCallback = null, UnityAction adWatchCallback = null, UnityAction closeCallback = null, 
            float seconds = -1, bool openChest = false)
        {
            // No prefab null check is made before the transform and component are read.
            Transform chestInfoGO = Instantiate(ChestInfoPanel.GetPrefab()).transform;
            var chestInfoPanel = chestInfoGO.GetComponent<ChestInfoPanel>();
            // The title key is built from the chest type's name, "SID_CHEST_" + type + "_NAME".
            // The caller's closeCallback becomes the modal's close callback.
            var modalPanel = ShowPanel(VLocale.Instance.Text("SID_CHEST_" + chestInfo.type + "_NAME"), true, closeCallback, chestInfoGO, true, true, true, false, true, null, null, null, null, null);
            // The buy action goes in as a parameterless lambda so it can pass this chestInfoPanel
            // back to the caller. A null buyClickCallback makes the click a no-op.
            chestInfoPanel.Init(chestInfo, cost, seconds, openChest, modalPanel, () =>
            {
                if (buyClickCallback != null)
                    buyClickCallback(chestInfoPanel);
            },adWatchCallback, leagueOrChestLevel);
        }

        /// <summary>
        /// Show panel with info about lacking of resource
        /// </summary>
        public void ShowNoResPanel(List<Resource> resNeedHaveList, Resource resCost, UnityAction closeCallback = null)
        {
            // The content is created without a parent and wrapped by ShowPanel below.
            Transform noResGO = Instantiate(NoResPanel.GetPrefab()).transform;
            string descText = "SID_NORES_GO_TITLE";
            // This goes through the singleton Instance, which is this same object. The caller's
            // closeCallback runs when the modal closes.
            ModalPanel modalPanel = AMonoSingleton<VUI>.Instance.ShowPanel(VLocale.Instance.Text(descText), true, closeCallback, noResGO, true, true, true, false, true, null, null, null, null, null);
            // The content receives the required resources, the cost and the modal's ID.
            noResGO.GetComponent<NoResPanel>().Init(resNeedHaveList, resCost, modalPanel.ID);
        }

        /// <summary>
        /// Instatiate shop panel with all items
        /// </summary>
        public void ShowShopPanel()
        {
            // The shop-open flag on the upper menu blocks a second shop. When no upper menu is
            // found, the shop opens without that guard.
            UpperMenuPart upperMenu = OverlayCanvas.GetComponentInChildren<UpperMenuPart>();
            if (upperMenu != null)
            {
                if (upperMenu.IsShopOpened)
                    return;
                else
                    upperMenu.IsShopOpened = true;
            }

            GameObject panelGO = GameObject.Instantiate(GeneralPanel.GetPrefab(), _menuUI.mainPage, false) as GameObject;
            GeneralPanel generalPanel = panelGO.GetComponent<GeneralPanel>();
            // The frame's close callback clears the flag again, checking the captured upperMenu
            // for null the same way as the guard above.
            generalPanel.Init(false, () =>
            {
                if (upperMenu != null)
                    upperMenu.IsShopOpened = false;
            });

            Transform shopTransform = GameObject.Instantiate(ShopPanel.GetPrefab(), generalPanel.content, false).transform;
            ShopPanel shopPanel = shopTransform.GetComponent<ShopPanel>();
            // The shop is filled from the configured shop collection and closes through the
            // full-panel stack.
            shopPanel.Init(VConfigs.Instance.GetShopCollection(), CloseTopGeneralPanel);

            PushFullPanel(generalPanel);
        }

        /// <summary>
        /// Unlike other full panels, this frame is parented to the overlay canvas instead of the
        /// main page, so it does not need MenuUI.
        /// </summary>
        public void ShowJoinVersusVipPanel()
        {
            GameObject panelGO = GameObject.Instantiate(GeneralPanel.GetPrefab(), OverlayCanvas.transform, false) as GameObject;
            GeneralPanel generalPanel = panelGO.GetComponent<GeneralPanel>();
            generalPanel.Init(false, null);
            // The frame's NameID is set to the content type's full name, so this frame can be
            // found by that string.
            generalPanel.NameID = typeof(JoinVersusVipPanel).ToString();

            Transform joinVersusVipTransform = GameObject.Instantiate(JoinVersusVipPanel.GetPrefab(), generalPanel.content, false).transform;
            JoinVersusVipPanel joinVersusVipPanel = joinVersusVipTransform.GetComponent<JoinVersusVipPanel>();
            // The content closes by popping the full-panel stack, the same as the frames under the
            // main page.
            joinVersusVipPanel.Init(CloseTopGeneralPanel);

            PushFullPanel(generalPanel);
        }

        /// <summary>
        /// Shows a plain text message in a modal with an OK button.
        /// </summary>
        public void ShowInfoPanel(string title, string desc, int fontSize = -1)
        {
            GameObject prefab = VAssets.Instance.GetMainScenePrefab("InfoPanel");
            if (prefab != null)
            {
                GameObject infoPrefab = GameObject.Instantiate(prefab);
                // The first Text found among the instance's children receives the description.
                Text t = infoPrefab.GetComponentInChildren<Text>();
                t.text = desc;
                // Only positive sizes replace the prefab's font size, so the default of -1 keeps
                // it.
                if (fontSize > 0)
                    t.fontSize = fontSize;
                // OK runs CloseTopPanel, which closes the most recently added modal. That is this
                // one only while no other modal is opened above it.
                this.ShowPanel(title, false, null, infoPrefab.transform,
                    true, true, true, false, true, VLocale.Instance.Text("SID_OK"), this.CloseTopPanel, null, null, null);
            }
            else
                GameLogger.Log("Info panel prefab is null", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// Code for picking opoonent waiting panel for future inviting him to dual
        /// </summary>
        public void ShowWaitFriendChallengePanel(UnityAction cancelClick)
        {
            // Reuses the same InfoPanel prefab as ShowInfoPanel, with a fixed localized wait text.
            GameObject prefab = VAssets.Instance.GetMainScenePrefab("InfoPanel");
            if (prefab != null)
            {
                GameObject infoPrefab = GameObject.Instantiate(prefab);
                infoPrefab.GetComponentInChildren<Text>().text = VLocale.Instance.Text("SID_CHALLENGE_WAIT_DESC");
                // The modal's close callback runs cancelClick when one is given. Close on overlay
                // is false, so only the close button or the cancel button dismisses the panel.
                ModalPanel panel = this.ShowPanel(VLocale.Instance.Text("SID_CHALLENGE_WAIT_T"), false,
                    () =>
                    {
                        if (cancelClick != null)
                            cancelClick();
                    },
                    infoPrefab.transform,
                    true, false, true, false, true, VLocale.Instance.Text("SID_CHALLENGE_CANCEL_BTN"),
                    () =>
                    {
                        // The first button callback closes the top modal.
                        CloseTopPanel();
                    }, null, null, null);

                // The button is set up again afterwards with a null callback and a true flag,
                // after ShowPanel has already given it the cancel label and the CloseTopPanel
                // callback.
                panel.SetupButton(VLocale.Instance.Text("SID_CHALLENGE_CANCEL_BTN"), null, true);
            }
            else
                GameLogger.Log("Info panel prefab is null", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// Show panel with list of friends for adding to match
        /// </summary>
        public void ShowAddPeopleToMatchPanel(UserInfoCollection friendCollection, UnityAction<long, bool> сallback, UnityAction closeCallback)
        {
            Transform addPeopleGO = GameObject.Instantiate(AddPeopleToMatchPanel.GetPrefab()).transform;
            AddPeopleToMatchPanel addPeopleToMatchPanel = addPeopleGO.GetComponent<AddPeopleToMatchPanel>();
            // closeCallback is passed both as the close callback and as the overlay-close
            // callback, so closing either way notifies the caller.
            ModalPanel modalPanel = ShowPanel(VLocale.Instance.Text("SID_ADDFRM_TITLE"), true, closeCallback, addPeopleGO, true, true, true, false, true, null, null, null, null, closeCallback);
            // The friend list content keeps the modal and the per-friend callback, which takes a
            // user ID and a flag.
            addPeopleToMatchPanel.Init(friendCollection, сallback, modalPanel);
        }

        /// <summary>
        /// Show confirmation panel for proccessing request from user (Client <--> Client (MP))
        /// </summary>
        public void ShowAcceptRequestPanel(long userID, string name, string descriptionText, UnityAction<long, bool> clickCallback, bool showTopIcon = false, bool isAlarmIcon = false)
        {
            Transform panelGO = GameObject.Instantiate(AcceptRequestPanel.GetPrefab()).transform;

            // Tapping the overlay does not close it, so the user has to answer through the
            // content's buttons.
            ModalPanel panel = ShowPanel(VLocale.Instance.Text("SID_CONFIRM"), false, null, panelGO, true, false, true, false, true, null, null, null, null, null);

            // The top icon is set only when requested, and isAlarmIcon picks the icon variant.
            if(showTopIcon)
                panel.SetTopIcon(isAlarmIcon);
            
            AcceptRequestPanel acceptRequestPanel = panelGO.GetComponent<AcceptRequestPanel>();
            // The answer is forwarded to the caller first, and then this exact modal is closed
            // through the captured reference, whatever else is on top of the stack.
            acceptRequestPanel.Init(userID, name, descriptionText, (long userIDParam, bool isYesParam) =>
            {
                if (clickCallback != null)
                    clickCallback(userIDParam, isYesParam);

                ClosePanel(panel);
            });
        }

        /// <summary>
        /// Show panel for migration profiles from local to google play or fb and vice versa
        /// </summary>
        public void ShowMigrationPanel(MigrateUserInfo localProfile, MigrateUserInfo otherProfile, UnityAction<MigrateUserInfo, MigrateUserInfo> clickCallback)
        {
            Transform frame = GameObject.Instantiate(MigrationPanel.GetPrefab()).transform;
            // No close button, and close on overlay is false, so the migration choice can only be
            // made or dismissed through the content.
            ModalPanel panel = ShowPanel(VLocale.Instance.Text("SID_MIGRP_TITLE"), false, null, frame, true, false, true, false, true, null, null, null, null, null);
            // The content receives both profiles, the caller's callback and the modal.
            frame.GetComponent<MigrationPanel>().Init(localProfile, otherProfile, clickCallback, panel);
        }

        /// <summary>
        /// Show panel for entering userID string
        /// </summary>
        public void ShowEnterFriendIdPanel(UnityAction<string> buttonCallback, UnityAction closeCallback)
        {
            Transform frame = GameObject.Instantiate(EnterFriendIdPanel.GetPrefab()).transform;
            // Both the close button and an overlay tap can dismiss it, and either way the caller's
            // closeCallback runs.
            ModalPanel panel = ShowPanel(VLocale.Instance.Text("SID_EFRNAME_TITLE"), true, closeCallback, frame, true, true, true, false, true, null, null, null, null, null);
            // After a friend ID is submitted, the caller gets it and this modal is closed through
            // the captured reference.
            frame.GetComponent<EnterFriendIdPanel>().Init((string friendID) =>
            {
                if (buttonCallback != null)
                    buttonCallback(friendID);
                ClosePanel(panel);
            });
        }

        public void ShowSubPurchasedPanel()
        {
            GameObject prefab = SubPurchasedPanel.GetPrefab();
            // A missing prefab is logged and returns before any object is created.
            if (prefab == null)
            {
                GameLogger.Log("There is no SubPurchasedPanel prefab", GameLogger.LogLevel.ERROR);
                return;
            }
            Transform subProcessedGO = GameObject.Instantiate(prefab).transform;
            ModalPanel panel = ShowPanel(null, false, null, subProcessedGO, true, true, true, false, true, null, null, null, null, null);
            // The OK button closes the modal by its own ID, so it targets this modal even if
            // others are open above it.
            panel.SetupButton(VLocale.Instance.Text("SID_OK"), () =>
            {
                ClosePanel(panel.ID);
            }, false);
        }

        /// <summary>
        /// Dialogue window over the overlay canvas
        /// </summary>
        public DialoguePanel ShowDialogueWindow(string dialogue, int positionIndex, bool closeOnTap = false, bool shadowBackground = false)
        {
            // The dialogue prefab comes from the tutorial asset group and is placed straight on
            // the overlay canvas, outside the modal stack.
            GameObject prefab = VAssets.Instance.GetTutorialPrefab("DialoguePanel");
            if (prefab != null)
            {
                var instance = GameObject.Instantiate(prefab, OverlayCanvas.transform, false).GetComponent<DialoguePanel>();
                instance.Init(dialogue, positionIndex, closeOnTap, shadowBackground);
                // The new dialogue is returned so the caller can control or destroy it. A missing
                // prefab logs an error and returns null.
                return instance;
            }
            else
                GameLogger.Log("No Dialogue prefab!", GameLogger.LogLevel.ERROR);

            return null;
        }

        public void ShowNewResPanel(Reward reward, string descriptionText = "", bool hasNewBoost = false, bool isDailyBonus = false)
        {
            // Returns when resources, consumables, gears and skins are each null or empty. Only
            // these four lists are checked.
            if ((reward.ress == null || reward.ress.Count == 0) && (reward.consums == null || reward.consums.Count == 0)
                && (reward.gears == null || reward.gears.Count == 0) && (reward.skins == null || reward.skins.Count == 0))
                    return;

            GameObject prefab = NewResourcesPanel.GetPrefab();
            if (prefab == null)
            {
                GameLogger.Log("There is no NewResPanel prefab", GameLogger.LogLevel.ERROR);
                return;
            }
            Transform newResGO = GameObject.Instantiate(prefab).transform;
            var newResPanel = newResGO.GetComponent<NewResourcesPanel>();
            // Close on overlay is false, so the OK button set up below is the way out.
            var modalPanel = ShowPanel(VLocale.Instance.Text("SID_NEW_RES"), false, null, newResGO, true, false, true, false, true, null, null, null, null, null);
            // The content receives the reward, the modal's ID and the boost and daily-bonus flags.
            newResPanel.Init(reward, descriptionText, modalPanel.ID, hasNewBoost, isDailyBonus);
            // OK is wired to the content's own handler rather than to a plain close.
            modalPanel.SetupButton(VLocale.Instance.Text("SID_OK"), newResPanel.OnOKClick, false);
        }

        public void DisableLoadingCanvas()
        {
            // Hides the overlay canvas's first child by position, so the loading visual has to
            // stay the first child in the hierarchy.
            OverlayCanvas.transform.GetChild(0).gameObject.SetActive(false);
            // The background is looked up by object name, and a missing one is skipped.
            GameObject bgImg = GameObject.Find("BGImageCanvas");
            if(bgImg != null)
                bgImg.SetActive(false);
            // With matchWidthOrHeight at 1, CanvasScaler scales the canvas fully by screen height
            // instead of width.
            OverlayCanvas.gameObject.GetComponent<CanvasScaler>().matchWidthOrHeight = 1;
        }

        /// <summary>
        /// Enable or disable WiFi Icon
        /// </summary>
        public void ShowWiFiIcon(bool toShow)
        {
            //Search overlay canvas on other scene because we can use this function even there no overlay canvas on current scene
            if (OverlayCanvas == null)
            {
                // Explicit tag search; when no tagged canvas exists, the icon can be neither shown
                // nor hidden, so the call returns.
                GameObject canvasGO = GameObject.FindGameObjectWithTag("OverlayCanvas");
                if (canvasGO == null)
                    return;
                else
                    OverlayCanvas = canvasGO.GetComponent<Canvas>();
            }

            // Shows create one icon at most. Unity's Destroy is deferred to the end of the frame,
            // so after hiding, a show in the same frame still sees the old reference and creates
            // nothing.
            if (toShow && _wifiIcon == null && OverlayCanvas != null)
            {
                GameObject prefab = VAssets.Instance.GetGeneralUIPrefab("WifiIcon");
                if (prefab != null)
                    _wifiIcon = Instantiate(prefab, OverlayCanvas.transform, false);
            }
            else if (!toShow && _wifiIcon != null)
                Destroy(_wifiIcon);
        }

        /// <summary>
        /// We open yesno panel with one button at tutorial step or only yes button
        /// </summary>
        public ModalPanel ShowYesNoPanel(UnityAction yesCallback, UnityAction noCallback, string bodyText = "", int cost = -1, string titleText = null)
        {
            // No prefab null check is made before the component is read.
            Transform yesNoGO = GameObject.Instantiate(YesNoPanel.GetPrefab()).transform;
            YesNoPanel yesNoPanel = yesNoGO.GetComponent<YesNoPanel>();
            // The content is set up before the modal exists. A cost of -1 is the default when the
            // caller gives none.
            yesNoPanel.Init(yesCallback, noCallback, bodyText, cost);
            // A null titleText is passed straight through when none is given.
            var panel = ShowPanel(titleText, true, null, yesNoGO, true, true, true, false, true, null, null, null, null, null);
            // During a tutorial the content's RectTransform is added to the overlay canvas's
            // RaycastBlocker targets so clicks can reach the buttons.
            if (AMonoSingleton<TutorialManager>.Exist && AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress)
            {
                RaycastBlocker rb = OverlayCanvas.GetComponent<RaycastBlocker>();
                if ( rb != null )
                    rb._targets.Add(yesNoPanel.GetComponent<RectTransform>());
            }
            // The modal is returned so the caller can close it later.
            return panel;
        }

        /// <summary>
        /// Rate us panel
        /// </summary>
        public void ShowRateUsPanel()
        {
            // The rate-us content is created and initialized before it is wrapped.
            Transform rateUsGO = GameObject.Instantiate(RateUsPanel.GetPrefab()).transform;
            RateUsPanel rateUsPanel = rateUsGO.GetComponent<RateUsPanel>();
            rateUsPanel.Init();
            // Close on overlay is false, so the content decides how the panel is dismissed.
            ShowPanel(VLocale.Instance.Text("SID_RATE_US_T"), false, null, rateUsGO, true, false, true, false, true, null, null, null, null, null);
        }

        /// <summary>
        /// Code for update collection notification
        /// </summary>
        public void ShowCollectionNotification()
        {
            // Without MenuUI the notification is not set, and an error is logged instead.
            if (_menuUI == null)
            {
                GameLogger.Log("No MenuUI in scene!", GameLogger.LogLevel.ERROR);
                return;
            } else
                _menuUI.bottomMenuPanel.SetCollectionNotification(true);
        }


        /// <summary>
        /// Shows panel for selecting new league
        /// </summary>
        public void ShowNewLeaguePanel()
        {
            // Same as opening the league list, but in new-league mode. The league-open guard in
            // ShowLeagueListPanel still applies.
            ShowLeagueListPanel(true);
        }

        public void ShowClansAvailablePanel()
        {
            // The clans panel goes straight onto the overlay canvas and does not enter either
            // stack.
            GameObject prefab = ClansAvailablePanel.GetPrefab();
            if (prefab != null)
            {
                ClansAvailablePanel clansAvailablePanel = GameObject.Instantiate(prefab, OverlayCanvas.transform, false).GetComponent<ClansAvailablePanel>();
                clansAvailablePanel.Init();
            }
            else
                GameLogger.Log("No ClansAvailablePanel panel!", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// Instatiation of notification panel that character is leveled up
        /// </summary>
        public void ShowCharacterLevelUp(TypeDefs.Character.Character character)
        {
            // A null character returns silently.
            if (character == null)
                return;

            GameObject prefab = CharacterLevelUpPanel.GetPrefab();
            if (prefab != null)
            {
                // Instantiated from a second GetPrefab call rather than the prefab variable
                // checked above.
                GameObject charLvlUpObj = GameObject.Instantiate(CharacterLevelUpPanel.GetPrefab(), OverlayCanvas.transform, false);
                CharacterLevelUpPanel charLvlUp = charLvlUpObj.GetComponent<CharacterLevelUpPanel>();
                // When the prefab exists, the panel is initialized and the method returns early.
                // The error below is reached only when the prefab is missing or the instance is
                // null.
                if (charLvlUpObj != null)
                {
                    charLvlUp.Init(character);
                    return;
                }
            }
            GameLogger.Log("No CharacterLvlUp panel!", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// Instatiation of notification panel that gear has broken
        /// </summary>
        public void ShowGearBreakPanel(Gear gear)
        {
            // A null gear returns silently before the prefab lookup.
            if (gear == null)
                return;

            GameObject prefab = GearBreakPanel.GetPrefab();
            if (prefab != null)
            {
                // The break notice goes straight onto the overlay canvas, outside the modal stack.
                GearBreakPanel gearBroken = GameObject.Instantiate(prefab, OverlayCanvas.transform, false).GetComponent<GearBreakPanel>();
                gearBroken.Init(gear);
            }
            else
                GameLogger.Log("No GearBreakPanel!", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// Panel for name enter for first auth
        /// </summary>
        public void ShowEnterUserNamePanel(bool isShowPrice = false, bool isCanClose = false)
        {
            // EnterNamePanel is resolved by name and instantiated without a null check.
            Transform enterGO = Instantiate(VAssets.Instance.GetMainScenePrefab("EnterNamePanel")).transform;
            var enterPanel = enterGO.GetComponent<EnterNamePanel>();
            // When closing is not allowed, the close callback runs the content's own button
            // handler. isCanClose also decides whether an overlay tap closes the modal.
            var modalPanel = ShowPanel(VLocale.Instance.Text("SID_ENTER_NAME_T"), false, () =>
            {
                if (!isCanClose)
                    enterPanel.OnButtonClick();
            }, enterGO.transform, true, isCanClose, true, false, true, null, null, null, null, null);
            // The content is set up for the account name after the modal exists, so it can use the
            // modal's ID.
            enterPanel.InitForUserName(isShowPrice, modalPanel.ID);
        }

        /// <summary>
        /// Panel for character name change
        /// </summary>
        public void ShowEnterCharNamePanel(string charID)
        {
            // Uses the same EnterNamePanel prefab as the user-name flow.
            Transform enterGO = Instantiate(VAssets.Instance.GetMainScenePrefab("EnterNamePanel")).transform;

            EnterNamePanel enterPanel = enterGO.GetComponent<EnterNamePanel>();
            var modalPanel = ShowPanel(VLocale.Instance.Text("SID_ENTER_CHAR_NAME_T"), false, null, enterGO.transform, true, true, true, false, true, null, null, null, null, null);
            // The content is set up for renaming the given character and receives the modal's ID.
            enterPanel.InitForCharName(charID, modalPanel.ID);
        }

        /// <summary>
        /// Panel with settings
        /// </summary>
        public void ShowSettingsPanel()
        {
            // No prefab null check is made before the settings component is read.
            Transform settingsGO = Instantiate(SettingsPanel.GetPrefab()).transform;

            SettingsPanel settingsPanel = settingsGO.GetComponent<SettingsPanel>();
            ModalPanel modalPanel = ShowPanel(VLocale.Instance.Text("SID_SETTINGS"), true, null, settingsGO.transform, true, true, true, false, true, null, null, null, null, null);
            // Settings content receives the modal's ID after the modal has been created.
            settingsPanel.Init(modalPanel.ID);
        }

        /// <summary>
        /// Player profile panel
        /// </summary>
        public void ShowPlayerProfilePanel(long userID, ClanData.ClanMember.Role playerRole = ClanData.ClanMember.Role.NONE)
        {
            // The profile content is created and then wrapped in the modal.
            Transform profileGO = GameObject.Instantiate(PlayerProfilePanel.GetPrefab()).transform;
            PlayerProfilePanel profilePanel = profileGO.GetComponent<PlayerProfilePanel>();
            // The title is a single space and not null or empty.
            ModalPanel modalPanel = ShowPanel(" ", true, null, profilePanel.transform, true, true, true, false, true, null, null, null, null, null);
            // The content receives the user ID, the modal and the clan role, which defaults to
            // NONE.
            profilePanel.Init(userID, modalPanel, playerRole);
        }

        /// <summary>
        /// Show panel with any error message and 1 button
        /// </summary>
        public void ShowErrorPanel(string descriptionText, string buttonText, UnityAction clickCallback)
        {
            // On the Loading and Reloading scenes, the message goes to the LoadingSlider when one
            // exists and the method returns.
            if (SceneManager.GetActiveScene().name.Equals("Loading") || SceneManager.GetActiveScene().name.Equals("Reloading"))
            {
                //Show panel on LoadingSlider
                LoadingSlider ls = FindObjectOfType<LoadingSlider>();
                if (ls != null)
                {
                    ls.SetDisconnectPanelActive(descriptionText, buttonText, clickCallback);
                    return;
                }
            }

            // On any other scene, or when no slider is found, nothing is shown. The game restarts
            // unless it is already shutting down, and the text and callback are not used on this
            // path.
            if (AMonoSingleton<NordeRen>.Instance.GameState != NordeRen.State.SHUTTING_DOWN)
                AMonoSingleton<NordeRen>.Instance.Restart();
        }

        /// <summary>
        /// Universal comfirm panel (like yes/no) with image
        /// </summary>
        public void ShowConfirmationPanel(string titleText, string infoText, UnityAction yesButtonCallback, UnityAction noButtonCallback, Sprite image)
        {
            // FindObjectOfType only finds active objects, so only one active confirmation panel
            // can exist. A second request is dropped silently.
            if (FindObjectOfType<ConfirmationPanel>() != null)
                return;

            ConfirmationPanel confirmationPanel = GameObject.Instantiate(ConfirmationPanel.GetPrefab()).GetComponent<ConfirmationPanel>();
            // The modal shows only its custom part, so the confirmation content draws its own
            // frame.
            ModalPanel modalPanel = ShowPanel(titleText, true, null, confirmationPanel.transform, true, true, true, true, true, null, null, null, null, null);
            // The content gets the texts, both callbacks, the image and the modal's ID.
            confirmationPanel.Init(infoText, yesButtonCallback, noButtonCallback, image, modalPanel.ID);
        }

        /// <summary>
        /// "Quest" panel when update missions
        /// </summary>
        public void ShowMissionUpdatePopUp(List<Task> tasks)
        {
            // No mission popups are shown while a tutorial is in progress.
            if (AMonoSingleton<TutorialManager>.Exist && AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress)
                return;
            
            GameObject missionUpdatePrefab = VAssets.Instance.GetMainScenePrefab("MissionUpdatePopUp");
            if (missionUpdatePrefab == null)
            {
                GameLogger.Log("MissionPopUp prefab is null", GameLogger.LogLevel.ERROR);
                return;
            }

            // The delay between popups in seconds. Each popup's start is delay × index, so three
            // tasks start at 0, 2 and 4 seconds.
            float delay = 2;
            for (int i = 0; i < tasks.Count; i++)
            {
                // Each task gets its own popup on the overlay canvas, outside the modal stack.
                MissionUpdatePopUp missionUpdate = GameObject.Instantiate(missionUpdatePrefab, OverlayCanvas.transform, false).GetComponent<MissionUpdatePopUp>();

                // A popup without the component is logged and skipped, and the rest of the tasks
                // still get popups.
                if (missionUpdate == null)
                {
                    GameLogger.Log("Cant instantiate MissionUpdatePopUp", GameLogger.LogLevel.ERROR);
                    continue;
                }

                missionUpdate.Init(tasks[i], delay * i);
            }
        }

        /// <summary>
        /// Panel for sell consumable
        /// </summary>
        public void ShowSellConsumablePanel(string consumableID, UnityAction sellCallback)
        {
            // Needs both the config entry and the user's own copy of the consumable.
            ConsumableInfo consumInfo = VConfigs.Instance.GetConsumableByID(consumableID);
            Consumable userConsum = NordeRen.Instance.User.GetConsumableWithID(consumableID);
            if (consumInfo != null && userConsum != null)
            {
                Transform frameGO = Instantiate(SellConsumablePanel.GetPrefab()).transform;
                var sellPanel = frameGO.GetComponent<SellConsumablePanel>();
                // The modal shows only its custom part and has a close button.
                ModalPanel modalPanel = ShowPanel(null, true, null, frameGO, true, true, true, true, true, null, null, null, null, null);
                // The sell content receives the ID, the sell callback and the modal's ID.
                sellPanel.Init(consumableID, sellCallback, modalPanel.ID);
            }
            else
            {
                // If both are missing, only the missing config entry is logged, because that check
                // comes first.
                if (consumInfo == null)
                    GameLogger.Log("VUI.ShowSellConsumablePanel: The game dont have consumable with id=" + consumableID, GameLogger.LogLevel.ERROR);
                else if (userConsum == null)
                    GameLogger.Log("VUI.ShowSellConsumablePanel: Player dont have consumable with id=" + consumableID, GameLogger.LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Mail creating panel
        /// </summary>
        public void ShowPersonalMessagePanel(UserInfo userInfo)
        {
            // The mail content is created without a parent before it is wrapped.
            Transform mailGO = GameObject.Instantiate(PersonalMessagePanel.GetPrefab()).transform;

            PersonalMessagePanel mail = mailGO.GetComponent<PersonalMessagePanel>();
            ModalPanel modalPanel = ShowPanel(VLocale.Instance.Text("SID_MAIL"), true, null, mailGO.transform, true, true, true, false, true, null, null, null, null, null);
            // The mail content receives the recipient and the modal's ID.
            mail.Init(userInfo, modalPanel.ID);
        }

        /// <summary>
        /// Get color for SM type
        /// </summary>
        public Color GetColorForSmType(SMInfo.SMType smType, bool isLocked = false)
        {
            // Locked moves always get the same fully opaque colour whatever their type.
            if (isLocked)
            {
                return new Color32(92, 116, 132, 255);
            } else
            {
                // Unlocked types use alpha 127 out of 255, which is roughly half opacity. Any type
                // not listed falls to the default colour.
                switch (smType)
                {
                    case SMInfo.SMType.SHOT:
                        return new Color32(194, 49, 45, 127);
                    case SMInfo.SMType.ACTIVE:
                        return new Color32(73, 170, 41, 127);
                    case SMInfo.SMType.MANA:
                        return new Color32(49, 129, 225, 127);
                    case SMInfo.SMType.BATTLE_CRY:
                        return new Color32(196, 39, 233, 127);
                    default:
                        return new Color32(94, 115, 136, 127);
                }
            }
        }

        public void InitSaleButtonInMainMenu()
        {
            // Does nothing outside the Main scene, where MenuUI is null.
            if(_menuUI != null)
                _menuUI.saleButton.Init();
        }

        public void HideCharacterAtWarPanel(bool hide)
        {
            // Hiding sets the at-war panel inactive and showing sets it active. The parameter is
            // inverted, so true means hide.
            if (_menuUI != null)
                _menuUI.bottomMenuPanel.charAtWarPanel.gameObject.SetActive(!hide);
        }

        public void ShowRepairSuccessWindow(Gear gearRepaired, int durabilityLost)
        {
            // The repair content is created without a parent.
            Transform repairSuccessGO = GameObject.Instantiate(RepairSuccessPanel.GetPrefab()).transform;
            RepairSuccessPanel repairSuccessPanel = repairSuccessGO.GetComponent<RepairSuccessPanel>();
            // OK runs CloseTopPanel, which closes this modal only while it is still the top of the
            // stack.
            ShowPanel(VLocale.Instance.Text("SID_REPAIR_SUCCESS_T"), true, null, repairSuccessGO.transform, true, true, true, false, true, VLocale.Instance.Text("SID_OK"), CloseTopPanel, null, null, null);
            // The content is initialized after the modal is shown.
            repairSuccessPanel.Init(gearRepaired, durabilityLost);
        }

        public void ShowBoostsPanel()
        {
            Transform boostsGO = GameObject.Instantiate(BoostsPanel.GetPrefab()).transform;
            BoostsPanel boostsPanel = boostsGO.GetComponent<BoostsPanel>();
            // OK closes the top modal, and the content also keeps its modal reference.
            var modalPanel = ShowPanel(VLocale.Instance.Text("SID_BOOSTS_T"), true, null, boostsGO.transform, true, true, true, false, true, VLocale.Instance.Text("SID_OK"), CloseTopPanel, null, null, null);
            boostsPanel.Init(modalPanel);
        }

        public void ShowUpgradeGearPanel(Gear gear, int upgradeType, UnityAction closeCallback)
        {
            Transform upgradePanelGO = GameObject.Instantiate(GearUpgradedPanel.GetPrefab()).transform;
            GearUpgradedPanel gearUpgradedPanel = upgradePanelGO.GetComponent<GearUpgradedPanel>();
            // The caller's closeCallback is the OK button's action and replaces the usual close.
            ShowPanel(VLocale.Instance.Text("SID_UPGRADE_GEAR_T"), true, null, upgradePanelGO.transform, true, true, true, false, true, VLocale.Instance.Text("SID_OK"), closeCallback, null, null, null);
            // The gear and the upgrade type are passed to the content after the modal is shown.
            gearUpgradedPanel.Init(gear, upgradeType);
        }

        public void ShowAreYouSurePanel(string title, string description, string userName, UnityAction yesClickCallback, UnityAction noClickCallback = null)
        {
            Transform areYouSureGO = GameObject.Instantiate(AreYouSurePanel.GetPrefab()).transform;
            AreYouSurePanel areYouSurePanel = areYouSureGO.GetComponent<AreYouSurePanel>();
            // The modal title is a fixed localized attention key. The caller's title goes into the
            // content instead.
            ModalPanel panel = ShowPanel(VLocale.Instance.Text("SID_ATTENTION"), false, null, areYouSureGO.transform, true, true, true, false, true, null, null, null, null, null);
            // The top icon is always set here, in its alarm variant.
            panel.SetTopIcon(true);
            areYouSurePanel.Init(title, description, userName, yesClickCallback, noClickCallback);
        }

        public void BlockAllUI(bool block)
        {
            // Raycast blocking is inverted: block true turns off blocksRaycasts on the canvas's
            // CanvasGroup, so nothing under the overlay canvas receives clicks.
            if (OverlayCanvas != null)
                OverlayCanvas.GetComponent<CanvasGroup>().blocksRaycasts = !block;
        }

        public void ChangeRatingIcon()
        {
            // No null check is made here, so this needs the upper menu found on the Main scene
            // load.
            _upperMenu.ChangeRatingIcon();
        }

        public void ShowNewLeagueLogo(UnityAction callback)
        {
            // The logo is placed straight on the overlay canvas.
            var logo = Instantiate(VAssets.Instance.GetMainScenePrefab("NewLeagueLogo"), OverlayCanvas.transform);
            if (logo != null)
            {
                // The new-league sound plays whenever VSound exists.
                if (AMonoSingleton<VSound>.Exist)
                    AMonoSingleton<VSound>.Instance.PlayUISound(UISFXHelper.UISounds.NEW_LEAGUE);

                var button = logo.GetComponent<Button>();
                // Both listeners are added only when there is a Button and a callback. Without a
                // callback, no listener is added to destroy the logo.
                if (button != null && callback != null)
                {
                    // The caller's callback runs first, then the logo destroys itself, in the
                    // order the listeners were added.
                    button.onClick.AddListener(callback);
                    button.onClick.AddListener(() => { Destroy(logo); });
                }
            }
        }


        /// <summary>
        /// Call this when new scene is loaded for cleanup
        /// </summary>
        void SceneLoaded(Scene scene, LoadSceneMode mode)
        {
            //Find overlay canvas on scene
            GameObject canvasGO = GameObject.FindGameObjectWithTag("OverlayCanvas");
            // Each load replaces the canvas reference with the new scene's tagged canvas. When
            // none is found, the old reference is kept and an error is logged.
            if (canvasGO != null)
                OverlayCanvas = canvasGO.GetComponent<Canvas>();
            else
                GameLogger.Log("Cant find OverlayCanvas on scene=" + scene.name, GameLogger.LogLevel.ERROR);

            //Clear panels stack
            if (_panelsStack != null && _panelsStack.Count > 0)
            {
                // Backward iteration keeps RemoveAt from shifting entries that are still
                // unvisited. Unity's == null also matches panels destroyed with the previous
                // scene.
                for (int i = _panelsStack.Count - 1; i >= 0; i--)
                {
                    // Only destroyed entries are removed. Live modal panels from the previous
                    // scene stay in the stack.
                    if (_panelsStack[i] == null)
                        _panelsStack.RemoveAt(i);
                }
            }

            // Only a found loader replaces the previous reference.
            GameObject loaderLogoObj = GameObject.FindWithTag("SceneLoaderLogo");
            if (loaderLogoObj != null)
                _loaderLogo = loaderLogoObj.GetComponent<SceneLoaderLogo>();

            //If main scene or has main UI - push menu ui
            if (scene.name.Equals("Main", System.StringComparison.Ordinal))
            {
                // Hides the loader logo on arriving in Main. Instance is this same object.
                AMonoSingleton<VUI>.Instance.Loader(false);
                // MenuUI is found fresh on each Main load. Every other scene sets it to null
                // below.
                _menuUI = FindObjectOfType<MenuUI>();
                if(OverlayCanvas != null)
                    _upperMenu = OverlayCanvas.GetComponentInChildren<UpperMenuPart>();

                // MenuUI becomes a full panel. Coming back from Combat, the stack was cleared, so
                // it gets ID 1. A missing MenuUI is ignored by PushFullPanel.
                PushFullPanel(_menuUI);
                // Runs the bank clerk's daily sales check and then sets up the sale button on
                // every Main load.
                AMonoSingleton<VBankClerk>.Instance.CheckSalesWereShownDaily();
                AMonoSingleton<VUI>.Instance.InitSaleButtonInMainMenu();

                //Return to active story after story combat
                if (NordeRen.Instance.MM != null && NordeRen.Instance.MM.storyCombat)
                {
                    // The story panel needs MenuUI. The flag is reset either way, so a failed
                    // reopen is not tried again.
                    if (_menuUI != null)
                        ShowActiveStoryPanel();
                    NordeRen.Instance.MM.storyCombat = false;
                }
            }
            else
                _menuUI = null;

            // Only the Combat scene clears the full-panel stack, so Main starts a new stack after
            // a fight.
            if (scene.name.Equals("Combat"))
            {
                //Clear full panels stack
                _fullPanelsStack.Clear();
            }
        }

        #region private UI functions
        /// <summary>
        /// Open full panel (close old full panel)
        /// </summary>
        void PushFullPanel(GeneralPanelShowHide fullPanel)
        {
            // A null panel is ignored, and no ID is assigned.
            if (fullPanel == null)
                return;

            //Close previous full panel
            if (_fullPanelsStack != null && _fullPanelsStack.Count > 0)
            {
                // Walks down from the top, removing destroyed entries until it finds a live one.
                // Only that one is hidden, and panels below it are left as they are.
                for (int i = _fullPanelsStack.Count - 1; i >= 0; i--)
                {
                    if (_fullPanelsStack[i] != null)
                    {
                        _fullPanelsStack[i].Hide(false);
                        break;
                    }
                    else
                        _fullPanelsStack.RemoveAt(i);
                }
            }

            // IDs grow from the last entry: for example, a stack with IDs 1 and 2 gives 3, and an
            // empty stack gives 1. Destroyed entries above have already been removed.
            int newID = _fullPanelsStack.Count == 0 ? 1 : _fullPanelsStack[_fullPanelsStack.Count - 1].ID + 1;

            fullPanel.SetID(newID);
            // The new panel becomes the last entry and is shown after its ID is set.
            _fullPanelsStack.Add(fullPanel);
            // With more than two full panels open, the main scene visual is hidden. Pushing a
            // third panel is what first crosses that count.
            fullPanel.Show();

            //If its panel not MainMenu hide museum (old realization)
            if (AMonoSingleton<MainSceneVisualCTR>.Exist && _fullPanelsStack.Count > 2)
                AMonoSingleton<MainSceneVisualCTR>.Instance.SetVisible(false);
        }

        /// <summary>
        /// Remove current full panel with opening old full panel
        /// </summary>
        void PopFullPanel()
        {
            /// If it is last full panel
            if (_fullPanelsStack == null || _fullPanelsStack.Count <= 3)
            {
                //Show museum
                if (AMonoSingleton<MainSceneVisualCTR>.Exist)
                    AMonoSingleton<MainSceneVisualCTR>.Instance.SetVisible(true);
            }

            // The visual check above uses the count before removal, so popping from three or fewer
            // entries shows it again. This check keeps the base panel at index 0 (MenuUI on Main)
            // from ever being popped.
            if (_fullPanelsStack == null || _fullPanelsStack.Count <= 1)
            {
                return;
            }

            // If the top panel is already hiding or has been destroyed, nothing is removed and the
            // panel below is not shown.
            bool needOpenOldPanel = StartRemoveFullPanel(_fullPanelsStack.Count - 1);

            //Open old panel if previous panel is not closing
            if (needOpenOldPanel)
            {
                // After removal the new last entry is shown again. A destroyed entry is skipped
                // without being shown.
                GeneralPanelShowHide panelToShow = _fullPanelsStack[_fullPanelsStack.Count - 1];
                if (panelToShow != null)
                    panelToShow.Show();
            }
        }

        /// <summary>
        /// Start destroy full panel, return "=false" if panel was closed yet
        /// </summary>
        bool StartRemoveFullPanel(int indexOfPanel)
        {
            // Removes by reference, so the method only acts on the panel at the given index when
            // it is alive and not already hiding.
            GeneralPanelShowHide panelToRemove = _fullPanelsStack[indexOfPanel];
            if (panelToRemove != null && !panelToRemove.IsHiding)
            {
                // Subscribers are told before the panel leaves the stack.
                if (closeFullPanelEvent != null)
                    closeFullPanelEvent(panelToRemove);
                _fullPanelsStack.Remove(panelToRemove);
                // Hide(true) is used for removal, while PushFullPanel uses Hide(false) for
                // covering a panel.
                panelToRemove.Hide(true);
                return true;
            }
            return false;
        }

        public void CloseAllFullPanelsAbove(int panelId, bool isIncludeThisPanel)
        {
            // First checks that the ID exists in the stack. An unknown ID does nothing.
            bool isCorrectID = false;
            foreach (GeneralPanelShowHide panel in _fullPanelsStack)
            {
                if (panelId == panel.ID)
                {
                    isCorrectID = true;
                    break;
                }
            }

            if (isCorrectID)
            {
                // Pops from the top down to index 1. For example, with IDs 1 to 4 and panelId 2,
                // panels 4 and 3 are popped; with isIncludeThisPanel, 2 is also popped. Index 0 is
                // never reached, so the base panel is not popped.
                for (int i = _fullPanelsStack.Count - 1; i > 0; i--)
                {
                    if (_fullPanelsStack[i].ID == panelId)
                    {
                        if (isIncludeThisPanel)
                            PopFullPanel();
                        break;
                    }

                    PopFullPanel();
                }
            }
        }

        /// <summary>
        /// Flying resources vfx function, flying from old location to canvas and then - to UI
        /// parentTransform should have ResourceContainer prefabs inside
        /// </summary>
        public void ShowResourcesAddedVFX(Transform parentTransform)
        {
            // The prefab and the canvas are both checked once before the loop, and either one
            // missing logs an error.
            GameObject resourceVFXPrefab = ResourceVFX.GetPrefab();
            if (resourceVFXPrefab == null || OverlayCanvas == null)
            {
                GameLogger.Log("ResourceVFX prefab or Canvas is null!", GameLogger.LogLevel.ERROR);
                return;
            }

            // Only direct children are scanned, and nested ResourceContainers are ignored.
            for (int i = 0; i < parentTransform.childCount; i++)
            {
                ResourceContainer resCont = parentTransform.GetChild(i).GetComponent<ResourceContainer>();
                if (resCont != null && resCont.Res != null)
                {
                    // Only gems and gold get a flying effect. Every other resource type is
                    // skipped.
                    if (resCont.Res.type == ResType.GEMS || resCont.Res.type == ResType.GOLD)
                    {
                        // Each effect is placed on the overlay canvas and starts from the
                        // container's transform.
                        ResourceVFX vfx = GameObject.Instantiate(ResourceVFX.GetPrefab(), OverlayCanvas.transform).GetComponent<ResourceVFX>();
                        vfx.Init(resCont.Res, resCont.transform);
                    }
                }
            }
        }

        /// <summary>
        /// Same effect as the transform overload, but it takes an explicit list of elements instead
        /// of scanning one parent's children.
        /// </summary>
        public void ShowResourcesAddedVFX(List<Transform> elementsList)
        {
            GameObject resourceVFXPrefab = ResourceVFX.GetPrefab();
            if (resourceVFXPrefab == null || OverlayCanvas == null)
            {
                GameLogger.Log("ResourceVFX prefab or Canvas is null!", GameLogger.LogLevel.ERROR);
                return;
            }

            foreach ( Transform tr in elementsList )
            {
                // Each listed transform must carry its own ResourceContainer. Children are not
                // searched.
                ResourceContainer resCont = tr.GetComponent<ResourceContainer>();
                if (resCont != null && resCont.Res != null)
                {
                    // As above, only gems and gold produce an effect.
                    if (resCont.Res.type == ResType.GEMS || resCont.Res.type == ResType.GOLD)
                    {
                        ResourceVFX vfx = GameObject.Instantiate(ResourceVFX.GetPrefab(), OverlayCanvas.transform).GetComponent<ResourceVFX>();
                        vfx.Init(resCont.Res, resCont.transform);
                    }
                }
            }
        }

        /// <summary>
        /// Full panel for clan chest info
        /// </summary>
        public void ShowClanChestInfoPanel()
        {
            // The clan chest prefab is checked before the frame is created, so a missing prefab
            // creates nothing.
            GameObject prefab = ClanChestInfoPanel.GetPrefab();
            if (prefab != null)
            {
                //Create general panel (background & closeButton)
                GameObject panelGO = GameObject.Instantiate(GeneralPanel.GetPrefab(), _menuUI.mainPage, false) as GameObject;
                GeneralPanel generalPanel = panelGO.GetComponent<GeneralPanel>();
                generalPanel.Init(false, null);

                //Create content
                GameObject clanWarGO = GameObject.Instantiate(prefab, generalPanel.content, false) as GameObject;
                ClanChestInfoPanel warPanel = clanWarGO.GetComponent<ClanChestInfoPanel>();
                // The content closes by popping the full-panel stack.
                warPanel.Init(CloseTopGeneralPanel);

                PushFullPanel(generalPanel);
            }
            else
                GameLogger.Log("ClanChestInfoPanel prefab not found!", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// Full panel for war tower
        /// </summary>
        public void ShowWarTowerPanel()
        {
            // The tower prefab is checked before any object is created.
            GameObject prefab = WarTowerPanel.GetPrefab();
            if (prefab != null)
            {
                //Create general panel (background & closeButton)
                GameObject panelGO = GameObject.Instantiate(GeneralPanel.GetPrefab(), _menuUI.mainPage, false) as GameObject;
                GeneralPanel generalPanel = panelGO.GetComponent<GeneralPanel>();
                generalPanel.Init(false, null);

                //Create content
                WarTowerPanel warPanel = GameObject.Instantiate(prefab, generalPanel.content, false).GetComponent<WarTowerPanel>();
                // Same close action as the other full panels.
                warPanel.Init(CloseTopGeneralPanel);

                PushFullPanel(generalPanel);
            }
            else
                GameLogger.Log("WarTowerPnael prefab not found!", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// Full panel with war info
        /// </summary>
        public void ShowWarInProgressPanel()
        {
            // The war-in-progress prefab is checked before the frame is created.
            GameObject prefab = WarInProgressPanel.GetPrefab();
            if (prefab != null)
            {
                //Create general panel (background & closeButton)
                GameObject panelGO = GameObject.Instantiate(GeneralPanel.GetPrefab(), _menuUI.mainPage, false) as GameObject;
                GeneralPanel generalPanel = panelGO.GetComponent<GeneralPanel>();
                generalPanel.Init(false, null);

                //Create content
                WarInProgressPanel warPanel = GameObject.Instantiate(prefab, generalPanel.content, false).GetComponent<WarInProgressPanel>();
                // Closing this content pops it off the full-panel stack.
                warPanel.Init(CloseTopGeneralPanel);

                PushFullPanel(generalPanel);
            }
            else
                GameLogger.Log("WarInProgressPanel prefab not found!", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// Clan infopanel with tabs: clan info, tower, troops
        /// </summary>
        public void ShowClanInfoPanel(long clanUID, int tabTopOpen = 0)
        {
            // No prefab null check is made before the component is read.
            var prefab = ClanAllInfoPanel.GetPrefab();
            ClanAllInfoPanel clanInfoPanel = Instantiate(prefab).GetComponent<ClanAllInfoPanel>();
            // Opened as a modal rather than a full panel, so it is counted in _panelsStack.
            var modalPanel = ShowPanel(VLocale.Instance.Text("SID_CLANINFOP_TITLE"), true, null, clanInfoPanel.transform, true, true, true, false, true, null, null, null, null, null);

            // The tab index, the clan UID and the modal go to the content after the modal exists.
            clanInfoPanel.Init(tabTopOpen, clanUID, modalPanel);
        }

        /// <summary>
        /// Panel for choosing other clan badge (when clan is created)
        /// </summary>
        public void ShowChooseClanBadgePanel(StringPair currentBadge, UnityAction<StringPair> choosedCallback)
        {
            ChooseClanBadgePanel chooseBadgePanel = Instantiate(ChooseClanBadgePanel.GetPrefab()).GetComponent<ChooseClanBadgePanel>();
            // OK closes the top modal. The content also keeps the modal and the callback that
            // receives the chosen badge.
            ModalPanel modalPanel = ShowPanel(VLocale.Instance.Text("SID_CHOOSECLANB_TITLE"), true, null, chooseBadgePanel.transform, true, true, true, false, true, VLocale.Instance.Text("SID_OK"), CloseTopPanel, null, null, null);
            chooseBadgePanel.Init(currentBadge, choosedCallback, modalPanel);
        }

        /// <summary>
        /// Panel for creating or editing clan
        /// </summary>
        public void ShowCreateClanPanel(bool isEdit)
        {
            CreateClanPanel createClanPanel = Instantiate(CreateClanPanel.GetPrefab()).GetComponent<CreateClanPanel>();
            // The content is initialized before the modal, and isEdit also picks the title key
            // below.
            createClanPanel.Init(isEdit);
            // Edit and create use different localized titles.
            ShowPanel(VLocale.Instance.Text(isEdit ? "SID_EDITCLANP_TITLE" : "SID_CREATECLANP_TITLE"), true, null, createClanPanel.transform, true, true, true, false, true, null, null, null, null, null);
        }

        /// <summary>
        /// Panel with list of all pending requests for joining
        /// </summary>
        public void ShowJoinRequestsPanel()
        {
            JoinRequestsPanel joinRequestsPanel = Instantiate(JoinRequestsPanel.GetPrefab()).GetComponent<JoinRequestsPanel>();
            // The request list content keeps its modal so it can close or refresh it.
            var modalPanel = ShowPanel(VLocale.Instance.Text("SID_JOINREQ_TITLE"), true, null, joinRequestsPanel.transform, true, true, true, false, true, null, null, null, null, null);
            joinRequestsPanel.Init(modalPanel);
        }

        /// <summary>
        /// Panel for accepting join request
        /// </summary>
        public void ShowAcceptJoinRequestPanel(long userID, UnityAction<long, bool> clickCallback)
        {
            AcceptJoinRequestPanel acceptJoinRequestPanel = Instantiate(AcceptJoinRequestPanel.GetPrefab()).GetComponent<AcceptJoinRequestPanel>();
            // The content is set up before it is wrapped, with the user ID and the answer
            // callback.
            acceptJoinRequestPanel.Init(userID, clickCallback);
            ShowPanel(VLocale.Instance.Text("SID_JOINREQ1_TITLE "), true, null, acceptJoinRequestPanel.transform, true, true, true, false, true, null, null, null, null, null);
        }

        /// <summary>
        /// Show panel with SM characters list for donating them during war
        /// </summary>
        public void ShowDonateCharsPanel(CharactersCollection charCollection, string titleText, string descText, string btnText, UnityAction<string> callback)
        {
            WarCharactersListWindow warCharList = Instantiate(WarCharactersListWindow.GetPrefab()).GetComponent<WarCharactersListWindow>();
            // The caller's title is used as is and is not localized here.
            var modalPanel = ShowPanel(titleText, true, null, warCharList.transform, true, true, true, false, true, null, null, null, null, null);
            // The content gets the characters, the modal, the texts and the callback that receives
            // the chosen character's ID.
            warCharList.Init(charCollection, modalPanel, descText, btnText, callback);
        }

        /// <summary>
        /// Show panel donated SM characters for assigning them to clan towers
        /// </summary>
        public void ShowAssignCharsToTowerPanel(UnityAction<int> callback)
        {
            AssignFromDonatedPanel charsPanel = Instantiate(AssignFromDonatedPanel.GetPrefab()).GetComponent<AssignFromDonatedPanel>();
            // The content keeps the modal and a callback that receives an integer choice.
            var modalPanel = ShowPanel(VLocale.Instance.Text("SID_DONATE_TITLE"), true, null, charsPanel.transform, true, true, true, false, true, null, null, null, null, null);
            charsPanel.Init(modalPanel, callback);
        }

        /// <summary>
        /// Show info panel for SM character (from our clan)
        /// </summary>
        public void ShowTowerCharacterInfoPanel(Character character, UnityAction onGetBackCallback)
        {
            // Instantiated without a prefab null check.
            TowerCharacterInfo towerCharPanel = Instantiate(TowerCharacterInfo.GetPrefab()).GetComponent<TowerCharacterInfo>();
            ShowPanel(VLocale.Instance.Text("SID_CHAR_INFO"), true, null, towerCharPanel.transform, true, true, true, false, true, null, null, null, null, null);
            // Only the character and the get-back callback are given. The other arguments are null
            // or false.
            towerCharPanel.Init(character, null, null, onGetBackCallback, false, false);
        }

        /// <summary>
        /// Shows tower character info built from short data.
        /// </summary>
        public void ShowTowerCharacterInfoPanel(CharacterShortData characterShortData, bool isVisible = true)
        {
            TowerCharacterInfo towerCharPanel = Instantiate(TowerCharacterInfo.GetPrefab()).GetComponent<TowerCharacterInfo>();
            ShowPanel(VLocale.Instance.Text("SID_CHAR_INFO"), true, null, towerCharPanel.transform, true, true, true, false, true, null, null, null, null, null);
            // Visible characters are filled from the short data. Otherwise the content is set up
            // in its invisible mode, and the data is not passed.
            if(isVisible)
                towerCharPanel.InitForShortData(characterShortData);
            else
                towerCharPanel.InitForInvisibleChar();
        }

        /// <summary>
        /// War, towers, traps info
        /// </summary>
        public void ShowAvailableTrapsWindow(List<SMInfo> availableTraps, int levelNum)
        {
            // The trap list content is created without a parent.
            AvailableTrapPanel avaTrapPanel = Instantiate(AvailableTrapPanel.GetPrefab()).GetComponent<AvailableTrapPanel>();
            var modalPanel = ShowPanel(VLocale.Instance.Text("SID_TRAPS_TITLE"), true, null, avaTrapPanel.transform, true, true, true, false, true, null, null, null, null, null);
            // Receives the trap list, the level number and the modal.
            avaTrapPanel.Init(availableTraps, levelNum, modalPanel);
        }

        /// <summary>
        /// Window for attacking war opponent
        /// </summary>
        public void ShowAttackWarOpponentPanel(Character myCharacter, CharacterShortData opponent, UnityAction<Character> onAttackClick, bool isVisible)
        {
            // The attack prefab comes from its own GetAttackPrefab accessor.
            WarAttackWindow atkWindow = Instantiate(WarAttackWindow.GetAttackPrefab()).GetComponent<WarAttackWindow>();
            ShowPanel(VLocale.Instance.Text("SID_ATTACK_WAR_TITLE"), true, null, atkWindow.transform, true, true, true, false, true, null, null, null, null, null);
            // The content is initialized after the modal is shown and gets the attack callback and
            // the visibility flag.
            atkWindow.Init(myCharacter, opponent, onAttackClick, isVisible);
        }

        /// <summary>
        /// List of all traps for upgrading them
        /// </summary>
        public void ShowTrapUpgradePanel(List<SMInfo> availableTraps)
        {
            // The upgrade list content is created without a parent.
            UpgradeTrapPanel upgTrapPanel = Instantiate(UpgradeTrapPanel.GetPrefab()).GetComponent<UpgradeTrapPanel>();
            var modalPanel = ShowPanel(VLocale.Instance.Text("SID_TRAPS_TITLE"), true, null, upgTrapPanel.transform, true, true, true, false, true, null, null, null, null, null);
            // The content keeps the modal along with the trap list.
            upgTrapPanel.Init(availableTraps, modalPanel);
        }
        #endregion


        /// <summary>
        /// Shows or hides the loader logo found on the last scene load.
        /// </summary>
        public void Loader(bool show)
        {
            // Without a loader in the current scene, both show and hide do nothing.
            if ( _loaderLogo == null )
                return;

            if (show)
                _loaderLogo.Show();
            else
                _loaderLogo.Hide();
        }

        public void InstantiateChooseFigurePanel(List<string> list)
        {
            var prefab = ChooseFigurePanel.GetPrefab();
            // A missing prefab is logged and returns before the canvas is checked.
            if (prefab == null)
            {
                GameLogger.Log("ChooseFigurePanel prefab is null", GameLogger.LogLevel.ERROR);
                return;
            }

            // The prefab check here is already true. Only the canvas decides whether the panel is
            // created, and a missing canvas returns silently.
            if (prefab != null && OverlayCanvas != null)
            {
                var instance = GameObject.Instantiate(prefab, OverlayCanvas.transform, false).GetComponent<ChooseFigurePanel>();
                instance.Init(list);
            }
        }

        //Close panels in stack above the panel with given id
        public void CloseAllPanelsAbove(int panelId)
        {
            // Walks down from the top to index 1 and stops at the matching ID, which is itself
            // left open. Index 0 is never closed. ClosePanel only calls Close, and entries leave
            // the list through RemovePanelFromList.
            for (int i = _panelsStack.Count - 1; i > 0; i--)
            {
                if (_panelsStack[i].ID == panelId)
                {
                    break;
                }
                ClosePanel(_panelsStack[i]);
            }
        }

        public void CloseAllPanelsBelow(int panelId)
        {
            // Walks up from the bottom and closes every modal until the matching ID is reached.
            // That panel is left open. With an unknown ID, every panel is closed.
            for (int i = 0; i < _panelsStack.Count; i++)
            {
                if (_panelsStack[i].ID == panelId)
                {
                    break;
                }
                ClosePanel(_panelsStack[i]);
            }
        }

        public void CloseAllModalPanels()
        {
            // Calls Close on each entry in stack order, from the bottom up.
            for (int i = 0; i < _panelsStack.Count; i++)
            {
                ClosePanel(_panelsStack[i]);
            }
        }

        public void CloseTopPanel()
        {
            // An empty stack does nothing. Otherwise the last-added modal is closed, whichever one
            // that is.
            if (_panelsStack.Count > 0)
            {
                ClosePanel(_panelsStack[_panelsStack.Count - 1]);
            }
        }

        public void ClosePanel(BaseModalPanel panel)
        {
            // Only asks the panel to close. Removing it from the stack and raising
            // modalPanelClosedEvent happen in RemovePanelFromList.
            panel.Close();
        }

        public void ClosePanel(int id)
        {
            // Searches from the top and closes only the first panel with this ID. An unknown ID
            // does nothing.
            for (int i = _panelsStack.Count - 1; i >= 0; i--)
            {
                BaseModalPanel panel = _panelsStack[i];
                if (panel.ID == id)
                {
                    ClosePanel(panel);
                    break;
                }
            }
        }

        public void RemovePanelFromList(BaseModalPanel panel)
        {
            // Subscribers are notified before removal. A panel that is not in the list is still
            // reported, and Remove then does nothing.
            if (modalPanelClosedEvent != null)
                modalPanelClosedEvent(panel);
            _panelsStack.Remove(panel);
        }

        public bool IsUIOpened()
        {
            // Counts every entry, including panels that are still closing, unlike NumOpenedPanels.
            if (_panelsStack.Count > 0)
                return true;
            return false;
        }

        public int NumOpenedPanels()
        {
            int res = 0;
            // Only panels not flagged as closing are counted. For example, three entries with one
            // closing give 2.
            foreach (BaseModalPanel p in _panelsStack)
            {
                if (!p.IsClosing)
                    ++res;
            }
            return res;
        }

        public bool IsGeneralPanelOpened()
        {
            // Returns false only when MenuUI exists and is active in the hierarchy. Outside Main,
            // or while MenuUI is hidden by a full panel, it returns true.
            if (_menuUI != null && _menuUI.gameObject.activeInHierarchy)
                return false;
            
            return true;
        }

        public void CloseTopGeneralPanel()
        {
            // Respects the back-button gate, so a locked state leaves the top full panel open.
            if (_canCloseOnBackButton)
            {
                PopFullPanel();
            }
        }

        /// <summary>
        /// Close all full panels except first
        /// </summary>
        public void CloseAllPanels()
        {
            if (_canCloseOnBackButton)
            {
                // Pops one at a time until only the base panel remains, and only while the
                // back-button gate is open.
                while (_fullPanelsStack.Count > 1)
                    PopFullPanel();
            }
        }

        /// <summary>
        /// Add blocker for raycast
        /// </summary>
        public void BlockUpperPanel(bool block)
        {
            // Inverted like BlockAllUI: block true turns off raycasts on the upper menu's
            // CanvasGroup. Without an upper menu, nothing happens.
            if(_upperMenu != null)
                _upperMenu.GetComponent<CanvasGroup>().blocksRaycasts = !block;
        }

        public UpperMenuPart GetUpperMenu()
        {
            // Returns the upper menu found on the last Main load, or null in other scenes.
            return _upperMenu;
        }

        public void CanCloseTopGeneralPanel(bool canClose)
        {
            // Sets the gate used by CloseTopGeneralPanel and CloseAllPanels.
            _canCloseOnBackButton = canClose;
        }

        /// <summary>
        /// Instatiate modal panel
        /// </summary>
        public ModalPanel ShowPanel(string title, bool isShowCloseButton, UnityAction closeCallback, Transform customPartGO, bool isShowOverlay,
            bool isCloseOnOverlay, bool isOverlayBlock, bool isShowOnlyCustomPart, bool isShowBcgr,
            string button1Text, UnityAction button1Callback, RuntimeAnimatorController animatorController, Sprite topSprite, UnityAction closeOverlayCallback)
        {
            // The new ID is one more than the last entry's ID, so IDs 1, 2 and 5 in the stack give
            // 6, and an empty stack gives 1. IDs stay increasing even after panels below the top
            // have closed.
            int newPanelID = _panelsStack.Count == 0 ? 1 : _panelsStack[_panelsStack.Count - 1].ID + 1;
            // Every modal is placed on the overlay canvas, so this needs a canvas in the current
            // scene.
            ModalPanel panel = GameObject.Instantiate(ModalPanel.GetPrefab(), OverlayCanvas.transform, false).GetComponent<ModalPanel>();
            // The current mouse position is passed along with all the caller's options.
            panel.Init(newPanelID, title, isShowCloseButton, closeCallback, customPartGO, isShowOverlay, isCloseOnOverlay, isOverlayBlock, isShowOnlyCustomPart, isShowBcgr, button1Text, button1Callback, animatorController, topSprite, Input.mousePosition, closeOverlayCallback);
            // The panel is shown before it is added to the stack, and the start event is raised
            // after both steps.
            panel.Show();
            _panelsStack.Add(panel);
            
            if (modalPanelStartShowEvent != null)
                modalPanelStartShowEvent(panel);
            return panel;
        }

        public ModalPanelBig ShowPanelBig(string title, string subtitle, bool isShowCloseButton, UnityAction closeCallback, Transform customPartGO, 
            string button1Text, UnityAction button1Callback, UnityAction shareClickCallback, RuntimeAnimatorController animatorController, 
            Sprite topSprite, Transform topHeaderPrefab)
        {
            // Uses the same ID rule and the same stack as ShowPanel, so big and normal modals
            // share one ID sequence.
            int newPanelID = _panelsStack.Count == 0 ? 1 : _panelsStack[_panelsStack.Count - 1].ID + 1;

            // The big modal is placed on the overlay canvas like the normal modal.
            ModalPanelBig panel = GameObject.Instantiate(ModalPanelBig.GetPrefab(), OverlayCanvas.transform, false).GetComponent<ModalPanelBig>();
            panel.Init(newPanelID, title, subtitle, isShowCloseButton, closeCallback, customPartGO, button1Text, button1Callback, shareClickCallback, animatorController, topSprite, topHeaderPrefab);
            panel.Show();
            // The big modal joins the stack but raises no start event.
            _panelsStack.Add(panel);
            return panel;
        }
    }
}
