/*
 * Shows one character's profile: avatar, name, description, level and experience, card-type icons,
 * innate skill, and either the character's gear and special-move slots or a buy or locked panel.
 * Init runs once with the static config entry (CharInfo) and the user's owned character, which is
 * null when not owned. It picks which subpanel to show and wires the buttons. OnEnable re-fetches
 * the owned character and rebuilds the slot lists, so edits made in other panels show up when this
 * panel reappears. Buying, renaming and switching the active hand each finish through callbacks
 * that refresh the affected part in place.
 */
using System.Collections.Generic;
using TypeDefs.Character;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TypeDefs.Craft;
using TypeDefs.Resources;
using TypeDefs.Shop;
using UnityEngine.Events;

namespace NordeRen
{
    public class CharacterProfilePanel : MonoBehaviour
    {
        /// <summary>
        /// Number of special-move slots always drawn. Both SetupPart2 and OnActiveHandChanged also
        /// pass it as the count of usable slots, so every slot up to this number is interactive.
        /// </summary>
        private const int MIN_NUM_SLOTS_MOVES = 8;
        /// <summary>
        /// At least this many gear slots are drawn. Slots beyond the profile's MaxGears are marked
        /// unavailable.
        /// </summary>
        private const int MIN_NUM_SLOTS_GEARS = 3;

        /// <summary>
        /// Chooses which VAssets icon lookup GetSpriteForElementType uses.
        /// </summary>
        public enum ELEMENT_TYPE
        {
            CONSUMABLE,
            GEAR,
            SPEC_MOVE
        }
    
        //Part 1
        public Transform inatesContainer;
        public Transform specialsSubpanel;
        public GameObject charUnavailableContainer;
        public CharacterUnavailable charUnavailableSubpanel;
        public ModifiersContainer modifiersContainer;
        public Transform cardContainer;
        public GameObject characterTypeCard;
        public Button backButton;
        public GameObject hintAnimation;
        public Image avatarImage;
        public Text nameLabel;
        public Button editCharNameButton;
        public Text charDescLabel;
        public Slider expSlider;
        public Text expLabel;
        public Text levelLabel;
        public GameObject pencilImage;
        public GameObject ratingContainer;

        //Part 2
        public GameObject notInTeamSubpanel;
        public GameObject notInTeamLabel;
        public Button buyGemsButton;
        public ResourceContainer buyGemsButtonRes;
   
        public Transform gearsContainer;
        public Button tapToEditButton;
        public Transform specialMovesContainer;
        public ActiveHandController activeHandController;
        public Loader handLoader;

 
        public Transform uniqueSkillFieldViewPrefab;
        public Transform charItemsIconPrefab;

        /// <summary>
        /// Static config entry for the shown character. Its uid is the key used to re-fetch the
        /// owned character from the user wherever fresh data is needed.
        /// </summary>
        private CharInfo _charInfo;
        /// <summary>
        /// Stays false until Init completes, so OnEnable skips its refresh on any enable that
        /// happens before Init has set _charInfo and _canvasGroup.
        /// </summary>
        private bool _isInitialised = false;
        private UnityAction _closeCallback = null;
        private UnityAction<TypeDefs.Character.Character> _buyClickCallback = null;
        /// <summary>
        /// The owned character as passed to Init, or null. Only the rename response reads it; the
        /// other handlers look the character up again by uid.
        /// </summary>
        private TypeDefs.Character.Character _character;
        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Refreshes the parts that other panels can change while this one is hidden: the slot
        /// lists, the name and the modifiers.
        /// </summary>
        private void OnEnable()
        {

            if (!_isInitialised)
            {
                return;
            }

            _canvasGroup.interactable = true;
            // The character is looked up again rather than taken from _character, so gear and move
            // edits made elsewhere are reflected.
            var character = NordeRen.Instance.User.Characters.Get(_charInfo.uid);

            // Called without isAtStart, so the old slot icons are destroyed before new ones are
            // built, and the tap-to-edit listener is not added a second time. SetupPart2 does
            // nothing if the character is null.
            SetupPart2(character);
            SetName(character);
            modifiersContainer.InitModifiers(_charInfo, character);

            hintAnimation.SetActive(VUI.Instance.IsHintActive());

            if (TutorialManager.Exist && TutorialManager.Instance.TutorialIsInProgress)
            {
                //009_send analytics block
                TutorialManager.Instance.SendAnalytics(22);
                
                TutorialManager.Instance.ChangeRaycast(backButton.transform, false, false, true, false, true);
            }
        }

