/*
 * Manages a UI drop target that treats the DragIcon on the first child of its drop container as
 * its current item. Init configures the slot for an element kind. Gear slots switch on their gear
 * container and, when unavailable, show a locked state with a rating requirement taken from the
 * league config. Special-move slots switch on their own container, and available consumable slots
 * get the empty sprite. OnDrop filters out unavailable slots and, for the character's own gear
 * slots, asks the gear subpanel for a duplicate-name check. OnDropInner then moves or swaps icons
 * between the own side and the pool side and reports the result through the callback given to
 * Init.
 */
using TypeDefs;
using TypeDefs.Craft;
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// Implementing IDropHandler makes Unity's EventSystem call OnDrop when a drag ends over this
    /// object.
    /// </summary>
    public class DropSlot : MonoBehaviour, IDropHandler
    {
        #region UI components

        public GameObject gearContainer;
        public GameObject emptyGearContainer;
        public GameObject lockedGearContainer;
        public ResourceContainer resLockedGear;

        public GameObject smContainer;
        public GameObject smBorder;

        public Image bcgrImage;

        public Transform childrenContainer, dropContainer;

        public Sprite emptyConsumSprite;
        public Sprite lockConsumSprite;

        #endregion

        #region Public Data

        /// <summary>
        /// When true, an item already in the slot is not sent back to the dropped icon's previous
        /// slot, so the newly dropped icon joins it in the container.
        /// </summary>
        public bool isForMany = false;

        #endregion

        #region properties

        /// <summary>
        /// Marks the character's own slots as opposed to the pool; OnDropInner only acts when the
        /// source slot and this slot differ in this flag.
        /// </summary>
        public bool IsMySlot { get; private set; }

        /// <summary>
        /// Null or empty accepts any element; otherwise it must equal the dropped icon's
        /// TypeElement exactly.
        /// </summary>
        public string TypeCanHave { get; protected set; }


        #endregion
        #region Private and Protected Data

        protected UnityAction<DragIcon, bool, DropSlot> _dropHappenedCallback;
        protected UnityAction<DragIcon> _pickUpElementCallback;
        protected UnityAction       _receiveDropBeforeCallback;

        private EditSpecConsumSubpanel.ElementType _elementType;
        /// <summary>
        /// When false, OnDrop refuses every drop, and Init shows the locked container for gear
        /// slots.
        /// </summary>
        private bool                                _isAvailable = true;

        /// <summary>
        /// Compared with the dropped icon's CurrentSlotIndex to detect a drop back onto the same
        /// slot, and used to find the league that unlocks this gear slot.
        /// </summary>
        public int slotIndex = -1;

        #endregion

        #region MonoBehaviour functions

        /// <summary>
        /// Falls back so that a slot set up with only childrenContainer still has a drop target;
        /// Init later replaces both fields for gear and special-move slots.
        /// </summary>
        private void Awake()
        {
            if (dropContainer == null)
            {
                dropContainer = childrenContainer;
            }
        }

        #endregion

        /// <summary>
        /// Only the first child counts; the result is null when there is no container, the
        /// container is empty, or that child has no DragIcon.
        /// </summary>
        public DragIcon Item
        {
            get
            {
                if (dropContainer != null && dropContainer.childCount > 0)
                {
                    var child = dropContainer.GetChild(0);

                    if (child != null)
                    {
                        return child.GetComponent<DragIcon>();
                    }

                    return null;
                }

                return null;
            }
        }

        #region PUBLIC INTERFACE METHODS

        /// <summary>
        /// The fields are assigned before the per-kind setup because the locked-gear lookup below
        /// reads slotIndex.
        /// </summary>
        public virtual void Init(UnityAction<DragIcon, bool, DropSlot> dropIsHappenedCallback, EditSpecConsumSubpanel.ElementType elementType,
            int slotIndexParam = -1, string typeCanHave = null, bool isMySlot = false, bool isAvailable = true)
        {
            _dropHappenedCallback = dropIsHappenedCallback;

            slotIndex     = slotIndexParam    ;
            TypeCanHave = typeCanHave;
            IsMySlot      = isMySlot;
            _isAvailable  = isAvailable;
            _elementType  = elementType;
            if (elementType == EditSpecConsumSubpanel.ElementType.SMOVE)
            {
                if (smContainer != null)
                {
                    smContainer.SetActive(true);

                    // Find returns null when no child has that name, which leaves dropContainer
                    // null and makes Item always null.
                    childrenContainer = smContainer.transform.Find("ChildrenContainer");
                    dropContainer     = childrenContainer;
                }
            }
            else if(elementType == EditSpecConsumSubpanel.ElementType.GENERAL)
            {
                if (gearContainer != null)
                {
                    gearContainer.SetActive(true);

                    if (!isAvailable)
                    {

                        // Looks for the league whose maxGears minus one equals this slot's index,
                        // i.e. the league that first grants this slot; for example, slotIndex 2
                        // matches a league with maxGears 3. If no entry matches, maxRating stays
                        // -1.
                        var leagueDict = VConfigs.Instance.GetLeagueCollectionDict();
                        int maxRating = -1;

                        for (int i = 0; i < leagueDict.Count; i++)
                        {
                            if (leagueDict[i] != null && leagueDict[i].maxGears - 1 == slotIndex)
                            {
                                maxRating = leagueDict[i].ratingReq;
                                break;
                            }
                        }

                        emptyGearContainer.SetActive(false);
                        lockedGearContainer.SetActive(true);

                        // Shows the unlocking rating requirement as a RATING resource on the
                        // locked placeholder.
                        resLockedGear.Init(new Resource(ResType.RATING, maxRating), false, true, false);
                    }

                    childrenContainer = gearContainer.transform.Find("ChildrenContainer");
                    dropContainer     = childrenContainer;
                }
            }

            // Only available consumable slots get the empty sprite; unavailable ones keep whatever
            // sprite the prefab has.
            if (bcgrImage != null &&
                elementType == EditSpecConsumSubpanel.ElementType.CONSUM &&
                isAvailable)
            {
                bcgrImage.sprite = emptyConsumSprite;
            }
        }

        /// <summary>
        /// Hides the empty placeholder of an own slot once it holds an item, so the placeholder is
        /// not left visible after a pointer release.
        /// </summary>
        public void OnDragIconPointerUp()
        {
            if (IsMySlot)
            {
                if (_elementType == EditSpecConsumSubpanel.ElementType.GENERAL && Item != null)
                {
                    emptyGearContainer.SetActive(false);
                }
                else if (_elementType == EditSpecConsumSubpanel.ElementType.SMOVE && Item != null)
                {
                    smBorder.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Virtual so that subclasses can choose a different container for each dragged icon.
        /// </summary>
        public virtual Transform GetDropContainer(DragIcon dragIcon)
        {
            return dropContainer;
        }

        #region IDropHandler functions

        protected virtual void OnDropInner(DragIcon droppedIcon)
        {
            bool isActionHappened = false;

            // While a tutorial runs, an occupied slot refuses the drop and returns before the
            // callback, so the owner is not notified.
            if (AMonoSingleton<TutorialManager>.Exist)
            {
                if (AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress && Item != null)
                {
                    return;
                }
            }

            // A drop back onto the icon's current slot index skips the move, but the callback
            // still runs with false.
            if (droppedIcon.CurrentSlotIndex != slotIndex)
            {
                if (string.IsNullOrEmpty(TypeCanHave) || TypeCanHave == droppedIcon.TypeElement)
                {
                    // Only own-to-pool or pool-to-own moves are carried out; a drop within the
                    // same side is reported as a failure.
                    if (IsMySlot != droppedIcon.CurrentDropSlot.IsMySlot)
                    {
                        // Swap step: the occupant is deselected and sent to the dropped icon's
                        // former slot before the dropped icon moves in.
                        if (!isForMany && Item != null)
                        {
                            Item.SetBorderColorSelected(false);
                            Item.DropItem(droppedIcon.CurrentDropSlot);
                        }

                        droppedIcon.DropItem(this);
                        isActionHappened = true;
                    }
                }
            }

            if (_dropHappenedCallback != null)
            {
                _dropHappenedCallback(droppedIcon, isActionHappened, this);
            }
        }

        /// <summary>
        /// The dragged icon comes from the static DragIcon.itemBeingDragged, not from eventData.
        /// </summary>
        public void OnDrop(PointerEventData eventData)
        {
            var droppedIcon = DragIcon.itemBeingDragged;
            // Unavailable war-character slots still report a failed drop so the owner can react;
            // other unavailable slots ignore drops silently.
            if (droppedIcon != null && _elementType == EditSpecConsumSubpanel.ElementType.WAR_CHARACTER && !_isAvailable)
            {
                if (_dropHappenedCallback != null)
                {
                    _dropHappenedCallback(droppedIcon, false, this);
                }
                return;
            }
            if (droppedIcon == null || !_isAvailable)
            {
                return;
            }

            bool isCanDrop = true;

            // Own gear slots locate the gear subpanel with a scene-wide FindObjectOfType; if none
            // is found, the drop is allowed.
            if (_elementType == EditSpecConsumSubpanel.ElementType.GENERAL && IsMySlot)
            {
                EditGearsSubpanel gearSubpanel = GameObject.FindObjectOfType<EditGearsSubpanel>();
                if (gearSubpanel != null)
                {
                    isCanDrop = gearSubpanel.CheckGearNameBeforeDrop(slotIndex);
                }
            }

            if (isCanDrop)
            {
                OnDropInner(droppedIcon);
            }
        }

        #endregion

        public virtual void OnReceiveDropBefore()
        {

        }

        /// <summary>
        /// Mirrors OnPickUpElement: it hides the placeholder that picking up the item showed again.
        /// </summary>
        public virtual void OnReceiveDropAfter()
        {
            if (IsMySlot)
            {
                if (_elementType == EditSpecConsumSubpanel.ElementType.GENERAL)
                {
                    emptyGearContainer.SetActive(false);
                }
                else if (_elementType == EditSpecConsumSubpanel.ElementType.SMOVE)
                {
                    smBorder.SetActive(false);
                }
            }
        }

        public virtual void OnPickUpElement(DragIcon dragIcon)
        {
            if (IsMySlot)
            {
                if (_elementType == EditSpecConsumSubpanel.ElementType.GENERAL)
                {
                    emptyGearContainer.SetActive(true);
                }
                else if (_elementType == EditSpecConsumSubpanel.ElementType.SMOVE)
                {
                    smBorder.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Removes only the first child's icon; Unity defers Destroy until the end of the frame, so
        /// Item still returns it until then.
        /// </summary>
        public virtual void MakeEmpty()
        {
            if (Item != null)
            {
                Destroy(Item.gameObject);
            }
        }

        /// <summary>
        /// Unlike the hooks above, hides the placeholder regardless of IsMySlot; EditGearsSubpanel
        /// calls this before placing an icon into a slot.
        /// </summary>
        public virtual void Hide()
        {
            if (_elementType == EditSpecConsumSubpanel.ElementType.GENERAL)
            {
                emptyGearContainer.SetActive(false);
            }
            else if (_elementType == EditSpecConsumSubpanel.ElementType.SMOVE)
            {
                smBorder.SetActive(false);
            }
        }

        #endregion
    }
}
