/*
 * Shows one stack of a single consumable in battle, either in the backpack or in enemy storage,
 * with a count label and one non-draggable child icon. Init stores the id, count, slot index and
 * callbacks, and UpdatePanels then redraws the slot from the count. Drops arrive through
 * OnDropInner, followed by the OnReceiveDropBefore and OnReceiveDropAfter hooks. The count goes up
 * on each received drop and down on each pickup. The slot is locked to one consumable id while the
 * count is above zero and unlocked when it reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;
using TypeDefs.Resources;

namespace NordeRen
{
    /// <summary>
    /// Class for placing remote devices in your backpack and in the storage of enemy consumables
    /// </summary>
    public class ConsumDropSlot : DropSlot
    {
        public DragIcon dragIconPrefab;
        public Image slotImage;
        public Color noneColor = new Color();
        public Color hasSomeColor = new Color();
        public Text countLabel;

        private string _consumableId;
        /// <summary>
        /// Stack size; UpdatePanels shows the label, hides the background and keeps the type lock
        /// only while this is above zero.
        /// </summary>
        private int _count;
        private int _slotIndex;
        /// <summary>
        /// Here we place the processing of a remove event from a remote catalog in combat consumable (backpack or from enemy)
        /// </summary>
        private UnityEngine.Events.UnityAction<string, bool> _elementReleaseCallback;
        /// <summary>
        /// Used by OnDropInner without a null check, but Init defaults it to null, so any slot that
        /// accepts drops must be given one.
        /// </summary>
        private SearchEnemyConsums _searchEnemyConsums;

        #region INTERFACE
        /// <summary>
        /// Id of the remote placed
        /// </summary>
        public string ConsumableId
        {
            get { return _consumableId; }
            set { _consumableId = value; }
        }

        /// <summary>
        /// Initialize the consumable catalog in battle
        /// </summary>
        /// <param name="consumableUID">Id of consumable</param>
        /// <param name="consumableCount">The number of remote catalog placed in the cell</param>
        /// <param name="slotIndex">The ID of the catalog in the backpack for drag-n-drop</param>
        /// <param name="elementReleaseCallback">callback for processing a remote catalogue removal event from a battle combat</param>
        public void Init(string consumableUID, int consumableCount, UnityEngine.Events.UnityAction<DragIcon, bool, DropSlot> dropIsHappenedCallbackParam,
            UnityEngine.Events.UnityAction<string, bool> elementReleaseCallback, int slotIndex = -1,
            SearchEnemyConsums searchEnemyConsums = null, UnityEngine.Events.UnityAction<DragIcon> pickUpElementCallback = null,
            UnityEngine.Events.UnityAction receiveDropBeforeCallback = null)
        {
            this._consumableId = consumableUID;
            this._count = consumableCount;
            this._slotIndex = slotIndex;
            this._elementReleaseCallback = elementReleaseCallback;
            this._searchEnemyConsums = searchEnemyConsums;
            this._pickUpElementCallback = pickUpElementCallback;
            this._receiveDropBeforeCallback = receiveDropBeforeCallback;

            base.Init(dropIsHappenedCallbackParam, EditSpecConsumSubpanel.ElementType.CONSUM, this._slotIndex, this._consumableId, false, true);
            // Runs after every field is stored, because the icon UpdatePanels may spawn is set up
            // from _consumableId, _slotIndex and _elementReleaseCallback.
            this.UpdatePanels(this._count);
        }

        /// <summary>
        /// Redraws the slot for a new count and creates the child icon only when there is stock and
        /// no Item yet.
        /// </summary>
        public void UpdatePanels(int consumableAmount)
        {
            _count = consumableAmount;
            countLabel.gameObject.SetActive(_count > 0);
            SetBackgroundEnabled((_count <= 0));
            if (_count > 0 && this.Item == null)
            {
                DragIcon childDragIcon = Instantiate(dragIconPrefab, dropContainer, false);
                childDragIcon.InitConsumable(this._consumableId, null, this._slotIndex, this, false, this._elementReleaseCallback);
                // Lets the slot refresh when this icon is dropped elsewhere; OnElementDroppedEvent
                // removes the subscription again.
                childDragIcon.droppedEvent += OnElementDroppedEvent;
                childDragIcon.SetEnableClickableDraggable(false);
            }


            slotImage.color = noneColor;
            // A negative count leaves the previous label text unchanged.
            if (_count >= 0)
            {
                countLabel.text = _count.ToString();
            }
            if (this.Item != null)
                this.Item.SetEnableClickableDraggable(false);
            if(_count <= 0)
            {
                // Clearing the lock lets an empty slot accept any consumable type again.
                this.TypeCanHave = null;
            }
        }

        /// <summary>
        /// Free the slot of catalog
        /// </summary>
        public override void MakeEmpty()
        {
            // Destroys the icon first so that UpdatePanels(0) finds no Item and the slot shows as
            // empty.
            if (this.Item != null)
                Destroy(this.Item.gameObject);

            this.UpdatePanels(0);
        }
        #endregion

        private void OnElementDroppedEvent(DragIcon dragIcon, DropSlot dropSlot)
        {
            var childDragIcon = this.Item;
            // Drops back onto this slot index, or of the icon currently held, change nothing and
            // keep the subscription.
            if (this.slotIndex == dropSlot.slotIndex || (childDragIcon != null && dragIcon.Id == childDragIcon.Id))
                return;
            dragIcon.droppedEvent -= OnElementDroppedEvent;
            // Redraws with the unchanged count, which spawns a new icon if stock remains and Item
            // is now null.
            this.UpdatePanels(this._count);
        }

        /// <summary>
        /// Make background enabled/disabled
        /// </summary>
        private void SetBackgroundEnabled(bool isEnabled)
        {
            slotImage.enabled = isEnabled;
            bcgrImage.enabled = isEnabled;
        }

        public override void OnReceiveDropBefore()
        {
            if (_receiveDropBeforeCallback != null)
                _receiveDropBeforeCallback();

            // The existing icon is removed so the incoming icon becomes the only child.
            var childDragIcon = this.Item;
            if (childDragIcon != null)
                Destroy(childDragIcon.gameObject);
        }

        public override void OnReceiveDropAfter()
        {
            // The first arrival locks the slot to the new item's id; for example, count 0 sets
            // TypeCanHave, then becomes 1 and the label reads "1".
            if(this._count == 0)
            {
                this.TypeCanHave = Item.Id;
            }
            this.UpdatePanels(++this._count);
            this.Item.SetEnableClickableDraggable(false);
        }

        public override void OnPickUpElement(DragIcon dragIcon)
        {
            if (_pickUpElementCallback != null)
                _pickUpElementCallback(dragIcon);

            // For example, picking up the last unit takes the count from 1 to 0, which hides the
            // label, shows the background and clears the type lock.
            this.UpdatePanels(--this._count);
        }

        protected override void OnDropInner(DragIcon droppedIcon)
        {
            var invoke = false;
            // The drop is accepted only from another slot index, with a matching or unset type,
            // and from the opposite side.
            if (droppedIcon.CurrentSlotIndex != slotIndex &&
                ( string.IsNullOrEmpty(TypeCanHave) || TypeCanHave == droppedIcon.TypeElement) &&
                IsMySlot != droppedIcon.CurrentDropSlot.IsMySlot)
            {
                if (!isForMany && Item != null)
                    Destroy(Item);

                // If an enemy slot already holds this consumable, the icon joins that stack
                // instead of landing here.
                var sameInEnemy = _searchEnemyConsums.FindSlot(droppedIcon.Id);
                if(sameInEnemy != null)
                {
                    droppedIcon.DropItem(sameInEnemy);
                }
                else
                {
                    droppedIcon.DropItem(this);
                }

                invoke = true;
                droppedIcon.ScaleConsumIcon(false);
                droppedIcon.SetEnableClickableDraggable(false);
            }

            // Fires on rejected drops too, with invoke false.
            if(_dropHappenedCallback != null)
                _dropHappenedCallback(droppedIcon, invoke, this);
        }
    }
}
