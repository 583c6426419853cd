/*
 * Drives a slot-machine style craft and upgrade screen: columns of reel rows scroll vertically,
 * stop on rows picked from server results, and then the viewport slides to a gear view with sell,
 * repair or upgrade buttons. Init must run first; it loads the craft configs, wires the buttons
 * and hides reels that the user's league has not unlocked. For a craft, OnCraftClick sends the
 * request and OnCraftResponse fills _winningSlotsList and starts the craft reels. Reel 0 stops
 * after one second, and each reel that lands stops the next one a second later through StopWheel,
 * which ends the run. An upgrade uses reels 5 to 9, and the reels start only once both the
 * viewport slide and the server reply have finished, in whichever order they arrive. The two flows
 * share _cmState, _gearCrafted, _winningSlotsList and the per-reel _isRotating flags.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TypeDefs.Character;
using TypeDefs.Craft;
using TypeDefs.Resources;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class CraftMachine : MonoBehaviour
    {
        public CraftPage craftPage;
        public GearDescriptionPanel gearDescriptionPanel;

        public Text craftCostLabel;
        public Button craftButton;
        public Button sellButton;
        public Button repairButton;
        public Button upgradeButton;

        public Sprite activeSprite;
        public Sprite passiveSprite;

        public Transform slots;
        public Transform viewport;

        public ResourceContainer sellButtonResCost;
        public ResourceContainer upgradeButtonResCost;

        public GameObject repairButtonContainer;
        public ResourceContainer repairButtonResCost;
        public Text repairChanceLabel;
        public Slider repairChanceSlider;
        /// <summary>
        /// Fill colours for the repair chance slider: index 0 below 0.3, index 2 above 0.75, index
        /// 1 otherwise.
        /// </summary>
        public Color[] repairChanceColors;

        public GameObject upgradeSlots;
        public GameObject generalSlots;

        public Image gradient;
        /// <summary>
        /// Index 0 is set when an upgrade starts; when reel 9 lands, index 1 is used for an even
        /// _additionalEffect and index 2 for an odd one.
        /// </summary>
        public Color[] gradColors;

        /// <summary>
        /// Reels 0 to 4 are the craft reels and 5 to 9 are the upgrade reels; StartRotatingReels
        /// and StopRotatingReels address them by this index.
        /// </summary>
        public GameObject[] reel;

        /// <summary>
        /// Entry n is shown in place of reel n+3 when CloseSlot locks that slot.
        /// </summary>
        public GameObject[] closedSlots;

        CMState _cmState;

        /// <summary>
        /// Number of craft reels that spin; starts at SLOTS_AMOUNT and drops by one for each
        /// league-locked craft slot, and StopWheel ends a craft run when its index reaches this
        /// value.
        /// </summary>
        int _openedSlotsAmount;

        UnityAction<Gear> _craftedCallback;
        UnityAction<Gear> _onGearUpgradedCallback;

        /// <summary>
        /// Invoked with true when a craft starts and with false when an upgrade starts.
        /// </summary>
        UnityAction<bool> _clickToStartCoroutineCallback;

        CraftInfo _craftInfo;
        CraftRepairInfo _craftRepairInfo;

        /// <summary>
        /// Cleared by SetActiveSlots when the upgrade league is not reached; every place that
        /// enables or shows the upgrade button checks it.
        /// </summary>
        bool _canUpgrade = true;

        /// <summary>
        /// Viewport y position used for SHOW_GEAR; the slot views use y = 0.
        /// </summary>
        float _panelHeight;

        /// <summary>
        /// Height of one reel row, so row r sits at local y = r * 218. SetUpCraftMachine measures
        /// it from the reel's first child only when this is zero or less.
        /// </summary>
        float _elementHeight = 218;
        /// <summary>
        /// Spin flag per reel, allocated with 10 entries on the first SetUpCraftMachine call so it
        /// covers both the craft and the upgrade reels.
        /// </summary>
        bool[] _isRotating;

        Gear _gearCrafted;

        /// <summary>
        /// Target row per reel; craft reel i reads entry i, and upgrade reel i reads entry i - 5.
        /// </summary>
        List<int> _winningSlotsList;

        const int SLOTS_AMOUNT = 5;
        /// <summary>
        /// In a craft this holds the effect code from GetAdditionalEffect (0 to 5). In an upgrade
        /// it is -1 until the server replies and then holds the upgrade result type.
        /// </summary>
        int _additionalEffect;

        Sequence _winningTrembleSequence;
        Tweener _slideTweener;

        /// <summary>
        /// Set when the slide to the upgrade slots finished before the server replied, so that
        /// OnUpgradeGearResponse starts the reels itself.
        /// </summary>
        bool _upgradeIsWaiting = false;
        public bool IsSlotsPanelMoving { get; private set; }
        public enum CMState { CRAFT, SHOW_GEAR, UPGRADE };

        public Gear brokenGear;

        /// <summary>
        /// In the free spin it is scaled by Time.deltaTime, giving units per second, but while
        /// braking in StopRotatingReels the full value is applied per step.
        /// </summary>
        public float _velocity = 1000;

        /// <summary>
        /// The position of an entry plus one is the effect code that GetAdditionalEffect returns.
        /// </summary>
        readonly string[] craftEffects = new string[] { "CRAFT_MEDITATION", "CRAFT_ARMOR_BREAK", "CRAFT_WEAKNESS", "CRAFT_DART", "CRAFT_RAZOR_BLADE" };

        public void Init(
            UnityAction<Gear> craftedCallback,
            UnityAction sellCallback,
            UnityAction repairCallback,
            UnityAction upgradeCallback,
            UnityAction<bool> clickToRotateCallback,
            UnityAction<Gear> onGearUpgradedCallback)
        {
            // Both configs may be null; _craftInfo null disables crafting and upgrading here, and
            // _craftRepairInfo null makes ActivateRepairContainer do nothing.
            _craftInfo = VConfigs.Instance.GetCraftInfo();
            _craftRepairInfo = VConfigs.Instance.GetCraftRepairInfo();

            _craftedCallback = craftedCallback;
            _onGearUpgradedCallback = onGearUpgradedCallback;
            _clickToStartCoroutineCallback = clickToRotateCallback;

            // Listeners are cleared first so that calling Init again does not stack duplicate
            // handlers on each button.
            craftButton.onClick.RemoveAllListeners();
            craftButton.onClick.AddListener(OnCraftClick);

            sellButton.onClick.RemoveAllListeners();
            sellButton.onClick.AddListener(sellCallback);

            repairButton.onClick.RemoveAllListeners();
            repairButton.onClick.AddListener(repairCallback);

            upgradeButton.onClick.RemoveAllListeners();
            upgradeButton.onClick.AddListener(upgradeCallback);

            // Measured once here, so later layout changes to the slots panel do not move the
            // SHOW_GEAR target.
            _panelHeight = slots.GetComponent<RectTransform>().rect.height;

            _winningSlotsList = new List<int>();
            if(_craftInfo != null)
            {
                Resource craftCost = _craftInfo.craftCost[0];
                
                float bonusCoeff = NordeRen.Instance.User.GetCraftBoostCoeff();
                // The displayed cost is scaled by the user's boost and truncated, e.g. a count of
                // 100 with a coeff of 0.85 shows 85.
                craftCostLabel.text = ((int)(craftCost.count*bonusCoeff)).ToString();

                // The sell price is cost divided by maxCount and then truncated, e.g. 100 / 3
                // gives 33. A maxCount of zero or less is treated as 1, so the sell price equals
                // the full cost.
                float maxCount = craftCost.maxCount;
                if (maxCount <= 0)
                    maxCount = 1;

                SetupSellButton(new Resource(craftCost.type, (int)(craftCost.count / maxCount)));
                SetActiveSlots();
            }
            else
            {
                // Without CraftInfo, SetActiveSlots is skipped and all five craft reels stay open,
                // but OnCraftClick and UpgradeGear will return early.
                GameLogger.Log("CraftMachine. CraftInfo dont exists", GameLogger.LogLevel.ERROR);
                sellButton.gameObject.SetActive(false);
                repairButtonContainer.SetActive(false);
                upgradeButton.gameObject.SetActive(false);
            }
        }

        public void OnCraftClick()
        {
            // Clicks are ignored while the viewport tween runs, because SlideToCraftSlots would
            // otherwise be interrupted mid-state.
            if (IsSlotsPanelMoving || _craftInfo == null)
                return;

            SetButtonEnable(craftButton, false);

            VUI.Instance.BlockUpperPanel(true);
            VUI.Instance.CanCloseTopGeneralPanel(false);
            // While the request is pending, a closed modal panel lets OnModalPanelClosedEvent
            // restore the buttons and panel locks; a successful response removes this
            // subscription.
            VUI.Instance.modalPanelClosedEvent += OnModalPanelClosedEvent;

            // The client only checks the cost to pick the sound; the request is sent either way.
            if(NordeRen.Instance.User.HasRes(_craftInfo.craftCost[0]))
                VSound.Instance.PlayUISound(UISFXHelper.UISounds.PAY_GOLD);

            VServer.Instance.OPS.Craft(false, OnCraftResponse);
            _clickToStartCoroutineCallback?.Invoke(true);
        }

        public void RepairGear()
        {
            // Only subscribes the restore handler; OnGearRepairResponse removes it again.
            VUI.Instance.modalPanelClosedEvent += OnModalPanelClosedEvent;
        }

        public void UpgradeGear(string guid)
        {
            if (_craftInfo == null)
                return;

            SetButtonEnable(upgradeButton, false);

            VUI.Instance.BlockUpperPanel(true);
            VUI.Instance.CanCloseTopGeneralPanel(false);
            VUI.Instance.modalPanelClosedEvent += OnModalPanelClosedEvent;
            // The slide starts before the request, so the tween's OnComplete and
            // OnUpgradeGearResponse can run in either order.
            SlideToCraftSlots(CMState.UPGRADE);
            _winningSlotsList = new List<int>();
            _upgradeIsWaiting = false;
            // -1 means that no reply has arrived yet; the slide's OnComplete only starts the reels
            // when this is 0 or more.
            _additionalEffect = -1;

            NordeRen.Instance.User.UpgradeGear(guid, OnUpgradeGearResponse);
            _clickToStartCoroutineCallback?.Invoke(false);
        }

        void SetActiveSlots()
        {
            _openedSlotsAmount = SLOTS_AMOUNT;

            var leagues = VConfigs.Instance.GetLeagueCollectionDict();
            var col = VConfigs.Instance.GetCraftInfoCollection();
            if (col != null && leagues != null)
            {
                int userLeague = NordeRen.Instance.User.Profile.LeagueUID;

                // League slot 0 hides reel 3 and slot 1 hides reel 4, and each lock also shrinks
                // the craft reel count.
                if(col.buffMfLeague > userLeague)
                {
                    CloseSlot(0, leagues[col.buffMfLeague].ratingReq);
                    _openedSlotsAmount--;
                }

                if (col.addEffectLeague > userLeague)
                {
                    CloseSlot(1, leagues[col.addEffectLeague].ratingReq);
                    _openedSlotsAmount--;
                }

                // The upgrade lock does not change the craft reel count; it only clears
                // _canUpgrade and hides reel 5.
                if (col.upgradeLeague > userLeague)
                {
                    _canUpgrade = false;
                    CloseSlot(2, leagues[col.upgradeLeague].ratingReq);
                }
            }
            
        }

        void CloseSlot(int slotNum, int ratingReq)
        {
            // Guards reel[slotNum + 3], e.g. with 10 reels slotNum may go up to 6.
            if (reel.Length-3 > slotNum)
            {
                reel[slotNum+3].SetActive(false);
                closedSlots[slotNum].SetActive(true);
                closedSlots[slotNum].GetComponentInChildren<Text>().text = ratingReq.ToString();
            }
            else
            {
                GameLogger.Log("Something went wrong here", GameLogger.LogLevel.ERROR);
            }
        }

        void SetupSellButton(Resource res)
        {
            sellButtonResCost.Init(res, false, true, false);
        }

        void OnModalPanelClosedEvent(BaseModalPanel panel)
        {
            // Acts only while VUI reports the UI as opened; otherwise the handler stays subscribed
            // and waits for a later close.
            if (VUI.Instance.IsUIOpened())
            {
                SetButtonEnable(craftButton, true);
                if (_canUpgrade)
                    SetButtonEnable(upgradeButton, true);

                craftPage.craftCanvasGroup.blocksRaycasts = true;
                craftPage.OnModalPanelClosed();

                VUI.Instance.CanCloseTopGeneralPanel(true);
                VUI.Instance.BlockUpperPanel(false);
                VUI.Instance.modalPanelClosedEvent -= OnModalPanelClosedEvent;
            }
        }

        void SetUpCraftMachine(int reelIndex)
        {
            // Called by every reel coroutine, so the flag array is created by whichever reel runs
            // first.
            if (_isRotating == null)
                _isRotating = new bool[10];

            if (_elementHeight <= 0)
                _elementHeight = reel[reelIndex].transform.GetChild(0).GetComponent<RectTransform>().rect.height;

            // Each upgrade reel calls this in the same frame, so the gradient is reset and its
            // 6-second fill to 0.78 is started once per reel.
            if (_cmState == CMState.UPGRADE)
            {
                gradient.fillAmount = 0;
                gradient.color = gradColors[0];
                gradient.DOFillAmount(0.78f, 6);
            }
            
        }

        /// <summary>
        /// effects list
        /// 1 - add meditation
        /// 2 - add armor break point
        /// 3 - add weakness
        /// 4 - add dart
        /// 5 - add razor blade
        /// </summary>
        int GetAdditionalEffect()
        {
            // Only the first effect of the crafted gear is checked. For example, "CRAFT_DART" at
            // position 3 returns 4, and no effects or an unknown name returns 0.
            if (_gearCrafted.effects != null && _gearCrafted.effects.Count > 0)
            {
                for (int i = 0; i < craftEffects.Length; i++)
                {
                    if (craftEffects[i] == _gearCrafted.effects[0])
                    {
                        return (i + 1);
                    }
                }
            }

            return 0;
        }

        #region Callbacks

        void OnCraftResponse(ExitGames.Client.Photon.OperationResponse response, bool error)
        {
            if (error)
            {
                // On error the modal-close subscription is kept, so closing the error panel
                // restores the buttons.
                return;
            }

            VUI.Instance.modalPanelClosedEvent -= OnModalPanelClosedEvent;
            const byte GEAR_KEY = (byte)TypeDefs.Codes.ResponseParameterCode.Gear;
            const byte MODIFIERS_KEY = (byte)TypeDefs.Codes.ResponseParameterCode.ModifierList;

            // Reels spin only when both the gear and its modifier list are present; the resource
            // update below runs regardless.
            if (response.Parameters.ContainsKey(GEAR_KEY) && response.Parameters.ContainsKey(MODIFIERS_KEY))
            {
                _gearCrafted = Serializable<Gear>.FromByteArray((byte[])response.Parameters[GEAR_KEY]);
                ModifierList modifierList = Serializable<ModifierList>.FromByteArray((byte[])response.Parameters[MODIFIERS_KEY]);
                _winningSlotsList = new List<int>();
                // Each modifier type becomes a reel row. The fourth modifier (i == 3) is shifted
                // down by 3, and any row outside 0 to 3 becomes 4. For example, type 5 at i == 3
                // gives row 2, and type 6 at i == 0 gives row 4.
                for (int i = 0; i < modifierList.collection.Count; i++)
                {
                    int reelRow = (int)modifierList.collection[i].type;
                    if (i == 3)
                        reelRow -= 3;
                    if (reelRow > 3 || reelRow < 0)
                        reelRow = 4;
                    _winningSlotsList.Add(reelRow);
                }

                _additionalEffect = GetAdditionalEffect();
                // The effect code is appended last, so with four modifiers it is the target of
                // reel 4.
                _winningSlotsList.Add(_additionalEffect);
                craftButton.gameObject.SetActive(false);
                // StopFirstReel waits a second before touching _isRotating, by which time the reel
                // coroutines have created the array.
                StartCoroutine(StopFirstReel());

                for (int i = 0; i < _openedSlotsAmount; i++)
                {
                    StartCoroutine(StartRotatingReels(i));
                }

                VAnalytics.Instance.GearCraft(_gearCrafted.name);
            }

            const byte RESOURCE_KEY = (byte)TypeDefs.Codes.ResponseParameterCode.ResourceList;

            if (response.Parameters.ContainsKey(RESOURCE_KEY))
            {
                ResourceList currList = Serializable<ResourceList>.FromByteArray((byte[])response.Parameters[RESOURCE_KEY]);
                VAnalytics.Instance.ProcessCurrencySpent(currList.ress, "craft", false, true);
                NordeRen.Instance.User.SetResourceList(currList.ress);
            }
        }

        void OnUpgradeGearResponse(Gear gear, int upgradeResultType)
        {
            // This unsubscribes the restore handler so that the upgrade result is shown only
            // through StopWheel.
            VUI.Instance.modalPanelClosedEvent -= OnModalPanelClosedEvent;
            _gearCrafted = gear;
            _additionalEffect = upgradeResultType;
            
            SetupUpgradeResult();
            // If the slide already finished and set _upgradeIsWaiting, the reels start now;
            // otherwise the slide's OnComplete starts them.
            if (_upgradeIsWaiting)
                StartUpgrade();
        }

        public void OnGearRepairResponse(Gear gearRepaired, int durabilityLost)
        {
            VUI.Instance.modalPanelClosedEvent -= OnModalPanelClosedEvent;
            UpdateDurabilityInfoContainer(gearRepaired, durabilityLost);  
            ShowUpgradeOrRepairButton(gearRepaired);
        }
        #endregion

        #region Coroutines


        IEnumerator StartRotatingReels(int index)
        {
            VSound.Instance.PlayCraftSound(CraftSoundHelper.CraftSFXType.START, index);

            yield return null;
            // The one-frame wait before setup lets every reel started in the same frame see the
            // shared state set by the caller.
            SetUpCraftMachine(index);

            _isRotating[index] = true;
            // Local y of the last row, e.g. 8 children of 218 units give 1526; falling below 0
            // wraps the reel back there so it scrolls endlessly.
            float endingPoint = _elementHeight * (reel[index].transform.childCount - 1);

            while (_isRotating[index])
            {
                reel[index].transform.Translate(0, -_velocity * Time.deltaTime, 0);
                yield return new WaitForSeconds(0.01f);

                if (reel[index].transform.localPosition.y < 0)
                    reel[index].transform.localPosition = new Vector3(reel[index].transform.localPosition.x, endingPoint);
            }
            // Reached after StopFirstReel or StopWheel clears this reel's flag.
            StartCoroutine(StopRotatingReels(index));
        }

        IEnumerator StopRotatingReels(int index)
        {
            yield return null;

            // Upgrade reels 5 to 9 map back to entries 0 to 4, e.g. reel 7 uses entry 2.
            int type = index < SLOTS_AMOUNT ? _winningSlotsList[index] : _winningSlotsList[index - SLOTS_AMOUNT];
            
            // Row 3 with the default height lands at y = 654.
            float winningPos = type * _elementHeight;

            float endingPoint = _elementHeight * (reel[index].transform.childCount - 1);

            // The reel keeps stepping and wrapping until it is within twice _velocity of the
            // target, then snaps onto it below.
            while (Mathf.Abs(reel[index].transform.localPosition.y - winningPos) > _velocity * 2)
            {
                reel[index].transform.Translate(0, -_velocity, 0);
                yield return new WaitForSeconds(0.01f);

                if (reel[index].transform.localPosition.y < 0)
                    reel[index].transform.localPosition = new Vector3(reel[index].transform.localPosition.x, endingPoint);
            }

            reel[index].transform.localPosition = new Vector3(reel[index].transform.localPosition.x, winningPos);

            StartSequence(reel[index], winningPos);

            // The last argument is true only for the last opened craft reel.
            VSound.Instance.PlayCraftSound(CraftSoundHelper.CraftSFXType.FINISH_SPIN, index, index == _openedSlotsAmount-1);

            // Reel 9 is the last upgrade reel, so the gradient colour marks the final result.
            if (index == 9)
            {
                if(_additionalEffect % 2 == 0)
                    gradient.color = gradColors[1];
                else
                    gradient.color = gradColors[2];
            }

            yield return new WaitForSeconds(1);

            // This chains the stop to the next reel one second after this one lands.
            StopWheel(index + 1);
        }

        public void StartSequence(GameObject reel, float winningPos)
        {
            // Only one tremble sequence is kept, so a new landing stops the previous reel's
            // bounce.
            _winningTrembleSequence?.Kill();
            _winningTrembleSequence = DOTween.Sequence();
            // The reel dips 25 below the target, overshoots by 5 and then settles, 0.25 seconds in
            // all.
            _winningTrembleSequence.Append(reel.transform.DOLocalMoveY(winningPos - 25, 0.1f));
            _winningTrembleSequence.Append(reel.transform.DOLocalMoveY(winningPos + 5, 0.1f));
            _winningTrembleSequence.Append(reel.transform.DOLocalMoveY(winningPos, 0.05f));
            _winningTrembleSequence.SetLoops(1);
        }

        IEnumerator StopFirstReel(int reelIndex = 0)
        {
            yield return new WaitForSeconds(1);
            _isRotating[reelIndex] = false;
        }
        #endregion

        void StopWheel(int i)
        {
            // In craft state reels up to _openedSlotsAmount - 1 are stopped; in upgrade state the
            // chain starting at reel 5 stops reels 6 to 9 and finishes at 10.
            if (i < _openedSlotsAmount || (_cmState == CMState.UPGRADE && i < 10)) 
            {
                _isRotating[i] = false;
            }
            else
            {
                // The run is over: a craft reports the gear to the caller, and an upgrade opens
                // the result panel.
                if (_craftedCallback != null && _cmState == CMState.CRAFT)
                    _craftedCallback.Invoke(_gearCrafted);
                else if (_cmState == CMState.UPGRADE)
                    ShowUpgradeResultPanel();

                SlideToCraftSlots(CMState.SHOW_GEAR, _gearCrafted);
                if (_canUpgrade)
                {
                    SetButtonEnable(upgradeButton, true);
                    upgradeButtonResCost.Init(VConfigs.Instance.GetUpgradeCost(_gearCrafted.rarity), false, true, false);
                }

                SetButtonEnable(craftButton, true);
                VUI.Instance.BlockUpperPanel(false);

                VSound.Instance.PlayCraftSound(CraftSoundHelper.CraftSFXType.SHOW_RESULT, i, false);
            }
        }

        public void SlideToCraftSlots(CraftMachine.CMState newState, Gear gear = null)
        {
            if (gear != null)
                _gearCrafted = gear;

            // Repeating SHOW_GEAR does not slide again; it only refreshes the gear buttons when
            // new gear is given and no slide is running.
            if (newState == CMState.SHOW_GEAR && _cmState == CMState.SHOW_GEAR)
            {
                if(gear != null && !IsSlotsPanelMoving)
                {
                    SetGearButtons();
                }
                   
                return;
            }

            _cmState = newState;
            // Set before the tween so that OnCraftClick ignores clicks until OnComplete clears it.
            IsSlotsPanelMoving = true;

            SetupButtonsAndSlots(newState);

            float finalYPos = newState == CMState.SHOW_GEAR ? _panelHeight : 0;
            Vector3 finalPos = new Vector3(viewport.localPosition.x, finalYPos);
            // The old tween is killed so that only one slide drives the viewport position.
            _slideTweener?.Kill();

            _slideTweener = DOTween.To(() => viewport.localPosition, x => viewport.localPosition = x, finalPos, 0.6f).OnComplete(()=> {
                IsSlotsPanelMoving = false;


                if (newState == CraftMachine.CMState.CRAFT)
                {
                    craftButton.gameObject.SetActive(true);
                    upgradeButton.gameObject.SetActive(false);
                    repairButtonContainer.SetActive(false);
                    sellButton.gameObject.SetActive(false);
                }
                else
                {
                    craftButton.gameObject.SetActive(false);

                    // The second half of the upgrade handshake: a reply that has already arrived
                    // starts the reels, otherwise the reply will start them.
                    if (newState == CMState.UPGRADE)
                    {
                        if(_additionalEffect >= 0)
                        {
                            _upgradeIsWaiting = false;
                            StartUpgrade();
                        }
                        else
                        {
                            _upgradeIsWaiting = true;
                        }
                    }
                    else
                    {
                        SetGearButtons();
                    }
                }

            });
        }

        void SetupButtonsAndSlots(CMState newState)
        {

            // All action buttons stay hidden during the slide; the slide's OnComplete shows the
            // ones the new state needs.
            craftButton.gameObject.SetActive(false);
            upgradeButton.gameObject.SetActive(false);
            repairButtonContainer.SetActive(false);
            sellButton.gameObject.SetActive(false);

            // SHOW_GEAR leaves the slot sets as they were, so the last reels stay visible above
            // the gear view.
            if (newState == CMState.UPGRADE)
            {
                generalSlots.SetActive(false);
                upgradeSlots.SetActive(true);
                gradient.fillAmount = 0;
                gradient.color = gradColors[0];
            }
            else if(newState == CMState.CRAFT)
            {
                generalSlots.SetActive(true);
                upgradeSlots.SetActive(false);
            }

        }

        void SetGearButtons()
        {
            if(_gearCrafted == null)
            {
                GameLogger.Log("Gear is null!", GameLogger.LogLevel.ERROR);
                return;
            }
            sellButton.gameObject.SetActive(true);

            ShowUpgradeOrRepairButton(_gearCrafted);
        }

        void ShowUpgradeOrRepairButton(Gear gear)
        {
            // Damaged gear offers only a repair; gear at full durability offers an upgrade when
            // the league allows it.
            if (gear.durability.count < gear.durability.maxCount)
            {
                repairButtonContainer.SetActive(true);
                upgradeButton.gameObject.SetActive(false);
                ActivateRepairContainer(gear);
            }
            else
            {
                if (_canUpgrade)
                {
                    upgradeButtonResCost.Init(VConfigs.Instance.GetUpgradeCost(gear.rarity), false, true, false);
                    upgradeButton.gameObject.SetActive(true);
                    repairButtonContainer.SetActive(false);
                }
                else
                {
                    repairButtonContainer.SetActive(false);
                    upgradeButton.gameObject.SetActive(false);
                }
            }
        }

        public void UpdateDurabilityInfoContainer(Gear gearRepaired, int durabilityLost)
        {
            // Hiding the repair container and refreshing the description is all this does with the
            // repaired gear.
            repairButtonContainer.SetActive(false);
            gearDescriptionPanel.SetSelectedGearDescription(gearRepaired);
        }

        void ActivateRepairContainer(Gear gear)
        {
            if (_craftRepairInfo != null)
            {
                Resource resRequired = VConfigs.Instance.GetRepairCostByGearRarity(gear);
                float bonusCoeff = NordeRen.Instance.User.GetCraftBoostCoeff();
                // The repair cost is scaled by the same craft boost coefficient as the craft cost
                // and truncated.
                resRequired.count = (int)(resRequired.count * bonusCoeff);
                repairButtonResCost.Init(resRequired, false, true, false);
                repairButtonContainer.SetActive(true);

                float chance = 0;

                // The chance is either remaining durability over maximum (e.g. 60 / 100 gives 0.6)
                // or 1 minus the missing durability over durabilityLostChance, clamped at 0 (e.g.
                // 20 missing of 50 gives 0.6).
                if (_craftRepairInfo.distibDurLoss)
                {
                    chance = (float)gear.durability.count / (float)gear.durability.maxCount;
                }
                else
                {
                    chance = 1 - (float)(gear.durability.maxCount - gear.durability.count) / (float)(_craftRepairInfo.durabilityLostChance);
                    if (chance < 0)
                        chance = 0;
                }

                repairChanceSlider.value = chance;
                // The label shows the chance rounded to a whole percent.
                repairChanceLabel.text = VLocale.Instance.Text("SID_REPAIR_CHANCE") + Mathf.RoundToInt(chance * 100) + "%";
                if (chance < 0.3f)
                    repairChanceSlider.fillRect.GetComponent<Image>().color = repairChanceColors[0];
                else if (chance > 0.75f)
                    repairChanceSlider.fillRect.GetComponent<Image>().color = repairChanceColors[2];
                else
                    repairChanceSlider.fillRect.GetComponent<Image>().color = repairChanceColors[1];
            }
        }

        void ShowUpgradeResultPanel()
        {
            _onGearUpgradedCallback?.Invoke(_gearCrafted);
            if (_canUpgrade)
            {
                SetButtonEnable(upgradeButton, true);
            }
            // The OK button of this panel runs OnOkClick.
            VUI.Instance.ShowUpgradeGearPanel(_gearCrafted, _additionalEffect, OnOkClick);
            VUI.Instance.BlockUpperPanel(false);

            // After an upgrade, the repair offer appears only when the gear is below full
            // durability.
            if (_gearCrafted != null && _gearCrafted.durability.count < _gearCrafted.durability.maxCount)
            {
                ActivateRepairContainer(_gearCrafted);
            }
            else
            {
                repairButtonContainer.SetActive(false);
            }
        }

        void StartUpgrade()
        {
            _upgradeIsWaiting = false;

            // Reel 5 stops after one second, and StopWheel then chains reels 6 to 9.
            StartCoroutine(StopFirstReel(SLOTS_AMOUNT));
            for (int i = SLOTS_AMOUNT; i < SLOTS_AMOUNT + 5; i++)
            {
                StartCoroutine(StartRotatingReels(i));
            }
        }

        void SetupUpgradeResult()
        {
            System.Random rnd = new System.Random();

            _winningSlotsList = new List<int>();
            // Three entries carry the result type and two carry random rows 0 to 6, so the result
            // usually shows three times across the five upgrade reels.
            _winningSlotsList.Add(_additionalEffect);
            _winningSlotsList.Add(_additionalEffect);
            _winningSlotsList.Add(_additionalEffect);
            _winningSlotsList.Add(rnd.Next(7));
            _winningSlotsList.Add(rnd.Next(7));

            // A Fisher-Yates shuffle over all five entries, so the matching rows land on random
            // reels.
            int n = SLOTS_AMOUNT;
            while (n > 1)
            {
                n--;
                int k = rnd.Next(n + 1);
                int value = _winningSlotsList[k];
                _winningSlotsList[k] = _winningSlotsList[n];
                _winningSlotsList[n] = value;
            }
        }

        void SetButtonEnable(Button button, bool isEnabled)
        {
            // The button stays visible but stops reacting, and its click sound and animation
            // components are switched off with it; both components must be present on the button.
            button.enabled = isEnabled;
            button.GetComponent<ButtonClickSound>().enabled = isEnabled;
            button.GetComponent<ButtonAnimation>().enabled = isEnabled;
        }

        void OnOkClick()
        {
            VUI.Instance.CloseTopPanel();

            // A gear waiting in brokenGear with a name gets its break panel after the upgrade
            // panel closes, is cleared, and the view returns to the craft slots; otherwise the
            // gear view stays.
            if(brokenGear != null && !string.IsNullOrEmpty(brokenGear.name))
            {
                VUI.Instance.ShowGearBreakPanel(brokenGear);
                brokenGear = null;
                SlideToCraftSlots(CMState.CRAFT);
            }
        }
    }
}
