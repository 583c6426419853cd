/*
 * Shows a clan war in progress: a header with both clans' names, badges, scores and a balance
 * slider, a countdown to the end of the current clan event, and tab pages that each draw a tower
 * as a stack of level lines. Init finds which of the two war clan entries belongs to the user. It
 * then builds the offense page from the opponent's tower and the own page from the user's tower,
 * both through InitTower, which draws into whatever towerLevelParent points at. Clicks on slots
 * lead to info or attack panels, and war updates rebuild both pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Clans;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class WarInProgressPanel : MonoBehaviour
    {
        #region Inspector Variables

        /// <summary>
        /// Rewritten once per second by TimerCoroutine with the time left until the current clan
        /// event ends.
        /// </summary>
        public Text timerLabel;

        // Tabs
        public TabView[] tabsList;
        /// <summary>
        /// Indexed in step with tabsList by EnableOneDisableOthers, so it needs at least as many
        /// entries as tabsList.
        /// </summary>
        public BasePage[] pagesArray;

        public GameObject towerLevelPrefab;

        // Attack tower part:
        public Transform currentCharacterContainer;

        // Towers main parent + no chars container
        public Transform towerLevelParent;
        /// <summary>
        /// Copied into towerLevelParent before the offense tower is built; myTowerParent plays the
        /// same role for the own tower.
        /// </summary>
        public Transform offenseTowerParent;
        public Transform myTowerParent;
        public GameObject noCharsContainer;

        // Header
        public Button backButton;
        public Text warMyClanName;
        public ClanIcon warMyClanIcon;
        public Text warMyClanPoints;
        public Text warOpponentClanName;
        public ClanIcon warOpponentClanIcon;
        public Text warOpponentPoints;
        public Slider warProgressSlider;

        /// <summary>
        /// Tint applied to the background of every line built for the opponent's tower.
        /// </summary>
        public Color offenseColor;

        #endregion

        #region Local Variables

        private ClanTowerData _tower;
        private WarData _warData;
        /// <summary>
        /// Both clan indices start at 0 and Init sets exactly one of them to 1, so they point at
        /// different entries of the war's clan array.
        /// </summary>
        private int _myClanIndex;
        private int _opponentClanIndex;

        /// <summary>
        /// Stays -1 after Init, because Init switches to page 0 without going through OpenTabPage;
        /// it changes only on a tab click.
        /// </summary>
        private int _activeTabIndex = -1;

        /// <summary>
        /// Level and slot of the last clicked tower slot, forwarded to the enemy search panel when
        /// an attack is confirmed.
        /// </summary>
        private int _chosenTowerLevel;
        private int _chosenSlotID;

        /// <summary>
        /// Character that would fight; while it is null and no match is found, noCharsContainer is
        /// shown instead of a card.
        /// </summary>
        private Character _myActiveCharacter;

        /// <summary>
        /// Number of completed opponent levels counted by InitTower, which is also the index of the
        /// level open to attack; for example, with levels 0 and 1 complete it is 2.
        /// </summary>
        private int _currentAttackingLevel;

        #endregion

        /// <summary>
        /// Subscribes to clan updates only when the game singleton and its clan exist; OnDisable
        /// repeats the same check before unsubscribing.
        /// </summary>
        private void OnEnable()
        {
            if (NordeRen.Exist && NordeRen.Instance.Clan != null)
            {
                NordeRen.Instance.Clan.onTowerUpdateEvent += OnTowerUpdateEvent;
                NordeRen.Instance.Clan.onWarDataUpdateEvent += OnWarUpdateEvent;
            }

            // Clearing old coroutines first keeps a single countdown running after the panel is
            // re-enabled. Until Init has stored the war data and tower, no timer starts here; Init
            // starts the first one.
            StopAllCoroutines();
            if (_warData != null && _tower != null)
            {
                StartCoroutine(TimerCoroutine());
            }
        }

        private void OnDisable()
        {
            if (NordeRen.Exist && NordeRen.Instance.Clan != null)
            {
                NordeRen.Instance.Clan.onTowerUpdateEvent -= OnTowerUpdateEvent;
                NordeRen.Instance.Clan.onWarDataUpdateEvent -= OnWarUpdateEvent;
            }
        }

        /// <summary>
        /// If war data or the user's tower is missing it logs an error and returns before any tab,
        /// page or button is set up.
        /// </summary>
        public void Init(UnityAction backCallback)
        {
            var clanData = NordeRen.Instance.Clan.ClanData;

            _warData = NordeRen.Instance.Clan.WarData;
            if (_warData == null)
            {
                GameLogger.Log("No War Data!", GameLogger.LogLevel.ERROR);
                return;
            }

            // Determine my clan
            if (_warData.clans[0].clanBase.uid != NordeRen.Instance.User.Profile.clanUID)
            {
                _myClanIndex = 1;
            }
            else
            {
                _opponentClanIndex = 1;
            }
            // Whichever entry of clans does not carry the user's clan id becomes the opponent; the
            // other index keeps its starting value of 0.
            _tower = _warData.clans[_myClanIndex].tower;
            if (_tower == null)
            {
                GameLogger.Log("No Tower Data!", GameLogger.LogLevel.ERROR);
                return;
            }

            for (int i = 0; i < tabsList.Length; i++)
            {
                // A per-iteration copy, so each tab's callback receives its own index rather than
                // the loop's final value.
                int tabIndex = i;
                tabsList[i].Init(tabIndex, OnTabButtonClick);
            }
            // Shows the first tab and page directly, leaving _activeTabIndex at -1.
            EnableOneDisableOthers(0);

            SetWarHeaderContainer(clanData);

            // Order matters: both calls share towerLevelParent, and after them it points at
            // myTowerParent.
            InitOffensePage();
            InitMyTowerPage();

            StartCoroutine(TimerCoroutine());

            if (backCallback != null)
            {
                backButton.onClick.AddListener(backCallback);
            }

            warMyClanIcon.GetComponentInParent<Button>().onClick.AddListener(() => OnClanInfoClick(true));
            warOpponentClanIcon.GetComponentInParent<Button>().onClick.AddListener(() => OnClanInfoClick(false));
        }

        #region Init Pages
        /// <summary>
        /// Resets the attack counter before InitTower recounts the completed levels of the
        /// opponent's tower, then picks the attacking character.
        /// </summary>
        private void InitOffensePage()
        {
            towerLevelParent = offenseTowerParent;

            _currentAttackingLevel = 0;
            InitTower(_warData.clans[_opponentClanIndex].tower, true);
            InitMyCurrentAttackerPanel();
        }

        private void InitMyTowerPage()
        {
            towerLevelParent = myTowerParent;

            InitTower(_tower, false);
        }
        #endregion

        /// <summary>
        /// Keeps the previous tower when clan data is null.
        /// </summary>
        private void OnTowerUpdateEvent()
        {
            var clanData = NordeRen.Instance.Clan.ClanData;
            if (clanData != null)
            {
                _tower = clanData.tower;
            }

            UpdateCurrentPage();
        }

        /// <summary>
        /// Rebuilds the header and both pages from fresh war data, reusing the clan indices chosen
        /// in Init.
        /// </summary>
        private void OnWarUpdateEvent()
        {
            _warData = NordeRen.Instance.Clan.WarData;

            _tower = _warData.clans[_myClanIndex].tower;

            SetWarHeaderContainer(NordeRen.Instance.Clan.ClanData);

            InitOffensePage();
            InitMyTowerPage();
        }

        /// <summary>
        /// First tries the user's active character, which must be outside the tower, not donated
        /// and without fights; otherwise takes the first other character, in dictionary enumeration
        /// order, that is outside the tower and without fights.
        /// </summary>
        private void InitMyCurrentAttackerPanel()
        {
            noCharsContainer.SetActive(false);

            var activeCharacter = NordeRen.Instance.User.ActiveCharacter;
            if (activeCharacter != null && !activeCharacter.TowerSpecific.inTower &&
                !activeCharacter.TowerSpecific.donated && activeCharacter.TowerSpecific.fightsCount == 0)
            {
                SetActiveCharacterPrefab(activeCharacter);
                _myActiveCharacter = activeCharacter;
            }
            else
            {
                var userCharacters = NordeRen.Instance.User.Characters;
                foreach (Character myCharacter in userCharacters.Values)
                {
                    if (myCharacter != activeCharacter && !myCharacter.TowerSpecific.inTower &&
                        myCharacter.TowerSpecific.fightsCount == 0)
                    {
                        SetActiveCharacterPrefab(myCharacter);
                        _myActiveCharacter = myCharacter;
                        break;
                    }
                }

                // A character chosen in an earlier call stays selected when nothing matches now;
                // only when none was ever chosen is the empty-state container shown.
                if (_myActiveCharacter == null)
                {
                    noCharsContainer.SetActive(true);
                    _myActiveCharacter = null;
                }
            }
        }

        private void SetActiveCharacterPrefab(Character character)
        {
            if (currentCharacterContainer.childCount > 0)
            {
                // Destroy takes effect at the end of the frame, so childCount and child indices do
                // not shift while this loop runs.
                for (int i = 0; i < currentCharacterContainer.childCount; i++)
                {
                    Destroy(currentCharacterContainer.GetChild(i)
                        .gameObject);
                }
            }

            // The card opens the character picker when clicked; the null arguments leave its other
            // callbacks empty.
            var charContainer = Instantiate(TowerCharacterInfo.GetPrefab(), currentCharacterContainer);
            var charInfo = charContainer.GetComponent<TowerCharacterInfo>();
            charInfo.Init(character,
                null,
                () => OnActiveCharacterPanelClick(),
                null,
                false,
                true);
        }

        /// <summary>
        /// Builds one line per level under towerLevelParent, replacing lines already there. With
        /// isOffense set it also advances _currentAttackingLevel for each completed level and marks
        /// each line completed, open or not yet opened.
        /// </summary>
        private void InitTower(ClanTowerData tower, bool isOffense = false)
        {
            if (towerLevelParent.childCount > 0)
            {
                DestroyTowerLines(towerLevelParent);
            }

            for (int i = 0; i < tower.levels.Count; i++)
            {
                var lineContainer = Instantiate(towerLevelPrefab, towerLevelParent);
                var lineInfo = lineContainer.GetComponent<TowerLevelLine>();
                if (lineInfo != null)
                {
                    int levelIndex = i;
                    var levelTrap = tower.levels[levelIndex].activeTrap;
                    // On the opponent's tower a level whose active trap has the TRAP_INVISIBLE uid
                    // is drawn hidden; the flag also goes to the click handler so the panels it
                    // opens know.
                    bool isLineVisible = !(isOffense && levelTrap != null && levelTrap.uid == "TRAP_INVISIBLE");

                    // Both pages use the same click handler, which checks the active tab to tell
                    // them apart.
                    lineInfo.InitLevel(tower.levels[levelIndex], levelIndex, isLineVisible, null, null,
                        (towerPointData, lvl, slot) => OnCharacterInEnemyTowerClick(towerPointData, lvl, slot, isLineVisible));
                    // Each new line goes above the earlier ones, so level 0 ends at the bottom and
                    // the highest level at the top.
                    lineInfo.transform.SetAsFirstSibling();

                    if (isOffense)
                    {
                        if (lineInfo.IsLevelComplete())
                        {
                            _currentAttackingLevel++;
                            lineInfo.SetLevelComplete();
                        }
                        else
                        {
                            {
                                // Example: levels 0 and 1 complete raise the counter to 2, so
                                // level 2 becomes the active line and levels 3 and up stay not
                                // opened.
                                if (_currentAttackingLevel < i)
                                {
                                    lineInfo.SetLineNotOpened();
                                }
                                else
                                {
                                    lineInfo.SetActiveLine();
                                }
                            }
                        }

                        lineInfo.background.color = offenseColor;
                    }
                }
            }
        }

        private void DestroyTowerLines(Transform parent)
        {
            foreach (Transform child in parent)
            {
                Destroy(child.gameObject);
            }
        }

        private void UpdateCurrentPage()
        {
            
        }

        /// <summary>
        /// The clanData argument is not read; everything shown comes from _warData.
        /// </summary>
        private void SetWarHeaderContainer(TypeDefs.Clans.ClanData.ClanData clanData)
        {
            var myClanIconPair = _warData.clans[_myClanIndex].clanBase.icon;
            if (myClanIconPair != null)
            {
                warMyClanIcon.SetBack(
                    VAssets.Instance.GetClanBadgeIcon(myClanIconPair.first, true));
                warMyClanIcon.SetFront(
                    VAssets.Instance.GetClanBadgeIcon(myClanIconPair.second, false));
            }

            var oppClanIconPair = _warData.clans[_opponentClanIndex].clanBase.icon;
            if (oppClanIconPair != null)
            {
                warOpponentClanIcon.SetBack(
                    VAssets.Instance.GetClanBadgeIcon(oppClanIconPair.first, true));
                warOpponentClanIcon.SetFront(
                    VAssets.Instance.GetClanBadgeIcon(oppClanIconPair.second, false));
            }

            warMyClanName.text = _warData.clans[_myClanIndex].clanBase.name;
            warOpponentClanName.text = _warData.clans[_opponentClanIndex].clanBase.name;

            var myClanScore = _warData.clans[_myClanIndex].eventProgress.progress.count;
            var opponentClanScore = _warData.clans[_opponentClanIndex].eventProgress.progress.count;
            var sum = myClanScore + opponentClanScore;
            warMyClanPoints.text = myClanScore.ToString();
            warOpponentPoints.text = opponentClanScore.ToString();
            // Equal scores, including 0 to 0, put the handle in the middle: value 1 of max 2.
            if (myClanScore == opponentClanScore)
            {
                warProgressSlider.maxValue = 2f;
                warProgressSlider.value = 1f;
            }
            else
            {
                // Example: 30 against 10 gives max 40 and value 30, three quarters of the bar. A
                // sum of zero or less falls back to max 1.
                warProgressSlider.maxValue = sum > 0 ? sum : 1f;

                // With a negative score the bar is pinned full when my score is higher and empty
                // otherwise; for example, -5 against 3 gives value 0.
                if (myClanScore < 0 || opponentClanScore < 0)
                {
                    warProgressSlider.value = (myClanScore - opponentClanScore) > 0 ? warProgressSlider.maxValue : 0;
                }
                else
                {
                    warProgressSlider.value = (float)myClanScore;
                }
            }
        }

        /// <summary>
        /// Computes the remaining time once and then counts down by one per second; when it drops
        /// below zero the loop ends and the last text stays on the label.
        /// </summary>
        private IEnumerator TimerCoroutine()
        {
            float timeLeftSec = (float)(NordeRen.Instance.Clan.ClanData.currentEvent.end.ToLocalTime() - DateTime.Now)
                .TotalSeconds;
            while (timeLeftSec >= 0)
            {
                TimeSpan sec = TimeSpan.FromSeconds(timeLeftSec);
                timerLabel.text = CreateTimeDateString(sec);
                timeLeftSec--;
                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Days appear only when non-zero, each number padded to two digits and followed by its
        /// unit letter: 1 day 2 h 3 m 4 s gives 01d 02h 03m 04s, and 3 m 4 s gives 00h 03m 04s. A
        /// Russian system language switches to Cyrillic letters.
        /// </summary>
        private string CreateTimeDateString(TimeSpan time)
        {
            string[] timeLetters = {"d", "h", "m", "s"};
            if (Application.systemLanguage == SystemLanguage.Russian)
            {
                timeLetters = new[] {"д", "ч", "м", "с"};
            }

            string format = time.Days == 0 
                    ? "{2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}"
                    : "{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}";
            return string.Format(format,
                time.Days, timeLetters[0],
                time.Hours, timeLetters[1],
                time.Minutes, timeLetters[2],
                time.Seconds, timeLetters[3]);
        }

        /// <summary>
        /// Ignores a click on the tab that is already open.
        /// </summary>
        private void OpenTabPage(int tabIndexOpen)
        {
            if (_activeTabIndex == tabIndexOpen)
            {
                return;
            }

            _activeTabIndex = tabIndexOpen;
            EnableOneDisableOthers(_activeTabIndex);
        }

        /// <summary>
        /// Switches every tab and the page with the same index, opening only the chosen one and
        /// closing the rest.
        /// </summary>
        private void EnableOneDisableOthers(int enablePageIndex)
        {
            for (int i = 0; i < tabsList.Length; i++)
            {
                var isActivePage = enablePageIndex == i ? true : false;
                tabsList[i].Switch(isActivePage);
                SwitchPage(i, isActivePage);
            }
        }

        private void SwitchPage(int pageIndex, bool isActive)
        {
            if (isActive)
            {
                pagesArray[pageIndex].Open();
            }
            else
            {
                pagesArray[pageIndex].Close(false);
            }
        }

        #region UI Button Clicks
        private void OnTabButtonClick(int tabIndexOpen)
        {
            OpenTabPage(tabIndexOpen);
        }

        private void OnActiveCharacterPanelClick()
        {
            VUI.Instance.ShowDonateCharsPanel(
                NordeRen.Instance.User.Characters,
                VLocale.Instance.Text("SID_CHOOSE"),
                VLocale.Instance.Text("SID_CHOOSE_WARCHAR_DESC"),
                VLocale.Instance.Text("SID_CHOOSE"),
                OnChooseActiveCharacterClick);
        }

        /// <summary>
        /// Does nothing when the picked uid is already the selected attacker; otherwise looks the
        /// character up by uid and rebuilds the card.
        /// </summary>
        private void OnChooseActiveCharacterClick(string newActiveChar)
        {
            if (_myActiveCharacter.UID == newActiveChar)
            {
                return;
            }

            _myActiveCharacter = NordeRen.Instance.User.GetMyCharacter(newActiveChar);
            SetActiveCharacterPrefab(_myActiveCharacter);
        }

        /// <summary>
        /// Stores the clicked level and slot, then picks a panel. On tab 1 it shows character info
        /// only. Elsewhere the attack path needs the clicked level to equal _currentAttackingLevel
        /// and a selected attacker with no fights; any other click shows info with the visibility
        /// flag passed on.
        /// </summary>
        private void OnCharacterInEnemyTowerClick(TowerPointData towerPointData, int level, int slot, bool isVisible)
        {
            _chosenTowerLevel = level;
            _chosenSlotID = slot;
            GameLogger.Log($"CLICKED ON {_chosenTowerLevel} line {_chosenSlotID} slot", GameLogger.LogLevel.VERBOSE);

            if (_activeTabIndex == 1)
            {
                VUI.Instance.ShowTowerCharacterInfoPanel(towerPointData.characterShort, true);
            }
            else if (level == _currentAttackingLevel && _myActiveCharacter != null && _myActiveCharacter.TowerSpecific.fightsCount <= 0)
            {
                // A defender already in combat cannot be attacked, so a message panel is shown
                // instead of the attack panel.
                if (towerPointData.inCombat)
                {
                    VUI.Instance.ShowInfoPanel(
                        VLocale.Instance.Text("SID_OOPS"),
                        VLocale.Instance.Text("SID_MATCH_CANT_BE_STARTED"),
                        -1);
                }
                else
                {
                    VUI.Instance.ShowAttackWarOpponentPanel(
                        _myActiveCharacter,
                        towerPointData.characterShort,
                        OnAttackClick,
                        isVisible);
                }
            }
            else
            {
                VUI.Instance.ShowTowerCharacterInfoPanel(towerPointData.characterShort, isVisible);
            }
        }
        #endregion

        private void OnClanInfoClick(bool isMyClan)
        {
            int clanIndex = isMyClan ? _myClanIndex : _opponentClanIndex;
            VUI.Instance.ShowClanInfoPanel(_warData.clans[clanIndex].clanBase.uid, 0);
        }

        /// <summary>
        /// Closes the attack panel and opens the enemy search with the active trap uid of the
        /// attacked level, or null without a trap. The attack panel is only offered when the
        /// clicked level equals _currentAttackingLevel, so both levels passed here match.
        /// </summary>
        private void OnAttackClick(Character opponentCharacter)
        {
            VUI.Instance.CloseTopPanel();

            var activeTrap = _warData.clans[_opponentClanIndex].tower.levels[_currentAttackingLevel].activeTrap;
            string trapUid = activeTrap == null ? null : activeTrap.uid;
            VUI.Instance.ShowClanSearchEnemyPanel(
                _myActiveCharacter,
                opponentCharacter,
                trapUid,
                _chosenTowerLevel,
                _chosenSlotID);
        }

        /// <summary>
        /// Loads this panel's prefab by name from the main scene assets.
        /// </summary>
        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("WarInProgressPanel");
        }
    }
}
