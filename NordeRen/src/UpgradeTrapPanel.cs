/*
 * Shows the trap upgrade screen, where the player donates one of their own special moves to raise
 * the level of a clan trap. Init builds one icon per trap that exists in the clan's trap
 * collection and selects the first. ShowTrapDescription fills the detail area and rebuilds the
 * list of the player's special moves that share the chosen trap's type. The donate button needs
 * three things: donations left in the current cooldown window, a running timer worked out from the
 * member's last donation, and at least one matching move. Clan events refresh the trap icons and
 * recompute the donate state. Clan event handlers are added in Init and removed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Clans;
using UnityEngine;
using UnityEngine.UI;
using ClanData = TypeDefs.Clans.ClanData;

namespace NordeRen
{
    public class UpgradeTrapPanel : MonoBehaviour
    {
        public Button donateButton;
        public Text donateBtnLabel;
        public Image donateBtnBorder;
        public Transform smParent;
        public Transform trapsParent;
        public ScrollRect smScrollRect;
        public ScrollRect trapScrollRect;
        public GameObject smPrefab;
        public GameObject noSmsLabelGO;
        public GameObject smsScrollView;
        public Text descriptionLabel;
        public Image trapImage;
        public Image trapBorderImage;
        public Text nameLabel;
        public Text timerLabel;

        /// <summary>
        /// Trap icons keyed by trap uid, filled once in Init and looked up by the clan upgrade and
        /// update handlers.
        /// </summary>
        Dictionary<string, CharItemsIcon> _trapIconsDict;
        /// <summary>
        /// Special move icons for the selected trap, keyed by move uid. This is replaced each time
        /// ShowTrapDescription runs and stays null until the first call.
        /// </summary>
        Dictionary<string, CharItemsIcon> _smIconsDict;
        CharItemsIcon _selectedTrapIcon;
        CharItemsIcon _selectedSMIcon;

        ModalPanel _panel;

        /// <summary>
        /// The player's special moves that have config entries, built once in Init and filtered by
        /// type in ShowTrapDescription.
        /// </summary>
        List<SMInfo> _smCollectionList;
        /// <summary>
        /// Set by SetUpDonateButtonContainer. It stays 0 until that first runs at the end of Init.
        /// </summary>
        int _donationsLeft;

        void OnDestroy()
        {
            if (NordeRen.Exist && NordeRen.Instance.Clan != null)
            {
                NordeRen.Instance.Clan.onTrapUpgradeEvent -= OnTrapUpgradeEvent;
                NordeRen.Instance.Clan.onClanEventUpdateEvent -= OnClanEventUpdateEvent;
            }
        }

        /// <summary>
        /// The panel's show-complete handler is removed again in OnShowComplete. The clan handlers
        /// are removed in OnDestroy, so Init should run once per instance.
        /// </summary>
        public void Init(List<SMInfo> availableTraps, ModalPanel panel)
        {
            _panel = panel;
            _panel.showCompleteEvent += OnShowComplete;

            NordeRen.Instance.Clan.onClanEventUpdateEvent += OnClanEventUpdateEvent;
            NordeRen.Instance.Clan.onTrapUpgradeEvent += OnTrapUpgradeEvent;

            _trapIconsDict = new Dictionary<string, CharItemsIcon>();

            // Only the keys of the inventory collection are used here. Uids with no config entry
            // are dropped.
            Dictionary<string, TypeDefs.Utils.IntIntPair> availableSM = NordeRen.Instance.User.Profile.Inventory.GetSMSCollection();
            _smCollectionList = new List<SMInfo>();
            foreach (string uid in availableSM.Keys)
            {
                SMInfo smInfo = VConfigs.Instance.GetSMInfo(uid);
                if (smInfo != null)
                {
                    _smCollectionList.Add(smInfo);
                }
            }

            ClanData.TrapCollection collection = NordeRen.Instance.Clan.ClanData.trapCollection;
            for (int i = 0; i < availableTraps.Count; i++)
            {
                TypeDefs.Utils.IntIntPair value = collection.GetTrap(availableTraps[i].uid);
                // A trap with no entry in the clan collection gets no icon. This means every uid
                // in _trapIconsDict has clan data at build time.
                if (value == null)
                {
                    continue;
                }

                GameObject newTrap = Instantiate(smPrefab, trapsParent, false);
                CharItemsIcon trapIcon = newTrap.GetComponent<CharItemsIcon>();

                // The second value of the clan pair is the value given to SMBase, and
                // lvl.nextLevel comes from it.
                SMBase smBase = new SMBase(availableTraps[i], value.second);

                trapIcon.InitSM(smBase, null, true, true, false);

                SetTrapLevelAndAmount(trapIcon, smBase.uid, smBase.lvl.nextLevel);

                // The closure captures this iteration's smBase and trapIcon, so each icon reports
                // its own trap.
                trapIcon.button.onClick.AddListener(() =>
                {
                    OnTrapIconClick(smBase, trapIcon);
                });

                // The first trap that gets an icon becomes the selection. Its description call
                // also builds the first special move list.
                if (_selectedTrapIcon == null)
                {
                    _selectedTrapIcon = trapIcon;
                    _selectedTrapIcon.smSelectedBorder.enabled = true;

                    ShowTrapDescription(smBase);
                }

                _trapIconsDict.Add(availableTraps[i].uid, trapIcon);
            }

            donateButton.onClick.AddListener(OnDonateClick);
            // This must run after the loop. ShowTrapDescription has already coloured the button
            // using _donationsLeft while it was still 0, and this call sets the real value.
            SetUpDonateButtonContainer();
        }

        /// <summary>
        /// Recomputes the donation allowance and the cooldown timer from the member's last donation
        /// time. In spite of its name, timeLeftSeconds holds the seconds elapsed since that
        /// donation. With donateTimeout = 4 the window is 14400 s. If 3600 s have passed, a timer
        /// starts with 10800 s left. Once more than 14400 s have passed, the member's donated count
        /// is reset to 0 and the timer is hidden.
        /// </summary>
        void SetUpDonateButtonContainer()
        {
            ClanData.ClanMember member = NordeRen.Instance.Clan.GetMember(NordeRen.Instance.User.Profile.ID);
            float timeLeftSeconds = (float)(DateTime.Now - member.lastTrapDonate.ToLocalTime()).TotalSeconds;
            int timeout = VConfigs.Instance.GetClansGeneralInfo().trapSettings.donateTimeout * 3600;
            if (timeLeftSeconds > timeout)
            {
                member.trapDonated = 0;
                timerLabel.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                StartTimerCoroutine(timeout - timeLeftSeconds);
            }

            // For example, with maxSmDonate = 3 and trapDonated = 1, the label shows the localized
            // text followed by ": 2/3".
            int maxDonated = VConfigs.Instance.GetClansGeneralInfo().trapSettings.maxSmDonate;
            _donationsLeft = maxDonated - member.trapDonated;
            if (_donationsLeft > 0)
            {
                donateBtnLabel.text = VLocale.Instance.Text("SID_DONATIONS_LEFT") + ": " + _donationsLeft + "/" + maxDonated;
                SetDonateButtonColor(true);
            }
            else
            {
                donateBtnLabel.text = VLocale.Instance.Text("SID_DONATE_COOLDOWN");
                SetDonateButtonColor(false);
            }
        }

        /// <summary>
        /// The caller's flag is combined with the need for at least one matching special move icon.
        /// So the button stays disabled when the selected trap has no matching moves, even with
        /// donations left. Raycast blocking on an optional CanvasGroup follows the same state.
        /// </summary>
        void SetDonateButtonColor(bool enabled)
        {
            enabled = enabled && _smIconsDict != null && _smIconsDict.Count > 0;

            donateButton.enabled = enabled;
            if (enabled)
            {
                donateBtnBorder.color = new Color32(179, 204, 36, 255);
                donateBtnLabel.color = Color.white;
            }
            else
            {
                donateBtnBorder.color = Color.gray;
                donateBtnLabel.color = Color.gray;
            }
            
            var canvasGroup = donateButton.GetComponent<CanvasGroup>();
            if (canvasGroup != null)
            {
                canvasGroup.blocksRaycasts = enabled;
            }
        }

        /// <summary>
        /// Stopping all coroutines first keeps only one countdown running when the donate state is
        /// recomputed again.
        /// </summary>
        void StartTimerCoroutine(float timeLeftSeconds)
        {
            StopAllCoroutines();
            StartCoroutine(TimerCoroutine(timeLeftSeconds));
        }

        /// <summary>
        /// This assumes a move and a trap are both selected. The button is only enabled while at
        /// least one move icon exists, and the first of those is always selected.
        /// </summary>
        void OnDonateClick()
        {
            NordeRen.Instance.Clan.UpgradeTrap(_selectedSMIcon.GetUID(), _selectedTrapIcon.GetUID());
        }

        void OnTrapIconClick(SMBase smBase, CharItemsIcon trapIcon)
        {
            // Clicking the trap that is already shown does nothing, so the move list is not
            // rebuilt for nothing.
            if (_selectedTrapIcon != null && _selectedTrapIcon.GetUID() == smBase.uid)
            {
                return;
            }
            ShowTrapDescription(smBase);
            _selectedTrapIcon.smSelectedBorder.enabled = false;
            trapIcon.smSelectedBorder.enabled = true;
            _selectedTrapIcon = trapIcon;
        }

        /// <summary>
        /// Fills the trap details, then rebuilds the move list from the special moves whose type
        /// matches the trap's type. The selection resets to the first match. Destroy is deferred
        /// until the end of the frame in Unity, so old children are still present while the new
        /// ones are added.
        /// </summary>
        void ShowTrapDescription(SMBase trapSMBase)
        {
            TypeDefs.Utils.IntIntPair pair = NordeRen.Instance.Clan.ClanData.trapCollection.GetTrap(trapSMBase.uid);
            if (pair == null)
            {
                GameLogger.Log("Trap info is empty!", GameLogger.LogLevel.ERROR);
            }

            if (!string.IsNullOrEmpty(trapSMBase.uid))
            {
                nameLabel.text = VConfigs.Instance.GetSMTitle(trapSMBase.uid);
                descriptionLabel.text = VConfigs.Instance.GetSMDescription(trapSMBase.uid, pair.second);
                trapImage.sprite = VAssets.Instance.GetIconForSpecialMove(trapSMBase.uid);
                trapBorderImage.sprite = VAssets.Instance.GetSMBcgrForSMType(trapSMBase.type);
            }

            for (int i = 0; i < smParent.childCount; i++)
            {
                Destroy(smParent.GetChild(i).gameObject);
            }

            _selectedSMIcon = null;
            // A new dictionary is made on every call, so move selection never carries over from
            // one trap to another.
            _smIconsDict = new Dictionary<string, CharItemsIcon>();
            for (int i = 0; i < _smCollectionList.Count; i++)
            {
                if (_smCollectionList[i].type == trapSMBase.type)
                {
                    GameObject newSMIcon = Instantiate(smPrefab, smParent, false);
                    CharItemsIcon smIcon = newSMIcon.GetComponent<CharItemsIcon>();
                    var newSM = VConfigs.Instance.GetSMBase(_smCollectionList[i].uid);
                    smIcon.InitSM(newSM, null, true, true, false);
                    smIcon.button.onClick.AddListener(() =>
                    {
                        OnSMIconClick(newSM, smIcon);
                    });

                    if (_selectedSMIcon == null)
                    {
                        _selectedSMIcon = smIcon;
                        _selectedSMIcon.smSelectedBorder.enabled = true;
                    }
                    _smIconsDict.Add(_smCollectionList[i].uid, smIcon);
                }
            }

            // With no matching moves, the empty label replaces the scroll view.
            if (_smIconsDict.Count > 0)
            {
                noSmsLabelGO.SetActive(false);
                smsScrollView.SetActive(true);
            }
            else
            {
                noSmsLabelGO.SetActive(true);
                smsScrollView.SetActive(false);
            }
            SetDonateButtonColor(_donationsLeft > 0);
        }

        /// <summary>
        /// Passes the clan pair's second value, then its first, then the next level to the icon. A
        /// missing uid only logs an error and leaves the icon as it was.
        /// </summary>
        void SetTrapLevelAndAmount(CharItemsIcon trapIcon, string uid, int nextLvl)
        {
            TypeDefs.Utils.IntIntPair pair;
            NordeRen.Instance.Clan.ClanData.trapCollection.Traps.TryGetValue(uid, out pair);
            if (pair != null)
            {
                trapIcon.UpdateTrapInfo(pair.second, pair.first, nextLvl);
            }
            else
            {
                GameLogger.Log("Cant find trap with UID = " + uid, GameLogger.LogLevel.ERROR);
            }
        }

        /// <summary>
        /// _selectedSMIcon is never null here, because building the list selects the first icon
        /// before any icon can be clicked.
        /// </summary>
        void OnSMIconClick(SMBase smBase, CharItemsIcon smIcon)
        {
            _selectedSMIcon.smSelectedBorder.enabled = false;
            smIcon.smSelectedBorder.enabled = true;
            _selectedSMIcon = smIcon;
        }

        /// <summary>
        /// The scroll rects are enabled only after the panel's show animation reports completion,
        /// and the handler removes itself so it runs once.
        /// </summary>
        void OnShowComplete()
        {
            _panel.showCompleteEvent -= OnShowComplete;
            trapScrollRect.enabled = true;
            smScrollRect.enabled = true;
        }

        /// <summary>
        /// Uses the upgraded trap's new second value to rebuild its level data, then recomputes the
        /// donate state. After that, every move icon in the current list is asked to refresh, even
        /// when the trap uid was unknown.
        /// </summary>
        void OnTrapUpgradeEvent(TypeDefs.Utils.StringIntIntPair trap)
        {
            if (_trapIconsDict.ContainsKey(trap.uid))
            {
                SMInfo smInfo = VConfigs.Instance.GetSMInfo(trap.uid);
                if (smInfo != null)
                {
                    SMBase smBase = new SMBase(smInfo, trap.second);
                    _trapIconsDict[trap.uid].UpdateTrapInfo(trap.second, trap.first, smBase.lvl.nextLevel);
                    SetUpDonateButtonContainer();
                }
                else
                {
                    GameLogger.Log("Can't find trap in available traps: " + trap.uid, GameLogger.LogLevel.ERROR);
                }
            }
            else
            {
                GameLogger.Log("TrapIcon wasn't initialized: " + trap.uid, GameLogger.LogLevel.ERROR);
            }

            if (_smIconsDict != null)
            {
                foreach (var icon in _smIconsDict.Values)
                {
                    icon.UpdateSM();
                }
            }
        }

        /// <summary>
        /// Refreshes every trap in the clan collection that has an icon, and logs the others. The
        /// donate state is recomputed for each refreshed trap.
        /// </summary>
        void OnClanEventUpdateEvent()
        {
            if (NordeRen.Instance.Clan == null || NordeRen.Instance.Clan.ClanData == null)
            {
                return;
            }

            Dictionary<string, TypeDefs.Utils.IntIntPair> collection = NordeRen.Instance.Clan.ClanData.trapCollection.Traps;
            foreach (KeyValuePair<string, TypeDefs.Utils.IntIntPair> pair in collection)
            {
                if (_trapIconsDict.ContainsKey(pair.Key))
                {
                    SMInfo smInfo = VConfigs.Instance.GetSMInfo(pair.Key);
                    if (smInfo != null)
                    {
                        SMBase smBase = new SMBase(smInfo, pair.Value.second);
                        _trapIconsDict[pair.Key].UpdateTrapInfo(pair.Value.second, pair.Value.first, smBase.lvl.nextLevel);
                        SetUpDonateButtonContainer();
                    }
                    else
                    {
                        GameLogger.Log("Can't find trap in available traps: " + pair.Key, GameLogger.LogLevel.ERROR);
                    }
                }
                else
                {
                    GameLogger.Log("TrapIcon wasn't initialized: " + pair.Key, GameLogger.LogLevel.ERROR);
                }
            }
        }

        /// <summary>
        /// Waits one frame before showing the timer. The loop then shows the remaining time and
        /// lowers it by one each second while it is at least 0. For example, 2.5 s shows 2.5, 1.5
        /// and 0.5, and stops at -0.5. After that, the donate state is recomputed and the button
        /// colour is re-evaluated with donations allowed.
        /// </summary>
        IEnumerator TimerCoroutine(float timeLeftSeconds)
        {
            yield return null;

            float timeLeftSec = timeLeftSeconds;
            timerLabel.transform.parent.gameObject.SetActive(true);
            while (timeLeftSec >= 0)
            {
                TimeSpan sec = TimeSpan.FromSeconds(timeLeftSec);

                timerLabel.text = CreateTimeDateString(sec);
                timeLeftSec--;
                yield return new WaitForSeconds(1f);
            }

            SetUpDonateButtonContainer();
            SetDonateButtonColor(true);
        }

        /// <summary>
        /// Builds zero-padded parts with unit suffixes, using a different suffix set when the
        /// system language is Russian. For example, 1 h 5 m 3 s gives "01h 05m 03s", and with 2
        /// days "02d 01h 05m 03s" is shown. The days part is left out when it is zero.
        /// </summary>
        string CreateTimeDateString(TimeSpan time)
        {
            string[] timeTexts = new [] {"d", "h", "m", "s"};
            if (Application.systemLanguage == SystemLanguage.Russian)
            {
                timeTexts = new[] { "д", "ч", "м", "с" };
            }

            string timeFormat = time.Days == 0
                ? "{2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}"
                : "{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}";

            return string.Format(timeFormat, time.Days, timeTexts[0], time.Hours, timeTexts[1], time.Minutes,
                timeTexts[2], time.Seconds, timeTexts[3]);
        }

        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("UpgradeTrapPanel");
        }
    }
}
