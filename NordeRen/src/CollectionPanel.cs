/*
 * Drives a character collection screen where the player browses owned and purchasable characters,
 * previews each one as a 3D figurine with its skins, and buys, equips or selects them. Setup
 * records the user's active character, turns the camera and the figurine stand toward the
 * collection view, builds the character icons and the modifiers block, then draws the details of
 * the displayed character. Icon clicks change _figurineShownUID and _skinShownUID, and RearrangeUI
 * and SetBuyChooseButton turn those into labels, costs, skin icons and currButtonState. The
 * buy/choose button acts on currButtonState through the User buy and select calls, whose callbacks
 * charge resources, play effects or leave the screen. ReturnToMainPage restores the active
 * character's figurine, camera and rotation, then destroys the panel.
 */
#region

using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TypeDefs.Character;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

#endregion

namespace NordeRen
{
    public class CollectionPanel : GeneralPanelShowHide
    {
        public Transform AllCharsIconsParent;
        public GameObject charIconPrefab;

        public CanvasGroup canvasGroup;

        public Transform modifiersParentContainer;
        public CharacterInfoContainer charInfoContainer;
        public Text charNameLabel;
        public Text levelLabel;
        public GameObject characterUnavailableContainer;
        public Transform skinsParentContainer;

        public Button infoButton;
        public Button backButton;
        public Button buyChooseButton;
        public GameObject costContainer;
        public ResourceContainer resourceContainer;
        public Text chooseLabel;

        public CharacterAtWarPanel characterAtWarPanel;

        /// <summary>
        /// Local camera positions: index 0 is the main view and index 1 is the collection view, so
        /// MoveCamera needs at least two entries.
        /// </summary>
        public Vector3[] cameraPositions;

        public Color activeColor = new Color(1, 1, 1, 1);
        public Color inactiveColor = new Color(0.5f, 0.5f, 0.5f, 1);

        /// <summary>
        /// UID of the character the user has equipped; when the user has none, Setup falls back to
        /// a fixed UID string.
        /// </summary>
        private string _activeCharacterUID;
        private Transform _characterParentTransform;
        private MainChracterVFX _charVFX;
        private Transform _cameraTransform;

        /// <summary>
        /// Stays true until DisableUI runs, so Hide(true) runs the closing path only while the
        /// panel has not begun closing through its own buttons.
        /// </summary>
        private bool forceClose = true;

        /// <summary>
        /// UID of the character whose figurine and details are on screen; every _allCharInfo lookup
        /// keyed by it assumes the UID is a key of that dictionary.
        /// </summary>
        private string _figurineShownUID;
        /// <summary>
        /// Skin applied to the figurine; ShowFigurine sets it to null for a character the user does
        /// not own, and that null is then passed as the skin to BuyCharacter.
        /// </summary>
        private string _skinShownUID;

        private UnityAction _closeCallback;

        private MenuCharacterClick _menuCharacterClick;

        private ModifiersContainer _modifiersContainer;
        private const float CamMoveDuration = 1f;

        private Dictionary<string, CharInfo> _allCharInfo;

        /// <summary>
        /// Read by EnableCollectionCharRotation: true while the panel is open, false once
        /// ReturnToMainPage starts, so the same call turns figurine dragging on or off.
        /// </summary>
        private bool _isActive = true;

        /// <summary>
        /// Last state given to SetBuyChooseButton; OnBuyChooseButtonClick uses it to decide between
        /// select, buy skin and return.
        /// </summary>
        private CollectionElementState currButtonState;
        private CollectionIcon _currentActiveCharIcon;
        private CollectionIcon _currentActiveSkinIcon;

        /// <summary>
        /// Character icons keyed by character UID, used to clear a character's new mark once none
        /// of its skins is new.
        /// </summary>
        private Dictionary<string, CollectionIcon> _charViewsList;

        /// <summary>
        /// Re-enables the parent MenuCharacterClick each time the panel becomes active, then
        /// redraws the displayed character if Setup already ran.
        /// </summary>
        private void OnEnable()
        {
            if (_menuCharacterClick == null)
            {
                _menuCharacterClick = gameObject.GetComponentInParent<MenuCharacterClick>();
            }

            if (_menuCharacterClick != null)
            {
                _menuCharacterClick.enabled = true;
            }

            // _figurineShownUID is null until Setup, so the first activation, before Setup is
            // called, skips the redraw.
            if (_figurineShownUID == null)
            {
                return;
            }

            charInfoContainer.InitCharInfo(_figurineShownUID);
            // The skin row is rebuilt only when no character icon is tracked as the current one.
            RearrangeUI(currButtonState, _currentActiveCharIcon == null);
        }

