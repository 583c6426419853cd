/*
 * Acts as the single drop target for the whole special-move pool, whose icons are grouped into
 * available, other-class and not-found containers. It accepts icons dragged out of equipped slots,
 * always places them into the available group, and reports every drop attempt to the callback
 * given to Init.
 */
using TypeDefs.Character;
using UnityEngine;
using UnityEngine.Events;

namespace NordeRen
{
    public class SMManyDropSlot : DropSlot
    {
        public GameObject availableGO;
        public GameObject notAvailableGO;
        public GameObject notFoundGO;
        public Transform availableContent;
        public Transform notAvailableContent;
        public Transform notFoundContent;

        private new void Awake()
        {
            // Clears the base drop container, so the drop location comes from GetDropContainer
            // instead.
            base.dropContainer = null;
        }

        public void Init(UnityAction<DragIcon, bool, DropSlot> dropIsHappenedCallback)
        {
            // Registers as a special-move slot with index -1, passing false where the equipped
            // slots built by InitSlots pass true.
            base.Init(dropIsHappenedCallback, EditSpecConsumSubpanel.ElementType.SMOVE, -1, null, false, true);
        }

        protected override void OnDropInner(DragIcon droppedIcon)
        {
            var isDragIconDropped = false;
            // During the tutorial, a drop is ignored without a callback once the slot holds an
            // item.
            if (TutorialManager.Exist && TutorialManager.Instance.TutorialIsInProgress && Item != null)
            {
                return;
            }
            // The drop is accepted only when the slot index differs, the type is unrestricted or
            // matches, and the icon comes from the other side, an equipped slot or the pool. The
            // callback fires either way, with the result.
            if (droppedIcon.CurrentSlotIndex != this.slotIndex)
            {
                if (string.IsNullOrEmpty(this.TypeCanHave) || this.TypeCanHave == droppedIcon.TypeElement)
                {
                    if (this.IsMySlot != droppedIcon.CurrentDropSlot.IsMySlot)
                    {
                        droppedIcon.DropItem(this);
                        isDragIconDropped = true;
                    }
                }
            }
            if (this._dropHappenedCallback != null)
            {
                this._dropHappenedCallback(droppedIcon, isDragIconDropped, this);
            }
        }

        /// <summary>
        /// Maps a content transform to its wrapper object, or returns null for any other transform.
        /// </summary>
        private GameObject FindContainerGO(Transform content)
        {
            if (content == this.availableContent)
            {
                return this.availableGO;
            }
            else if (content == this.notAvailableContent)
            {
                return this.notAvailableGO;
            }
            else if (content == this.notFoundContent)
            {
                return this.notFoundGO;
            }
            return null;
        }

        /// <summary>
        /// Every dropped icon goes into the available group, whose wrapper is shown first.
        /// </summary>
        public override Transform GetDropContainer(DragIcon dragIcon)
        {
            this.availableGO.SetActive(true);
            return availableContent;
        }

        public override void OnPickUpElement(DragIcon dragIcon)
        {
            // Hides the available group's wrapper once its last icon is picked up.
            if (this.availableContent.childCount == 0)
            {
                this.availableGO.SetActive(false);
            }
        }
    }
}
