/*
 * Shows the user's own clan tower for setup: level lines with slot and trap callbacks, a strip of
 * donated characters with drag support, a countdown to the end of the current clan event and a
 * trap upgrade button with its own cooldown. Init reads the tower from clan data, builds the lines
 * and the strip, starts the countdown and wires the buttons, then marks the panel initialized so
 * later OnEnable calls restart the timer and recheck the button. Tower update events rebuild lines
 * and strip from scratch; trap upgrade events only recheck the button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TypeDefs.Clans;
using TypeDefs.Character;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class WarTowerPanel : MonoBehaviour
    {

        #region Inspector Variables
        public Text timerLabel;

        // Tower part
        public GameObject towerLevelPrefab;
        public Transform towerLevelParent;

        // Chars part
        public Transform donatedCharsParent;

        // Header
        public Button backButton;
        public Button donatePlusButton;

        // Scroll Horizontal Panel
        public ScrollRect scrollRect;
        public ScrollHorizontalPanel scrollHorizontalPanel;

        public Button upgradeButton;
        public Image upgradeButtonBorder;
        public GameObject upgradeTimerContainer;
        public Text upgradeTimerLabel;

        /// <summary>
        /// Drop target handed to every donated character's drag icon; for a clan leader its
        /// CharacterDropSlot is also set up as the donate slot.
        /// </summary>
        public DropSlot donatedDropSlot;
        #endregion

        #region Local Variables
        /// <summary>
        /// Clan's tower data
        /// </summary>
        private ClanTowerData _tower;

        /// <summary>
        /// Set only at the end of a successful Init, so until the tower is built OnEnable does
        /// nothing beyond subscribing.
        /// </summary>
        private bool _isInit;

        /// <summary>
        /// Handle of the running trap cooldown, kept so a new setup can stop the old countdown
        /// before starting another.
        /// </summary>
        private Coroutine _upgradeTrapsTimerCoroutine;
        #endregion

        #region Unity Methods
        /// <summary>
        /// Subscribes without null checks, so the NordeRen instance and its Clan must exist
        /// whenever this panel is enabled.
        /// </summary>
        private void OnEnable()
        {
            NordeRen.Instance.Clan.onTowerUpdateEvent          += OnTowerUpdateEvent;
            NordeRen.Instance.Clan.onDonateCharEvent           += OnDonateCharacter;
            NordeRen.Instance.Clan.onTrapUpgradeEvent          += OnTrapUpgradeEvent;

            if (_isInit)
            {
                StartCoroutine(TimerClanEventCoroutine());
                SetUpUpgradeTrapsButton();
            }
        }

        /// <summary>
        /// Unsubscribes only when the singleton, its user and its clan all still exist.
        /// </summary>
        private void OnDisable()
        {
            if (NordeRen.Exist
                && NordeRen.Instance.User != null
                && NordeRen.Instance.Clan != null)
            {
                NordeRen.Instance.Clan.onTowerUpdateEvent          -= OnTowerUpdateEvent;
                NordeRen.Instance.Clan.onDonateCharEvent           -= OnDonateCharacter;
                NordeRen.Instance.Clan.onTrapUpgradeEvent          -= OnTrapUpgradeEvent;
            }
        }
        #endregion

        #region Init Panel Methods
        /// <summary>
        /// Inits tower if we clicked on Tower Button in Clan Info Panel
        /// </summary>
        /// <param name="backCallback">Called when the back button is clicked</param>
        public void Init(UnityAction backCallback)
        {
            // Returns early without wiring any button when the clan has no tower, leaving _isInit
            // false.
            _tower = NordeRen.Instance.Clan.ClanData.tower;
            if (_tower == null)
            {
                GameLogger.Log("No Tower Data!", GameLogger.LogLevel.ERROR);
                return;
            }

            InitTower();
            InitDonatedCharacters(_tower.donatedCharacters);

            StartCoroutine(TimerClanEventCoroutine());

            if (backCallback != null)
            {
                backButton.onClick.AddListener(backCallback);
            }
            donatePlusButton.onClick.AddListener(OnToDonateClick);
            upgradeButton.onClick.AddListener(OnUpgradeClick);

            SetUpUpgradeTrapsButton();
            _isInit = true;
        }
        #endregion

        #region Events
        /// <summary>
        /// Rebuilds both the donated strip and all tower lines from current clan data; keeps the
        /// previous tower if clan data is null.
        /// </summary>
        private void OnTowerUpdateEvent()
        {
            var clanData = NordeRen.Instance.Clan.ClanData;
            if(clanData != null)
            {
                _tower = clanData.tower;
            }

            UpdateDonatedCharactersPart();
            UpdateTowerLines();
        }

        /// <summary>
        /// Its parameters are ignored; any donation or return closes the topmost panel.
        /// </summary>
        private void OnDonateCharacter(string uid, bool getBack)
        {
            // Close "Assign to Tower" panel after character is donated
            VUI.Instance.CloseTopPanel();
        }

        private void OnGetCharacterInfoEvent(Character character)
        {
            VUI.Instance.ShowTowerCharacterInfoPanel(character, null);
        }

        /// <summary>
        /// The trap argument is not read; the button is rechecked from the member's donation time
        /// and count.
        /// </summary>
        private void OnTrapUpgradeEvent(StringIntIntPair trap)
        {
            SetUpUpgradeTrapsButton();
        }
        #endregion

        #region Donated Characters
        /// <summary>
        /// Inits currently donated charactersArray
        /// </summary>
        /// <param name="donatedCharacters">List of all currently donated characters</param>
        private void InitDonatedCharacters(List<CharacterShortData> donatedCharacters)
        {
            // Position for Drag And Drop Slots adding
            int charIndex = 0;

            // Builds one element per donated character in list order, giving each its position in
            // the strip for drag and drop; a null list builds none.
            if (donatedCharacters != null)
            {
                for (int i = 0; i < donatedCharacters.Count; i++)
                {
                    // Declared inside the loop so each click callback keeps its own character.
                    CharacterShortData charShortData = donatedCharacters[i];

                    GameObject prefab = Instantiate(WarCharacterElement.GetPrefab(), donatedCharsParent);
                    WarCharacterElement warCharacter = prefab.GetComponent<WarCharacterElement>();
                    warCharacter.Init(charShortData, -1);
                    warCharacter.button.onClick.AddListener(
                        () => OnDonatedCharClick(charShortData));

                    // Init Drag And Drop
                    warCharacter.InitDragIcon(charShortData.characterUID, donatedDropSlot, charIndex);

                    charIndex++;
                }
            }

            // Manage first "+" icon in Donated Chars panel
            if (NordeRen.Instance.Clan.IsLeader(true))
            {
                var plusSlot = donatedDropSlot.GetComponent<CharacterDropSlot>();
                plusSlot.InitDonatedDropSlot();
            }

            // Manage Donated Chars scroll panel
            if (charIndex == 0)
            {
                // With no donated characters the strip is not scrollable.
                DisableScrollRect(true);
            }
            else
            {
                // Otherwise the fit check waits for the end of the frame so the layout has sized
                // the elements.
                StartCoroutine(ShowMyCharsCoroutine(charIndex));
            }
        }

        private IEnumerator ShowMyCharsCoroutine(int charAmount)
        {
            yield return new WaitForEndOfFrame();

            var grid = donatedCharsParent.GetComponent<GridLayoutGroup>();
            // Fits when n+1 cells and n gaps are no wider than the parent; for example 3
            // characters with cells 100 wide and spacing 10 need 100*4 + 10*3 = 430, so a parent
            // at least 430 wide turns scrolling off.
            if (grid.cellSize.x * (charAmount + 1)
                + grid.spacing.x * (charAmount)
                <= donatedCharsParent.parent.GetComponent<RectTransform>().rect.width)
            {
                DisableScrollRect(true);
            }
            else
            {
                DisableScrollRect(false);
            }
        }

        /// <summary>
        /// Destroying all prefabs and will init it again
        /// </summary>
        private void UpdateDonatedCharactersPart()
        {
            // Removes only children carrying WarCharacterElement, so any other child of the strip
            // survives the rebuild.
            foreach (Transform child in donatedCharsParent)
            {
                if (child.GetComponent<WarCharacterElement>() != null)
                {
                    Destroy(child.gameObject);
                }
            }

            // Reads the list from clan data again rather than from _tower.
            InitDonatedCharacters(NordeRen.Instance.Clan.ClanData.tower.donatedCharacters);
        }
        #endregion

        #region Tower Part Methods
        /// <summary>
        /// Adds lines in hierarchy order from top to bottom, so the first line gets the highest
        /// level; with 5 levels the lines get indexes 4, 3, 2, 1, 0. Every line is visible and gets
        /// slot, trap and character click callbacks.
        /// </summary>
        private void InitTower()
        {
            // init all tower levels
            int levels = _tower.levels.Count;
            for (int i = 0; i < levels; i++)
            {
                var line = Instantiate(towerLevelPrefab, towerLevelParent);
                var lineInfo = line.GetComponent<TowerLevelLine>();
                if (lineInfo != null)
                {
                    // we need to init from top to bottom
                    int levelIndex = levels - i - 1;
                    lineInfo.InitLevel(_tower.levels[levelIndex],
                        levelIndex,
                        true,
                        OnEmptyTowerSlotClick,
                        OnTrapClick,
                        OnCharacterInTowerClick);
                }
            }
        }

        /// <summary>
        /// Clears lines and redraw again, used to refresh all lines with current characters & traps data
        /// </summary>
        private void UpdateTowerLines()
        {
            // destroying all lines
            foreach (Transform child in towerLevelParent)
            {
                // Destroy is deferred to the end of the frame, so the old lines and the new ones
                // from InitTower exist side by side until then.
                Destroy(child.gameObject);
            }

            // init all lines again
            InitTower();
        }
        #endregion

        #region Horizontal Scroll panel for Donated Chars

        /// <summary>
        /// Passing true turns the ScrollRect and arrow buttons off and the HorizontalLayoutGroup
        /// on; false does the opposite.
        /// </summary>
        private void DisableScrollRect(bool enabled)
        {
            scrollRect.enabled = !enabled;
            scrollRect.GetComponentInChildren<HorizontalLayoutGroup>().enabled = enabled;
            scrollHorizontalPanel.leftButton.gameObject.SetActive(!enabled);
            scrollHorizontalPanel.rightButton.gameObject.SetActive(!enabled);
        }
        #endregion

        #region Clan Season Timer
        /// <summary>
        /// Counts down from the time left until the current clan event ends, one second per step,
        /// after the localized prefix; when it drops below zero the last text stays.
        /// </summary>
        private IEnumerator TimerClanEventCoroutine()
        {
            float timeLeftSec = (float)(NordeRen.Instance.Clan.ClanData.currentEvent.end.ToLocalTime() - DateTime.Now).TotalSeconds;
            string timerText = VLocale.Instance.Text("SID_START_IN");
            while (timeLeftSec >= 0)
            {
                TimeSpan sec = TimeSpan.FromSeconds(timeLeftSec);
                timerLabel.text = timerText + " " + CreateTimeDateString(sec); ;
                timeLeftSec--;
                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Creates String with formatted time.
        /// DD:HH:MM:SS in Russian and in English
        /// </summary>
        private string CreateTimeDateString(TimeSpan time)
        {
            // Days appear only when non-zero; for example 5 h 6 m 7 s gives 05h 06m 07s. A Russian
            // system language switches to Cyrillic unit letters.
            string[] timeLetters = { "d", "h", "m", "s" };
            if (Application.systemLanguage == SystemLanguage.Russian)
            {
                timeLetters = new[] { "д", "ч", "м", "с" };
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
        #endregion

        #region Update Traps Button
        /// <summary>
        /// The cooldown runs donateTimeout hours from the last trap donation. While it runs the
        /// countdown is shown and the button is enabled only if donations remain under maxSmDonate.
        /// Once it has run out the timer is hidden and the button is enabled.
        /// </summary>
        private void SetUpUpgradeTrapsButton()
        {
            upgradeTimerContainer.SetActive(!enabled);

            var myClanMember = NordeRen.Instance.Clan.GetMember(NordeRen.Instance.User.Profile.ID);
            // Holds the seconds elapsed since this member's last trap donation.
            float timeLeftSeconds = (float)(DateTime.Now - myClanMember.lastTrapDonate.ToLocalTime()).TotalSeconds;
            // The configured timeout is in hours; for example 4 becomes 14400 seconds.
            int donateTimeoutSec = VConfigs.Instance.GetClansGeneralInfo().trapSettings.donateTimeout * 3600;
            // check for timeout
            if (timeLeftSeconds < donateTimeoutSec)
            {
                if (_upgradeTrapsTimerCoroutine != null)
                {
                    StopCoroutine(_upgradeTrapsTimerCoroutine);
                }
                // Example: with a 14400 s timeout and a donation one hour ago, the countdown
                // starts at 10800 s. Any earlier countdown is stopped first so only one updates
                // the label.
                _upgradeTrapsTimerCoroutine = StartCoroutine(UpgradeTrapsTimerCoroutine(donateTimeoutSec - timeLeftSeconds));

                // check for traps limit
                int trapMaxValue = VConfigs.Instance.GetClansGeneralInfo().trapSettings.maxSmDonate;
                // Example: a limit of 3 with 3 already donated leaves 0, so the button stays
                // disabled until the cooldown ends.
                int trapsToDonate = trapMaxValue - myClanMember.trapDonated;
                if (trapsToDonate > 0)
                {
                    SetEnableUpgradeTrapsButton(true);
                }
                else
                {
                    SetEnableUpgradeTrapsButton(false);
                }
            }
            else
            {
                // Cooldown over: no countdown is shown and the button is enabled whatever the
                // donation count.
                upgradeTimerContainer.SetActive(false);
                SetEnableUpgradeTrapsButton(true);
            }
        }

        /// <summary>
        /// Waits one frame, shows the cooldown label and counts down once per second; at the end it
        /// hides the label and reruns the setup, which then finds the cooldown over and enables the
        /// button.
        /// </summary>
        private IEnumerator UpgradeTrapsTimerCoroutine(float timeLeftSeconds)
        {
            yield return null;

            float timeLeftSec = timeLeftSeconds;

            upgradeTimerContainer.SetActive(true);

            while (timeLeftSec >= 0)
            {
                TimeSpan sec = TimeSpan.FromSeconds(timeLeftSec);
                upgradeTimerLabel.text =
                    CreateTimeDateString(sec);

                timeLeftSec--;
                yield return new WaitForSeconds(1f);
            }

            upgradeTimerContainer.SetActive(false);

            SetUpUpgradeTrapsButton();
        }

        /// <summary>
        /// Disabling the Button component stops clicks; the border and label turn grey, and a
        /// CanvasGroup, when present, also stops raycasts.
        /// </summary>
        private void SetEnableUpgradeTrapsButton(bool enabled)
        {
            upgradeButton.enabled = enabled;
            if (enabled)
            {
                upgradeButtonBorder.color = new Color32(179, 204, 36, 255);
                upgradeButton.GetComponentInChildren<Text>().color = Color.white;
            }
            else
            {
                upgradeButtonBorder.color = Color.gray;
                upgradeButton.GetComponentInChildren<Text>().color = Color.gray;
            }

            CanvasGroup upgradeButtonGroup = upgradeButton.GetComponent<CanvasGroup>();
            if(upgradeButtonGroup != null)
            {
                upgradeButtonGroup.blocksRaycasts = enabled;
            }
        }
        #endregion

        #region UI Button Clicks
        /// <summary>
        /// Checks if character belongs to you and then either opens TowerActiveCharInfoPanel
        /// or opens TowerCharInfoPanel for donated character
        /// </summary>
        /// <param name="characterShortData"></param>
        private void OnDonatedCharClick(CharacterShortData characterShortData)
        {
            // Characters owned by the user open their full data with a get-back action; others
            // open info from the short data.
            if (characterShortData.ownerID == NordeRen.Instance.User.Profile.ID)
            {
                // if belong to me
                string uid = characterShortData.characterUID;
                VUI.Instance.ShowTowerCharacterInfoPanel(
                    NordeRen.Instance.User.Characters.Get(uid),
                    () => OnGetBackClick(uid)
                    );
            }
            else
            {
                // if not belongs
                VUI.Instance.ShowTowerCharacterInfoPanel(characterShortData, true);
            }
        }

        /// <summary>
        /// Passes null as the character collection; the picked uid is donated through
        /// OnDonateCharacterClick.
        /// </summary>
        private void OnToDonateClick()
        {
            VUI.Instance.ShowDonateCharsPanel(
                null,
                VLocale.Instance.Text("SID_DONATE_TITLE"),
                VLocale.Instance.Text("SID_DONATE_DESC"),
                VLocale.Instance.Text("SID_DONATE"),
                OnDonateCharacterClick);
        }

        /// <summary>
        /// The second argument false donates; OnGetBackClick passes true to take the character
        /// back.
        /// </summary>
        private void OnDonateCharacterClick(string uid)
        {
            NordeRen.Instance.Clan.DonateCharacter(uid, false);
        }

        private void OnGetBackClick(string uid)
        {
            NordeRen.Instance.Clan.DonateCharacter(uid, true);   
        }

        /// <summary>
        /// The lambda carries the clicked level and slot into the assign call once a character is
        /// picked.
        /// </summary>
        private void OnEmptyTowerSlotClick(int towerNum, int slotNum)
        {
            VUI.Instance.ShowAssignCharsToTowerPanel(
                (int charID) => OnAssignCharClick(towerNum, slotNum, charID));
        }

        private void OnAssignCharClick(int towerNum, int slotNum, int charID)
        {
            NordeRen.Instance.Clan.AssignCharacterToTower(towerNum, slotNum, charID);
        }

        /// <summary>
        /// Opens the trap list for the clicked level only when clan config is available; otherwise
        /// the click does nothing.
        /// </summary>
        private void OnTrapClick(int levelNum)
        {
            var clanInfo = VConfigs.Instance.GetClansGeneralInfo();
            if (clanInfo != null)
            {
                VUI.Instance.ShowAvailableTrapsWindow(
                    clanInfo.trapSettings.avaialbleTraps,
                    levelNum);
            }
        }

        /// <summary>
        /// Like OnTrapClick, nothing opens when clan config is missing.
        /// </summary>
        private void OnUpgradeClick()
        {
            var clanInfo = VConfigs.Instance.GetClansGeneralInfo();
            if (clanInfo != null)
            {
                VUI.Instance.ShowTrapUpgradePanel(
                    clanInfo.trapSettings.avaialbleTraps);
            }
        }

        private void OnCharacterInTowerClick(TowerPointData towerPointData, int level, int slot)
        {
            VUI.Instance.ShowTowerCharacterInfoPanel(towerPointData.characterShort, true);
        }
        #endregion

        /// <summary>
        /// Loads this panel's prefab by name from the main scene assets.
        /// </summary>
        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("WarTowerPanel");
        }
    }
}