        /// <summary>
        /// A 0.3 second fade out; a second call while a hide is already running does nothing.
        /// </summary>
        public override void Hide(bool isDestroy)
        {
            float AnimationDuration = 0.3f;
            if (IsHiding)
            {
                return;
            }

            IsHiding = true;

            var tws = canvasGroup.DOFade(0f, AnimationDuration);
            // When the panel is not being destroyed, it is deactivated after the fade ends. When
            // it is being destroyed and the panel has not started closing itself, the callback is
            // dropped before OnClosePanelClick, so ReturnToMainPage invokes nothing.
            if (!isDestroy)
            {
                tws.OnComplete(() =>
                {
                    OnCompleteHide();
                    gameObject.SetActive(false);
                });
            }
            else
            {
                if (forceClose)
                {
                    OnCompleteHide();
                    _closeCallback = null;
                    OnClosePanelClick();
                }
            }
        }

        /// <summary>
        /// Cancels a running hide first, so its completion never deactivates the panel that is now
        /// being shown, then fades in from alpha 0 and makes the buttons interactable only after
        /// the fade.
        /// </summary>
        public override void Show()
        {
            if (IsHiding)
            {
                StopHiding();
                IsHiding = false;
            }

            gameObject.SetActive(true);

            canvasGroup.alpha = 0f;

            canvasGroup.DOFade(1f, 0.3f).OnComplete(EnableButtons);
        }

        /// <summary>
        /// DOKill(false) stops the fade without jumping it to its end, so the hide tween's
        /// OnComplete does not run.
        /// </summary>
        protected override void StopHiding()
        {
            canvasGroup.DOKill(false);
        }

        /// <summary>
        /// Expects the user data and VConfigs to be loaded, and must be called once per panel
        /// because each call adds another set of button listeners.
        /// </summary>
        public void Setup(CharactersCollection playerCharacters,
            Dictionary<string, CharInfo> allCharactersInfo,
            UnityAction closeCallback)
        {
            _closeCallback = closeCallback;
            _allCharInfo = allCharactersInfo;
            _activeCharacterUID = NordeRen.Instance.User.ActiveCharacter?.UID ?? "MOVIEFUN";
            _figurineShownUID = _activeCharacterUID;

            // Turns the camera and the stand before the icons are built; if no object is tagged
            // CharPos the figurine transform stays unset.
            SetUpFigurine();

            // StartCoroutine runs InitAllChars up to its first yield at once, so every owned
            // character is already in _charViewsList when AddNewMarksForCharsIfNewSkins runs on
            // the next line; non-owned icons are added over later frames.
            StartCoroutine(InitAllChars(playerCharacters, allCharactersInfo));
            AddNewMarksForCharsIfNewSkins(playerCharacters);

            GameObject prefab = VAssets.Instance.GetGeneralUIPrefab("ModifiersContainer");
            if (prefab != null)
            {
                var go = Instantiate(prefab, modifiersParentContainer);
                _modifiersContainer = go.GetComponent<ModifiersContainer>();
            }

            // The modifiers container is created before this call so that RearrangeUI can fill it
            // for the first displayed character.
            RearrangeUI(CollectionElementState.ACTIVE);

            backButton.onClick.AddListener(OnClosePanelClick);
            buyChooseButton.onClick.AddListener(OnBuyChooseButtonClick);
            infoButton.onClick.AddListener(ShowCharacterPanel);
        }

