/*
 * Shows one backpack consumable slot that swaps its current icon back to inventory when a new
 * consumable is dropped on it from the enemy side. Init registers the slot as the player's own.
 * For an unavailable slot, Init also shows a lock with the rating needed, found from the league
 * collection config. The background is hidden while an icon is held and shown again on pickup.
 */
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// The remote catalog placement class in your backpack
    /// </summary>
    public class ConsumMyDropSlot : DropSlot
    {
        public Image consumGlowImage;
        public Image ConsumBcgrImage;
        public ResourceContainer resNeedLock;
        private SearchEnemyConsums _searchEnemyConsums;
        public virtual void Init(UnityEngine.Events.UnityAction<DragIcon, bool, DropSlot> dropIsHappenedCallback, SearchEnemyConsums searchEnemyConsums,
            int slotIndexParam = -1, int allSlotsNum = -1, bool isAvailable = true, UnityEngine.Events.UnityAction<DragIcon> pickUpElementCallback = null,
            UnityEngine.Events.UnityAction receiveDropBeforeCallback = null)
        {
            _searchEnemyConsums = searchEnemyConsums;
            _pickUpElementCallback = pickUpElementCallback;
            _receiveDropBeforeCallback = receiveDropBeforeCallback;
            base.Init(dropIsHappenedCallback, EditSpecConsumSubpanel.ElementType.CONSUM, slotIndexParam, null, true, isAvailable);

            // Locked slot: the glow is hidden and the lock and rating requirement are shown
            // instead.
            if (!isAvailable)
            {
                var newAlpf = consumGlowImage.color;
                newAlpf.a = 0f;
                consumGlowImage.color = newAlpf;
                ConsumBcgrImage.gameObject.SetActive(true);
                var dict = AMonoSingleton<VConfigs>.Instance.GetLeagueCollectionDict();
                int targetRating = -1;
                // For example, slotIndex 5 with allSlotsNum 4 gives 5 - 3 = 2, which is matched
                // against each entry's maxConsumables.
                int maxElementCount = slotIndex - (allSlotsNum - 1);
                for (var i = 0; i < dict.Count; i++)
                {
                    // Null entries are skipped; if nothing matches, targetRating stays -1 and is
                    // still passed to resNeedLock.
                    if (dict[i] == null)
                        continue;
                    if (dict[i].maxConsumables == maxElementCount)
                    {
                        targetRating = dict[i].ratingReq;
                        break;
                    }
                }
                // The lock is expected to be the second child of bcgrImage.
                var lockImage = bcgrImage.transform.GetChild(1);
                lockImage.gameObject.SetActive(true);
                bcgrImage.enabled = false;
                resNeedLock.Init(new Resource(ResType.RATING, targetRating, -1), false, true, false);
            }
        }

        /// <summary>
        /// Set the element into a slot
        /// </summary>
        public void SetHasItem()
        {
            SetBackgroundEnabled(false);
        }

        /// <summary>
        /// Make background enabled/disabled
        /// </summary>
        private void SetBackgroundEnabled(bool isEnabled)
        {
            bcgrImage.enabled = isEnabled;
        }

        /// <summary>
        /// Hides the background before the callback runs, while OnPickUpElement shows it after its
        /// callback.
        /// </summary>
        public override void OnReceiveDropBefore()
        {
            SetBackgroundEnabled(false);
            if (_receiveDropBeforeCallback != null)
                _receiveDropBeforeCallback();
        }

        public override void OnPickUpElement(DragIcon dragIcon)
        {
            if (_pickUpElementCallback != null)
                _pickUpElementCallback(dragIcon);
            SetBackgroundEnabled(true);
        }

        //Drop the remote to a backpack
        protected override void OnDropInner(DragIcon droppedIcon)
        {
            var invoke = false;
            // Same acceptance rules as the enemy-side slot, except that the type lock is compared
            // with the icon's Id.
            if (droppedIcon.CurrentSlotIndex != slotIndex &&
                (string.IsNullOrEmpty(TypeCanHave) || TypeCanHave == droppedIcon.Id) &&
                IsMySlot != droppedIcon.CurrentDropSlot.IsMySlot)
            {
                // An occupied single slot gives up its current icon, which is scaled back down and
                // returned to inventory before the new one drops.
                if (!isForMany && Item != null)
                {
                    Item.ScaleConsumIcon(false);
                    _searchEnemyConsums.DropDragIconToInventorySlot(Item);
                }

                droppedIcon.DropItem(this);
                invoke = true;
                droppedIcon.ScaleConsumIcon(true);
            }

            if (_dropHappenedCallback != null)
                _dropHappenedCallback(droppedIcon, invoke, this);
        }
    }
}
