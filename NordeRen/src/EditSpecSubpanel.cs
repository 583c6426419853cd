/*
 * Builds and runs the special-move editing screen for one character. The screen has a row of
 * equipped slots and a pool of moves split into the character's own class, other classes and
 * unavailable moves. Init does the one-time setup of labels, card-type icons and hand switching.
 * SetupAllElementsCoroutine then rebuilds every icon over several frames and fills
 * _allDragIconsList, which selection and upgrade refreshes search by ID. Dropping an icon calls
 * OnDropHappened, which rewrites the character's active specials from slot order, and tapping an
 * icon opens an upgrade or info panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TypeDefs.Character;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// Shared slot and list helpers. _elementsTypeTake is stamped on every slot that InitSlots
    /// creates, so it must be set before any slots are built.
    /// </summary>
    public class EditSpecConsumSubpanel : MonoBehaviour
    {
        /// <summary>
        /// Element kind passed to DropSlot.Init. SetupAllElementsCoroutine also passes its name as
        /// a string.
        /// </summary>
        public enum ElementType
        {
            SMOVE = 0,
            CONSUM = 1,
            GENERAL = 2,
            WAR_CHARACTER = 3
        }

        public Sprite emptyElementSprite;

        /// <summary>
        /// Equipped slots in slot order. Each SetupMyElements call replaces this list, and
        /// OnDropHappened reads it.
        /// </summary>
        protected List<DropSlot> _mySlotsList;
        public virtual bool IsInit { get; protected set; }

        protected TypeDefs.Character.Character _characterInfo;
        protected ElementType _elementsTypeTake = ElementType.SMOVE;
        public DropSlot chooseFromDropSlot;
        public Transform chooseFromElementsContainer;
        public Transform myElementsContainer;
        public DragIcon dragIconPrefab;
        public GameObject slotIconPrefab;

        public Text nameLabel;
        public Image iconImage;
        public Text descriptionLabel;
        public Text costLabel;
        /// <summary>
        /// Least number of equipped slots shown, even when fewer specials are active.
        /// </summary>
        public int minNumSlots = 5;


        protected virtual void OnDropHappened(DragIcon draggedIcon, bool isDropped, DropSlot dropSlot)
        {
        }

        /// <summary>
        /// Returns a copy of removeFromList without the given entries and leaves the input
        /// untouched. List.Remove drops only the first match per entry, so duplicates survive:
        /// removing [a] from [a, a, b] yields [a, b].
        /// </summary>
        protected List<string> RemoveElementsFromList(List<string> removeFromList, List<string> removeList)
        {
            var res = new List<string>(removeFromList);
            for (int i = 0; i < removeList.Count; i++)
            {
                res.Remove(removeList[i]);
            }
            return res;
        }

        /// <summary>
        /// Removes each listed key from the dictionary in place. Keys that are not present are
        /// ignored, and a null or empty list changes nothing.
        /// </summary>
        protected void RemoveElementsFromDictionary(Dictionary<string, TypeDefs.Consumables.Consumable> removeFromDict, List<string> removeList)
        {
            if (removeList == null || removeList.Count == 0)
            {
                return;
            }
            for (int i = removeList.Count - 1; i >= 0; i--)
            {
                removeFromDict.Remove(removeList[i]);
            }
        }

        private void OnSetActiveSpecialsForCharacterCallback(TypeDefs.Character.Character character)
        {
        }

        /// <summary>
        /// Instantiates numSlots empty slots under parent, numbered consecutively from
        /// startIndexSlotFrom. A numAvailable of -1 makes every slot available; otherwise only the
        /// first numAvailable are, so 5 slots with numAvailable 3 make slots 0 to 2 available and 3
        /// to 4 not. The prefab must carry both an Image and a DropSlot.
        /// </summary>
        protected virtual List<DropSlot> InitSlots(int numSlots, GameObject slotPrefab, Transform parent, UnityEngine.Events.UnityAction<DragIcon, bool, DropSlot> dropHappenedCallback, int startIndexSlotFrom=0,
                                           int numAvailable=-1)
        {
            // add elements if needed
            var myIconsList = new List<DropSlot>();
            var slotIndex = startIndexSlotFrom;
            for (int i = 0; i < numSlots; i++)
            {
                bool isAvailable = numAvailable == -1 ? true : i < numAvailable;
                var newSlot = Instantiate(slotPrefab, parent, false);
                newSlot.GetComponent<Image>().sprite = this.emptyElementSprite;
                newSlot.GetComponent<DropSlot>().Init(dropHappenedCallback, this._elementsTypeTake, slotIndex, null, true, isAvailable);
                myIconsList.Add(newSlot.GetComponent<DropSlot>());
                slotIndex++;
            }
            return myIconsList;
        }

        /// <summary>
        /// Linear search that returns the first icon with the given ID, or null when none matches.
        /// </summary>
        protected DragIcon FindDragIcon(string id, List<DragIcon> dragIconList)
        {
            foreach (var dragIcon in dragIconList)
            {
                if (dragIcon.Id == id)
                {
                    return dragIcon;
                }
            }
            return null;
        }

        protected virtual void OnElementClick(string id)
        {
        }
    }

    /// <summary>
    /// Special-move editor. Init fixes _elementsTypeTake to SMOVE before the base helpers build any
    /// slots.
    /// </summary>
    public class EditSpecSubpanel : EditSpecConsumSubpanel
    {
        public CanvasGroup chooseFromPartLocker;

        public Text charSmsTitleLabel;
        public Text sMDescrLockLabel;

        public GameObject scrollPanel;
        public ScrollHorizontalPanel scrollHorizontalPanel;
        public SMManyDropSlot sMManyDropSlot;
        public ActiveHandController activeHandController;

        public GameObject innerContent;
        public GameObject loaderContainer;
        public Loader loader;

        public Transform availableCardContainer;
        public Transform otherCardContainer;
        public GameObject characterTypeCard;

        public Button backButton;
        
        /// <summary>
        /// Records which cached list an SM UID was found in; OnElementRelease uses it to choose the
        /// panel to open.
        /// </summary>
        private enum SMForUIArrayType
        {
            NONE=0,
            CHAR=1,
            OTHER=2,
            UNAVAILABLE =3
        }
        /// <summary>
        /// Currently highlighted move, set only through SelectDragIcon.
        /// </summary>
        private SMBase _currentSM;
        /// <summary>
        /// Every icon built by the last setup, with equipped icons first. Each
        /// SetupAllElementsCoroutine run rebuilds it.
        /// </summary>
        private List<DragIcon> _allDragIconsList;
        /// <summary>
        /// Lists from the last VConfigs lookup, kept so GetArrayTypeForSMUI can classify IDs.
        /// _charSMS still includes equipped moves.
        /// </summary>
        private List<SMBase> _charSMS;
        private List<SMBase> _otherSMS;
        private List<SMBase> _unavailableSMS;

        private bool _isBaseInit;
        private bool _isElementsInit;
        /// <summary>
        /// True only after both the one-time setup and the element rebuild have finished.
        /// Assignments through the setter are ignored.
        /// </summary>
        public override bool IsInit
        {
            get
            {
                return _isBaseInit && _isElementsInit;
            }
            protected set
            {
                return;
            }
        }

        // EVENTS
        private void OnEnable()
        {
            // Handlers are added here and removed in OnDisable, so they fire only while the panel
            // is active. Each side first checks that its singleton exists.
            if (VUI.Exist)
            {
                VUI.Instance.modalPanelStartShowEvent += OnModalPanelStartShow;
                VUI.Instance.modalPanelClosedEvent += OnModalPanelClosed;
            }
            if (NordeRen.Exist)
            {
                NordeRen.Instance.User.onSetActiveSpecialsEvent += OnSetActiveSpecialsForCharacterCallback;
                NordeRen.Instance.User.onSmUpgradedEvent += OnSmUpgradedEvent;
            }
        }

        private void OnDestroy()
        {
            if (VUI.Exist)
            {
                VUI.Instance.modalPanelStartShowEvent -= OnModalPanelStartShow;
                VUI.Instance.modalPanelClosedEvent -= OnModalPanelClosed;
            }
            // Stopping coroutines here halts any unfinished element setup, which leaves
            // _isElementsInit false.
            StopAllCoroutines();
        }

        private void OnDisable()
        {
            if (VUI.Exist)
            {
                VUI.Instance.modalPanelStartShowEvent -= OnModalPanelStartShow;
                VUI.Instance.modalPanelClosedEvent -= OnModalPanelClosed;
            }
            if (NordeRen.Exist)
            {
                NordeRen.Instance.User.onSetActiveSpecialsEvent -= OnSetActiveSpecialsForCharacterCallback;
                NordeRen.Instance.User.onSmUpgradedEvent -= OnSmUpgradedEvent;
            }
        }

        public void Init(TypeDefs.Character.Character characterInfo, UnityEngine.Events.UnityAction closeCallback)
        {
            // Only the first call sets up labels, the pool slot, card icons, the back button and
            // the hand controller, using the character passed in that call.
            if (!_isBaseInit)
            {
                this._elementsTypeTake = ElementType.SMOVE;
                this._characterInfo = characterInfo;

                this.charSmsTitleLabel.text = VLocale.Instance.Text("SID_CHAR_" + characterInfo.UID + "_NAME");
                sMManyDropSlot.Init(OnDropHappened);

                SetupCardIcons(characterInfo);
                this.scrollHorizontalPanel.MoveByValue = 158.6f;
                

                // The listener is added only on the first call, so a close callback passed to a
                // later Init is not registered.
                if (closeCallback!=null)
                    this.backButton.onClick.AddListener(closeCallback);
                this.activeHandController.Init(this.OnChangeActiveHandClicked, this.OnActiveHandChanged);

                this._isBaseInit = true;
            }
            // During the tutorial, raycast highlights are cleared before the elements are rebuilt.
            if (TutorialManager.Exist && TutorialManager.Instance.TutorialIsInProgress)
            {
                TutorialManager.Instance.ClearRaycasts();
            }
            // Elements are rebuilt here only until one setup has completed; later rebuilds come
            // from OnActiveHandChanged.
            if (!_isElementsInit)
                StartCoroutine(SetupAllElementsCoroutine(true));
        }

        /// <summary>
        /// Adds an icon for each move type the character has to availableCardContainer. Then adds
        /// icons for whichever of RAGE, DEFENSE and COMBO it lacks to otherCardContainer. A type
        /// outside those three appears only if the character has it.
        /// </summary>
        private void SetupCardIcons(TypeDefs.Character.Character character)
        {
            for (int i=0; i<character.Base.sms.Count; i++)
            {
                var type = character.Base.sms[i];
                InstanstiateCardTypeSprite(type, availableCardContainer);
            }

            var cardTypeArray = new TypeDefs.Character.SMInfo.SMType[] { TypeDefs.Character.SMInfo.SMType.RAGE, TypeDefs.Character.SMInfo.SMType.DEFENSE, TypeDefs.Character.SMInfo.SMType.COMBO };
            foreach (var type in cardTypeArray)
            {
                if (!character.Base.sms.Contains(type))
                {
                    InstanstiateCardTypeSprite(type, otherCardContainer);
                }
            }
        }

        /// <summary>
        /// A type with no card sprite gets no icon.
        /// </summary>
        private void InstanstiateCardTypeSprite(TypeDefs.Character.SMInfo.SMType type, Transform parentTransform)
        {
            var cardTypeSprite = VAssets.Instance.GetCardIconForSMType(type);
            if (cardTypeSprite == null)
            {
                return;
            }
            var imgSm = Instantiate(characterTypeCard, parentTransform,false).GetComponent<Image>();
            imgSm.sprite = cardTypeSprite;
        }

        /// <summary>
        /// Rebuilds all icons over several frames: the equipped slots first, then the own-class,
        /// other-class and unavailable pools, each waiting for the previous one to finish. Init
        /// runs it with isInitFirstTime true; a hand change runs it with false, which skips the
        /// tutorial step.
        /// </summary>
        private IEnumerator SetupAllElementsCoroutine(bool isInitFirstTime)
        {
            // Waits one frame before reading configs and changing the hierarchy.
            yield return null;


            var smCollection = VConfigs.Instance.GetSMForUI(this._characterInfo.Base.sms, NordeRen.Instance.User.Profile.Inventory.GetUserSMSCollection());
            _charSMS = smCollection.charSMs;
            _otherSMS = smCollection.otherSMs;
            _unavailableSMS = smCollection.unavailableSMs;

            // Moves that are already equipped are taken out of the own-class pool, which is then
            // sorted by mana cost ascending. The other two pools keep the order VConfigs returned.
            var charSMS = RemoveSmIDs(_charSMS, this._characterInfo.ActiveSpecials);
            charSMS.Sort(delegate (SMBase x, SMBase y) {
                return x.manaCost.CompareTo(y.manaCost);
            });
            var otherSMS = _otherSMS;
            var unavailableSMS = _unavailableSMS;

            // my
            this._allDragIconsList = new List<DragIcon>();
            // Equipped icons go first in _allDragIconsList. Their count also gives the position of
            // the first empty slot for the tutorial.
            var dragIconsInMy = SetupMyElements(this._characterInfo.ActiveSpecials, this._elementsTypeTake.ToString(), this.myElementsContainer, this.minNumSlots);
            this._allDragIconsList.AddRange(dragIconsInMy);
            yield return null;
            yield return StartCoroutine(CreateDragIcons(charSMS, this.dragIconPrefab.gameObject, this.sMManyDropSlot, this.OnElementClick, this.OnElementRelease, false, false));
            // On first setup during the tutorial, the icon whose ID is upgradeAndDrag[0] is
            // highlighted. The first other icon that is in the trimmed own-class pool and is not
            // an ATTACK move becomes the drag source. Equipped icons never qualify, because
            // GetDragIcon finds nothing for them in charSMS.
            if (isInitFirstTime && TutorialManager.Exist && TutorialManager.Instance.TutorialIsInProgress)
            {
                TutorialManager.Instance.SendAnalytics((int)Tutorial.Tutorial.TutorialState.SPECIAL_MOVES);
                DragIcon upgradeDragIcon = null;
                var id = TutorialManager.Instance.TutorInfo.upgradeAndDrag[0];
                foreach (var dragIcon in this._allDragIconsList)
                {
                    if (dragIcon.Id == id)
                    {
                        TutorialManager.Instance.ChangeRaycast(dragIcon.transform, false, false, true, false, false);
                    }
                    else
                    {
                        var sm = GetDragIcon(charSMS, dragIcon.Id);
                        if (upgradeDragIcon == null && sm != null && sm.type != SMInfo.SMType.ATTACK)
                        {
                            upgradeDragIcon = dragIcon;
                        }
                    }
                }
                // The drop target is the slot right after the equipped ones: with 2 active
                // specials it is child 2 of myElementsContainer. The old slots destroyed in
                // SetupMyElements are gone by now, because Destroy takes effect at frame end and
                // the coroutine has yielded since then.
                TutorialManager.Instance.SetDragNDroppingElements(upgradeDragIcon, myElementsContainer.GetChild(dragIconsInMy.Count));
            }

            yield return StartCoroutine(CreateDragIcons(otherSMS, this.dragIconPrefab.gameObject, this.sMManyDropSlot, this.OnElementClick, this.OnElementRelease, true, false));

            yield return StartCoroutine(CreateDragIcons(unavailableSMS, this.dragIconPrefab.gameObject, this.sMManyDropSlot, this.OnElementClick, this.OnElementRelease, false, true));

            // Set only once all three pools exist, which is what IsInit waits for.
            this._isElementsInit = true;
        }

        /// <summary>
        /// Checks the cached lists in the order own, other, unavailable and returns the first
        /// match. Returns NONE when the ID is in none of them or the lists are not loaded yet.
        /// </summary>
        private SMForUIArrayType GetArrayTypeForSMUI(string uid)
        {
            if (this._charSMS != null)
            {
                foreach(var sm in this._charSMS)
                {
                    if (sm.uid == uid)
                    {
                        return SMForUIArrayType.CHAR;
                    }
                }
            }

            if (this._otherSMS != null)
            {
                foreach (var sm in this._otherSMS)
                {
                    if (sm.uid == uid)
                    {
                        return SMForUIArrayType.OTHER;
                    }
                }
            }

            if (this._unavailableSMS != null)
            {
                foreach (var sm in this._unavailableSMS)
                {
                    if (sm.uid == uid)
                    {
                        return SMForUIArrayType.UNAVAILABLE;
                    }
                }
            }

            return SMForUIArrayType.NONE;
        }

        /// <summary>
        /// Returns the SMBase with the given UID from the list, or null when none matches.
        /// </summary>
        private SMBase GetDragIcon(List<SMBase> charSMS, string uid)
        {
            for (int i = 0; i < charSMS.Count(); i++)
            {
                if (charSMS[i].uid.Equals(uid))
                {
                    return charSMS[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Order-preserving filter that keeps the moves whose UID is not in removeList; removeList
        /// must be non-null.
        /// </summary>
        private List<SMBase> RemoveSmIDs(List<SMBase> fromList, List<string> removeList)
        {
            var res = new List<SMBase>();
            foreach (var item in fromList)
            {
                if (!removeList.Contains(item.uid))
                {
                    res.Add(item);
                }
            }
            return res;
        }

        /// <summary>
        /// Clears parent and rebuilds the equipped row. The slot count is the larger of the active
        /// count and minNumSlots, so 2 active specials give 5 slots and 7 give 7. The i-th ID goes
        /// into slot i, so equipped moves fill the leading slots in list order.
        /// </summary>
        protected List<DragIcon> SetupMyElements(List<string> myIdList, string type, Transform parent, int minNumSlots = 5,
                                             int startIndexSlotFrom = 0, int numAvailable = -1)
        {
            // add elements if needed
            var numSlots = myIdList != null ? myIdList.Count : 0;
            if (numSlots < minNumSlots)
            {
                numSlots = minNumSlots;
            }

            foreach (Transform itemTransform in parent)
            {
                GameObject.Destroy(itemTransform.gameObject);
            }

            this._mySlotsList = this.InitSlots(numSlots, this.slotIconPrefab, parent, this.OnDropHappened, startIndexSlotFrom, numAvailable);

            var myDragIconsList = new List<DragIcon>();
            for (var i = 0; myIdList != null && i < myIdList.Count; i++)
            {
                var id = myIdList[i];
                // find slot for element
                var dropSlot = this._mySlotsList[i];
                // The slot's empty look is hidden, and the icon is parented to the slot's
                // dropContainer and bound to its index.
                dropSlot.Hide();
                var newDragIcon = Instantiate(this.dragIconPrefab.gameObject, dropSlot.dropContainer, false);
                var newDragIconComponent = newDragIcon.GetComponent<DragIcon>();
                newDragIconComponent.InitSM(id, dropSlot.slotIndex, dropSlot, this.OnElementClick, this.OnElementRelease, true, false, false);
                // Equipped icons also report drops, so OnDragIconDroppedEvent can reposition them
                // when they are moved back to the pool.
                newDragIconComponent.droppedEvent += new UnityEngine.Events.UnityAction<DragIcon, DropSlot>(OnDragIconDroppedEvent);
                newDragIconComponent.SetSelectScale(1f);
                myDragIconsList.Add(newDragIconComponent);
            }

            return myDragIconsList;
        }

        /// <summary>
        /// Moves the highlight from the current move's icon to the new one; reselecting the current
        /// move does nothing. Before the icon list exists, the selection is not recorded.
        /// </summary>
        private void SelectDragIcon(SMBase selectedSMBase)
        {
            if (_currentSM != null && selectedSMBase.uid == _currentSM.uid)
            {
                return;
            }

            if (_allDragIconsList != null)
            {
                if (this._currentSM != null)
                {
                    var prevDragIcon = FindDragIcon(this._currentSM.uid, this._allDragIconsList);
                    prevDragIcon.SetSelected(false, false);
                }

                this._currentSM = selectedSMBase;

                if (selectedSMBase != null)
                {
                    var newDragIcon = FindDragIcon(this._currentSM.uid, this._allDragIconsList);
                    newDragIcon.SetSelected(true, true);
                    
                }
            }
        }

        /// <summary>
        /// Clears and refills one pool container of the SMManyDropSlot. By default it uses the
        /// available container, the not-available one for other classes, and the not-found one for
        /// unavailable moves. If both flags are set, isOtherClass wins.
        /// </summary>
        private IEnumerator CreateDragIcons(List<SMBase> smIDsList, GameObject prefab, DropSlot dropSlot,
                                                   UnityEngine.Events.UnityAction<string> elementClickCallback, UnityEngine.Events.UnityAction<string, bool> elementReleaseCallback,
                                                   bool isOtherClass, bool isUnavailable)
        {
            Transform parentContainer = this.sMManyDropSlot.availableContent;
            if (isOtherClass)
            {
                parentContainer = this.sMManyDropSlot.notAvailableContent;
            }
            else if (isUnavailable)
            {
                parentContainer = this.sMManyDropSlot.notFoundContent;
            }

            foreach (Transform itemTransform in parentContainer)
            {
                GameObject.Destroy(itemTransform.gameObject);
            }
            int numCreatedIcons = 0;
            if (smIDsList != null && smIDsList.Count > 0)
            {
                parentContainer.parent.gameObject.SetActive(true);
                for (var i = 0; i < smIDsList.Count; i++)
                {
                    // Yields one frame per entry, which spreads instantiation across frames.
                    yield return null;
                    var id = smIDsList[i].uid;
                    var smInfo = VConfigs.Instance.GetSMInfo(id);
                    // Disabled moves get no icon and don't count toward numCreatedIcons.
                    if (!smInfo.disable)
                    {
                        var newDragIcon = Instantiate(prefab, parentContainer, false).GetComponent<DragIcon>();
                        // Other-class and unavailable icons carry the character UID and get no
                        // drop handler; own-class icons get one.
                        if (isOtherClass || isUnavailable)
                        {
                            newDragIcon.InitSM(id, -1, dropSlot, elementClickCallback, elementReleaseCallback, false, isOtherClass, isUnavailable, this._characterInfo.UID);
                        }
                        else
                        {
                            newDragIcon.InitSM(id, -1, dropSlot, elementClickCallback, elementReleaseCallback, true, false, false);
                            newDragIcon.droppedEvent += new UnityEngine.Events.UnityAction<DragIcon, DropSlot>(OnDragIconDroppedEvent);
                        }
                        // Every pool icon starts non-clickable and non-draggable.
                        newDragIcon.SetEnableClickableDraggable(false);
                        newDragIcon.SetSelectScale(1f);
                        this._allDragIconsList.Add(newDragIcon);
                        numCreatedIcons++;
                    }
                }
            }
            // The container's parent is shown only when at least one icon was created, so an empty
            // or fully disabled list hides that group.
            parentContainer.parent.gameObject.SetActive(numCreatedIcons > 0);
        }

        /// <summary>
        /// Sorts icons ascending by the integer in each mana label. int.Parse throws if a label is
        /// not a plain integer.
        /// </summary>
        private void SortDragIconsByMana(List<DragIcon> dragIconsList)
        {
            dragIconsList.Sort(delegate (DragIcon x, DragIcon y) {
                var manaX = int.Parse(x.manaCostLabel.text);
                var manaY = int.Parse(y.manaCostLabel.text);
                if (manaX == manaY)
                {
                    return 0;
                }
                return manaX < manaY ? -1 : 1;
            });
        }

        // EVENTS
        private void OnDragIconDroppedEvent(DragIcon dragIcon, DropSlot slot)
        {
            // Only drops into the pool are handled; drops onto equipped slots need no reordering.
            if (slot.IsMySlot)
            {
                return;
            }

            int dragIconMana = dragIcon.GetSMManaCost();

            // Finds the first other icon in chooseFromElementsContainer that costs at least as
            // much mana or is locked, and moves the dropped icon to one index before it. If no
            // such icon exists, the order is unchanged.
            foreach (Transform item in chooseFromElementsContainer)
            {
                var testDragIcon = item.GetComponent<DragIcon>();
                if (dragIcon.Id == testDragIcon.Id)
                {
                    continue;
                }
                int testIconManaCost = testDragIcon.GetSMManaCost();
               
                if (dragIconMana <= testIconManaCost || testDragIcon.IsLocked)
                {
                    dragIcon.transform.SetSiblingIndex(item.GetSiblingIndex() - 1); 
                    return;
                }
            }
        }

        protected override void OnDropHappened (DragIcon draggedIcon, bool isDropped, DropSlot dropSlot)
        {
            // A drop that did not change the slot, or one that was refused, leaves the saved
            // specials as they are.
            if (draggedIcon.PrevSlotIndex == draggedIcon.CurrentSlotIndex)
            {
                return;
            }
            if (!isDropped)
            {
             
                return;
            }

            // Joins the IDs of occupied equipped slots in slot order. A comma follows every item
            // except one in the last slot, so a trailing comma can remain and is trimmed: items in
            // slots 0 and 2 of 5 give "A,B," and then "A,B".
            StringBuilder activeSpecialsBuilder = new StringBuilder();
            for (int i = 0; i < this._mySlotsList.Count; i++)
            {
                var dragIcon = this._mySlotsList[i].Item;
                if (dragIcon != null)
                {
                    activeSpecialsBuilder.Append(dragIcon.Id);
                    if (i != this._mySlotsList.Count - 1)
                    {
                        activeSpecialsBuilder.Append(",");
                    }
                }
            }
            if (activeSpecialsBuilder.Length > 0 && activeSpecialsBuilder[activeSpecialsBuilder.Length - 1] == ',')
            {
                activeSpecialsBuilder = activeSpecialsBuilder.Remove(activeSpecialsBuilder.Length - 1, 1);
            }
            // The new list is saved together with the character's current active hand ID.
            NordeRen.Instance.User.SetActiveSpecialsForCharacter(_characterInfo.UID, activeSpecialsBuilder.ToString(), _characterInfo.ActiveHandID);
        }

        /// <summary>
        /// During the tutorial, points the player to the back button next.
        /// </summary>
        private void OnSetActiveSpecialsForCharacterCallback()
        {
            if (TutorialManager.Exist && TutorialManager.Instance.TutorialIsInProgress)
            {
                TutorialManager.Instance.Return(backButton.transform);
            }
        }

        /// <summary>
        /// Re-enables the pool only when no modal panel is left open, so closing one of two stacked
        /// panels keeps the pool locked.
        /// </summary>
        private void OnModalPanelClosed(BaseModalPanel panel)
        {
            if (this.chooseFromPartLocker != null)
            {
                if (VUI.Instance.NumOpenedPanels() == 0)
                {
                    this.chooseFromPartLocker.blocksRaycasts = true;
                    this.chooseFromPartLocker.interactable = true;
                }
            }
        }

        /// <summary>
        /// Blocks input on the pool as soon as any modal panel starts showing.
        /// </summary>
        private void OnModalPanelStartShow(BaseModalPanel panel)
        {
            if (this.chooseFromPartLocker != null)
            {
                this.chooseFromPartLocker.blocksRaycasts = false;
                this.chooseFromPartLocker.interactable = false;
            }
        }

        protected override void OnElementClick (string id)
        {
            SelectDragIcon(VConfigs.Instance.GetSMBase(id));
        }

        /// <summary>
        /// Handles a tap, not a drag: it does nothing when the release ended a drag or while the
        /// tutorial's drag step runs. It clears the move's new marker, then opens the info panel
        /// for unavailable moves. Any other move, including NONE, opens the upgrade panel, flagged
        /// when the move belongs to another class.
        /// </summary>
        private void OnElementRelease(string id, bool isWasDrag)
        {
            if (isWasDrag)
            {
                return;
            }
            if (TutorialManager.Exist && TutorialManager.Instance.TutorialIsInProgress && TutorialManager.Instance.DragNDropInProgress())
            {
                return;
            }
            SMForUIArrayType smArrayType = GetArrayTypeForSMUI(id);
            NordeRen.Instance.User.RemoveNewSpecial(id);
            if (smArrayType == SMForUIArrayType.UNAVAILABLE)
            {
                var sm = VConfigs.Instance.GetSMBase(id);
                VUI.Instance.ShowBattleSpecialMoveInfoPanel(sm, sm.lvl.lvl, false, true, false, true, null, null);
            }
            else
            {
                VUI.Instance.ShowSMUpgradePanel(id, smArrayType == SMForUIArrayType.OTHER);
            }
        }

        /// <summary>
        /// Hides the editor behind the loader while the hand switch is pending; OnActiveHandChanged
        /// reverses this.
        /// </summary>
        private void OnChangeActiveHandClicked(int handIndexID)
        {
            this.innerContent.gameObject.SetActive(false);
            this.loaderContainer.gameObject.SetActive(true);
            this.loader.EnableLoader();
        }

        /// <summary>
        /// Refreshes the icon of the upgraded move. A null or empty UID is ignored.
        /// </summary>
        private void OnSMUpgradeFinished(string smUpgradeUID)
        {
            if (string.IsNullOrEmpty(smUpgradeUID))
            {
                return;
            }
            FindDragIcon(smUpgradeUID, this._allDragIconsList).UpdateSM();
        }

        private void OnSmUpgradedEvent(string smUID)
        {
            FindDragIcon(smUID, this._allDragIconsList).UpdateSM();
        }

        /// <summary>
        /// Starts the rebuild without the tutorial step and shows the content at once, while the
        /// icons are recreated over the following frames.
        /// </summary>
        private void OnActiveHandChanged(int newActiveHandID)
        {
            StartCoroutine(this.SetupAllElementsCoroutine(false));
            this.innerContent.gameObject.SetActive(true);
            this.loaderContainer.gameObject.SetActive(false);
        }

    }
}
