/*
 * Builds the gear page for a character: the character's own gear slots on one side and a
 * scrollable pool of the user's other gears on the other. Init runs in two guarded stages:
 * one-time wiring of buttons and icons, then building the elements. In the second stage, the pool
 * is the user's gears minus the character's active gears, the own slots come from SetupMyElements
 * with the first MaxGears slots available, and a coroutine creates the pool icons frame by frame.
 * A successful drop ends in OnDropHappened, which sends the own-slot item ids to
 * User.SetActiveGears. The user's active-gears event then updates which character each icon shows.
 * The gear chosen by the click callback becomes _currentGear, which DropSlot checks through
 * CheckGearNameBeforeDrop to reject duplicate names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TypeDefs;
using TypeDefs.Character;
using TypeDefs.Craft;
using TypeDefs.League;
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class EditGearsSubpanel : EditSpecConsumSubpanel
    {
        #region UI components

        public GameObject                    allGearTextContainer;
        public GameObject                    chooseFromPart;
        public ScrollHorizontalPanel         scrollHorizontalPanel;
        public GameObject                    chooseGearPart;
        public GameObject                    notAvailablePart;
        public CharacterUnavailable          characterUnavailable;
        public GameObject                    noGearsPart;
        public Image                         charIconImage;
        public Button backButton;
        public Button craftButton;

        #endregion

        #region Private Data

        /// <summary>
        /// Holds own-slot icons first and pool icons after them; searched by Id for selection and
        /// sale removal, and its first entry is selected after a sale.
        /// </summary>
        private List<DragIcon> _allDragIconsList;

        private CharItemsIcon _descrGearView;

        /// <summary>
        /// The selected gear; while it is null, CheckGearNameBeforeDrop refuses every drop into own
        /// gear slots.
        /// </summary>
        private TypeDefs.Craft.Gear _currentGear;

        private bool _isBaseInit        = false;
        private bool _isElementsInit = false;

        #endregion

        #region properties

        /// <summary>
        /// True only when both stages are done; the setter discards values. When MaxGears is above
        /// zero, the element stage only completes at the end of the pool coroutine, so IsInit stays
        /// false until then.
        /// </summary>
        public override bool IsInit
        {
            get
            {
                return _isBaseInit && _isElementsInit;
            }
            protected set
            {

            }
        }

        #endregion

        #region MonoBehaviour functions

        /// <summary>
        /// Subscribing on enable and unsubscribing on disable keeps exactly one handler attached
        /// while the panel is active; the width coroutine reruns on every enable.
        /// </summary>
        private void OnEnable()
        {
            NordeRen.Instance.User.onActiveGearsChangedEvent +=
                OnActiveGearsChanged;
            StartCoroutine(ChangeContentMinWidthCoroutine());
        }

        private void OnDisable()
        {
            // The Exist check avoids touching NordeRen.Instance when the singleton is already
            // gone, for example during teardown.
            if (AMonoSingleton<NordeRen>.Exist)
            {
                NordeRen.Instance.User.onActiveGearsChangedEvent -=
                    OnActiveGearsChanged;
            }
        }

        #endregion

        public void Init(Character characterInfo, UnityAction closeCallback)
        {
            // Listeners are added only in this once-only stage, so repeated Init calls do not
            // stack button handlers.
            if (!_isBaseInit)
            {
                _elementsTypeTake = ElementType.GENERAL;

                _characterInfo = characterInfo;

                chooseFromDropSlot.Init(OnDropHappened, ElementType.GENERAL);

                if (closeCallback != null)
                {
                    backButton.onClick.AddListener(closeCallback);
                }

                craftButton.onClick.AddListener(OnGoCraftClick);

                scrollHorizontalPanel.MoveByValue = 180f;

                charIconImage.sprite = VAssets.Instance.GetIconForCharacter(characterInfo.UID, characterInfo.ActiveSkinID);
                
                _isBaseInit = true;
            }

            if (!_isElementsInit)
            {
                // Copying the user's gear dictionary lets the active gears be removed for the pool
                // without changing the user's own collection.
                Dictionary<Guid, Gear> chooseFromDict = null;

                var allUserGearsDict = NordeRen.Instance.User.GetGears();
                if (allUserGearsDict != null)
                {
                    chooseFromDict = new Dictionary<Guid, Gear>(allUserGearsDict);
                }
                else
                {
                    chooseFromDict = new Dictionary<Guid, Gear>();
                }
                var activeGearsList = characterInfo.Gears;
                foreach (var activeGear in activeGearsList)
                {
                    if (chooseFromDict.ContainsKey(activeGear.guid))
                    {
                        chooseFromDict.Remove(activeGear.guid);
                    }
                }

                _allDragIconsList = new List<DragIcon>();

                // MaxGears sets how many own slots are available; InitSlots marks slots at or
                // beyond this count as locked.
                int maxGears = NordeRen.Instance.User.Profile.MaxGears;

                var myElementsList = SetupMyElements(activeGearsList, myElementsContainer, minNumSlots, 0, maxGears);
                _allDragIconsList.AddRange(myElementsList);

                // A MaxGears of zero means gears are not unlocked yet, so the not-available part
                // shows the league info returned for when crafting opens.
                if (NordeRen.Instance.User.Profile.MaxGears > 0)
                {
                    StartCoroutine(SetupChooseFromScrollview(
                        chooseFromDict,
                        chooseFromElementsContainer,
                        dragIconPrefab.gameObject
                    ));

                    // The no-gears part appears only when both the pool and the character's active
                    // gears are empty; this runs at once and does not wait for the coroutine.
                    if (chooseFromDict == null || chooseFromDict.Count == 0)
                    {
                        if (activeGearsList == null || activeGearsList.Count == 0)
                        {
                            ShowNoGearsPart();
                        }
                    }
                }
                else
                {
                    allGearTextContainer.SetActive(false);
                    chooseFromPart      .SetActive(false);
                    notAvailablePart    .SetActive(true);
                    LeagueInfo leagueInfo = VConfigs.Instance.GetLeagueInfoWhenCraftOpened();
                    if (leagueInfo != null)
                    {
                        characterUnavailable.Init(
                            leagueInfo.uid,
                            leagueInfo.ratingReq);
                    }
                    // Set here because no coroutine runs on this branch to set it later.
                    _isElementsInit = true;
                }
            }
        }

        /// <summary>
        /// Waits one frame so the layout has computed the drop slot's rect, then gives the pool
        /// content at least that width.
        /// </summary>
        private IEnumerator ChangeContentMinWidthCoroutine()
        {
            yield return null;

            chooseFromElementsContainer.GetComponent<LayoutElement>().minWidth = 
                chooseFromDropSlot.GetComponent<RectTransform>().rect.width;
        }

        /// <summary>
        /// First marks icons whose gear is in the active list as equipped on characterUID, then
        /// clears icons whose gear is in the removed list; a gear present in both lists ends up
        /// cleared because the removal pass runs second.
        /// </summary>
        private void OnActiveGearsChanged(string characterUID, List<Gear> removedGearsList, List<Gear> activeGearsList)
        {
            foreach (var dragItem in _allDragIconsList)
            {
                foreach (var activeGear in activeGearsList)
                {
                    if (activeGear.guid == dragItem.Gear.guid)
                    {
                        dragItem.SetGearCharacter(characterUID);
                        break;
                    }
                }
            }

            foreach (var dragItem in _allDragIconsList)
            {
                foreach (var removeGear in removedGearsList)
                {
                    if (removeGear.guid == dragItem.Gear.guid)
                    {
                        dragItem.SetGearCharacter(null);
                        break;
                    }
                }
            }
        }

        private void ShowNoGearsPart()
        {
            chooseGearPart      .SetActive(false);
            allGearTextContainer.SetActive(false);
            notAvailablePart    .SetActive(false);
            noGearsPart         .SetActive(true);
        }

        #region Setup Scres

        /// <summary>
        /// Pool icons are sorted by comparing their sprite values, and one frame is yielded before
        /// each icon is instantiated, so 30 gears take at least 30 frames; null gears are skipped
        /// without a yield.
        /// </summary>
        private IEnumerator SetupChooseFromScrollview(Dictionary<Guid, Gear> gearsDict, Transform parent, GameObject prefab)
        {
            if (gearsDict == null)
            {
                yield break;
            }

            var gearsList = new List<Gear>(gearsDict.Values);
            gearsList.Sort((x, y) =>
            {
                return x.sprite.CompareTo(y.sprite);
            });

            var dragIconsList = new List<DragIcon>();

            int i = 0;
            foreach (var gear in gearsList)
            {
                if (gear == null) continue;

                yield return null;

                var gearDragItem = Instantiate(
                    prefab,
                    parent,
                    false
                ).GetComponent<DragIcon>();

                // A gear equipped on a character that is in the tower gets a click handler that
                // only opens the tower notice and has no release handler; other gears get the
                // normal select and info handlers. All pool icons use slot index -1 and the pool
                // drop slot.
                if (!string.IsNullOrEmpty(gear.equipedOnChar) &&
                    NordeRen.Instance.User.GetMyCharacter(gear.equipedOnChar).TowerSpecific.inTower)
                {
                    gearDragItem.InitGear(
                        gear,
                        -1,
                        chooseFromDropSlot,
                        OnClickGearInTower, null
                    );
                    gearDragItem.SetGearUsedInTower();
                }
                else
                {
                    gearDragItem.InitGear(
                        gear,
                        -1,
                        chooseFromDropSlot,
                        OnElementClick,
                        OnElementRelease
                    );
                }
                gearDragItem.SetSelectScale(1);
                gearDragItem.droppedEvent += OnDragIconDroppedEvent;
                gearDragItem.SetEnableClickableDraggable(false);

                dragIconsList.Add(gearDragItem);

                i++;
            }

            // Guards against the list not existing yet, since this coroutine can finish
            // independently of Init's list creation.
            if (_allDragIconsList == null)
            {
                _allDragIconsList = new List<DragIcon>();
            }

            _allDragIconsList.AddRange(dragIconsList);

            _isElementsInit = true;
            yield break;
        }

        private void OnClickGearInTower(string gearGUID)
        {
            VUI.Instance.ShowGearUsedInTowerPanel();
        }

        /// <summary>
        /// Creates max(active count, minNumSlots) slots after destroying the old children. For
        /// example, 2 active gears with minNumSlots 4 and numAvailable 3 give slots 0 to 3, where
        /// slot 3 is locked and gears fill slots 0 and 1. Gear i always goes into slot i, so a null
        /// entry leaves its slot's placeholder visible.
        /// </summary>
        protected List<DragIcon> SetupMyElements(List<Gear> activeGearsList, Transform parent, int minNumSlots, int startIndexSlotFrom, int numAvailable)
        {
            int numElements = (activeGearsList == null) ? 0 : activeGearsList.Count;
            if (numElements < minNumSlots)
            {
                numElements = minNumSlots;
            }

            foreach (Transform trf in parent)
            {
                Destroy(trf.gameObject);
            }

            _mySlotsList = InitSlots(
                numElements,
                slotIconPrefab,
                parent,
                OnDropHappened,
                startIndexSlotFrom, numAvailable
            );


            var dragIconsList = new List<DragIcon>();

            for (int i = 0; i < activeGearsList.Count; i++)
            {
                var gear = activeGearsList[i];
                if (gear == null)
                {
                    continue;
                }

                DropSlot curDropSlot = _mySlotsList[i];
                // The placeholder is hidden before the icon is added, because OnReceiveDropAfter
                // does not run for this direct placement.
                curDropSlot.Hide();

                var go = Instantiate(
                    dragIconPrefab.gameObject,
                    curDropSlot.dropContainer,
                    false
                );

                var dragIcon = go.GetComponent<DragIcon>();
                dragIcon.InitGear(
                    gear,
                    curDropSlot.slotIndex,
                    curDropSlot,
                    OnElementClick,
                    OnElementRelease
                );
                dragIcon.droppedEvent += OnDragIconDroppedEvent;
                dragIcon.SetSelectScale(1);

                dragIconsList.Add(dragIcon);
            }

            return dragIconsList;
        }

        /// <summary>
        /// Every slot is an own GENERAL slot that accepts any type and is available only when i is
        /// below numAvailable; with the default -1, every slot is locked. Indices run on from
        /// startIndexSlotFrom.
        /// </summary>
        protected override List<DropSlot> InitSlots(int numSlots, GameObject slotPrefab, Transform parent, UnityAction<DragIcon, bool, DropSlot> dropHappenedCallback, int startIndexSlotFrom = 0, int numAvailable = -1)
        {
            var dropSlotsList = new List<DropSlot>();

            int index = startIndexSlotFrom;

            for (int i = 0; i < numSlots; i++)
            {
                var dropSlotObj = Instantiate(
                    slotPrefab,
                    parent,
                    false
                );

                dropSlotObj.GetComponent<Image>().sprite = emptyElementSprite;

                var dropSlot = dropSlotObj.GetComponent<DropSlot>();
                
                dropSlot.Init(dropHappenedCallback, ElementType.GENERAL, index, null, true, (i < numAvailable));

                dropSlotsList.Add(dropSlotObj.GetComponent<DropSlot>());

                index++;
            }

            return dropSlotsList;
        }

        #endregion

        /// <summary>
        /// Only icons dropped into the pool are re-sorted: the icon moves to the sibling position
        /// of the first other pool icon it compares below. If no icon compares higher, it keeps its
        /// current position.
        /// </summary>
        private void OnDragIconDroppedEvent(DragIcon dragIcon, DropSlot slot)
        {
            if (slot.IsMySlot) // drag from my elements
            {
                return;
            }

            foreach (Transform element in chooseFromElementsContainer)
            {
                var el = element.GetComponent<DragIcon>();
                if (dragIcon.Id == el.Id)
                {
                    continue;
                }

                int compareResult = dragIcon.CompareTo(el);
                if (compareResult < 0)
                {
                    dragIcon.transform.SetSiblingIndex(element.GetSiblingIndex());
                    return;
                }
            }
        }

        /// <summary>
        /// Ignores failed drops and drops that left the slot index unchanged. It then joins the Ids
        /// of the occupied own slots in slot order. Slots A, B, empty first give "A,B," and the
        /// trailing-comma trim turns this into "A,B"; slots A, empty, B give "A,B" directly. With
        /// no items, an empty string is sent.
        /// </summary>
        protected override void OnDropHappened(DragIcon draggedIcon, bool isDropped, DropSlot dropSlot)
        {
            if (draggedIcon.PrevSlotIndex == draggedIcon.CurrentSlotIndex ||
                !isDropped)
            {
                return;
            }

            var strBuilder = new System.Text.StringBuilder();

            for (int i = 0; i < _mySlotsList.Count; i++)
            {
                var gearDragItem = _mySlotsList[i].Item;

                if (gearDragItem != null)
                {
                    strBuilder.Append(gearDragItem.Id);
                    if (i != _mySlotsList.Count - 1)
                        strBuilder.Append(",");
                }
            }

            if (strBuilder.Length > 0 && strBuilder[strBuilder.Length - 1] == ',')
                strBuilder = strBuilder.Remove(strBuilder.Length - 1, 1);

            NordeRen.Instance.User.SetActiveGears(_characterInfo.UID, strBuilder.ToString());
        }

        /// <summary>
        /// Linear search; returns null for a null list or when no gear matches.
        /// </summary>
        private Gear FindGearWithGuidInList(List<Gear> gearList, Guid guidFind)
        {
            if (gearList != null)
            {
                foreach (var gear in gearList)
                {
                    if (gear.guid == guidFind)
                    {
                        return gear;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false when any own slot other than slotIndex holds a gear with the same
        /// non-empty name. The list position is compared with slotIndex, and the two match because
        /// this subpanel starts slot indices at 0.
        /// </summary>
        private bool CheckGearWithNameInActive(string nameToFind, int slotIndex)
        {
            if (_mySlotsList != null)
            {
                for (int i = 0; i < _mySlotsList.Count; ++i)
                {
                    if (i == slotIndex)
                    {
                        continue;
                    }
                    var slot = _mySlotsList[i];
                    if (slot.childrenContainer.childCount > 0)
                    {
                        DragIcon icon = slot.childrenContainer.GetComponentInChildren<DragIcon>();
                        if (icon != null && !string.IsNullOrEmpty(icon.Gear.name))
                        {
                            if (icon.Gear.name == nameToFind)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Called from DropSlot.OnDrop for own gear slots. For example, if the selected gear is
        /// named X and slot 1 holds an X, a drop onto slot 0 fails and shows the error, while a
        /// drop onto slot 1 passes because that slot is skipped.
        /// </summary>
        public bool CheckGearNameBeforeDrop(int slotIndex)
        {
            if (_currentGear == null)
            {
                return false;
            }
            var ok = CheckGearWithNameInActive(_currentGear.name, slotIndex);
            if (!ok)
            {
                VUI.Instance.ShowInfoPanel(VLocale.Instance.Text("SID_OOPS"), VLocale.Instance.Text("SID_GEAR_NAME_ERROR"));
            }
            return ok;
        }

        /// <summary>
        /// Compares Ids with the Guid's default string form, so only Ids written in that form can
        /// match.
        /// </summary>
        private DragIcon FindDragIconGearWithGuidInList(List<DragIcon> dragIconList, Guid guidFind)
        {
            if (dragIconList != null)
            {
                foreach (var dragItem in dragIconList)
                {
                    if (dragItem.Id == guidFind.ToString())
                    {
                        return dragItem;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Passed to the gear info panel as the sale callback. It shows the placeholder of the sold
        /// icon's slot, unhooks and destroys the icon, then selects the first remaining icon's gear
        /// or shows the no-gears part when none are left.
        /// </summary>
        private void OnSellGearResponse(Guid guid)
        {
            var itemToRemove = FindDragIconGearWithGuidInList(_allDragIconsList, guid);

            if (itemToRemove == null) return;

            var curDropSlot = itemToRemove.CurrentDropSlot;
            if (curDropSlot.emptyGearContainer != null)
            {
                curDropSlot.emptyGearContainer.SetActive(true);
            }

            _allDragIconsList.Remove  (itemToRemove);
            itemToRemove.droppedEvent -= OnDragIconDroppedEvent;

            Destroy(itemToRemove.gameObject);

            _currentGear = null;

            if (_allDragIconsList.Count > 0)
            {
                // The Guid constructor throws a FormatException if the first icon's Id is not a
                // GUID string.
                var gearFirstGuid = new Guid(_allDragIconsList[0].Id);
                SelectDragIcon(NordeRen.Instance.User.GetGearWithID(gearFirstGuid));
            }
            else
            {
                SelectDragIcon(null);
                ShowNoGearsPart();
            }
        }

        /// <summary>
        /// Selecting the gear that is already current does nothing. Otherwise the previous icon is
        /// unhighlighted and the new one highlighted; passing null clears the selection. While the
        /// icon list is null, _currentGear is left unchanged.
        /// </summary>
        private void SelectDragIcon(Gear selectedGear)
        {
            if (_currentGear != null && selectedGear != null &&
                    selectedGear.guid == _currentGear.guid)
            {
                return;
            }


            if (_allDragIconsList != null)
            {
                var gearPrev = _currentGear;
                if (gearPrev != null)
                {
                    var dragIconUnselect = FindDragIcon(gearPrev.guid.ToString(), _allDragIconsList);
                    if (dragIconUnselect != null)
                    {
                        dragIconUnselect.SetSelected(false);
                    }
                }

                _currentGear = selectedGear;

                if (selectedGear != null)
                {
                    var dragIconSelected =
                    FindDragIcon(selectedGear.guid.ToString(), _allDragIconsList);
                    if (dragIconSelected != null)
                    {
                        dragIconSelected.SetSelected(true, true);
                    }
                }
            }
        }

        private void OnGoCraftClick()
        {
            VUI.Instance.CloseAllPanels();

            VUI.Instance.ShowCraftPage();
        }

        /// <summary>
        /// Looks the gear up in the user's collection first and falls back to the character's
        /// gears; if neither finds it, the null result clears the selection.
        /// </summary>
        protected override void OnElementClick(string gearGUIDStr)
        {
            if (string.IsNullOrEmpty(gearGUIDStr))
            {
                return;
            }

            var gearGUID = new Guid(gearGUIDStr);
            var gear = NordeRen.Instance.User.GetGearWithID(gearGUID);
            if (gear == null)
            {
                gear = FindGearWithGuidInList(_characterInfo.Gears, gearGUID);
            }

            SelectDragIcon(gear);
        }

        /// <summary>
        /// Opens the info panel only for a plain release; a release that ends a drag is ignored.
        /// </summary>
        private void OnElementRelease(string gearGUIDStr, bool isWasDrag)
        {
            if (isWasDrag || string.IsNullOrEmpty(gearGUIDStr))
            {
                return;
            }

            var gearGUID = new Guid(gearGUIDStr);
            var gear = NordeRen.Instance.User.GetGearWithID(gearGUID);
            if (gear == null)
            {
                gear = FindGearWithGuidInList(_characterInfo.Gears, gearGUID);
            }

            if (gear != null)
            {
                VUI.Instance.ShowGearInfoPanel(gear, false, null, null, OnSellGearResponse);
            }
        }

    }
}