        /// <summary>
        /// Owned characters are added in one pass. Then, for each league index, buyable characters
        /// the user does not own are added, with one frame of pause after each league that has
        /// characters, so a large roster is spread over frames.
        /// </summary>
        private IEnumerator InitAllChars(CharactersCollection playerCharacters,
            Dictionary<string, CharInfo> allCharactersInfo)
        {
            var activeChar = NordeRen.Instance.User.ActiveCharacter;
            var currentCharUID = "MOVIEFUN";
            if (activeChar != null)
            {
                currentCharUID = activeChar.UID;
            }

            _charViewsList = new Dictionary<string, CollectionIcon>();
            // _charViewsList.Add throws on a repeated UID, so each character UID must appear only
            // once across both loops.
            foreach (var character in playerCharacters.Values)
            {
                //since all character are intented was already loaded - we fill them right now
                var icon = InitCharacterByUID(
                    character.UID,
                    true,
                    playerCharacters.Get(character.UID).Level,
                    0, character.TowerSpecific.inTower, character.TowerSpecific.donated
                );
                _charViewsList.Add(character.UID, icon);
            }

            var leaguesAmount = VConfigs.Instance.GetLeagueCollectionDict().Count;
            for (int i = 0; i < leaguesAmount; i++)
            {
                var charListForLeague = VConfigs.Instance.AllCharactersInfo.GetCharsByLeague(i);
                if (charListForLeague.Count > 0)
                {
                    for (int j = 0; j < charListForLeague.Count; j++)
                    {
                        var info = charListForLeague[j];
                        if (playerCharacters.Contains(info.uid))
                        {
                            continue;
                        }

                        // Characters that are not offered for purchase get no icon at all, not
                        // even a locked one.
                        if (info.AvailableToBuy() == false)
                        {
                            continue;
                        }

                        var icon = InitCharacterByUID(info.uid, false, 0, info.reqLeague, false);
                        _charViewsList.Add(info.uid, icon);
                    }

                    yield return null;
                }
            }
        }

        /// <summary>
        /// Instantiates one icon and picks its state. For example, with the user in league 2, a
        /// non-owned character that needs league 3 is UNAVAILABLE, while one that needs league 1 is
        /// CAN_BUY. An owned character matching _activeCharacterUID is ACTIVE and moved to the
        /// front of the list, and any other owned one is CAN_CHOOSE.
        /// </summary>
        private CollectionIcon InitCharacterByUID(string uid, bool isInPlayerTeam, int level = 0, int leagueReq = 0,
            bool inTower = false, bool donated = false)
        {
            var go = Instantiate(charIconPrefab, AllCharsIconsParent, false);

            var lvlString = isInPlayerTeam ? level.ToString() : string.Empty;

            // The league requirement is checked only for characters outside the player's team;
            // owned characters are never locked.
            var state = CollectionElementState.CAN_BUY;
            if (!isInPlayerTeam && leagueReq > NordeRen.Instance.User.Profile.LeagueUID)
            {
                state = CollectionElementState.UNAVAILABLE;
            }
            else if (uid == _activeCharacterUID)
            {
                state = CollectionElementState.ACTIVE;
                go.transform.SetAsFirstSibling();
                _currentActiveCharIcon = go.GetComponent<CollectionIcon>();
            }
            else if (isInPlayerTeam)
            {
                state = CollectionElementState.CAN_CHOOSE;
            }

            var icon = go.GetComponent<CollectionIcon>();

            // The click handler reads icon.State when the click happens, not when the icon is
            // created, so later state changes on the icon are respected; only CAN_CHOOSE and
            // ACTIVE count as in the player's team.
            icon.Init(uid, lvlString, state, null, (cIcon) =>
            {
                OnCharIconClick(icon.State, uid, (icon.State == CollectionElementState.CAN_CHOOSE || icon.State == CollectionElementState.ACTIVE), cIcon);
            });

            icon.CheckIfIsNewCharacter(uid);
            if (isInPlayerTeam)
            {
                icon.CheckWarIcons(inTower, donated);
            }

            return icon;
        }

        private void EnableButtons()
        {
            backButton.interactable = true;
            buyChooseButton.interactable = true;
        }

        /// <summary>
        /// Replaces the figurine under the CharPos stand. Child 0 of the stand holds the VFX and
        /// child 1 the current figurine. A missing prefab falls back to a default character only
        /// for owned characters; otherwise the old figurine stays.
        /// </summary>
        private void ShowFigurine(bool isInPlayerTeam)
        {
            var prefab = VAssets.Instance.GetCharacterPrefab(_figurineShownUID);
            if (prefab == null && isInPlayerTeam)
            {
                prefab = VAssets.Instance.GetCharacterPrefab("MOVIEFUN");
            }

            // Destroy is deferred to the end of the frame, so the new instance is handed straight
            // to ChangeSkin here rather than found through GetChild(1).
            if (prefab != null)
            {
                //destroy current figurine gameObject
                Destroy(_characterParentTransform.GetChild(1).gameObject);

                var go = Instantiate(prefab, _characterParentTransform, false);
                if (go == null)
                {
                    GameLogger.Log("Character with the name " + _figurineShownUID + " not found!",
                        GameLogger.LogLevel.ERROR);
                }

                // Owned characters wear their equipped skin; for others no skin is recorded, which
                // marks the figurine as unowned.
                if (isInPlayerTeam)
                {
                    ChangeSkin(NordeRen.Instance.User.GetMyCharacter(_figurineShownUID).ActiveSkinID, go);
                }
                else
                {
                    _skinShownUID = null;
                }

                go.GetComponent<BoxCollider>().enabled = true;
                // Snaps the stand back to the 180 degree start rotation at once, then plays the
                // special animation for the new figurine.
                SetRotationVectorToStart();
                go.GetComponent<Animator>().SetTrigger("USE_SPECIAL");

                if (_charVFX != null)
                {
                    _charVFX.TurnON(go.GetComponent<PlayerAnimation>().skinnedMesh);
                }
            }
        }