        /// <summary>
        /// Drops the rename subscription so a name response that arrives while the panel is hidden
        /// does not write to the label.
        /// </summary>
        private void OnDisable()
        {
            if (NordeRen.Exist)
            {
                NordeRen.Instance.User.onChangeCharacterNameEvent -= OnCharNameChangedResponse;
            }
        }

        /// <summary>
        /// Sets up the panel once. _isInitialised is set near the end, and OnEnable depends on it.
        /// buyClickCallback is passed the newly bought character; closeCallback runs on the back
        /// button.
        /// </summary>
        public void Init(CharInfo charInfo, TypeDefs.Character.Character character, Sprite avatar, UnityAction<TypeDefs.Character.Character> buyClickCallback, UnityAction closeCallback = null)
        {
            _charInfo = charInfo;
            _character = character;
            
            this._closeCallback = closeCallback;
            this._buyClickCallback = buyClickCallback;
            

            // OnEnable later sets this group back to interactable.
            _canvasGroup = gameObject.AddComponent<CanvasGroup>();

            backButton.onClick.AddListener(OnBackButtonClick);
            modifiersContainer.InitModifiers(charInfo, character);
            
            //PART 1
            if (charInfo.talent != null && charInfo.talent.Count > 0)
            {
                InitInnateFieldView(charInfo, inatesContainer, uniqueSkillFieldViewPrefab);
            }
            else
            {
                GameLogger.Log(charInfo.uid + " dont have talents", GameLogger.LogLevel.WARNING);
            }

            //avatar part
            SetupAvatarPart(charInfo, character, avatar);


            //Part 2
            if (character != null)
            {
                specialsSubpanel.gameObject.SetActive(true);
                notInTeamSubpanel.SetActive(false);
                charUnavailableContainer.SetActive(false);
                SetupPart2(character, true);
            }
            else
            {
                // Three cases apply when the character is not owned. It may not be purchasable, so
                // the not-in-team panel is shown with buying hidden. It may be purchasable but
                // need a league above the user's, so the unavailable panel is shown with that
                // league and its rating requirement. Otherwise the not-in-team panel is shown with
                // a working buy button.
                if (!charInfo.AvailableToBuy())
                {
                    specialsSubpanel.gameObject.SetActive(false);
                    charUnavailableContainer.SetActive(false);
                    notInTeamSubpanel.SetActive(true);
                    SetupNotInTeamPart(charInfo);
                }
                else
                {
                    if (_charInfo.reqLeague > NordeRen.Instance.User.Profile.LeagueUID)
                    {
                        specialsSubpanel.gameObject.SetActive(false);
                        notInTeamSubpanel.SetActive(false);
                        charUnavailableContainer.SetActive(true);
                        charUnavailableSubpanel.Init(_charInfo.reqLeague,
                            VConfigs.Instance.GetLeagueInfo(_charInfo.reqLeague).ratingReq);
                    }
                    else
                    {
                        specialsSubpanel.gameObject.SetActive(false);
                        charUnavailableContainer.SetActive(false);
                        notInTeamSubpanel.SetActive(true);
                        SetupNotInTeamPart(charInfo);
                    }
                }
            }
            
            if (TutorialManager.Exist && TutorialManager.Instance.TutorialIsInProgress)
            {
                //009_send analytics block
                TutorialManager.Instance.SendAnalytics(16);
                
                TutorialManager.Instance.ChangeRaycast(specialMovesContainer, false, true);
            }
                
            _isInitialised = true;

            //spec handWidget
            activeHandController.Init(OnChangeActiveHandClicked, OnActiveHandChanged);

            hintAnimation.SetActive(VUI.Instance.IsHintActive());
        }

