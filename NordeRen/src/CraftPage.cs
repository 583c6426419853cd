/*
 * Drives the crafting screen: it lists the player's gear as icons, tracks one selected gear and
 * passes sell, repair and upgrade actions to the CraftMachine. Init must be called once to
 * subscribe to server gear-break events and the user's sell event. OnDestroy removes both
 * subscriptions. OnEnable builds the page on the first enable, or shows a locked view with rating
 * progress. Icons are added one per frame by a coroutine and are keyed by gear guid in _myGear. A
 * single busy flag, _sellingIsInProgress, lets only one server action run at a time; the response
 * handlers and OnModalPanelClosed clear it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TypeDefs.Boosts;
using TypeDefs.Character;
using TypeDefs;
using TypeDefs.Codes;
using TypeDefs.Craft;
using TypeDefs.League;
using TypeDefs.Resources;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace NordeRen {
    public class CraftPage : MonoBehaviour {
        /// <summary>
        /// Maps each gear guid to its icon. It stays null until the page is first built, and
        /// OnEnable uses that to tell a first build from a later enable.
        /// </summary>
        private Dictionary<Guid, CharItemsIcon> _myGear;
        private Gear _selectedGear;
        /// <summary>
        /// Busy flag shared by sell, repair and upgrade, not only by selling.
        /// </summary>
        private bool _sellingIsInProgress;
        /// <summary>
        /// Stays true if the object is disabled mid-listing, so OnEnable knows to restart the
        /// coroutine.
        /// </summary>
        private bool _isGearsInitInProgress;
        public CraftMachine craftMachine;
        public Transform content;
        
        public GameObject chooseFromPart;
        public Text noGearText;
        public GameObject myGearsPart;
        public Button craftPageButton;
        public GameObject middlePart;

        public ScrollHorizontalPanel scrollHorizontalPanel;
        
        public Button backButton;
        public GameObject boostContainer;
        public GameObject boostLockedContainer;
        
        public GameObject lockedContainer;
        public Slider lockedSlider;
        public Text lockedRatingLabel;
        public ResourceContainer resNeedLocked;
        
        public GameObject gearElementPrefab;

        public CanvasGroup craftCanvasGroup;
        

        /// <summary>
        /// Runs on every enable. Gear listing resumes here because a coroutine stops when the
        /// object is disabled, and only the first enable builds the page; later enables only
        /// re-add the page click listener and refresh the canvas group and scroll step.
        /// </summary>
        private void OnEnable() {
            if (_isGearsInitInProgress) {
                // The coroutine skips guids already in _myGear, so restarting it continues the
                // list without adding duplicates.
                StartCoroutine(SetMyGearContainerCoroutine());   
            }

            // On the first enable _myGear is still null here, and the unlocked branch below adds
            // the listener, so each enable adds it once. A locked page never adds it.
            if (_myGear != null) {
                craftPageButton.onClick.AddListener(OnCraftPageClick);
            }

            if (_myGear == null) {
                // Unlocked only when MaxGears is above zero. A locked page leaves _myGear null, so
                // this whole block runs again on every enable until it unlocks.
                bool clanExist = NordeRen.Instance.User.Profile.MaxGears > 0;
                craftMachine.gameObject.SetActive(clanExist);
                myGearsPart.SetActive(clanExist);
                lockedContainer.SetActive(!clanExist);
                middlePart.SetActive(clanExist);

                BoostInfo boost = NordeRen.Instance.User.GetBoost(BoostID.SPECIAL_BUNDLE);
                if (clanExist) {
                    _myGear = new Dictionary<Guid, CharItemsIcon>();
                    StartCoroutine(SetMyGearContainerCoroutine());
                    craftMachine.Init(AddCraftedGear, SellSelectedGear, RepairSelectedGear, UpgradeSelectedGear, OnCraftButtonClick, OnGearUpgraded);
                    craftPageButton.onClick.AddListener(OnCraftPageClick);
                    VConfigs.Instance.CraftShown = 1;
                    boostContainer.SetActive(boost != null);
                } else {
                    int rating = NordeRen.Instance.User.GetResCount(ResType.RATING);
                    LeagueInfo leagueInfo = VConfigs.Instance.GetLeagueInfoWhenCraftOpened();
                    if (leagueInfo != null) {
                        // The float cast avoids integer division: rating 450 with ratingReq 1000
                        // gives a slider value of 0.45 rather than 0.
                        lockedSlider.value = (float)rating / leagueInfo.ratingReq;
                        lockedRatingLabel.text = $"{rating}/{leagueInfo.ratingReq}";
                        resNeedLocked.Init(new Resource(ResType.RATING, 0, -1), false, true);
                    }
                    boostLockedContainer.SetActive(boost != null);
                }
            }
            // Searches upward from the parent, overwriting any value set on the public field, so
            // that input can be blocked during craft and upgrade.
            craftCanvasGroup = transform.parent.GetComponentInParent<CanvasGroup>();
            if (scrollHorizontalPanel != null) {
                scrollHorizontalPanel.MoveByValue = 180;
            }
        }
        
        private void OnDisable() {
            // Init adds no listener for this button; OnEnable adds it on the first build and again
            // on each later enable of a built page.
            craftPageButton.onClick.RemoveListener(OnCraftPageClick);
        }


        private void OnDestroy() {
            // Exist is checked first because the singletons may already be destroyed when the
            // scene tears down.
            if (VServer.Exist) {
                VServer.Instance.RemoveEventCallback(EventCode.GearBreak, OnGearBreakEvent);
            }

            if (NordeRen.Exist) {
                NordeRen.Instance.User.onGearSellEvent -= OnSellGearResponse;
            }
        }

        /// <summary>
        /// Each call adds the back listener and both subscriptions again, so calling it twice would
        /// make each handler fire twice.
        /// </summary>
        public void Init(UnityAction backCallback) {
            if (backCallback != null) {
                backButton.onClick.AddListener(backCallback);
            }
            
            VServer.Instance.AddEventCallback(EventCode.GearBreak, OnGearBreakEvent);
            NordeRen.Instance.User.onGearSellEvent += OnSellGearResponse;
        }
        
        /// <summary>
        /// Takes the serialized gear from the GEAR parameter and gives it to the craft machine. If
        /// the gear was equipped, it is also removed from that character's gear list by guid. The
        /// icon in _myGear is left in place here.
        /// </summary>
        private void OnGearBreakEvent(EventCode eCode, Dictionary<byte , object> parameters) {
            if (eCode != EventCode.GearBreak) {
                return;
            }
            const byte code = (byte) ParameterCode.GEAR;
            if (parameters.ContainsKey(code)) {
                Gear brokenGear = Serializable<Gear>.FromByteArray((byte[])parameters[code]);
                craftMachine.brokenGear = brokenGear;

                if (!string.IsNullOrEmpty(brokenGear.equipedOnChar)) {
                    Character c = NordeRen.Instance.User.GetMyCharacter(brokenGear.equipedOnChar);
                    if (c != null) {
                        List<Gear> gears = c.Gears;
                        for (int i = gears.Count - 1; i >= 0; i--) {
                            if (gears[i].guid == brokenGear.guid) {
                                gears.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
                VAnalytics.Instance.GearBreak(brokenGear.rarity.ToString());
            }
        }

        private void OnSellGearResponse(bool isSuccess, Guid guid) {
            if (isSuccess && this.gameObject != null) {
                // A guid missing from _myGear is only logged. The busy flag below is still
                // cleared, on failure as well.
                if (_myGear.ContainsKey(guid)) {
                    // The gear is read before its icon is destroyed, because the analytics call
                    // needs its rarity.
                    Gear gear = _myGear[guid].GetGear();
                    VUI.Instance.ShowResourcesAddedVFX(craftMachine.sellButton.transform);
                    craftMachine.SlideToCraftSlots(CraftMachine.CMState.CRAFT, null);
                    VAnalytics.Instance.GearSell(gear.rarity.ToString());
                    Destroy(_myGear[gear.guid].gameObject);
                    _myGear.Remove(gear.guid);
                    _selectedGear = null;
                    // With the last icon gone, the empty-list text is shown.
                    if (_myGear.Count == 0) {
                        SetUpNullGearPanel();
                    }
                } else {
                    GameLogger.Log("Can't find a gear to delete after sale!", GameLogger.LogLevel.ERROR);
                }
            }
            _sellingIsInProgress = false;
        }
        
        private void OnRepairGearResponse(bool isSuccess, Gear gearRepaired, int durabilityLost) {
            if(!isSuccess || this.gameObject == null) {
                return;
            }

            craftMachine.OnGearRepairResponse(gearRepaired, durabilityLost);
            // Uses the repaired gear's guid, so a selection change while the request is pending
            // does not matter.
            _myGear[gearRepaired.guid].SetDurability(gearRepaired.durability);
            _sellingIsInProgress = false;
            

            VAnalytics.Instance.GearRepair(gearRepaired.rarity.ToString());
            VUI.Instance.ShowRepairSuccessWindow(gearRepaired, durabilityLost);
        }

        /// <summary>
        /// Callback from the craft machine after an upgrade. A result whose durability maxCount is
        /// zero deletes the gear; any other result becomes the selection and its icon is
        /// re-initialised. Both paths undo the input block set in OnCraftButtonClick.
        /// </summary>
        private void OnGearUpgraded(Gear gear) {
            if (gear.durability.maxCount > 0) {
                _selectedGear = gear;
                SetUpDescription();
                _myGear.TryGetValue(_selectedGear.guid, out CharItemsIcon gearView);
                if (gearView != null) {
                    gearView.InitGear(gear, null, true, _myGear.Count);
                }
                VAnalytics.Instance.GearUpgrade(gear.rarity.ToString());
            } else {
                DeleteGear(gear);
            }
            craftCanvasGroup.blocksRaycasts = true;
            VUI.Instance.CanCloseTopGeneralPanel(true);
            _sellingIsInProgress = false;
        }

        private void OnCraftPageClick() {
            if (_selectedGear != null && !craftMachine.IsSlotsPanelMoving) {
                DeselectGear();
                craftMachine.SlideToCraftSlots(CraftMachine.CMState.CRAFT);
            }
        }
        
        /// <summary>
        /// Gear used in a tower can't be selected; clicking it keeps the icon at normal scale and
        /// shows an info panel.
        /// </summary>
        private void OnElementInTowerClick(CharItemsIcon charItemsIcon) {
            charItemsIcon.Scale(1, true);
            VUI.Instance.ShowGearUsedInTowerPanel();
        }
        
        /// <summary>
        /// The previous selection is shrunk back to scale 1 before the new icon is enlarged to
        /// 1.15, so only one icon appears selected. GetGearView's indexer throws if the old guid is
        /// no longer in _myGear.
        /// </summary>
        private void OnElementClick(CharItemsIcon charItemsIcon) {
            if (_selectedGear != null) {
                GetGearView(_selectedGear.guid).Scale(1, true);
            }
            Gear gear = charItemsIcon.GetGear();
            _selectedGear = gear;
            SetUpDescription();
            craftMachine.SlideToCraftSlots(CraftMachine.CMState.SHOW_GEAR, _selectedGear);
            charItemsIcon.Scale(1.15f, true);
        }

        /// <summary>
        /// Both branches block raycasts on the page; AddCraftedGear or OnGearUpgraded turns them
        /// back on. While a server action is busy, a craft click returns before blocking anything.
        /// </summary>
        private void OnCraftButtonClick(bool isCraft) {
            if (isCraft) {
                if (_sellingIsInProgress) {
                    return;
                }
                DeselectGear();
                craftCanvasGroup.blocksRaycasts = false;
            } else {
                craftCanvasGroup.blocksRaycasts = false;
            }
        }

        /// <summary>
        /// Expects the guid to be in _myGear, because the dictionary indexer throws
        /// KeyNotFoundException otherwise. The gear is removed from the inventory, the view and the
        /// map, and the machine returns to its craft state.
        /// </summary>
        private void DeleteGear(Gear gear) {
            _selectedGear = null;
            NordeRen.Instance.User.Inventory.RemoveGear(gear.guid);
            CharItemsIcon charItemsIcon = _myGear[gear.guid];
            if (charItemsIcon != null) {
                Destroy(charItemsIcon.gameObject);
            }
            _myGear.Remove(gear.guid);
            craftMachine.SlideToCraftSlots(CraftMachine.CMState.CRAFT, null);
        }

        /// <summary>
        /// The gear is added to the inventory before its icon is built, then becomes the selection
        /// and is shown enlarged.
        /// </summary>
        private void AddCraftedGear(Gear gear) {
            NordeRen.Instance.User.Inventory.AddGear(gear);
            CharItemsIcon charItemsIcon = AddGear(gear);
            _selectedGear = gear;
            SetUpDescription();
            craftCanvasGroup.blocksRaycasts = true;
            VUI.Instance.CanCloseTopGeneralPanel(true);
            charItemsIcon.Scale(1.15f, true);
        }

        /// <summary>
        /// Requires a selected gear. The result arrives through onGearSellEvent in
        /// OnSellGearResponse.
        /// </summary>
        public void SellSelectedGear() {
            if (_sellingIsInProgress) {
                return;
            }
            _sellingIsInProgress = true;
            NordeRen.Instance.User.SellGear(_selectedGear.guid, _selectedGear.equipedOnChar);
        }
        
        public void RepairSelectedGear() {
            if (_sellingIsInProgress) {
                return;
            }
            _sellingIsInProgress = true;
            
            // The machine's repair step runs before the server request; the reply goes to
            // OnRepairGearResponse.
            craftMachine.RepairGear();
            NordeRen.Instance.User.RepairGear(_selectedGear.guid.ToString(), OnRepairGearResponse);
        }

        public void UpgradeSelectedGear() {
            if (_sellingIsInProgress || _selectedGear == null) {
                return;
            }
            _sellingIsInProgress = true;
            
            // Only the craft machine is called here; the result comes back through the
            // OnGearUpgraded callback given in Init.
            craftMachine.UpgradeGear(_selectedGear.guid.ToString());
        }

        public void OnModalPanelClosed() {
            _sellingIsInProgress = false;
        }

        /// <summary>
        /// Safe to call with no selection; otherwise it unscales the icon and clears the selection.
        /// </summary>
        private  void DeselectGear() {
            if (_selectedGear != null) {
                GetGearView(_selectedGear.guid).Scale(1f, true);
                _selectedGear = null;
            }
        }

        private IEnumerator SetMyGearContainerCoroutine() {
            List<Gear> myGear = null;
            if (NordeRen.Exist) {
                if (NordeRen.Instance.User != null) {
                    if (NordeRen.Instance.User.Inventory != null) {
                        myGear = NordeRen.Instance.User.Inventory.GetAllGearsList();
                    }
                }
            }

            if (myGear == null) {
                SetUpNullGearPanel();
            } else {
                _isGearsInitInProgress = true;
                foreach(Gear g in myGear) {
                    if (!_myGear.ContainsKey(g.guid)) {
                        // Waits one frame before each new icon, so a large inventory is built over
                        // several frames rather than in one.
                        yield return null;
                        AddGear(g);
                    }
                }
                _isGearsInitInProgress = false;
            }
        }

        /// <summary>
        /// The default true hides the gear list and shows the empty-list text; false does the
        /// reverse.
        /// </summary>
        private void SetUpNullGearPanel(bool isNull = true) {
            chooseFromPart.SetActive(!isNull);
            noGearText.enabled = isNull;
        }

        private CharItemsIcon AddGear(Gear gear) {
            SetUpNullGearPanel(false);
            if (gearElementPrefab != null) {
                GameObject go = Instantiate(gearElementPrefab, content, false);
                if (go != null) {
                    CharItemsIcon charItemsIcon = go.GetComponent<CharItemsIcon>();
                    // Gear equipped on a character that is in a tower gets a click handler that
                    // only shows the tower panel.
                    if (!string.IsNullOrEmpty(gear.equipedOnChar) && NordeRen.Instance.User.GetMyCharacter(gear.equipedOnChar).TowerSpecific.inTower) {
                        // Each lambda captures its own local charItemsIcon, so every handler acts
                        // on the icon it was created with.
                        charItemsIcon.InitGear(gear, () => OnElementInTowerClick(charItemsIcon), true, _myGear.Count);
                        charItemsIcon.SetGearUsedInTower();
                    } else {
                        charItemsIcon.InitGear(gear, () => OnElementClick(charItemsIcon), true, _myGear.Count);
                    }
                    charItemsIcon.SetIsScaleUpButtonAnimation(false);

                    // Dictionary.Add throws on a duplicate guid, which is why the coroutine checks
                    // ContainsKey first.
                    _myGear.Add(gear.guid, charItemsIcon);
                    return charItemsIcon;
                }
                GameLogger.Log("Can't crate gear element in CraftPage!",GameLogger.LogLevel.ERROR);
            } else {
                GameLogger.Log("Gear element prefab is NULL in CraftPage!",GameLogger.LogLevel.ERROR);
            }
            return null;
        }

        private void SetUpDescription() {
            craftMachine.gearDescriptionPanel.SetSelectedGearDescription(_selectedGear);
        }

        /// <summary>
        /// Returns null only while _myGear is null; for an unknown guid the indexer throws instead.
        /// </summary>
        private  CharItemsIcon GetGearView(Guid guid) {
            if (_myGear != null) {
                return _myGear[guid];
            }
            return null;
        }
    }
    
}