        /// <summary>
        /// Redraws everything about the displayed character. A null or unnamed character counts as
        /// not owned: the name is cleared, the level is hidden and the league lock is checked. For
        /// an owned character the war panel is shown and the button dimmed while the character is
        /// in a tower.
        /// </summary>
        private void RearrangeUI(CollectionElementState state, bool changeSkins = true)
        {
            SetBuyChooseButton(state);
            var character = NordeRen.Instance.User.GetMyCharacter(_figurineShownUID);
            if (character == null || string.IsNullOrEmpty(character.Name))
            {
                charNameLabel.text = string.Empty;
                levelLabel.enabled = false;
                SetCharUnavailableConatainer();
            }
            else
            {
                charNameLabel.text = character.Name;
                levelLabel.enabled = true;
                levelLabel.text = VLocale.Instance.Text("SID_LEVEL_" + character.Level);

                characterUnavailableContainer.SetActive(false);

                characterAtWarPanel.gameObject.SetActive(character.TowerSpecific.inTower);
                SetBuyChooseButtonActive(!character.TowerSpecific.inTower);
            }

            if (_modifiersContainer != null)
            {
                // Passes the character, which is null when it is not owned, together with its
                // static info from _allCharInfo.
                _modifiersContainer.InitModifiers(_allCharInfo[_figurineShownUID], character, -1, false);
            }

            charInfoContainer.InitCharInfo(_figurineShownUID);

            // Callers pass false when only the character's details, and not its skin row, need
            // redrawing.
            if (changeSkins)
            {
                ShowSkinsForCharacter(character);
            }
        }

        /// <summary>
        /// For each owned character that has an icon, its skins are checked for new ones; the loop
        /// stops at the first skin for which CheckIfIsNewSkin returns true.
        /// </summary>
        private void AddNewMarksForCharsIfNewSkins(CharactersCollection charactersCollection)
        {
            foreach (var character in charactersCollection.Values)
            {
                CollectionIcon icon = null;
                if (!_charViewsList.TryGetValue(character.UID, out icon))
                {
                    continue;
                }

                var skins = character.Base.skins;
                foreach (var skin in skins)
                {
                    var isNewSkin = icon.CheckIfIsNewSkin(VAssets.Instance.GetCharacterIconName(character.UID, skin));
                    if (isNewSkin)
                    {
                        break; //we have found at least one skin that is new
                    }
                }
            }
        }