        /// <summary>
        /// Builds the gear and special-move slot lists. On the first call, isAtStart is true: the
        /// containers are assumed empty and the tap-to-edit listener is added once. Later calls
        /// clear the existing icons first.
        /// </summary>
        private void SetupPart2(TypeDefs.Character.Character character, bool isAtStart = false)
        {
            if (character == null)
                return;
            
            if (!isAtStart)
            {
                foreach (Transform trans in specialMovesContainer)
                {
                    Destroy(trans.gameObject);
                }

                foreach (Transform child in gearsContainer)
                {
                    Destroy(child.gameObject);
                }
            }

            activeHandController.UpdateSelectedHandNumber();

            // The gear list is copied before it is passed on, so the slot builder works on its own
            // list. The profile's MaxGears sets how many slots are usable.
            InitElementsListForGears(new List<Gear>(character.Gears), gearsContainer,
                charItemsIconPrefab, OnGearsButtonClick, MIN_NUM_SLOTS_GEARS, NordeRen.Instance.User.Profile.MaxGears);

            InitElementsListForSM(character.ActiveSpecials, specialMovesContainer, charItemsIconPrefab,
                OnSpecialMoveButtonClick, MIN_NUM_SLOTS_MOVES, MIN_NUM_SLOTS_MOVES);

            if (isAtStart)
            {
                tapToEditButton.onClick.AddListener(() => { OnSpecialMoveButtonClick(null); });
            }
        }

