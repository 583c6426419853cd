/*
 * Lists the traps offered for one tower level that the clan also owns, lets the player pick one,
 * and lets only a clan leader assign it to that level. Init must run first: it stores the level
 * and the modal panel, builds one icon per owned trap and preselects the first. Icon clicks move
 * the selection and the shown description. The add button checks the pick against every other
 * tower level before sending it and closing the panel. Scrolling stays off until the modal panel
 * raises its show-complete event.
 */
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Clans;
using TypeDefs.Clans.ClanData;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class AvailableTrapPanel : MonoBehaviour
    {
        public Text          descriptionLabel;
        public Image         trapImage;
        public Image         trapBorderImage;
        public Text          nameLabel;
        public Button        addButton;
        public ScrollRect    scrollRect;
        public Transform     contentTransform;
        public GameObject    noTrapsAvailableContainer;
        public GameObject    trapPrefab;
        public GameObject    onlyLeaderHint;
        
        /// <summary>
        /// The selected icon; null until the first owned trap is built, and it stays null if no
        /// offered trap is owned.
        /// </summary>
        private CharItemsIcon     _currentIcon;
        private ModalPanel        _panel;
        private TrapCollection    _trapCollection;
        /// <summary>
        /// Tower level the chosen trap is assigned to; -1 until Init runs.
        /// </summary>
        private int _levelNum = -1;
        
        private void OnDestroy()
        {
            // Unsubscribes here too, because OnShowComplete removes the handler only if the event
            // actually fired.
            if (_panel != null)
            {
                _panel.showCompleteEvent -= OnShowComplete;
            }
        }
        public void Init(List<SMInfo> availableTraps, int levelNum, ModalPanel panel)
        {
            _panel = panel;
            _panel.showCompleteEvent += OnShowComplete;
            _levelNum = levelNum;
            _trapCollection = NordeRen.Instance.Clan.ClanData.trapCollection;
            
            // Only the collection is checked for emptiness; an offered list whose traps are all
            // missing from it builds no icons, so the add button returns at once.
            if (availableTraps == null || _trapCollection.Traps == null || _trapCollection.Traps.Count == 0)
            {
                noTrapsAvailableContainer.SetActive(true);
                addButton.gameObject.SetActive(false);
                scrollRect.gameObject.SetActive(false);
                return;
            }
            
            for (int i = 0; i < availableTraps.Count; i++)
            {
                // Offered traps the clan does not own are skipped; the pair's second value feeds
                // both the SMBase and the description text.
                IntIntPair trap = _trapCollection.GetTrap(availableTraps[i].uid);
                if (trap == null)
                {
                    continue;
                }

                CharItemsIcon trapIcon = Instantiate(trapPrefab, contentTransform, false).GetComponent<CharItemsIcon>();

                SMBase smBase = new SMBase(availableTraps[i], trap.second);
                trapIcon.InitSM(smBase, null, true, true, false);
                trapIcon.UpdateTrapInfo(trap.second, trap.first, smBase.lvl.nextLevel);
                // smBase and trapIcon are declared inside the loop, so each listener captures its
                // own icon rather than the last one built.
                trapIcon.button.onClick.AddListener(() => OnTrapIconClick(smBase, trapIcon));

                if (_currentIcon == null)
                {
                    _currentIcon = trapIcon;
                    trapIcon.smSelectedBorder.enabled = true;
                    ShowTrapDescription(smBase, trap);
                }
            }

            // Non-leaders can still browse and select traps, but the add button is hidden and a
            // hint is shown in its place.
            if (NordeRen.Instance.Clan.IsLeader(true))
            {
                addButton.onClick.AddListener(OnAddTrapClick);
            }
            else
            {
                addButton.gameObject.SetActive(false);
                onlyLeaderHint.SetActive(true);
            }
        }

        private void ShowTrapDescription(SMBase smBase, IntIntPair trap)
        {
            if (!string.IsNullOrEmpty(smBase.uid))
            {
                nameLabel.text = VConfigs.Instance.GetSMTitle(smBase.uid);
                descriptionLabel.text = VConfigs.Instance.GetSMDescription(smBase.uid, trap.second);
                trapImage.sprite = VAssets.Instance.GetIconForSpecialMove(smBase.uid);
                trapBorderImage.sprite = VAssets.Instance.GetSMBcgrForSMType(smBase.type);
            }
        }

        /// <summary>
        /// Returns false when a tower level other than slotIndex already holds an active trap with
        /// this uid, so one trap is never active on two levels, while reassigning it to its own
        /// level passes. Example: level 1 holds trap X; X for level 1 gives true, X for level 2
        /// gives false. A null level list allows any trap.
        /// </summary>
        private bool CheckActiveTraps(string nameToFind, int slotIndex)
        {
            List<TowerLevelData> levels = NordeRen.Instance.Clan.ClanData.tower.levels;
            if (levels != null)
            {
                for (int i = 0; i < levels.Count; i++)
                {
                    if (levels[i].activeTrap != null && levels[i].activeTrap.uid == nameToFind && slotIndex != i)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void OnAddTrapClick()
        {
            if (_currentIcon == null)
            {
                return;
            }
            if (CheckActiveTraps(_currentIcon.GetUID(), _levelNum))
            {
                // With the Button component disabled, further clicks are not handled before the
                // panel closes, so the assignment is not sent twice.
                addButton.enabled = false;
                NordeRen.Instance.Clan.SetAnActiveTrapToTower(_currentIcon.GetUID(), _levelNum);
                VUI.Instance.CloseTopPanel();
            }
            else
            {
                VUI.Instance.ShowInfoPanel(VLocale.Instance.Text("SID_OOPS"),
                    VLocale.Instance.Text("SID_TRAP_NAME_ERROR"), -1);
            }
        }

        private void OnTrapIconClick(SMBase smBase, CharItemsIcon trapIcon)
        {
            if (_currentIcon != null && _currentIcon.GetUID() == smBase.uid)
            {
                return;
            }
            ShowTrapDescription(smBase, _trapCollection.GetTrap(smBase.uid));
            _currentIcon.smSelectedBorder.enabled = false;
            trapIcon.smSelectedBorder.enabled = true;
            _currentIcon = trapIcon;
        }

        private void OnShowComplete()
        {
            _panel.showCompleteEvent -= OnShowComplete;
            // The handler removes itself, so scrolling is switched on once.
            scrollRect.enabled = true;
        }
        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("AvailableTrapsPanel");
        }
    }
}
