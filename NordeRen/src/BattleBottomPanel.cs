/*
 * Drives the bottom combat panel: two consumable slots, a row of special-move buttons, the mana
 * readout, the end-turn button and the sticker menu button. Init must run first, because it builds
 * the special-move element list that later calls search and fill. Elements are matched to moves by
 * UID, and an element whose UID is null is an empty slot that AddSMToPanel can fill. UpdatePanel
 * refreshes blindness, move availability and consumable state each time it is called. Show and
 * Hide slide the panel vertically with DOTween, and SetManaLabel animates mana changes.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


namespace NordeRen
{
    public class BattleBottomPanel : MonoBehaviour
    {
        /// <summary>
        /// Both consumable buttons must carry a BattleConsumElement component, because
        /// SetConsumUsed and SetConsumablesAvailability fetch it without a null check.
        /// </summary>
        public Button consumableButton1;
        public Button consumableButton2;
        public Transform battleSkillContainer;
        public Text manaText;
        public SliderChange manaSlider;
        public Text manaPopUpText;
        public RectTransform rectTransform;
        public Transform battleSkillButtonPrefab;
        public EndTurnButton endTurnButton;
        public Button stickerMenuButton;
        public StickersMenuBubble stickersMenuBubble;
        public Material defaultMaterial;
        public Material grayscaleMaterial;
        public Color passiveElementColor;

        private const float SHOW_DURATION_SEC = 0.5f;
        private const float HIDE_DURATION_SEC = 0.5f;
        private const float TWEEN_DURATION = 0.3f;

        /// <summary>
        /// Mana value last shown. SetManaLabel redraws only when the new value differs, and the
        /// pop-up shows the difference from this value.
        /// </summary>
        private int _lastKnownMana = 0;
        /// <summary>
        /// Read from combat settings in Init, and read again in SetManaLabel if it is still 0 when
        /// that method runs first.
        /// </summary>
        private int _maxMana;
        private TextChangeValue _manaChange;
        /// <summary>
        /// Blind state last pushed to the elements; it is also applied to moves added later through
        /// AddSMToPanel.
        /// </summary>
        private bool _isBlindNow = false;
        /// <summary>
        /// One element per special-move slot, built by InitSpecialMoveElements.
        /// </summary>
        private List<BattleSpecialMoveElement> _specialMoveElementList;

        public void Init(
            bool isShowConsumables,
            UnityEngine.Events.UnityAction<string> consumableCallback,
            TypeDefs.Combat.CombatCharacter combatCharacter,
            UnityEngine.Events.UnityAction<TypeDefs.Character.SMBase> specialMoveCallback,
            UnityEngine.Events.UnityAction endTurnCallback,
            bool isTurnOnEndButton,
            UnityEngine.Events.UnityAction stickerMenuCallback)
        {
            // When consumables are hidden, both buttons are deactivated. Otherwise each slot gets
            // the item at its index, or null if there is none: with one consumable, slot 0 is
            // filled and slot 1 is empty. A null callback or list leaves both buttons
            // uninitialised.
            if (isShowConsumables)
            {
                var consumables = combatCharacter.Consumables;

                if ((consumableCallback != null) && (consumables != null))
                {
                    if (consumables.Count > 0)
                    {
                        InitConsumableButton(0, this.consumableButton1, consumableCallback, consumables[0]);
                    }
                    else
                    {
                        InitConsumableButton(0, this.consumableButton1, consumableCallback, null);
                    }

                    if (consumables.Count > 1)
                    {
                        InitConsumableButton(1, this.consumableButton2, consumableCallback, consumables[1]);
                    }
                    else
                    {
                        InitConsumableButton(1, this.consumableButton2, consumableCallback, null);
                    }
                }
            }
            else
            {
                consumableButton1.gameObject.SetActive(false);
                consumableButton2.gameObject.SetActive(false);
            }

            // Elements must exist before availability is set, because SetSpecialMovesAvailability
            // looks each move up among them by UID.
            this._specialMoveElementList = InitSpecialMoveElements(combatCharacter.Hand, specialMoveCallback);
            SetSpecialMovesAvailability(combatCharacter, combatCharacter.Hand);

            
            endTurnButton.Init(isTurnOnEndButton, endTurnCallback, combatCharacter.phase, combatCharacter.waitTurns);

            // In story combat the sticker button is hidden and no callback is attached to it.
            if(AMonoSingleton<NordeRen>.Instance.MM.storyCombat)
            {
                this.stickerMenuButton.gameObject.SetActive(false);
            }
            else if (stickerMenuCallback != null)
            {
                stickerMenuButton.onClick.AddListener(stickerMenuCallback);
            }

            this._maxMana = AMonoSingleton<VConfigs>.Instance.GetCombatSettings().maxMana;


            // The mana text tween component is added at runtime and starts from _lastKnownMana,
            // which is 0 unless SetManaLabel ran earlier.
            this._manaChange = this.gameObject.AddComponent<TextChangeValue>();
            this._manaChange.Init(manaText, _lastKnownMana, 0.5f);
        }

        public void SetManaLabel(int mana)
        {
            if (manaText == null)
            {
                return;
            }

            if (this._maxMana == 0)
            {
                this._maxMana = AMonoSingleton<VConfigs>.Instance.GetCombatSettings().maxMana;
            }

            // Example: going from 3 to 5 mana with maxMana 10 sets the text to 5, moves the slider
            // to 0.5 and pops up "2". Dropping from 5 to 3 shows "-2".
            if (mana != _lastKnownMana)
            {
                // Before Init adds the tween component, the text is set directly.
                if(this._manaChange == null)
                {
                    this.manaText.text = mana.ToString();
                }
                else
                {
                    this._manaChange.UpdateValue(mana);
                }


                if (this.manaText.GetComponent<Animator>() != null)
                {
                    this.manaText.GetComponent<Animator>().SetTrigger("Scale");
                }

                int difference = mana - _lastKnownMana;

                var value = (float)mana / (float)this._maxMana;

                this.manaSlider.UpdateValue(value, 1);

                this.manaPopUpText.text = difference.ToString();

                // The pop-up grows to 1.5 over one second and then snaps to scale 0, staying
                // hidden until the next change.
                this.manaPopUpText.transform.DOScale(new Vector3(1.5f, 1.5f, 1.5f), 1)
                    .OnComplete(delegate { this.manaPopUpText.transform.localScale = new Vector3(0, 0, 0); }
                );

                _lastKnownMana = mana;
            }
        }

        /// <summary>
        /// Slides the panel to Y 0 after the optional delay; nothing happens when IsShown already
        /// reports it on screen.
        /// </summary>
        public void Show(float delayBeforeSec = 0.0f)
        {
            if (IsShown())
            {
                return;
            }

            this.rectTransform.DOMoveY(0, SHOW_DURATION_SEC).SetDelay(delayBeforeSec);
        }

        public void Hide(float delayBeforeSec = 0.0f)
        {
            if (!IsShown())
            {
                return;
            }

            // Moves the panel down by its own height so that it sits fully below its shown
            // position.
            this.rectTransform.DOMoveY(-rectTransform.sizeDelta.y, HIDE_DURATION_SEC).SetDelay(delayBeforeSec);
        }

        /// <summary>
        /// A null character leaves the panel unchanged. When isTurnOn is false, every special move
        /// is forced unavailable and the consumables are greyed out and made non-interactable.
        /// </summary>
        public void UpdatePanel(TypeDefs.Combat.CombatCharacter combatCharacter, bool isTurnOn)
        {
            if (combatCharacter == null)
            {
                return;
            }

            SetBlindIfNeeded(combatCharacter);
            SetSpecialMovesAvailability(combatCharacter, combatCharacter.Hand, isTurnOn == false);
            SetConsumablesAvailability(isTurnOn);
        }

        public void SetBlindIfNeeded(TypeDefs.Combat.CombatCharacter combatCharacter)
        {
            // Icons are touched only when the blind flag changes, so repeated UpdatePanel calls
            // with the same state do no work.
            if ((combatCharacter != null) && (combatCharacter.blind != _isBlindNow))
            {
                _isBlindNow = combatCharacter.blind;
                for (var i = 0; i < this._specialMoveElementList.Count; ++i)
                {
                    this._specialMoveElementList[i].SetBlindIcon(combatCharacter.blind);
                }
            }
        }

        /// <summary>
        /// Each element whose UID matches is refreshed with no move. AddSMToPanel later treats
        /// elements with a null UID as free slots.
        /// </summary>
        public void RemoveSMFromPanel(TypeDefs.Character.SMBase smBase)
        {

            for (int i = 0; i < this._specialMoveElementList.Count; i++)
            {
                if (this._specialMoveElementList[i].UID == smBase.uid)
                {
                    this._specialMoveElementList[i].Refresh(null, false);
                }
            }
        }

        /// <summary>
        /// Fills only the first free slot and applies the current blind state. The move stays
        /// unavailable until the next availability pass. If no slot is free, the move is not shown.
        /// </summary>
        public void AddSMToPanel(TypeDefs.Character.SMBase smBase)
        {
            for (int i = 0; i < this._specialMoveElementList.Count; i++)
            {
                if (this._specialMoveElementList[i].UID == null)
                {
                    this._specialMoveElementList[i].Refresh(smBase, this._isBlindNow);
                    this._specialMoveElementList[i].SetAvailable(false);
                    break;
                }
            }
        }

        /// <summary>
        /// Forwards straight to the end-turn button.
        /// </summary>
        public void UpdateEndTurnButton(bool isTurnOn, TypeDefs.Combat.CombatCharacter.Phase phase, int turns)
        {
            this.endTurnButton.Change(isTurnOn, phase, turns);
        }

        public void StartTimerOnEndButton(float seconds)
        {
            this.endTurnButton.StartTimerOnEndButton(seconds);
        }

        //stickers
        public void OnStickerButtonClicked()
        {
            // The sticker button is made non-interactable as the bubble opens, so repeated taps
            // are ignored.
            this.stickerMenuButton.interactable = false;
            this.stickersMenuBubble.ShowBubble(true);
        }

        //consumables
        public void SetConsumUsed(string moveID)
        {
            // The first button is tried first; the second is tried only if the first did not hold
            // this ID.
            if (consumableButton1.GetComponent<BattleConsumElement>().SetEmptyConsum(moveID))
            {
                return;
            }

            consumableButton2.GetComponent<BattleConsumElement>().SetEmptyConsum(moveID);
        }

        /// <summary>
        /// Returns the first element with this UID, or null; passing null returns the first empty
        /// slot.
        /// </summary>
        public BattleSpecialMoveElement GetSMElement(string uid)
        {
            for (int i = 0; i < this._specialMoveElementList.Count; i++)
            {
                if (_specialMoveElementList[i].UID == uid)
                {
                    return _specialMoveElementList[i];
                }
            }

            return null;
        }

        private List<BattleSpecialMoveElement> InitSpecialMoveElements(
            List<TypeDefs.Character.SMBase> specialMoveList,
            UnityEngine.Events.UnityAction<TypeDefs.Character.SMBase> specialMoveCallback)
        {
            List<BattleSpecialMoveElement> list = new List<BattleSpecialMoveElement>();

            // The slot count is half the active deck size. For example, 8 gives 4 buttons with 3
            // spacers between them, and a 3-move hand leaves the fourth button initialised with
            // null. A null hand yields an empty list and no buttons.
            int battleSpecialMoveListSize = AMonoSingleton<VConfigs>.Instance.GetSettings().activeDeckSize/2;

            if (specialMoveList != null)
            {
                for (int i = 0; i < battleSpecialMoveListSize; ++i)
                {
                    if (i > 0)
                    {
                        // Each spacer is at least 22 wide and shares the leftover width, spreading
                        // the buttons across the container.
                        GameObject spacerObject = new GameObject("Spacer", typeof(LayoutElement));
                        LayoutElement layoutElement = spacerObject.GetComponent<LayoutElement>();
                        layoutElement.minWidth = 22.0f;
                        layoutElement.flexibleWidth = 1.0f;
                        spacerObject.transform.SetParent(this.battleSkillContainer, false);
                    }

                    Transform newButton = Instantiate(this.battleSkillButtonPrefab, this.battleSkillContainer, false);
                    BattleSpecialMoveElement specialMoveElement = newButton.GetComponent<BattleSpecialMoveElement>();

                    specialMoveElement.Init(i < specialMoveList.Count ? specialMoveList[i] : null, 
                        specialMoveCallback);
                    
                    list.Add(specialMoveElement);
                }
            }

            return list;
        }

        private void InitConsumableButton(int index, 
            Button consumableButton, 
            UnityEngine.Events.UnityAction<string> consumableCallback,
            TypeDefs.Consumables.Consumable consumable)
        {
            // While a tutorial is in progress, consumable slots are hidden unless it is the second
            // battle.
            if(AMonoSingleton<TutorialManager>.Exist &&
               AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress &&
               !AMonoSingleton<TutorialManager>.Instance.IsSecondBattle())
            {
                consumableButton.gameObject.SetActive(false);
                return;
            }

            var consumButton = consumableButton.GetComponent<BattleConsumElement>();

            if (consumable != null)
            {
                consumButton.Init(index, consumable.data.uid, consumableCallback);
            }
            else
            {
                consumButton.Init(index, null, null);
            }
        }

        private void SetSpecialMovesAvailability(TypeDefs.Combat.CombatCharacter combatCharacter, List<TypeDefs.Character.SMBase> specialMovesList, bool isForceTurnOff = false)
        {
            for (int i = 0; i < specialMovesList.Count; i++)
            {
                TypeDefs.Character.SMBase specialMove = specialMovesList[i];

                // A null move logs an error and ends the whole pass, leaving the availability of
                // later moves unchanged.
                if (specialMove == null)
                {
                    GameLogger.Log($"specialMove is null!", GameLogger.LogLevel.ERROR);
                    return;
                }

                BattleSpecialMoveElement specialMoveElement = FindSpecialMoveElement(specialMove.uid);

                // Moves in the hand with no matching element on the panel are skipped.
                if (specialMoveElement == null)
                {
                    continue;
                }

                // A move is available only if it can be used, the character may use specials and
                // no forced turn-off applies. Otherwise it is disabled, and it also gets the
                // stunned icon when the character is stunned.
                if (specialMove.CanUse(combatCharacter) && combatCharacter.canUseSpecials && isForceTurnOff == false)
                {
                    specialMoveElement.SetAvailable(true);
                }
                else
                {
                    specialMoveElement.SetAvailable(false);

                    if (combatCharacter.stuned == true)
                    {
                        specialMoveElement.SetStunnedIson(true);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the grayscale material when unavailable, and passes the same flag to DisableButton
        /// as its interactable value.
        /// </summary>
        private void SetConsumablesAvailability(bool available = true)
        {
            Material consumableMeterial = available ? defaultMaterial : grayscaleMaterial;

            BattleConsumElement consumButton = this.consumableButton1.GetComponent<BattleConsumElement>();

            consumButton.iconImage.material = consumableMeterial;

            consumButton.DisableButton(available);

            consumButton = this.consumableButton2.GetComponent<BattleConsumElement>();

            consumButton.iconImage.material = consumableMeterial;

            consumButton.DisableButton(available);
        }

        /// <summary>
        /// The panel counts as shown when its anchored Y is 0 or above.
        /// </summary>
        private bool IsShown()
        {
            return this.rectTransform.anchoredPosition.y >= 0;
        }

        /// <summary>
        /// Returns null before Init has built the list, or when no element has this UID.
        /// </summary>
        private BattleSpecialMoveElement FindSpecialMoveElement(string specialMoveUID)
        {
            if (this._specialMoveElementList == null)
            {
                return null;
            }

            for (int i = 0; i < this._specialMoveElementList.Count; i++)
            {
                BattleSpecialMoveElement specialMoveElement =
                    _specialMoveElementList[i];

                if (specialMoveElement.UID == specialMoveUID)
                {
                    return specialMoveElement;
                }
            }
            
            return null;
        }
    }
}
