/*
 * A UI icon for one item (a special move, a gear piece, a consumable or a war-tower character)
 * that can be clicked or dragged between DropSlots. Each public Init method calls the private Init
 * first, which stores the id, type string, slot indexes, owning slot and callbacks, and then shows
 * and fills the matching container. OnBeginDrag moves the icon onto the overlay canvas and records
 * where it came from, and OnDrag moves it with the pointer. OnEndDrag and FinishDrag clear the
 * shared static itemBeingDragged and, if no slot took the icon, drop it back into CurrentDropSlot.
 * When dragging is disabled, pointer data is stored and drag events are passed on to a ScrollRect
 * instead.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TypeDefs.Character;
using TypeDefs.Craft;
using UnityEngine.Events;
using System;

namespace NordeRen
{
    /// <summary>
    /// Sorting a list of icons uses CompareTo, which orders them by DataToSortBy.
    /// </summary>
    public class DragIcon : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerUpHandler, IComparable<DragIcon>
    {
        /// <summary>
        /// Square side length for the gear border. InitGear applies it together with the 45-degree
        /// turn, so the square border shows as a diamond.
        /// </summary>
        private const float GEAR_BORDER_SIZE = 103f;
        private const float GEAR_ROTATION_Z = 45f;

        public RectTransform border;
        public Image borderImage;
        public Image borderGlowImage;

        public GameObject consumableContainer;
        public Image consumableIconImage;

        public GameObject smContainer;
        public Image smNormalBcgrImage;
        public Image smIconImage;

        public GameObject smManaContainer;
        public Text manaCostLabel;

        public Image smLevelContainer;
        public Text smLevelLabel;

        public Sprite smFillSliderSprite;
        public Sprite smFillSliderUpdateSprite;

        public Color smSliderBorderColor;
        public Color smSliderBorderUpdateColor;
        public GameObject availablePart;
        public GameObject notAvailablePart;
        public Text smUnavailableLabel;

        public GameObject smDownContainer;
        public Slider smCountSlider;
        public Image smSliderBorder;
        public Text smCountLabel;
        public Image smFillSliderImage;
        public Image smCountImage;
        public Image smUpdateImage;

        public GameObject gearContainer;
        public Image gearIconImage;

        public GameObject gearEffectContainer;
        public Image gearEffectImage;

        public GameObject durabilityContainer;
        public Text durabilityCurrentLabel;
        public Text durabilityMaxLabel;

        public GameObject gearCharacterContainer;
        public Image gearCharacterImage;
        public Image gearCharacterBorderImage;

        /// <summary>
        /// Indexed by the integer value of gear.rarity, so it needs an entry for every rarity value
        /// or InitGear throws.
        /// </summary>
        public Color[] gearRarityColors;

        /// <summary>
        /// For gear, ChangeColor sets both of these colours to the rarity colour, so selecting a
        /// gear icon does not change its border colour.
        /// </summary>
        public Color selectedColor;
        public Color notSelectedColor;
        /// <summary>
        /// Applied to the current-durability label when durability is at or below half of the
        /// maximum, using integer division.
        /// </summary>
        public Color gearNearBrokeColor;

        public ButtonAnimationManual buttonAnimationManual;
        public ButtonClickSound buttonClickSound;
        public Material grayscaleMaterial;

        // draggable fields
        public static DragIcon itemBeingDragged;
        /// <summary>
        /// While true, OnBeginDrag and OnDrag do not move any icon. OnEndDrag resets it to false
        /// when it returns early.
        /// </summary>
        public static bool isBlockAnyDrag = false;

        /// <summary>
        /// Both values are captured in OnBeginDrag. FinishDrag compares the current parent to
        /// startParent to find out whether a slot claimed the icon.
        /// </summary>
        private Vector3 _startPosition;
        public Transform startParent;
        /// <summary>
        /// Looked up in Start by the "OverlayCanvas" tag. Dragging depends on Start having run,
        /// because the icon is reparented here during a drag.
        /// </summary>
        private Transform _canvas;
        /// <summary>
        /// blocksRaycasts is turned off while dragging so that pointer raycasts reach the slot
        /// under the icon. It is turned back on when the drag ends.
        /// </summary>
        private CanvasGroup _canvasGroup;

        private UnityAction<string> _pressCallback;
        private UnityAction<string, bool> _releaseCallback;
        public event UnityAction<DragIcon, DropSlot> droppedEvent;

        private bool _isCanDrag;
        private bool _isLocked;
        /// <summary>
        /// Set true in OnBeginDrag and false in OnEndDrag. ImitatePointerDownUp passes it to the
        /// release callback, and ImitatePointerDown uses it to restart a drag.
        /// </summary>
        private bool _isWasDrag;

        /// <summary>
        /// Receives forwarded drag events. ImitateDragBegin sets it, and
        /// SetEnableClickableDraggable and OnEndDrag clear it.
        /// </summary>
        private ScrollRect _scrollRect;

        private PointerEventData _pointerEventData;
        /// <summary>
        /// Set to the opposite of the enable flag in SetEnableClickableDraggable, so drag data is
        /// kept only while the icon cannot be dragged itself.
        /// </summary>
        private bool _isStoreDragEventData = false;

		/// <summary>
		/// Set only in InitSM, and only for a special move that is playable.
		/// </summary>
		private bool _isSetAsFirstSiblingWhenDropped;

        /// <summary>
        /// Created by CheckIfIsNewSpecial and destroyed on the next pointer-up.
        /// </summary>
        private GameObject _newMark;

        public string Id { get; private set; }

        /// <summary>
        /// Holds one of the ElementType names, or the id when Init receives a null type. All the
        /// branching on element type compares against this string.
        /// </summary>
        public string _typeElement;
        public string TypeElement
        {
            get { return _typeElement; }
			private set
			{
				_typeElement = value;
			}
        }

        public int PrevSlotIndex { get; private set; }
        public int CurrentSlotIndex { get; private set; }
        public DropSlot CurrentDropSlot { get; private set; }
        public bool IsLocked
        {
            get
            {
                return _isLocked;
            }
        }
        /// <summary>
        /// Set to true by InitSM for grayed-out moves and by SetGearUsedInTower.
        /// </summary>
        public bool IsBlock { get; private set; }

		/// <summary>
		/// InitGear sets this to the gear's sprite name. CompareTo throws if this value is null on
		/// the icon being compared.
		/// </summary>
		public string DataToSortBy { get; set; }
        public Gear Gear { get; private set; }

        void Start()
        {
            _canvas = GameObject.FindGameObjectWithTag("OverlayCanvas").transform;
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// The move is locked when it belongs to another class or is unavailable. Only a move that
        /// is neither gets full colour and moves to the front when dropped. Available moves are
        /// filled from the SMBase config, and unavailable ones show a reason label instead.
        /// </summary>
        public void InitSM(string id, int slotIndex, DropSlot currentDropSlot, 
            UnityAction<string> clickCallback = null, UnityAction<string, bool> releaseCallback = null, 
            bool isCanDrag = true, bool isOtherClass = false, bool isUnavailable = false, string charUID = null)
        {
            Init(id, EditSpecConsumSubpanel.ElementType.SMOVE.ToString(), slotIndex, currentDropSlot, 
                clickCallback, releaseCallback, isCanDrag, isOtherClass || isUnavailable);

            smContainer.SetActive(true);
            // The border of a special move stays hidden, because DropItem and OnBeginDrag both
            // skip SetBordersEnable for SMOVE.
            SetBordersEnable(false);

            Sprite icon = AMonoSingleton<VAssets>.Instance.GetIconForSpecialMove(id);
            if(icon != null)
            {
                smIconImage.sprite = icon;
            }

            if(!isOtherClass && !isUnavailable)
            {
                _isSetAsFirstSiblingWhenDropped = true;
            }
            else
            {
                smIconImage.material = grayscaleMaterial;
                IsBlock = true;
            }

            // If no SMBase config is found for the id, the level, mana and card widgets are left
            // as they are.
            if(!isUnavailable)
            {
                SMBase smBase = AMonoSingleton<VConfigs>.Instance.GetSMBase(id);
                if(smBase != null)
                {
                    if(smNormalBcgrImage != null)
                    {
                        smNormalBcgrImage.sprite = AMonoSingleton<VAssets>.Instance.GetSMBcgrForSMType(smBase.type);
                    }

                    SetSMCardsContainer(smBase);
                    SetSMLevel(smBase.lvl.lvl);

                    smManaContainer.SetActive(true);
                    manaCostLabel.text = smBase.manaCost.ToString();

                    Color colForLevel = AMonoSingleton<VUI>.Instance.GetColorForSmType(smBase.type, false);
                    // The type colour is drawn at half opacity behind the level label.
                    colForLevel.a = 0.5f;
                    smLevelContainer.color = colForLevel;

                    CheckIfIsNewSpecial(id);
                }
            }
            else
            {
                smUpdateImage.gameObject.SetActive(false);
                smManaContainer.SetActive(false);
				smLevelContainer.gameObject.SetActive(false);
                availablePart.SetActive(false);
                notAvailablePart.SetActive(true);
                smCountImage.gameObject.SetActive(false);

                smNormalBcgrImage.material = grayscaleMaterial;

				int smLeagueRequirement = AMonoSingleton<VConfigs>.Instance.GetSMInfo(id).league;
                // If the player's league is below the move's requirement, the label gives the
                // league that unlocks it. Otherwise it reports that the move was not found.
                if(AMonoSingleton<NordeRen>.Instance.User.Profile.LeagueUID < smLeagueRequirement)
                {
                    smUnavailableLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_SMUNLOCKAT") + "\n" + AMonoSingleton<VLocale>.Instance.Text("SID_LEAGUE_" + smLeagueRequirement + "_NAME");
                    smUnavailableLabel.color = new Color(0.75f, 0.75f, 1f);
                    smUnavailableLabel.fontSize = 18;
                }
                else
                {
                    smUnavailableLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_SM_NOTFOUND");
                    smUnavailableLabel.color = new Color(1f, 0.5f, 0.5f);
                    smUnavailableLabel.fontSize = 23;
                }
            }
        }

        /// <summary>
        /// A null gear leaves the icon unchanged. Gear is assigned before Init runs, and the type
        /// is always GENERAL, so the border-resize check depends only on border being set.
        /// </summary>
        public void InitGear(Gear gear, int slotIndex, DropSlot currentDropSlot, UnityAction<string> clickCallback, UnityAction<string, bool> elementReleaseCallback)
        {
            if (gear != null)
            {
                Gear = gear;
                gearContainer.SetActive(true);
                Init(gear.guid.ToString(), EditSpecConsumSubpanel.ElementType.GENERAL.ToString(), slotIndex, currentDropSlot, clickCallback, elementReleaseCallback);

                if (border != null && TypeElement == EditSpecConsumSubpanel.ElementType.GENERAL.ToString())
                {
                    border.sizeDelta = new Vector2(GEAR_BORDER_SIZE, GEAR_BORDER_SIZE);
                    border.rotation = Quaternion.Euler(0f, 0f, GEAR_ROTATION_Z);
                }

                Sprite icon = AMonoSingleton<VAssets>.Instance.GetIconForGear(gear.sprite);
                if (icon != null)
                {
                    gearIconImage.sprite = icon;
                }

                durabilityContainer.SetActive(true);
                // The effect icon comes from the config for the first effect. If that gives
                // nothing, it falls back to the gear's effectIcon asset.
                if(gear.effects != null && gear.effects.Count > 0)
                {
                    gearEffectContainer.SetActive(true);
                    Sprite effectIcon = AMonoSingleton<VConfigs>.Instance.GetIconForGearEffect(gear.effects[0]);
                    if (effectIcon == null)
                    {
                        effectIcon = AMonoSingleton<VAssets>.Instance.GetIconForEffect(gear.effectIcon);
                    }
                    if (effectIcon != null)
                    {
                        gearEffectImage.sprite = effectIcon;
                    }
                }
                else
                {
                    gearEffectContainer.SetActive(false);
                }

                int currDurability = gear.durability.count;
                int maxDurability = gear.durability.maxCount;
                // For example, a maximum of 9 gives a limit of 4, so a durability of 4 uses the
                // near-broke colour and 5 does not. The colour is only set here, never reset.
                if (currDurability <= maxDurability / 2)
                {
                    durabilityCurrentLabel.color = gearNearBrokeColor;
                }
                durabilityCurrentLabel.text = currDurability.ToString();
                durabilityMaxLabel.text = "/" + maxDurability;

                border.gameObject.SetActive(true);

                // For GENERAL this only sets the border colour, and the rarity colour applied
                // below then overrides it.
                SetSelectedForInit(false);

                DataToSortBy = gear.sprite;

                ChangeColor(gearRarityColors[(int)gear.rarity]);

                SetGearCharacter(gear.equipedOnChar);
            }
        }

        /// <summary>
        /// Grays out every gear visual and marks the icon as blocked. The durability labels become
        /// white, replacing any near-broke colour.
        /// </summary>
        public void SetGearUsedInTower()
        {
            IsBlock = true;
            gearIconImage.material = grayscaleMaterial;
            borderImage.material = grayscaleMaterial;
            gearEffectContainer.GetComponent<Image>().material = grayscaleMaterial;
            gearEffectImage.material = grayscaleMaterial;
            durabilityContainer.GetComponent<Image>().material = grayscaleMaterial;
            durabilityCurrentLabel.color = Color.white;
            durabilityMaxLabel.color = Color.white;

            gearCharacterImage.material = grayscaleMaterial;
            gearCharacterBorderImage.material = grayscaleMaterial;
        }

        /// <summary>
        /// No click callback is passed, so ImitatePointerDown and ImitatePointerDownUp trigger only
        /// the release callback. Icons that are in the player's own slots are drawn at 1.3 times
        /// their size.
        /// </summary>
        public void InitConsumable(string id, string typeElement, int slotIndex, DropSlot currentDropSlot, bool isInMySlots, UnityAction<string, bool> releaseCallback)
        {
            Init(id, typeElement, slotIndex, currentDropSlot, null, releaseCallback);

            consumableContainer.SetActive(true);

            consumableIconImage.sprite = AMonoSingleton<VAssets>.Instance.GetIconForConsumable(id);

            if (isInMySlots)
            {
                ScaleConsumIcon(true);
            }
        }

        /// <summary>
        /// Slot index -1 marks a character with no numbered slot. The previous slot is the
        /// CharacterDropSlot component on the given slot's GameObject.
        /// </summary>
        public void InitWarTowerCharacter(string id, DropSlot currentDropSlot)
        {
            Init(id, EditSpecConsumSubpanel.ElementType.WAR_CHARACTER.ToString(), -1, currentDropSlot);
            _previousWarCharDropSlot = currentDropSlot.gameObject.GetComponent<CharacterDropSlot>();
        }

        /// <summary>
        /// Hides the character badge when the UID is empty or does not match one of the user's
        /// characters. Otherwise it shows that character's icon for its active skin. Nothing
        /// happens if gearCharacterImage is not assigned.
        /// </summary>
        public void SetGearCharacter(string characterUID)
        {
            if (gearCharacterImage != null)
            {
                if (string.IsNullOrEmpty(characterUID))
                {
                    gearCharacterContainer.SetActive(false);
                }
                else
                {
                    Character char_ = AMonoSingleton<NordeRen>.Instance.User.GetMyCharacter(characterUID);
                    if (char_ != null)
                    {
                        gearCharacterContainer.SetActive(true);
                        gearCharacterImage.sprite = AMonoSingleton<VAssets>.Instance.GetIconForCharacter(char_.UID, char_.ActiveSkinID);
                    }
                    else
                    {
                        gearCharacterContainer.SetActive(false);
                    }
                }
            }
        }

        private CharacterDropSlot _previousWarCharDropSlot;
        public CharacterDropSlot GetPreviousDropSlot()
        {
            return _previousWarCharDropSlot;
        }

        /// <summary>
        /// Reads the cost from the current config on every call, and returns 0 when no SMBase
        /// exists for the id.
        /// </summary>
        public int GetSMManaCost()
        {
            SMBase smBase = AMonoSingleton<VConfigs>.Instance.GetSMBase(Id);
            if (smBase != null)
            {
                return smBase.manaCost;
            }
            return 0;
        }

        public void ScaleConsumIcon(bool isTaken)
        {
            float consScaleVal = isTaken ? 1.3f : 1f;
            consumableIconImage.transform.localScale = new Vector3(consScaleVal, consScaleVal, 1f);
        }

        /// <summary>
        /// A null slot destroys the icon. Otherwise the slot's before-hook runs before the icon is
        /// reparented into the container the slot picks. The old index moves to PrevSlotIndex, and
        /// the after-hook and droppedEvent run once the icon is in place.
        /// </summary>
        public void DropItem(DropSlot dropSlot)
        {
            if (dropSlot == null)
            {
                Destroy(gameObject);
                return;
            }

            if (TypeElement != EditSpecConsumSubpanel.ElementType.SMOVE.ToString())
            {
                SetBordersEnable(true);
            }

            CurrentDropSlot = dropSlot;
            CurrentDropSlot.OnReceiveDropBefore();
            transform.SetParent(dropSlot.GetDropContainer(this));
            PrevSlotIndex = CurrentSlotIndex;
            CurrentSlotIndex = dropSlot.slotIndex;

            if(_isSetAsFirstSiblingWhenDropped)
            {
                transform.SetAsFirstSibling();
            }

            CurrentDropSlot.OnReceiveDropAfter();

            if(droppedEvent != null)
            {
                droppedEvent(this, CurrentDropSlot);
            }
        }

        public void Scale(bool isSelected, bool isUseTween)
        {
            buttonAnimationManual.ForceScale(isSelected, isUseTween);
        }

        /// <summary>
        /// Consumable icons only change their border colour. Other types also set the selection
        /// state, or deselect either by tweening the scale down or by clearing the flag without
        /// scaling.
        /// </summary>
        public void SetSelected(bool isSelected, bool isScaleNotSelected = true)
        {
            SetBorderColorSelected(isSelected);
            if (TypeElement == EditSpecConsumSubpanel.ElementType.SMOVE.ToString()
                || TypeElement == EditSpecConsumSubpanel.ElementType.GENERAL.ToString()
                || TypeElement == EditSpecConsumSubpanel.ElementType.WAR_CHARACTER.ToString())
            {
                if (isSelected)
                {
                    buttonAnimationManual.IsSelected = true;
                }
                else
                {
                    if (isScaleNotSelected)
                    {
                        Scale(false, true);
                    }
                    else
                    {
                        buttonAnimationManual.IsSelected = false;
                    }
                }
            }
        }

        public void SetBorderColorSelected(bool isSelected)
        {
            if (borderImage != null)
            {
                if (isSelected)
                {
                    borderImage.color = selectedColor;
                }
                else
                {
                    borderImage.color = notSelectedColor;
                }
            }
        }

        /// <summary>
        /// Refreshes the level label, mana cost and card counter from the current config, for
        /// example after an upgrade.
        /// </summary>
        public void UpdateSM()
        {
            SMBase smBase = AMonoSingleton<VConfigs>.Instance.GetSMBase(Id);
            smLevelLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_LEVEL") + " " + smBase.lvl.lvl;

            manaCostLabel.text = smBase.manaCost.ToString();
            SetSMCardsContainer(smBase);
        }

        /// <summary>
        /// If the icon's parent is still its start parent or the canvas, no slot took it. In that
        /// case it is dropped back into CurrentDropSlot and returned to its start position.
        /// Otherwise it stays wherever a slot placed it.
        /// </summary>
        public void FinishDrag()
        {
            itemBeingDragged = null;
            _canvasGroup.blocksRaycasts = true;

            if (transform.parent == startParent || transform.parent == _canvas)
            {
                DropItem(CurrentDropSlot);
                transform.position = _startPosition;
            }
        }

        /// <summary>
        /// Dragging can only be turned on for icons that are not locked. Any forwarding ScrollRect
        /// is always cleared here, and disabled icons start storing pointer data for scroll
        /// forwarding.
        /// </summary>
        public void SetEnableClickableDraggable(bool isEnable)
        {
            if (isEnable && !_isLocked)
            {
                _isCanDrag = true;
            }
            else
            {
                _isCanDrag = false;
            }
            _scrollRect = null;
            _isStoreDragEventData = !isEnable;
        }

        /// <summary>
        /// Plays a whole click in one call: press animation, press callback, then the pointer-up
        /// handling with the current drag flag.
        /// </summary>
        public void ImitatePointerDownUp()
        {
            buttonAnimationManual.ManualPointerDown();
            if (_pressCallback != null)
            {
                _pressCallback(Id);
            }

            ImitatePointerUp(_isWasDrag);
        }

        /// <summary>
        /// Enables dragging. If a drag is still marked as in progress, it restarts one through
        /// OnBeginDrag with null event data, then fires the press callback.
        /// </summary>
        public void ImitatePointerDown()
        {
            buttonAnimationManual.ManualPointerDown();
            SetEnableClickableDraggable(true);
            if (_isWasDrag)
            {
                OnBeginDrag(null);
            }

            if (_pressCallback != null)
            {
                _pressCallback(Id);
            }
        }

        /// <summary>
        /// The slot is notified before the click sound and release animation (the animation is
        /// skipped for locked icons). Dragging is re-enabled only when the slot is the player's
        /// own, and the new-mark is removed before the release callback runs.
        /// </summary>
        public void ImitatePointerUp(bool isWasDrag)
        {
            if (CurrentDropSlot != null)
            {
                CurrentDropSlot.OnDragIconPointerUp();
            }
            if (buttonClickSound != null)
            {
                buttonClickSound.Click();
            }
            if (!IsLocked)
            {
                buttonAnimationManual.ManualPointerUp();
            }

            if (CurrentDropSlot != null)
            {
                SetEnableClickableDraggable(CurrentDropSlot.IsMySlot);
            }

            if (_newMark != null)
            {
                Destroy(_newMark.gameObject);
            }

            if (_releaseCallback != null)
            {
                _releaseCallback(Id, isWasDrag);
            }
        }

        /// <summary>
        /// Does nothing while a tutorial is running. If pointer data was already stored, the scroll
        /// view starts dragging from it at once.
        /// </summary>
        public void ImitateDragBegin(ScrollRect scrollRect)
        {
            if (AMonoSingleton<TutorialManager>.Exist && AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress)
            {
                return;
            }

            _scrollRect = scrollRect;

            if (_pointerEventData != null)
            {
                _scrollRect.OnBeginDrag(_pointerEventData);
            }
        }

        public void SetSelectScale(float newValue)
        {
            buttonAnimationManual.selectScale = newValue;
        }

        public void BlockRaycast()
        {
            _canvasGroup.blocksRaycasts = false;
        }

        /// <summary>
        /// Both slot indexes start at the given index. The button animation is reset when it is
        /// assigned.
        /// </summary>
        private void Init(
            string id,
            string typeElement,
            int slotIndex,
            DropSlot currentDropSlot,
            UnityAction<string> clickCallback = null,
            UnityAction<string, bool> releaseCallback = null,
            bool isCanDrag = true,
            bool isLocked = false)
        {
            Id = id;
            // A null type falls back to the id, so the type checks elsewhere then match no
            // ElementType.
            TypeElement = typeElement != null ? typeElement : Id;
            CurrentSlotIndex = slotIndex;
            PrevSlotIndex = slotIndex;
            CurrentDropSlot = currentDropSlot;
            _pressCallback = clickCallback;
            _releaseCallback = releaseCallback;
            _isCanDrag = isCanDrag;
            _isLocked = isLocked;

            if (buttonAnimationManual != null)
            {
                buttonAnimationManual.Init();
            }
        }

        /// <summary>
        /// A negative level is shown as "?". For example, -1 gives "Level ?" and 3 gives "Level 3",
        /// with the prefix taken from the locale.
        /// </summary>
        private void SetSMLevel(int level)
        {
            string levelToShow = level < 0 ? "?" : level.ToString();
            smLevelContainer.gameObject.SetActive(true);
            smLevelLabel.text = AMonoSingleton<VLocale>.Instance.Text("SID_LEVEL") + " " + levelToShow;
        }

        /// <summary>
        /// The counter shows owned cards out of smBase.lvl.nextLevel. For example, 7 of 10 shows
        /// the normal fill, while 10 or more of 10 shows the upgrade marker, the upgrade fill
        /// sprite and the upgrade border colour.
        /// </summary>
        private void SetSMCardsContainer(SMBase smBase)
        {
            int currentCardsCount = AMonoSingleton<NordeRen>.Instance.User.GetSMCurrentCardsCount(smBase.uid);
            int maxCards = smBase.lvl.nextLevel;

            smCountImage.sprite = AMonoSingleton<VAssets>.Instance.GetCardIconForSMType(smBase.type);
            smCountLabel.text = currentCardsCount + "/" + maxCards;
            smCountSlider.maxValue = maxCards;
            smCountSlider.value = currentCardsCount;

            if (currentCardsCount >= maxCards)
            {
                smUpdateImage.gameObject.SetActive(true);
                smFillSliderImage.sprite = smFillSliderUpdateSprite;

                if (smSliderBorder != null)
                {
                    smSliderBorder.color = smSliderBorderUpdateColor;
                }
            }
            else
            {
                smUpdateImage.gameObject.SetActive(false);
                smFillSliderImage.sprite = smFillSliderSprite;

                if (smSliderBorder != null)
                {
                    smSliderBorder.color = smSliderBorderColor;
                }
            }
        }

        /// <summary>
        /// Sets the selected and unselected colours to the same value, so later
        /// SetBorderColorSelected calls keep this colour.
        /// </summary>
        private void ChangeColor(Color color)
        {
            selectedColor = color;
            notSelectedColor = color;

            if (borderImage != null)
            {
                borderImage.color = color;
            }
        }

        /// <summary>
        /// Like SetSelected but without tweening. Only special moves are scaled.
        /// </summary>
        private void SetSelectedForInit(bool isSelected)
        {
            SetBorderColorSelected(isSelected);

            if (TypeElement == EditSpecConsumSubpanel.ElementType.SMOVE.ToString())
            {
                if (isSelected)
                {
                    Scale(true, false);
                }
                else
                {
                    Scale(false, false);
                }
            }
        }

        public int CompareTo(DragIcon other)
        {
            return DataToSortBy.CompareTo(other.DataToSortBy);
        }

        /// <summary>
        /// For SMOVE the whole border object is toggled, for GENERAL only the border's Image, and
        /// for CONSUM the Image on the consumable container. Other types, such as WAR_CHARACTER,
        /// are left untouched.
        /// </summary>
        private void SetBordersEnable(bool isEnable)
        {
            if (TypeElement == EditSpecConsumSubpanel.ElementType.SMOVE.ToString())
            {
                border.gameObject.SetActive(isEnable);
            }
            else if (TypeElement == EditSpecConsumSubpanel.ElementType.GENERAL.ToString())
            {
                if (border == null)
                {
                    return;
                }

                Image borderImage = border.GetComponent<Image>();
                borderImage.enabled = isEnable;
            }
            else if (TypeElement == EditSpecConsumSubpanel.ElementType.CONSUM.ToString())
            {
                Image borderImage = consumableContainer.GetComponent<Image>();
                borderImage.enabled = isEnable;
            }
        }

        /// <summary>
        /// Adds the "NewMark" prefab under the move's container when the user has not seen this
        /// move yet.
        /// </summary>
        private void CheckIfIsNewSpecial(string id)
        {
            if (AMonoSingleton<NordeRen>.Instance.User.IsSpecialMoveNew(id))
            {
                GameObject newMarkPrefab = AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("NewMark");
                if (newMarkPrefab != null)
                {
                    _newMark = Instantiate(newMarkPrefab, smContainer.transform, false);
                }
            }
        }

        /// <summary>
        /// During a tutorial, the first id in upgradeAndDrag cannot be dragged. Its _isCanDrag
        /// stays false until SetEnableClickableDraggable turns it back on.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if(AMonoSingleton<TutorialManager>.Exist
                && AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress
                && Id.Equals(AMonoSingleton<TutorialManager>.Instance.TutorInfo.upgradeAndDrag[0]))
            {
                _isCanDrag = false;
                return;
            }

            _isWasDrag = true;
            // Icons that cannot be dragged keep the pointer data so a scroll view can take over
            // the gesture.
            if (_isStoreDragEventData)
            {
                _pointerEventData = eventData;
                if (_scrollRect != null)
                {
                    _scrollRect.OnBeginDrag(_pointerEventData);
                }
            }

            if (!_isCanDrag || isBlockAnyDrag)
            {
                return;
            }

            // Gear and consumable borders are hidden while dragging, and DropItem shows them
            // again.
            if (TypeElement != EditSpecConsumSubpanel.ElementType.SMOVE.ToString())
            {
                SetBordersEnable(false);
            }

            if (buttonAnimationManual != null)
            {
                buttonAnimationManual.ForceScale(1f, true);
            }

            itemBeingDragged = this;
            _startPosition = transform.position;
            startParent = transform.parent;
            // Passing true keeps the icon in the same place on screen while it moves under the
            // overlay canvas.
            transform.SetParent(_canvas, true);
            _canvasGroup.blocksRaycasts = false;
            if (CurrentDropSlot != null)
            {
                CurrentDropSlot.OnPickUpElement(itemBeingDragged);
            }
        }

        /// <summary>
        /// Drag events reach the scroll view even when the icon itself may not move.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (_isStoreDragEventData)
            {
                _pointerEventData = eventData;
            }

            if (_scrollRect != null)
            {
                _scrollRect.OnDrag(eventData);
            }

            if (!_isCanDrag || isBlockAnyDrag)
            {
                return;
            }

            // Places the icon at the pointer's screen coordinates.
            transform.position = Input.mousePosition;
        }

        /// <summary>
        /// The drag state, scroll forwarding and raycast blocking are reset on every end of a drag.
        /// A blocked or disallowed drag also clears isBlockAnyDrag and then stops.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (_scrollRect != null)
            {
                _scrollRect.OnEndDrag(eventData);
            }
            _isWasDrag = false;
            _pointerEventData = null;
            _scrollRect = null;
            itemBeingDragged = null;
            _canvasGroup.blocksRaycasts = true;
            if (!_isCanDrag || isBlockAnyDrag)
            {
                isBlockAnyDrag = false;
                return;
            }

            // Unity's event system sends the drop event before the end-drag event, so a slot's
            // DropItem has already changed CurrentDropSlot and the parent by the time FinishDrag
            // checks them.
            SetEnableClickableDraggable(CurrentDropSlot.IsMySlot);
            FinishDrag();
        }

        /// <summary>
        /// Pointer-up only counts as a click for icons in the player's own slots. It replays the
        /// full press and release sequence.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (!CurrentDropSlot.IsMySlot)
            {
                return;
            }
            ImitatePointerDownUp();
        }
    }
}
