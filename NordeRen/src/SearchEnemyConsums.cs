/*
 * Lets the player drag consumables between an inventory area and a row of "my" slots that hold the
 * active consumables, and saves the new active list after each move. Init builds both areas once:
 * inventory slots come from the consumables the player holds with a positive amount, padded with
 * empty slots to at least six. The my slots follow, with some locked beyond the profile's maximum.
 * Every slot gets an index from the shared counter _lastSlotIndex, so inventory slots are numbered
 * first, my slots continue after them, and slots added later take the next number. Slot callbacks
 * route back into this component, which also shows a sell slot while an inventory icon is held and
 * locks the inventory area while modal panels are open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;
using System.Text;
using TypeDefs.Consumables;

namespace NordeRen
{
    public class SearchEnemyConsums : MonoBehaviour
    {
        /// <summary>
        /// Its raycast blocking and interactability are switched off when a modal panel starts to
        /// show. They are switched back on only once no modal panels remain open.
        /// </summary>
        public CanvasGroup chooseFromPartLocker;
        public DropSlot chooseFromDropSlot;

        public Transform chooseFromElementsContainer;
        public Transform myElementsContainer;

        public DragIcon dragIconPrefab;

        public GameObject mySlotIconPrefab;
        public GameObject slotIconPrefab;

        public ScrollHorizontalPanel scrollHorizontalPanel;
        public SellConsumSlot sellConsumSlot;

        public List<ConsumDropSlot> ConsumSlots { get; private set; }

        /// <summary>
        /// The inventory area always gets at least this many slots, with the extra ones left empty.
        /// </summary>
        private const int MIN_NUM_FREE_CONSUM_SLOTS = 6;
        /// <summary>
        /// At least this many my slots are created, even when fewer consumables are active.
        /// </summary>
        private const int MIN_NUM_MY_CONSUM_SLOTS = 2;

        /// <summary>
        /// Slot order here is the order in which active consumable ids are saved in OnDropHappened.
        /// </summary>
        private List<DropSlot> _mySlotsList;
        private bool _isConsumablesPartInit;

        /// <summary>
        /// Holds the index of the last slot created. For example, with two consumables the
        /// inventory slots get 0 to 5 and the counter ends at 5. Two my slots then get 6 and 7,
        /// leaving it at 7, so a slot added later by AddConsumableSlot gets 8.
        /// </summary>
        public int _lastSlotIndex;

        /// <summary>
        /// Subscribes to the modal panel events. OnDisable and OnDestroy remove the same handlers,
        /// so re-enabling does not stack subscriptions.
        /// </summary>
        private void OnEnable()
        {
            if (VUI.Exist)
            {
                VUI.Instance.modalPanelStartShowEvent += OnModalPanelStartShow;
                VUI.Instance.modalPanelClosedEvent += OnModalPanelClosed;
            }
        }

        private void OnDestroy()
        {
            if (VUI.Exist)
            {
                VUI.Instance.modalPanelStartShowEvent -= OnModalPanelStartShow;
                VUI.Instance.modalPanelClosedEvent -= OnModalPanelClosed;
            }

            // Coroutines are stopped only on destroy, not on disable.
            this.StopAllCoroutines();
        }

        private void OnDisable()
        {
            if (VUI.Exist)
            {
                VUI.Instance.modalPanelStartShowEvent -= OnModalPanelStartShow;
                VUI.Instance.modalPanelClosedEvent -= OnModalPanelClosed;
            }
        }

        public void Init()
        {
            // The object is activated on every call, but the slots below are built only on the
            // first call.
            this.gameObject.SetActive(true);

            if (_isConsumablesPartInit)
            {
                return;
            }

            _isConsumablesPartInit = true;

            var consumableList = GetConsumablesPlayerHas();

            // The inventory part must be built first, because its slot count is the starting index
            // for the my slots.
            ConsumSlots = InitConumablesInventoryPart(consumableList, chooseFromElementsContainer, slotIconPrefab, OnConsumableElementRelease, OnDropHappened);

            // MaxConsumables caps how many my slots are available; any slots past it are created
            // locked.
            InitMyConsumablesPart(NordeRen.Instance.User.Profile.ActiveConsumables, null, myElementsContainer, OnConsumableElementRelease, OnDropHappened, MIN_NUM_MY_CONSUM_SLOTS,
                ConsumSlots.Count, NordeRen.Instance.User.Profile.MaxConsumables);

            (chooseFromDropSlot as ConsumManyDropSlot).Init(OnDropHappened, this, OnPickUpElement);

            if (scrollHorizontalPanel != null)
            {
                scrollHorizontalPanel.MoveByValue = 112;
            }

            sellConsumSlot.Init(OnSell);


            if (TutorialManager.Exist && TutorialManager.Instance.TutorialIsInProgress)
            {
                // ConsumSlots[0] always exists here, since the inventory is padded to at least six
                // slots.
                TutorialManager.Instance.StartConsumablesPart(ConsumSlots[0], myElementsContainer.GetChild(0));
            }
        }

        /// <summary>
        /// Called after a sale: it re-reads the inventory and refreshes each inventory slot's
        /// amount, emptying any slot whose consumable no longer appears there. Slots are not
        /// removed, so indices stay stable.
        /// </summary>
        private void OnSell()
        {
            var consumablesList = NordeRen.Instance.User.Inventory.GetAllConsumables();
            for (int i = ConsumSlots.Count - 1; i >= 0; i--)
            {
                var consumSlot = ConsumSlots[i];
                bool hasConsumable = false;
                if (consumablesList != null)
                {
                    foreach (var item in consumablesList)
                    {
                        if (consumSlot.ConsumableId == item.data.uid)
                        {
                            consumSlot.UpdatePanels(item.amount);
                            hasConsumable = true;
                            break;
                        }
                    }
                }

                if (!hasConsumable)
                {
                    consumSlot.MakeEmpty();
                }
            }
        }

        /// <summary>
        /// Creates one filled slot per consumable, then empty slots up to
        /// MIN_NUM_FREE_CONSUM_SLOTS, and advances _lastSlotIndex across both groups.
        /// </summary>
        private List<ConsumDropSlot> InitConumablesInventoryPart(Dictionary<string, Consumable> consumableList, Transform parent, GameObject slotPrefab, UnityAction<string, bool> elementReleaseCallback, UnityAction<DragIcon, bool, DropSlot> dropHappenedCallback)
        {
            List<ConsumDropSlot> list = new List<ConsumDropSlot>();

            foreach (var kvp in consumableList)
            {
                var consumable = kvp.Value;
                var consumPanelGO = GameObject.Instantiate(slotPrefab, parent, false);
                var consumPanel = consumPanelGO.GetComponent<ConsumDropSlot>();
                list.Add(consumPanel);

                consumPanel.Init(consumable.data.uid, consumable.amount, dropHappenedCallback, elementReleaseCallback, _lastSlotIndex,
                    this, OnPickUpElement, OnDropElement);

                _lastSlotIndex++;
            }

            // Steps back so the counter names the last assigned index rather than the next free
            // one. With no consumables it drops to -1, and the padding loop then assigns 0 to 5.
            _lastSlotIndex--;


            int freeSlotsNum = MIN_NUM_FREE_CONSUM_SLOTS - consumableList.Count;
            if (freeSlotsNum > 0)
            {
                // Undoes the step back above, so the first empty slot takes the next unused index.
                _lastSlotIndex++;
                for (int i = 0; i < freeSlotsNum; i++)
                {
                    var consumPanelGO = GameObject.Instantiate(slotPrefab, parent, false);
                    var consumPanel = consumPanelGO.GetComponent<ConsumDropSlot>();
                    list.Add(consumPanel);

                    consumPanel.Init(null, 0, dropHappenedCallback, elementReleaseCallback, _lastSlotIndex,
                        this, OnPickUpElement, OnDropElement);

                    _lastSlotIndex++;
                }
                _lastSlotIndex--;
            }


            return list;
        }

        /// <summary>
        /// Creates max(active count, minNumSlots) my slots, then places an icon for active id i
        /// into my slot i. For example, one active id with a minimum of 2 gives two slots, one of
        /// them filled.
        /// </summary>
        private List<DragIcon> InitMyConsumablesPart(List<string> activeConsumableIDsList, string type, Transform parent,
            UnityAction<string, bool> elementReleaseCallback, UnityAction<DragIcon, bool, DropSlot> dropHappenedCallback,
            int minNumSlots = 5, int startIndexSlotFrom = 0, int numAvailable = -1)
        {
            int consumSlotsNum = activeConsumableIDsList == null ? 0 : activeConsumableIDsList.Count;
            if (consumSlotsNum < minNumSlots)
            {
                consumSlotsNum = minNumSlots;
            }

            _mySlotsList = InitSlots(consumSlotsNum, mySlotIconPrefab, parent, dropHappenedCallback, startIndexSlotFrom, numAvailable, true);
            // Moves the shared counter past the my slots, so later inventory slots never reuse
            // their indices.
            _lastSlotIndex += _mySlotsList.Count;

            List<DragIcon> battleIcons = new List<DragIcon>();
            if (activeConsumableIDsList != null)
            {
                for (int i = 0; i < activeConsumableIDsList.Count; i++)
                {
                    var consumString = activeConsumableIDsList[i];
                    var targetSlot = _mySlotsList[i];

                    GameObject obj = GameObject.Instantiate(dragIconPrefab.gameObject, targetSlot.dropContainer, false);
                    var icon = obj.GetComponent<DragIcon>();
                    icon.InitConsumable(consumString, type, targetSlot.slotIndex, targetSlot, true, elementReleaseCallback);
                    (targetSlot as ConsumMyDropSlot).SetHasItem();

                    battleIcons.Add(icon);
                }
            }

            return battleIcons;
        }

        /// <summary>
        /// Creates numSlots slots with consecutive indices from startIndexSlotFrom. A numAvailable
        /// of -1 makes every slot available; otherwise only the first numAvailable are. For
        /// example, numAvailable 1 with 2 slots leaves slot 1 locked.
        /// </summary>
        private List<DropSlot> InitSlots(int numSlots, GameObject slotPrefab, Transform parent, UnityAction<DragIcon, bool, DropSlot> dropHappenedCallback, int startIndexSlotFrom, int numAvailable, bool isMy)
        {
            List<DropSlot> lst = new List<DropSlot>();
            int indexFrom = startIndexSlotFrom;
            for (int i = 0; i < numSlots; i++)
            {
                bool isSlotAvailable = numAvailable == -1 ? true : (i < numAvailable);

                GameObject obj = GameObject.Instantiate(slotPrefab, parent, false);

                if (isMy)
                {
                    obj.GetComponent<ConsumMyDropSlot>().Init(dropHappenedCallback, this, indexFrom, startIndexSlotFrom, isSlotAvailable, OnPickUpElement, OnDropElement);
                }
                else
                {
                    obj.GetComponent<DropSlot>().Init(dropHappenedCallback, EditSpecConsumSubpanel.ElementType.CONSUM, indexFrom, null, true, isSlotAvailable);
                }

                lst.Add(obj.GetComponent<DropSlot>());

                indexFrom++;
            }
            return lst;
        }

        /// <summary>
        /// Returns null without creating anything if a slot already exists for this id. Otherwise
        /// it appends an empty slot with the next index from _lastSlotIndex.
        /// </summary>
        public ConsumDropSlot AddConsumableSlot(string consumableUID)
        {
            var s = FindSlot(consumableUID);
            if (s != null)
            {
                return null;
            }

            GameObject obj = GameObject.Instantiate(slotIconPrefab, chooseFromElementsContainer, false);

            var panel = obj.GetComponent<ConsumDropSlot>();
            ConsumSlots.Add(panel);
            panel.Init(consumableUID, 0, OnDropHappened, OnConsumableElementRelease, ++_lastSlotIndex,
                this, OnPickUpElement, OnDropElement);

            return panel;
        }

        /// <summary>
        /// Sends an icon back to the inventory. It prefers the slot already holding that
        /// consumable, then the first empty slot, and only then a newly appended one. The icon is
        /// then made non-draggable and scaled back.
        /// </summary>
        public void DropDragIconToInventorySlot(DragIcon dragIcon)
        {
            var slot = FindSlot(dragIcon.Id);
            if (slot != null)
            {
                dragIcon.DropItem(slot);
            }
            else
            {
                slot = FindFreeSlot();
                if (slot != null)
                {
                    dragIcon.DropItem(slot);
                }
                else
                {
                    slot = AddConsumableSlot(dragIcon.Id);
                    dragIcon.DropItem(slot);
                }
            }

            dragIcon.SetEnableClickableDraggable(false);

            dragIcon.ScaleConsumIcon(false);
        }

        /// <summary>
        /// Matches on TypeCanHave, the same property FindFreeSlot treats as empty for free slots.
        /// </summary>
        public ConsumDropSlot FindSlot(string consumableUID)
        {
            foreach (var slot in ConsumSlots)
            {
                if (slot.TypeCanHave == consumableUID)
                {
                    return slot;
                }
            }
            return null;
        }

        private void OnDropHappened(DragIcon draggedIcon, bool isDropped, DropSlot dropSlot)
        {
            // A failed drop from a my slot onto a non-my slot still counts as a drop: the icon is
            // returned to the inventory.
            if (!isDropped && draggedIcon.CurrentDropSlot.IsMySlot && !dropSlot.IsMySlot)
            {
                isDropped = true;
                DropDragIconToInventorySlot(draggedIcon);
            }

            // Nothing is saved when the icon ends in the slot it started from or the drop did not
            // happen.
            if (draggedIcon.PrevSlotIndex == draggedIcon.CurrentSlotIndex || isDropped == false)
            {
                return;
            }

            StringBuilder forSaving = new StringBuilder();
            // Joins the ids in my slots in slot order and skips empty slots. For example, [A,
            // empty, B] gives "A,B" and [A, empty] gives "A,", which the trim below reduces to
            // "A".
            for (int i = 0; i < _mySlotsList.Count; i++)
            {
                var targetIcon = _mySlotsList[i].Item;

                if (targetIcon != null)
                {
                    forSaving.Append(targetIcon.Id);
                    if (i != _mySlotsList.Count - 1)
                    {
                        forSaving.Append(",");
                    }
                }
            }

            if (forSaving.Length > 0 && forSaving[forSaving.Length - 1] == ',')
            {
                forSaving = forSaving.Remove(forSaving.Length - 1, 1);
            }

            NordeRen.Instance.User.SetActiveConsumables(forSaving.ToString());


            if (TutorialManager.Exist && TutorialManager.Instance.TutorialIsInProgress)
            {
                TutorialManager.Instance.SendAnalytics(TutorialTask.TUTORIAL_TASK_FIGHT_CONSUMABLES_PARTS.Get());
                var searchButton = GameObject.FindObjectOfType<SearchEnemyPanel>().searchMatchButton;
                TutorialManager.Instance.ChangeRaycast(searchButton.transform);
            }
        }

        /// <summary>
        /// A release that ends a drag is ignored; only a tap opens the consumable's info panel.
        /// </summary>
        private void OnConsumableElementRelease(string id, bool isWasDrag)
        {
            if (isWasDrag)
            {
                return;
            }

            VUI.Instance.ShowConsumableInfoPanel(VConfigs.Instance.GetConsumableByID(id));
        }

        private void OnPickUpElement(DragIcon draggedIcon)
        {
            // The sell slot appears only for icons picked up from the inventory area, not from my
            // slots. OnDropElement hides it again.
            if (draggedIcon.CurrentDropSlot.IsMySlot == false)
            {
                sellConsumSlot.gameObject.SetActive(true);
            }
        }

        private void OnDropElement()
        {
            sellConsumSlot.gameObject.SetActive(false);
        }

        private ConsumDropSlot FindFreeSlot()
        {
            foreach (var item in ConsumSlots)
            {
                if (string.IsNullOrEmpty(item.TypeCanHave))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps only consumables with a positive amount, keyed by uid. Dictionary.Add throws if
        /// the same uid appears twice.
        /// </summary>
        private Dictionary<string, Consumable> GetConsumablesPlayerHas()
        {
            var lst = NordeRen.Instance.User.Inventory.GetAllConsumables();
            Dictionary<string, Consumable> consumableList = new Dictionary<string, Consumable>();

            if (lst != null)
            {
                foreach (var item in lst)
                {
                    if (item.amount > 0)
                    {
                        consumableList.Add(item.data.uid, item);
                    }
                }
            }

            return consumableList;
        }

        private void OnModalPanelClosed(BaseModalPanel panel)
        {
            // The inventory area is unlocked only once every modal panel has closed, not when the
            // first of several closes.
            if (chooseFromPartLocker != null && VUI.Instance.NumOpenedPanels() == 0)
            {
                chooseFromPartLocker.blocksRaycasts = true;
                chooseFromPartLocker.interactable = true;
            }
        }

        private void OnModalPanelStartShow(BaseModalPanel panel)
        {
            if (chooseFromPartLocker != null)
            {
                chooseFromPartLocker.blocksRaycasts = false;
                chooseFromPartLocker.interactable = false;
            }
        }
    }
}