        /// <summary>
        /// Inside Init this runs only for characters that are not owned. When the character is not
        /// purchasable it hides the prompt label and the buy button; otherwise it shows the price
        /// on the button and starts the purchase on click.
        /// </summary>
        private void SetupNotInTeamPart(CharInfo charInfo)
        {
            var buyPrice = charInfo.cost;

            //Buying by Gems
            if (charInfo.AvailableToBuy())
            {
                buyGemsButtonRes.Init(buyPrice, false, true, false);
                buyGemsButton.onClick.AddListener(OnBuyButtonClick);
            }
            else
            {
                notInTeamLabel.SetActive(false);
                buyGemsButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Uses the player's custom name when one is set. Otherwise it uses the localized default,
        /// keyed "SID_CHAR_&lt;uid&gt;_NAME".
        /// </summary>
        private void SetName(TypeDefs.Character.Character character)
        {
            if (character == null || string.IsNullOrEmpty(character.Name))
            {
                nameLabel.text = VLocale.Instance.Text("SID_CHAR_" + _charInfo.uid + "_NAME");
            }
            else
            {
                nameLabel.text = character.Name;
            }
        }

        /// <summary>
        /// Fills the header. Rating, level, experience and rename appear only for an owned
        /// character; for an unowned one the rename button is hidden.
        /// </summary>
        private void SetupAvatarPart(CharInfo charInfo, TypeDefs.Character.Character character, Sprite avatar)
        {
            ratingContainer.SetActive(character != null);
            avatarImage.sprite = avatar;

            SetName(character);

            SetupCardIcons(charInfo);

            charDescLabel.text = VLocale.Instance.Text("SID_CHAR_" + charInfo.uid + "_DESC");

            if (character != null)
            {
                // The maximum level is the number of level entries in the character's config.
                int charMaxLevel = VConfigs.Instance.GetCharInfoByUID(charInfo.uid).levels.Count;

                // Below the maximum, the slider shows progress in the current level. For example,
                // an EXP of 30 with a maxCount of 120 gives a slider value of 0.25 and the label
                // "30/120".
                if (character.Level < charMaxLevel)
                {
                    levelLabel.text = VLocale.Instance.Text("SID_LEVEL") + " " + character.Level;

                    expSlider.value = ((float)character.EXP.count) / (float)character.EXP.maxCount;
                    expLabel.text = character.EXP.count + "/" + character.EXP.maxCount;
                }
                else
                {
                    // At the maximum level or above, the slider is filled completely and the
                    // experience label is hidden.
                    levelLabel.text = VLocale.Instance.Text("SID_MAXLEVEL") + " " + character.Level;

                    expSlider.value = 1f;
                    expLabel.gameObject.SetActive(false);
                    expLabel.alignment = TextAnchor.MiddleCenter;
                }

                editCharNameButton.onClick.AddListener(OnEditCharNameButtonClick);
            }
            else
            {
                editCharNameButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Adds one card icon per entry in the config's sms list, in list order. A null list adds
        /// nothing.
        /// </summary>
        private void SetupCardIcons(CharInfo charInfo)
        {
            List<SMInfo.SMType> types = charInfo.sms;
            
            if (types == null)
                return;

            for (int i = 0; i < types.Count; i++)
            {
                SMInfo.SMType type = types[i];

                InstanstiateCardTypeSprite(type, cardContainer);
            }
        }

        /// <summary>
        /// Skips the type when VAssets has no icon for it, so only types with a sprite produce a
        /// card.
        /// </summary>
        private void InstanstiateCardTypeSprite(SMInfo.SMType type, Transform parentTransform)
        {
            Sprite icon = VAssets.Instance.GetCardIconForSMType(type);

            if (icon == null)
            {
                return;
            }

            GameObject typeImageInstance = Instantiate(characterTypeCard, parentTransform, false);

            Image typeImage = typeImageInstance.GetComponent<Image>();

            typeImage.sprite = icon;
        }

        /// <summary>
        /// Creates the innate-skill view under the given parent and lets it fill itself from the
        /// character uid.
        /// </summary>
        private Transform InitInnateFieldView(CharInfo charInfo, Transform parent, Transform prefab)
        {
            var instance = Instantiate(prefab, parent, false);
            instance.GetComponent<InnateFieldView>().Init(charInfo.uid);
            return instance;
        }

        public void OnBackButtonClick()
        {
            if (_closeCallback != null) 
                _closeCallback();

            if (TutorialManager.Exist && TutorialManager.Instance.TutorialIsInProgress)
            {
                TutorialManager.Instance.ReturnToBattlePage();
            }
        }

        /// <summary>
        /// Puts filled gear slots first, then empty slots up to minNumSlots. A slot is usable while
        /// its index is below numAvailableSlots. For example, with 1 gear, a minimum of 3 and
        /// MaxGears of 2, the gear fills slot 0, slot 1 is an empty usable slot, and slot 2 is
        /// empty but not usable.
        /// </summary>
        private void InitElementsListForGears(List<Gear> activeGearsList, Transform parent, Transform prefab, UnityAction callback, int minNumSlots, int numAvailableSlots)
        {
            int slotsCounter = 0;

            if (activeGearsList != null)
            {
                foreach (Gear gear in activeGearsList)
                {
                    var item = Instantiate(prefab, parent, false);

                    if (item != null)
                    {
                        var activeSmWidget = item.GetComponent<CharItemsIcon>();
                        if (activeSmWidget != null)
                        {
                            activeSmWidget.InitGear(gear, callback, slotsCounter < numAvailableSlots, slotsCounter, false);

                            slotsCounter++;
                        }
                    }
                }
            }

            // No empty slots are added when the gears already meet or pass the minimum.
            int numEmptySlots = minNumSlots - activeGearsList.Count;

            if (numEmptySlots > 0)
            {
                for (int i = 0; i < numEmptySlots; i++)
                {
                    var item = Instantiate(prefab, parent, false);

                    if (item != null)
                    {
                        var activeSmWidget = item.GetComponent<CharItemsIcon>();
                        if (activeSmWidget != null)
                        {
                            activeSmWidget.InitGear(null, callback, slotsCounter < numAvailableSlots, slotsCounter, false);
                            
                            // With no gear capacity at all, every empty slot is shown as
                            // unavailable as well.
                            if (numAvailableSlots <= 0)
                            {
                                activeSmWidget.MakeUnavailable();
                            }
                        }
                    }
                    slotsCounter++;
                }
            }

            // When gear slots can be used, the whole container acts as one button that opens the
            // editor. Existing listeners are removed first so repeated rebuilds do not stack them.
            if (numAvailableSlots > 0)
            {
                Button parentButton = parent.gameObject.GetComponent<Button>();

                if (parentButton != null)
                {
                    parentButton.onClick.RemoveAllListeners();
                    parentButton.onClick.AddListener(callback);
                }
            }
            else
            {
                // With no gear capacity, the label above the gear area is hidden and the padding
                // is zeroed, which collapses the section. The label is found by the child name
                // "ConsumLabel".
                Transform parent1 = gearsContainer.parent;
                parent1.Find("ConsumLabel").gameObject.SetActive(false);
                parent1.GetComponent<VerticalLayoutGroup>().padding = new RectOffset(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Clears the container and then builds one icon for each special-move id that is not
        /// disabled in config. It then pads with empty slots until there are minNumSlots icons in
        /// total.
        /// </summary>
        private void InitElementsListForSM(List<string> idsList, Transform parent, Transform prefab, UnityAction<TypeDefs.Character.SMBase> callback, int minNumSlots, int numAvailableSlots)
        {
            foreach (Transform trans in parent)
            {
                Destroy(trans.gameObject);
            }

            int slotsCounter = 0;

            if (idsList != null)
            {
                for (int i = 0; i < idsList.Count; i++)
                {
                    string smBaseUid = idsList[i];
                    if (!VConfigs.Instance.GetSMInfo(smBaseUid).disable)
                    {
                        var item = Instantiate(prefab, parent, false);

                        var activeSmWidget = item.GetComponent<CharItemsIcon>();
                        // Availability is tested against the id's position in the source list, so
                        // disabled ids that were skipped still count toward that position.
                        activeSmWidget.InitSM(VConfigs.Instance.GetSMBase(smBaseUid), callback, i < numAvailableSlots, true, true);
                        slotsCounter++;
                    }
                }
            }

            // For example, 5 enabled moves with a minimum of 8 give 3 empty slots. Each of them is
            // usable, because 5 + i stays below 8 for i from 0 to 2.
            int numEmptySlots = minNumSlots - slotsCounter;

            if (numEmptySlots > 0)
            {
                for (int i = 0; i < numEmptySlots; i++)
                {
                    var item = Instantiate(prefab, parent, false);

                    var activeSmWidget = item.GetComponent<CharItemsIcon>();
                    activeSmWidget.InitSM(null, callback, slotsCounter + i < numAvailableSlots, false, true);
                }
            }

            Button parentButton = parent.gameObject.GetComponent<Button>();

            if (parentButton != null)
            {
                parentButton.onClick.RemoveAllListeners();
                // A tap on the container opens the editor with a null move, which is the same as
                // the tap-to-edit button.
                parentButton.onClick.AddListener(() => { callback(null); });
            }
        }

        /// <summary>
        /// Returns null for any value the switch does not cover.
        /// </summary>
        private Sprite GetSpriteForElementType(ELEMENT_TYPE elementType, string id)
        {
            switch (elementType)
            {
                case ELEMENT_TYPE.CONSUMABLE:
                    {
                        return VAssets.Instance.GetIconForConsumable(id);
                    }
                case ELEMENT_TYPE.GEAR:
                    {
                        return VAssets.Instance.GetIconForGear(id);
                    }
                case ELEMENT_TYPE.SPEC_MOVE:
                    {
                        return VAssets.Instance.GetIconForSpecialMove(id);
                    }
            }

            return null;
        }
        
        /// <summary>
        /// Runs when a purchase completes. It swaps the not-in-team panel for the slot lists and
        /// builds them for the new character. It then notifies the owner, shows the level-up view
        /// and reports the purchase to analytics with the collection source and the active skin.
        /// </summary>
        private void OnBuyCharacterCallback(TypeDefs.Character.Character character)
        {
            specialsSubpanel.gameObject.SetActive(true);
            notInTeamSubpanel.SetActive(false);
            // Called without isAtStart, so the containers are cleared before they are filled.
            SetupPart2(character);

            if (_buyClickCallback != null)
            {
                _buyClickCallback(character);
            }

            VUI.Instance.ShowCharacterLevelUp(character);

            VAnalytics.Instance.CharacterRecieved(character.UID, VAnalytics.CharBoughtSource.COLLECTION, character.ActiveSkinID);
        }

        /// <summary>
        /// Subscribed in OnEditCharNameButtonClick. On failure it stays subscribed and waits for a
        /// later response. On success it unsubscribes and shows the new name from the character
        /// passed to Init.
        /// </summary>
        private void OnCharNameChangedResponse(bool isSuccess)
        {
            if (!isSuccess) 
                return;
            
            NordeRen.Instance.User.onChangeCharacterNameEvent -= OnCharNameChangedResponse;

            nameLabel.text = _character.Name;
        }

        /// <summary>
        /// Hides the move list and shows the loader while the hand switch is pending.
        /// OnActiveHandChanged reverses both when the switch finishes.
        /// </summary>
        private void OnChangeActiveHandClicked(int handIndexID)
        {
            specialMovesContainer.gameObject.SetActive(false);
            handLoader.gameObject.SetActive(true);

            handLoader.EnableLoader();
        }

        /// <summary>
        /// A null character leaves only the empty slots, because InitElementsListForSM accepts a
        /// null id list.
        /// </summary>
        private void OnActiveHandChanged(int newActiveHandID)
        {
            // After a hand switch the list is rebuilt from this panel's character, fetched again
            // from the user.
            var character = NordeRen.Instance.User.Characters.Get(_charInfo.uid);
            InitElementsListForSM(character != null ? character.ActiveSpecials : null, specialMovesContainer, charItemsIconPrefab, OnSpecialMoveButtonClick, MIN_NUM_SLOTS_MOVES, MIN_NUM_SLOTS_MOVES);

            specialMovesContainer.gameObject.SetActive(true);
            handLoader.gameObject.SetActive(false);
        }

        /// <summary>
        /// Buys the character using the "default" argument. OnBuyCharacterCallback then receives
        /// the resulting character.
        /// </summary>
        private void OnBuyButtonClick()
        {
            NordeRen.Instance.User.BuyCharacter(_charInfo.uid, "default", OnBuyCharacterCallback);
        }

        /// <summary>
        /// Opens the shared edit panel for the freshly fetched character with argument 1;
        /// special-move clicks pass 0.
        /// </summary>
        private void OnGearsButtonClick()
        {
            if(VUI.Exist)
                VUI.Instance.ShowEditSpecGearsConsumPanel(NordeRen.Instance.User.Characters.Get(_charInfo.uid), 1);
        }

        /// <summary>
        /// The clicked move is not used; every click opens the same editor.
        /// </summary>
        private void OnSpecialMoveButtonClick(SMBase smBase)
        {
            if(VUI.Exist)
                VUI.Instance.ShowEditSpecGearsConsumPanel(NordeRen.Instance.User.Characters.Get(_charInfo.uid), 0);
        }

        /// <summary>
        /// Subscribes before the name panel opens, so the response cannot arrive before the handler
        /// is registered.
        /// </summary>
        private void OnEditCharNameButtonClick()
        {
            NordeRen.Instance.User.onChangeCharacterNameEvent += OnCharNameChangedResponse;

            VUI.Instance.ShowEnterCharNamePanel(_charInfo.uid);
        }

        /// <summary>
        /// Loads the panel prefab by the name "CharacterProfilePanel" from the main-scene assets.
        /// </summary>
        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("CharacterProfilePanel");
        }
    }
}
