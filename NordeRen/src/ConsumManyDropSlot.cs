using UnityEngine;
using UnityEngine.UI;
using TypeDefs.Resources;

namespace NordeRen
{
    /// <summary>
    /// Enemy Consumables Storage Class
    /// </summary>
    public class ConsumManyDropSlot : DropSlot
    {
        /// <summary>
        /// A link to a panel for processing the addition of remote equipment into a backpack or an enemy catalog
        /// </summary>
        public SearchEnemyConsums _searchEnemyPanel;
        public void Init(UnityEngine.Events.UnityAction<DragIcon, bool, DropSlot> dropIsHappenedCallback, SearchEnemyConsums searchEnemyConsums,
            UnityEngine.Events.UnityAction<DragIcon> pickUpElementCallback)
        {
            _searchEnemyPanel = searchEnemyConsums;
            _pickUpElementCallback = pickUpElementCallback;
            base.Init(dropIsHappenedCallback, EditSpecConsumSubpanel.ElementType.CONSUM, -1, null, false, true);
        }

        protected override void OnDropInner(DragIcon droppedIcon)
        {
            var isMySlot = droppedIcon.CurrentDropSlot.IsMySlot;
            // Only items coming from the backpack are sent back to the inventory; drops from enemy
            // slots pass through with a false flag.
            if (isMySlot) //Return from battle catalog in backpack
                _searchEnemyPanel.DropDragIconToInventorySlot(droppedIcon);
            if (_dropHappenedCallback != null)
                _dropHappenedCallback(droppedIcon, isMySlot, this);
        }

        /// <summary>
        /// Callback to release the consumable from the slot
        /// </summary>
        public override void OnPickUpElement(DragIcon dragIcon)
        {
            // The base handling runs before the external callback, so the callback sees the slot
            // after release.
            base.OnPickUpElement(dragIcon);
            if (_pickUpElementCallback != null)
                _pickUpElementCallback(dragIcon);
        }
    }

}