        /// <summary>
        /// Clears the skin row and builds one icon per available skin that has an icon asset. For
        /// example, with skins A, B and C, where A is equipped and B owned, they become ACTIVE,
        /// CAN_CHOOSE and CAN_BUY_SKIN. When the character is not owned, every skin is UNAVAILABLE.
        /// </summary>
        private void ShowSkinsForCharacter(Character character)
        {
            if (skinsParentContainer != null && charIconPrefab != null)
            {
                // Destroyed children leave only at the end of the frame, so for this frame the new
                // icons sit beside the old ones.
                foreach (Transform t in skinsParentContainer)
                {
                    Destroy(t.gameObject);
                }

                var skins = _allCharInfo[_figurineShownUID].availableSkins;
                for (var i = 0; i < skins.Count; i++)
                {
                    var skin = skins[i];
                    var icon = VAssets.Instance.GetIconForCharacter(_figurineShownUID, skin);
                    if (icon == null)
                    {
                        continue;
                    }

                    var go = Instantiate(charIconPrefab, skinsParentContainer, false);

                    var state = CollectionElementState.CAN_BUY_SKIN;
                    if (character == null)
                    {
                        state = CollectionElementState.UNAVAILABLE;
                    }
                    else if (character.ActiveSkinID == skin)
                    {
                        state = CollectionElementState.ACTIVE;
                    }
                    else if (character.Base.skins.Contains(skin))
                    {
                        state = CollectionElementState.CAN_CHOOSE;
                    }

                    var collectionIcon = go.GetComponent<CollectionIcon>();
                    collectionIcon.Init(_figurineShownUID, null, state, icon, (cIcon) =>
                    {
                        OnSkinClick(skin, _figurineShownUID, cIcon);
                    });

                    collectionIcon.CheckIfIsNewSkin(icon.texture.name);

                    if (character != null && skin == character.ActiveSkinID)
                    {
                        go.GetComponent<CollectionIcon>().MakeActiveColor();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the state for OnBuyChooseButtonClick and sets the button's label or cost.
        /// Character prices come from cost and skin prices from skinCost; states not listed here
        /// leave the button as it was.
        /// </summary>
        private void SetBuyChooseButton(CollectionElementState state)
        {
            currButtonState = state;
            switch (state)
            {
                case CollectionElementState.ACTIVE:
                    chooseLabel.enabled = true;
                    chooseLabel.text = VLocale.Instance.Text("SID_CHAR_SELECTED");
                    costContainer.SetActive(false);

                    break;
                case CollectionElementState.CAN_BUY:
                    buyChooseButton.GetComponent<CanvasGroup>().interactable = true;
                    chooseLabel.enabled = false;

                    costContainer.SetActive(true);
                    resourceContainer.Init(_allCharInfo[_figurineShownUID].cost, false, true);

                    break;
                case CollectionElementState.CAN_BUY_SKIN:
                    buyChooseButton.GetComponent<CanvasGroup>().interactable = true;
                    chooseLabel.enabled = false;

                    costContainer.SetActive(true);
                    resourceContainer.Init(_allCharInfo[_figurineShownUID].skinCost, false, true);

                    break;
                case CollectionElementState.CAN_CHOOSE:
                    chooseLabel.enabled = true;
                    chooseLabel.text = VLocale.Instance.Text("SID_SELECT");
                    buyChooseButton.GetComponent<CanvasGroup>().interactable = true;
                    costContainer.SetActive(false);

                    break;
                // A locked character still shows its purchase price; clicks are held back by
                // SetCharUnavailableConatainer dimming the button, not by this case.
                case CollectionElementState.UNAVAILABLE:
                    buyChooseButton.GetComponent<CanvasGroup>().interactable = true;
                    chooseLabel.enabled = false;

                    costContainer.SetActive(true);
                    resourceContainer.Init(_allCharInfo[_figurineShownUID].cost, false, true);
                    break;
            }
        }

        /// <summary>
        /// Shows the lock panel with the required league and its rating requirement only when that
        /// league is above the user's, and dims or restores the button to match.
        /// </summary>
        private void SetCharUnavailableConatainer()
        {
            var reqLeagueUID = _allCharInfo[_figurineShownUID].reqLeague;
            if (reqLeagueUID > NordeRen.Instance.User.Profile.LeagueUID)
            {
                characterUnavailableContainer.SetActive(true);
                characterUnavailableContainer.GetComponent<CharacterUnavailable>()
                    .Init(reqLeagueUID, VConfigs.Instance.GetLeagueInfo(reqLeagueUID).ratingReq);
                SetBuyChooseButtonActive(false);
            }
            else
            {
                characterUnavailableContainer.SetActive(false);
                SetBuyChooseButtonActive(true);
            }
        }

        /// <summary>
        /// Dims the button to 40 percent alpha and stops raycasts so it cannot be clicked, without
        /// touching the CanvasGroup's interactable flag.
        /// </summary>
        private void SetBuyChooseButtonActive(bool isActive)
        {
            var cG = buyChooseButton.GetComponent<CanvasGroup>();
            if (isActive)
            {
                cG.alpha = 1f;
                cG.blocksRaycasts = true;
            }
            else
            {
                cG.alpha = 0.4f;
                cG.blocksRaycasts = false;
            }
        }

        /// <summary>
        /// Looks up the stand by tag on each call; if none is found, the figurine transform and VFX
        /// stay unset.
        /// </summary>
        private void SetUpFigurine()
        {
            MoveCamera(true);
            var gObject = GameObject.FindGameObjectWithTag("CharPos");

            if (gObject == null)
            {
                return;
            }

            _characterParentTransform = gObject.transform;

            // Child 0 of the stand is expected to carry the VFX component; child 1 is the
            // figurine.
            _charVFX = gObject.transform.GetChild(0).gameObject.GetComponent<MainChracterVFX>();
            // Dragging is turned on only after the 0.8 second turn to the front ends, and only if
            // the panel is still active then.
            _characterParentTransform.DOLocalRotate(new Vector3(0f, 180f, 0f), 0.8f).OnComplete(
                EnableCollectionCharRotation);
        }

        /// <summary>
        /// Finds the main camera once and caches it, then tweens it over CamMoveDuration to the
        /// collection or main view.
        /// </summary>
        private void MoveCamera(bool isShowCollection)
        {
            if (_cameraTransform == null)
            {
                var mainCam = GameObject.FindGameObjectWithTag("MainCamera");
                if (mainCam != null)
                {
                    _cameraTransform = mainCam.transform;
                }
            }

            if (isShowCollection)
            {
                _cameraTransform.DOLocalMove(cameraPositions[1], CamMoveDuration);
            }
            else
            {
                _cameraTransform.DOLocalMove(cameraPositions[0], CamMoveDuration);
            }
        }

        private void EnableCollectionCharRotation()
        {
            _characterParentTransform.GetComponent<CollectionCharRotation>().enabled = _isActive;
        }

        private void SetRotationVectorToStart(float duration = 0f)
        {
            _characterParentTransform.DOLocalRotate(new Vector3(0f, 180f, 0f), duration);
        }

        /// <summary>
        /// An empty or null skin UID falls back to "default". Each SkinnedMeshRenderer gets its own
        /// new Material copied from the skin, so changing one renderer does not affect the shared
        /// asset.
        /// </summary>
        private void ChangeSkin(string skinUID, GameObject go)
        {
            if (string.IsNullOrEmpty(skinUID))
            {
                skinUID = "default";
            }

            var skin = VAssets.Instance.GetMaterialForCharacterSkin(_figurineShownUID, skinUID);

            var meshRenderers = go.GetComponentsInChildren<SkinnedMeshRenderer>();
            if (meshRenderers != null && skin != null)
            {
                foreach (var t in meshRenderers)
                {
                    t.material = new Material(skin);
                }
            }
            else
            {
                GameLogger.Log("Cant find meshRenderer or a material for " + skinUID, GameLogger.LogLevel.ERROR);
            }

            // The shown skin is recorded even when the material or renderers were not found.
            _skinShownUID = skinUID;
        }

        /// <summary>
        /// DisableUI comes first so a Hide(true) during the exit does nothing. The figurine is
        /// reset to the equipped character, or only its skin is reset if the same character was
        /// shown with another skin. Then the callback runs, the camera moves back, dragging turns
        /// off because _isActive is now false, the stand turns back over 0.8 seconds, and the panel
        /// is destroyed.
        /// </summary>
        private void ReturnToMainPage()
        {
            DisableUI();
            _isActive = false;
            if (_figurineShownUID != _activeCharacterUID)
            {
                _figurineShownUID = _activeCharacterUID;
                ShowFigurine(true);
            }
            else if (NordeRen.Instance.User.ActiveCharacter != null && _skinShownUID != NordeRen.Instance.User.ActiveCharacter.ActiveSkinID)
            {
                ChangeSkin(NordeRen.Instance.User.ActiveCharacter.ActiveSkinID,
                    _characterParentTransform.GetChild(1).gameObject);
            }

            _closeCallback?.Invoke();
            MoveCamera(false);

            EnableCollectionCharRotation();
            SetRotationVectorToStart(0.8f);

            VUI.Instance.BlockUpperPanel(false);

            Destroy(gameObject);
        }

        /// <summary>
        /// Does nothing while the panel is inactive. If the bought character is on display, it
        /// plays the short sequence first; otherwise it shows the level-up popup at once.
        /// </summary>
        private void StartCharacterBoughtAnimation(Character character)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            if (character.UID == _figurineShownUID)
            {
                StartCoroutine(CharBoughtCoroutine(character));
            }
            else
            {
                VUI.Instance.ShowCharacterLevelUp(character);
            }
        }

        private void StartCharacterChosenAnimation()
        {
            var animator = _characterParentTransform.GetChild(1).GetComponent<Animator>();
            if (animator == null)
            {
                GameLogger.Log("Animator is null", GameLogger.LogLevel.ERROR);
                return;
            }

            animator.SetTrigger("USE_SPECIAL");
        }

        /// <summary>
        /// Refreshes the skins, level and button for the newly owned character, then waits half a
        /// second before the level-up popup.
        /// </summary>
        private IEnumerator CharBoughtCoroutine(Character character)
        {
            StartCharacterChosenAnimation();

            ShowSkinsForCharacter(character);

            _currentActiveCharIcon.UpdateCharIcon(character.Level);
            RearrangeUI(CollectionElementState.CAN_CHOOSE);

            yield return new WaitForSeconds(0.5f);

            VUI.Instance.ShowCharacterLevelUp(character);
        }

        /// <summary>
        /// A null character means the purchase did not happen, so nothing is charged; otherwise the
        /// cost is deducted from the user's resources.
        /// </summary>
        private void OnBuyCharacterCallback(Character character)
        {
            if (character == null) return;

            NordeRen.Instance.User.PayRes(VConfigs.Instance.GetCharInfoByUID(character.UID).cost);
            StartCharacterBoughtAnimation(character);
            VSound.Instance.PlaySelectCharacterSound(character.UID);
            VAnalytics.Instance.CharacterRecieved(
                character.UID, VAnalytics.CharBoughtSource.COLLECTION, character.ActiveSkinID
            );
        }

        /// <summary>
        /// The new UID is stored before ReturnToMainPage so its figurine check compares against the
        /// newly chosen character. The animation after it still runs because Destroy is deferred to
        /// the end of the frame.
        /// </summary>
        private void OnChooseCharacterCallback(string characterUId, bool isSuccess)
        {
            if (!string.IsNullOrEmpty(characterUId) && isSuccess)
            {
                _activeCharacterUID = characterUId;
                ReturnToMainPage();
                VSound.Instance.PlaySelectCharacterSound(characterUId);
                StartCharacterChosenAnimation();
            }
        }

        /// <summary>
        /// On success the skin cost is charged and reported, the previous selected skin icon is
        /// marked as owned, and the button switches to select so the new skin can be equipped.
        /// </summary>
        private void OnSkinBoughtCallback(string characterUId, string skinUID, bool isSuccess)
        {
            if (!string.IsNullOrEmpty(characterUId) && !string.IsNullOrEmpty(skinUID) && isSuccess)
            {
                NordeRen.Instance.User.PayRes(_allCharInfo[characterUId].skinCost);
                VAnalytics.Instance.HardCurrency(_allCharInfo[characterUId].skinCost.count, "skin_bought");

                VSound.Instance.PlaySelectCharacterSound(characterUId);
                if (_currentActiveSkinIcon != null)
                {
                    _currentActiveSkinIcon.MakeInCollectionColor();
                }

                SetBuyChooseButton(CollectionElementState.CAN_CHOOSE);
                VAnalytics.Instance.SkinRecieved(characterUId,
                    VAnalytics.CharBoughtSource.COLLECTION, skinUID);
            }
        }

        /// <summary>
        /// Clicking the character already on display does nothing. Otherwise the figurine and UI
        /// switch to it and the selection highlight moves to the clicked icon. Its new mark clears
        /// only when RemoveNewCharacter returns true and the character has no new skins left.
        /// </summary>
        private void OnCharIconClick(CollectionElementState state, string uid, bool isInPlayerTeam,
            CollectionIcon cIcon)
        {
            if (_figurineShownUID == uid)
            {
                return;
            }

            VSound.Instance.PlayUISound(UISFXHelper.UISounds.CHANGE_FIGURINE);
            _figurineShownUID = uid;
            ShowFigurine(isInPlayerTeam);
            RearrangeUI(state);
            if (_currentActiveCharIcon != null)
            {
                _currentActiveCharIcon.MakeSelectedColor(false);
            }

            _currentActiveCharIcon = cIcon;

            var removeChar = NordeRen.Instance.User.RemoveNewCharacter(uid);
            var isSomeNewSkinExists = NordeRen.Instance.User.IsSomeNewSkinForCharacterExists(uid);
            if (removeChar && !isSomeNewSkinExists)
            {
                cIcon.RemoveNewMark();
            }
        }

        /// <summary>
        /// Applies the clicked skin to the figurine currently under the stand and updates the
        /// button from the skin icon's state.
        /// </summary>
        private void OnSkinClick(string skinUID, string charUID, CollectionIcon cIcon)
        {
            ChangeSkin(skinUID, _characterParentTransform.GetChild(1).gameObject);
            // The equipped skin of a character that is not the active one is still selectable. For
            // example, clicking character B's equipped skin while A is active turns ACTIVE into
            // CAN_CHOOSE, so the button offers select instead of selected.
            if (charUID != _activeCharacterUID && cIcon.State == CollectionElementState.ACTIVE)
            {
                cIcon.State = CollectionElementState.CAN_CHOOSE;
            }

            SetBuyChooseButton(cIcon.State);
            if (_currentActiveSkinIcon != null)
            {
                _currentActiveSkinIcon.MakeSelectedColor(false);
            }

            _currentActiveSkinIcon = cIcon;

            if (_charVFX != null)
            {
                _charVFX.TurnON(_characterParentTransform.GetChild(1).gameObject.GetComponent<PlayerAnimation>()
                    .skinnedMesh);
            }

            var removeSkin =
                NordeRen.Instance.User.RemoveNewSkin(VAssets.Instance.GetCharacterIconName(charUID, skinUID));
            if (removeSkin)
            {
                cIcon.RemoveNewMark();
            }

            // Once no new skin is left for the character, its icon loses the new mark; this needs
            // charUID to be in _charViewsList.
            var isAnyNewSkinExists = NordeRen.Instance.User.IsSomeNewSkinForCharacterExists(charUID);
            if (!isAnyNewSkinExists)
            {
                _charViewsList[charUID].RemoveNewMark();
            }
        }

        /// <summary>
        /// Opens the profile panel only when the displayed UID has static info, and routes
        /// purchases made there through OnBuyCharacterCallback.
        /// </summary>
        public void ShowCharacterPanel()
        {
            if (_allCharInfo != null && _allCharInfo.ContainsKey(_figurineShownUID))
            {
                VUI.Instance.ShowCharacterProfilePanel(
                    _figurineShownUID,
                    VAssets.Instance.GetAvatarForCharacter(_figurineShownUID),
                    OnBuyCharacterCallback
                );
            }
        }

        /// <summary>
        /// When the user has no active character yet, the one on display is equipped with its shown
        /// skin, and leaving waits for the result in OnChooseCharacterCallback. With no characters
        /// at all, the panel just returns.
        /// </summary>
        private void OnClosePanelClick()
        {
            DisableUI();
            if (NordeRen.Instance.User.Profile.ActiveCharID == null)
            {
                if (NordeRen.Instance.User.Characters.Count == 0)
                {
                    GameLogger.Log("Your Collection is NULL!", GameLogger.LogLevel.ERROR);
                    ReturnToMainPage();
                    return;
                }

                NordeRen.Instance.User.SetActiveCharacter(
                    _figurineShownUID,
                    _skinShownUID,
                    (isSuccess) => { OnChooseCharacterCallback(_figurineShownUID, isSuccess); }
                );
            }
            else
            {
                var prevUID = NordeRen.Instance.User.ActiveCharacter.UID;
                ReturnToMainPage();
            }
        }

        /// <summary>
        /// Owned with state ACTIVE returns to the main page, and owned with CAN_CHOOSE equips the
        /// shown character and skin. Any other state of an owned character buys the shown skin, and
        /// a character the user does not own is bought.
        /// </summary>
        private void OnBuyChooseButtonClick()
        {
            var cInfo = _allCharInfo[_figurineShownUID];
            if (NordeRen.Instance.User.Characters.Contains(cInfo.uid))
            {
                if (currButtonState == CollectionElementState.ACTIVE)
                {
                    ReturnToMainPage();
                }
                else if (currButtonState == CollectionElementState.CAN_CHOOSE)
                {
                    var character = NordeRen.Instance.User.GetMyCharacter(cInfo.uid);
                    // The skin equip is reported only when the chosen skin differs from the one
                    // already equipped.
                    if (character!=null && character.ActiveSkinID != _skinShownUID)
                    {
                        VAnalytics.Instance.EquipSkin(cInfo.uid, _skinShownUID);
                    }

                    NordeRen.Instance.User.SetActiveCharacter(
                        cInfo.uid,
                        _skinShownUID,
                        (isSuccess) => { OnChooseCharacterCallback(cInfo.uid, isSuccess); }
                    );
                }
                else
                {
                    NordeRen.Instance.User.BuyCharSkin(
                        cInfo.uid,
                        _skinShownUID,
                        (isSuccess) => { OnSkinBoughtCallback(cInfo.uid, _skinShownUID, isSuccess); }
                    );
                }
            }
            else
            {
                NordeRen.Instance.User.BuyCharacter(
                    cInfo.uid,
                    _skinShownUID,
                    OnBuyCharacterCallback
                );
            }
        }

        /// <summary>
        /// Blocks the upper panel and clears forceClose so a destroy-time Hide will not run the
        /// closing path a second time.
        /// </summary>
        private void DisableUI()
        {
            VUI.Instance.BlockUpperPanel(true);
            forceClose = false;
        }
    }
}
