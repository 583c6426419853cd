/*
 * Drives a guided tutorial on the local client as a step-driven state machine over three scenes'
 * worth of UI: character choice, two scripted combats and a main-menu walkthrough ending on the
 * league map. StartTutorial loads config hints and scripted moves and subscribes to server events
 * and scene loads. SceneLoaded then starts either the combat or the main-menu part. UI scripts
 * push the flow forward through ChangeTutorLocalStep and the public pointer methods, which share
 * one pointer object, one RaycastBlocker target list and one queue of dialogue hints consumed
 * strictly in call order. Server step responses advance _step, which picks the branch on the next
 * Main load and tells the two battles apart.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

using DG.Tweening;
using ExitGames.Client.Photon;

namespace NordeRen
{
    /// <summary>
    /// Only local tutorial management
    /// </summary>
    public class TutorialManager : AMonoSingleton<TutorialManager>
    {
        /// <summary>
        /// Base scale of the pointer on both axes; a negative X value mirrors it horizontally.
        /// </summary>
        private const float POINTER_SCALE = 1.25f;
        /// <summary>
        /// Steps of the local flow; only the combat steps, START_MAIN, ENTER_NAME, LEAGUE and
        /// SLIDE_LEAGUE have transitions in ChangeTutorLocalStep.
        /// </summary>
        public enum TutorialStep
        {
            CHOOSING_CHARACTER,
            START_COMBAT,
            COMBAT_USE_SPECIAL,
            COMBAT_ATTACK,
            COMBAT_WAIT,
            COMBAT_PLAY,
            START_MAIN,
            ENTER_NAME,
            CHESTS,
            DRAG_N_DROP,
            LEAGUE,
            SLIDE_LEAGUE,
            END
        }

        #region Private members
        /// <summary>
        /// Count of server step responses received without error; it is both the number sent with
        /// the next GetStep and the value IsSecondBattle and SceneLoaded branch on.
        /// </summary>
        private int _step;

        /// <summary>
        /// Character IDs parsed from the step 0 response; StartTutorial shows the choose panel only
        /// if this is already filled.
        /// </summary>
        private List<string> _charsList;
        private GameObject _canvas;
        private Transform _menuUI;
        private RaycastBlocker _raycastBlocker;
        private Image _tutorialRaycaster;
        private GameObject _pointer;
        /// <summary>
        /// Config hints in order; every ShowDialogueWindow call takes the next one, so adding or
        /// reordering dialogue calls shifts every later text.
        /// </summary>
        private Queue<string> _dialogues;
        private TutorialStep _currentStep;

        /// <summary>
        /// Scripted moves for the current combat, one entry per turn, each entry a comma-separated
        /// list of move IDs.
        /// </summary>
        private Queue<string> _playersSpecials;
        /// <summary>
        /// Moves still to point at during the current turn, filled from one _playersSpecials entry.
        /// </summary>
        private Queue<string> _specialsThisTurn;

        private BattleBottomPanel _battleBottomPanel;
        private DialoguePanel _activeDialoguePanel;
        /// <summary>
        /// Reward read from the step 4 response and shown by EndTutorial; stays null if that
        /// response had no reward.
        /// </summary>
        private TypeDefs.General.Reward _prizeList;

        /// <summary>
        /// Drag source and drop target that StartSequence animates the pointer between.
        /// </summary>
        private Transform _dragNDropElement;
        private Transform _emptySlotTransform;

        /// <summary>
        /// Looping pointer tween for drag-and-drop; it is killed before every restart and when the
        /// drag animation is turned off.
        /// </summary>
        private Sequence _sequence;
        #endregion

        public LeagueMapPanel leagueMapPanel;
        /// <summary>
        /// Next analytics step number; SendAnalytics advances it after every call, whether the
        /// event is sent or skipped.
        /// </summary>
        public int AnalyticsStep;

        public TypeDefs.Tutorial.TutorialInfo TutorInfo { get; private set; }
        public bool TutorialIsInProgress { get; private set; }
        public TutorialStep CurrentStep { get { return _currentStep; } }

        public int TutorLastStep {
            // Persisted across sessions in PlayerPrefs; the default of -1 lets every positive step
            // be sent the first time.
            get { return PlayerPrefs.GetInt("TUTORIAL_LAST_STEP", -1); }
            set { PlayerPrefs.SetInt("TUTORIAL_LAST_STEP", value); }
        }

        protected override bool DontDOnLoad { get { return true; } }

        #region AMonoSingleton implementation
        protected override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Runs when DestroyTutorial removes the object; without these removals the server and the
        /// scene manager would keep calling handlers on a destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            if (VServer.Exist)
            {
                VServer.Instance.RemoveEventCallback(TypeDefs.Codes.EventCode.MatchFound, OnGameEvent);
                VServer.Instance.RemoveEventCallback(TypeDefs.Codes.EventCode.OnCombatEnd, OnGameEvent);
                VServer.Instance.RemoveEventCallback(TypeDefs.Codes.EventCode.TutorialCompleted, OnGameEvent);
            }

            SceneManager.sceneLoaded -= SceneLoaded;
        }
        #endregion



        /// <summary>
        /// Starts the tutorial with info from the configs
        /// </summary>
        public void StartTutorial()
        {
            // The flag is set before the config check, so it stays true even if the config is
            // missing and the method returns early.
            TutorialIsInProgress = true;
            SendAnalytics(1);

            SetCurrentStep(TutorialStep.CHOOSING_CHARACTER);
            // Only filled once the step 0 response has arrived; otherwise no character panel is
            // shown here.
            if (_charsList != null)
                VUI.Instance.InstantiateChooseFigurePanel(_charsList);

            TutorInfo = VConfigs.Instance.GetTutorialInfo();
            // Returning here skips the event and scene subscriptions, so no scene part of the
            // tutorial will start.
            if (TutorInfo == null)
            {
                GameLogger.Log("TutorInfo = null", GameLogger.LogLevel.ERROR);
                return;
            }

            // The first combat uses the moves of combatsData[0]; StartSecondCombat reloads them
            // from combatsData[1].
            GetSpecialInfoForCombat(TutorInfo.combatsData[0].UID);

            _dialogues = new Queue<string>();
            foreach (var s in TutorInfo.hints)
            {
                _dialogues.Enqueue(s);
            }

            VServer.Instance.AddEventCallback(TypeDefs.Codes.EventCode.MatchFound, OnGameEvent);
            VServer.Instance.AddEventCallback(TypeDefs.Codes.EventCode.OnCombatEnd, OnGameEvent);
            VServer.Instance.AddEventCallback(TypeDefs.Codes.EventCode.TutorialCompleted, OnGameEvent);

            SceneManager.sceneLoaded += SceneLoaded;
        }

        /// <summary>
        /// Replaces any earlier list; empty entries are dropped, so "a,,b," gives a and b.
        /// </summary>
        public void SetAvailableCharacters(string data)
        {
            _charsList = new List<string>();
            string[] chars = data.Split(',');
            foreach (var s in chars)
            {
                if (s == null || s.Length <= 0)
                    continue;

                _charsList.Add(s);
            }
        }

        /// <summary>
        /// Async; _step only changes when OnTutorialStepResponse runs, so code right after this
        /// call still sees the number that was sent.
        /// </summary>
        public void GetStep(int stepNum)
        {
            VServer.Instance.OPS.GetTutorialStep(stepNum, OnTutorialStepResponse);
        }

        /// <summary>
        /// Advances the flow from whichever step is current; unlisted steps are ignored. Example in
        /// combat: moves ["a,b", "c"] point to a, then b, then the end-turn button; after the turn,
        /// COMBAT_WAIT points to c on the next call.
        /// </summary>
        public void ChangeTutorLocalStep()
        {
            switch (_currentStep)
            {
                case TutorialStep.START_COMBAT:
                    CheckSpecialsInfo();
                    break;
                case TutorialStep.COMBAT_USE_SPECIAL:
                    OnUseSpecial();
                    break;
                case TutorialStep.COMBAT_ATTACK:
                    OnTurnClick();
                    break;
                case TutorialStep.COMBAT_WAIT:
                    // Starts the next scripted turn, or free play once the move entries are used
                    // up.
                    CheckSpecialsInfo();      //if there is nothing to use
                    break;
                case TutorialStep.COMBAT_PLAY:
                    break;
                case TutorialStep.START_MAIN:
                    SetCurrentStep(TutorialStep.ENTER_NAME);
                    SetDragAndDropAnimation(false);
                    break;
                case TutorialStep.ENTER_NAME:
                    SetCurrentStep(TutorialStep.CHESTS);
                    break;
                case TutorialStep.LEAGUE:
                    Destroy(_pointer);
                    HideDialogueWindow();
                    _activeDialoguePanel = VUI.Instance.ShowDialogueWindow(DequeueDialogues(), 4);
                    // Adds the new dialogue to the blocker's targets next to the existing ones
                    // rather than replacing them.
                    _raycastBlocker._targets.Add(_activeDialoguePanel.GetComponent<RectTransform>());
                    SendAnalytics(30);

                    SetCurrentStep(TutorialStep.SLIDE_LEAGUE);
                    break;
                case TutorialStep.SLIDE_LEAGUE:
                    // END is set before the slide, and EndTutorial runs only as the slide's
                    // completion callback, so with no leagueMapPanel the tutorial never ends here.
                    SetCurrentStep(TutorialStep.END);

                    if (leagueMapPanel != null)
                        leagueMapPanel.SlideLeagueMap(10, 0, EndTutorial);
                    break;
            }
        }

        public void HideDialogueWindow()
        {
            if (_activeDialoguePanel != null)
               _activeDialoguePanel.Hide();
        }

        /// <summary>
        /// A positive forcedStep jumps the counter; 0 or no argument sends the current counter. A
        /// step at or below the persisted last step is only logged, e.g. last step 13 and
        /// SendAnalytics(11) sends nothing and leaves AnalyticsStep at 12.
        /// </summary>
        public void SendAnalytics(int forcedStep = -1)
        {
            if (forcedStep > 0)
                AnalyticsStep = forcedStep;

            if (AnalyticsStep <= TutorLastStep)
            {
                GameLogger.Log("Event has already been recorded: " + AnalyticsStep, GameLogger.LogLevel.WARNING);
                AnalyticsStep++;
                return;
            }

            VAnalytics.Instance.TutorialStep(AnalyticsStep);

            TutorLastStep = AnalyticsStep;
            AnalyticsStep++;
        }

        /// <summary>
        /// Also clears every blocker target, not just the pointer.
        /// </summary>
        public void DestroyPointer()
        {
            Destroy(_pointer);
            _raycastBlocker._targets.Clear();
            HideDialogueWindow();
        }




        #region Private methods
        /// <summary>
        /// Handles the answer to GetStep using _step as the step that was requested, which assumes
        /// answers arrive in request order.
        /// </summary>
        private void OnTutorialStepResponse(OperationResponse response, bool error)
        {
            // Returning before the increment means the next GetStep asks for the same step again.
            if (error)
                return;

            GameLogger.Log("Tutorial step response!" + _step, GameLogger.LogLevel.VERBOSE);
            foreach (var keyVal in response.Parameters)
                GameLogger.Log(string.Format("[ {0} : {1} ]", (TypeDefs.Codes.ResponseParameterCode)keyVal.Key, keyVal.Value), GameLogger.LogLevel.VERBOSE);

            // Step 0 carries the comma-separated character list; step 4 carries the collection,
            // profile and reward. Other steps are only logged.
            if (_step == 0)
            {
                if (response.Parameters.ContainsKey((byte)TypeDefs.Codes.ResponseParameterCode.StringData))
                {
                    string chars = response.Parameters[(byte)TypeDefs.Codes.ResponseParameterCode.StringData].ToString();

                    if (chars != null && chars.Length > 0)
                        SetAvailableCharacters(chars);
                    else
                        GameLogger.Log("No Characters for Tutorial Initialization!", GameLogger.LogLevel.ERROR);
                }
                else
                    GameLogger.Log("No Response for Tutorial Initialization!", GameLogger.LogLevel.ERROR);
            }
            else if (_step == 4)
            {
                if (response.Parameters.ContainsKey((byte)TypeDefs.Codes.ResponseParameterCode.BoolData))
                {
                    // A false flag skips collection, profile and reward, but _step still advances
                    // below.
                    bool isSuccess = (bool)response.Parameters[(byte)TypeDefs.Codes.ResponseParameterCode.BoolData];

                    if (isSuccess)
                    {
                        if (response.Parameters.ContainsKey((byte)TypeDefs.Codes.ResponseParameterCode.CharactersCollection))
                        {
                            var collection = TypeDefs.Utils.Serializable<TypeDefs.Character.CharactersCollection>.FromByteArray((byte[])response.Parameters[(byte)TypeDefs.Codes.ResponseParameterCode.CharactersCollection]);
                            NordeRen.Instance.User.UpdateMyCollection(collection);
                        }
                        else
                            GameLogger.Log("No collection in server response", GameLogger.LogLevel.ERROR);

                        byte profileByteCode = (byte)TypeDefs.Codes.ResponseParameterCode.UserProfile;
                        if (response.Parameters.ContainsKey(profileByteCode))
                        {
                            var profile = TypeDefs.Utils.Serializable<TypeDefs.General.UserProfile>.FromByteArray((byte[])response.Parameters[profileByteCode]);
                            if (profile != null)
                            {
                                NordeRen.Instance.User.SetProfile(profile);
                            }
                        }


                        if (response.Parameters.ContainsKey((byte)TypeDefs.Codes.ResponseParameterCode.Reward))
                        {
                            _prizeList = TypeDefs.Utils.Serializable<TypeDefs.General.Reward>.FromByteArray((byte[])response.Parameters[(byte)TypeDefs.Codes.ResponseParameterCode.Reward]);

                            // The reward is kept for the end panel while the inventory refresh is
                            // requested now.
                            NordeRen.Instance.User.UpdateInventory();
                        }
                        else
                            GameLogger.Log("No prize in server response", GameLogger.LogLevel.ERROR);
                    }
                }
            }

            _step++;
        }

        /// <summary>
        /// TutorialCompleted and OnCombatEnd fall through without action apart from the log; only
        /// MatchFound changes anything.
        /// </summary>
        private void OnGameEvent(TypeDefs.Codes.EventCode eCode, Dictionary<byte, object> parameters)
        {
            switch (eCode)
            {
                case TypeDefs.Codes.EventCode.MatchFound:
                    GameLogger.Log("!!! MatchFound", GameLogger.LogLevel.VERBOSE);
                    // A match found after the tutorial finished removes the tutorial object
                    // instead of forwarding the event.
                    if (TutorialIsInProgress)
                        NordeRen.Instance.MM.ProcessMatchFoundEvent(parameters);
                    else
                        DestroyTutorial();
                    break;
                case TypeDefs.Codes.EventCode.OnCombatEnd:
                    GameLogger.Log("!!! Combat End", GameLogger.LogLevel.VERBOSE);
                    break;
            }
        }

        /// <summary>
        /// Scene names choose the part to set up; any other scene does nothing.
        /// </summary>
        void SceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if(scene.name == "Main")
            {
                // Requested before the branch; _step is not yet incremented, so the check below
                // uses the number just sent.
                GetStep(_step);

                // Before step 4 the menu walkthrough starts from START_MAIN; from step 4 on, the
                // flow jumps to LEAGUE and points at the rating button.
                if (TutorialIsInProgress && _step < 4)
                {
                    StartMainScenePart();
                    SendAnalytics(11);
                }
                else
                {
                    StartMainScenePart();
                    SendAnalytics(29);

                    SetCurrentStep(TutorialStep.LEAGUE);
                    ChangeRaycast(VUI.Instance.GetUpperMenu().ratingButton.transform);
                }
            }
            else if(scene.name == "Combat")
            {
                StartCombatPart();
                // True once three step responses have arrived, e.g. steps 0, 1 and 2 give _step 3.
                if (IsSecondBattle())
                {
                    SendAnalytics(28);
                }
            }
        }




        /// <summary>
        /// Rebuilds both move queues, dropping anything left from the previous combat.
        /// </summary>
        private void GetSpecialInfoForCombat(string UID)
        {
            var tmpList = TutorInfo.GetPlayerMoves(UID);
            _playersSpecials = new Queue<string>();
            _specialsThisTurn = new Queue<string>();

            foreach (var str in tmpList)
            {
                _playersSpecials.Enqueue(str);
            }
        }

        /// <summary>
        /// Returns a fallback key when hints run out, so a dialogue is still shown.
        /// </summary>
        private string DequeueDialogues()
        {
            if (_dialogues.Count > 0)
            {
                return _dialogues.Dequeue();
            }
            
            return "SID_MISSING_DIALOGUE";
        }

        private void SetCurrentStep(TutorialStep step)
        {
            _currentStep = step;
        }
        #region Pointer helpers
        private void InstanstiatePointer()
        {
            // A missing prefab leaves _pointer null; callers that use _pointer right after will
            // then fail.
            GameObject go = VAssets.Instance.GetTutorialPrefab("Pointer");
            if (go == null)
            {
                GameLogger.Log("The pointer for tutorial is missing", GameLogger.LogLevel.ERROR);
                return;
            }

            // Created under the overlay canvas without keeping world position; callers reparent it
            // to the element it points at.
            _pointer = Instantiate(go, _canvas.transform, false);
        }

        private void SetPointerParent(Transform target)
        {
            if (_pointer == null)
                InstanstiatePointer();

            if (_pointer != null)
            {
                // Resetting local position after the reparent puts the pointer on the target's
                // pivot.
                _pointer.transform.SetParent(target.transform, false);
                _pointer.transform.localPosition = Vector3.zero;
            }
        }

        private void SetDragAndDropAnimation(bool toDrag)
        {
            if (_pointer != null)
            {
                // The Animator is off while dragging so the tween sequence alone drives the
                // transform.
                _pointer.GetComponent<Animator>().enabled = !toDrag;

                if (toDrag)
                {
                    // Reparenting to the canvas keeps the world-space tween moves from being
                    // offset by the element's transform.
                    _pointer.transform.SetParent(_canvas.transform);
                    StartSequence(_dragNDropElement.position);
                }
                else
                {
                    _sequence.Kill();
                    _pointer.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                }
            }
        }
        #endregion

        #region Raycast helpers
        /// <summary>
        /// Replaces every blocker target with this one element, so callers that need more targets
        /// add them afterwards.
        /// </summary>
        private void ChangeRaycastTarget(RectTransform target, bool showPointer = true)
        {
            _raycastBlocker._targets.Clear();
            _raycastBlocker._targets.Add(target);

            if (showPointer)
                SetPointerParent(target.transform);
        }
        #endregion
        #endregion









        #region MainMenuScene Methods
        /**********************************************************MAIN MENU METHODS**********************************************************/
        private void StartMainScenePart()
        {
            // Needs a MenuUI and an object tagged OverlayCanvas in the scene; the character click
            // stays off until the walkthrough allows it.
            _menuUI = FindObjectOfType<MenuUI>().transform;
            _menuUI.GetComponent<MenuCharacterClick>().enabled = false;

            SetCurrentStep(TutorialStep.START_MAIN);

            _canvas = GameObject.FindGameObjectWithTag("OverlayCanvas");
            // A new blocker component is added on each call, and EndTutorial removes one of them.
            _raycastBlocker = _canvas.AddComponent<RaycastBlocker>();
            _tutorialRaycaster = Instantiate(
                VAssets.Instance.GetTutorialPrefab("TutorialRaycaster"),
                _canvas.transform,
                false).GetComponent<Image>();
        }

        /// <summary>
        /// Acts only while the step is START_MAIN, so later calls from the chest UI are ignored.
        /// </summary>
        public void CheckTheChests(Transform paidChest)
        {
            if (_currentStep != TutorialStep.START_MAIN)
                return;

            _activeDialoguePanel = VUI.Instance.ShowDialogueWindow(DequeueDialogues(), 5, false, false);

            InstanstiatePointer();
            ChangeRaycastTarget(paidChest.GetComponent<RectTransform>(), true);
        }

        /// <summary>
        /// moves the pointer to free chest and adds raycast to it
        /// </summary>
        /// <param name="chestTransform">Chest transform position</param>
        public void PointToFreeChest(Transform chestTransform)
        {
            SendAnalytics(13);

            // The old dialogue is hidden before the new one is shown; the reverse order would hide
            // the new hint.
            ChangeRaycast(chestTransform, hidePrevDialogue: true);
            _activeDialoguePanel = VUI.Instance.ShowDialogueWindow(DequeueDialogues(), 5, false, false);
        }

        public void ShowCharacterPart()
        {
            SendAnalytics(15);

            SetPointerParent(_canvas.transform);
            // ChangeRaycast turns this raycaster off again on its next call.
            _tutorialRaycaster.enabled = true;
            
            // Places the pointer at the screen projection of the world object tagged CharPos,
            // since that target is not a UI element.
            _pointer.transform.position = Camera.main.WorldToScreenPoint(GameObject.FindGameObjectWithTag("CharPos").transform.position);
            ChangeRaycastTarget(_menuUI.GetComponent<RectTransform>());
        }

        /// <summary>
        /// Changes raycast and pointer target
        /// </summary>
        public void ChangeRaycast(Transform element, bool isDragIcon= false, bool hidePrevDialogue = false, bool showPointer = true, bool flipX = false, bool flipY = false)
        {
            if (element != null)
                ChangeRaycastTarget(element.GetComponent<RectTransform>(), showPointer);

            if (hidePrevDialogue)
                HideDialogueWindow();

            _tutorialRaycaster.enabled = false;
            
            if(showPointer && _pointer != null)
            {
                _pointer.transform.localScale = new Vector3(flipX ? -POINTER_SCALE : POINTER_SCALE, POINTER_SCALE);
                if (flipY)
                {
                    _pointer.transform.DOLocalMove(new Vector3(60.0f, 37.0f), 0);
                    _pointer.transform.DOLocalRotate(new Vector3(0.0f, 0.0f, 25.0f), 0);
                }
            }

            // Always called, so any running drag loop stops unless isDragIcon is true.
            SetDragAndDropAnimation(isDragIcon);
        }

        /// <summary>
        /// removes all raycast targets
        /// </summary>
        public void ClearRaycasts()
        {
            _raycastBlocker._targets.Clear();
        }

        public void ChoosePVP(Transform pvpTransform)
        {
            // The offsets below run after ChangeRaycast because it parents the pointer and resets
            // its local position.
            ChangeRaycast(pvpTransform, flipX: true);
            _pointer.transform.DOLocalMoveX(-180, 0);
            _pointer.transform.DOLocalRotate(new Vector3(0.0f, 0.0f, 25.0f), 0);
            SendAnalytics(24);
        }

        public void SetDragNDroppingElements(DragIcon dragElement, Transform myElementsContainer)
        {
            // The hint is shown even when no drag element was passed; _dragNDropElement then keeps
            // its previous value.
            _activeDialoguePanel = VUI.Instance.ShowDialogueWindow(DequeueDialogues(), 0, false, false);

            _emptySlotTransform = myElementsContainer;
            if (dragElement != null)
            {
                _dragNDropElement = dragElement.transform;
            }
            else
                GameLogger.Log("Not enough UnCommon specials for this character!", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// Sets the drag and drop pointer
        /// </summary>
        public void SetDragNDropSpecial()
        {
            SendAnalytics(20);
            SetCurrentStep(TutorialStep.DRAG_N_DROP);
            _raycastBlocker._targets.Clear();
            ChangeRaycast(_dragNDropElement.transform, true, true);

            _activeDialoguePanel = VUI.Instance.ShowDialogueWindow(DequeueDialogues(), 3, false, false);
        }

        /// <summary>
        /// ChangeTutorLocalStep has no case for DRAG_N_DROP, so this stays true until another
        /// method sets the step.
        /// </summary>
        public bool DragNDropInProgress()
        {
            return _currentStep == TutorialStep.DRAG_N_DROP;
        }

        public void RaycastToUpgradeButton(Transform upgradeButton)
        {
            ChangeRaycast(upgradeButton, showPointer: true);
            _activeDialoguePanel = VUI.Instance.ShowDialogueWindow(DequeueDialogues(), 0, false, false);
        }

        public void RaycastToUpgradeSMPanel(Transform overlayButtonTransform)
        {
            StartCoroutine(RaycastToUpgradeSMPanelCoroutine(overlayButtonTransform));
        }

        /// <summary>
        /// The one-second wait uses scaled time before pointing at the button and lifting the
        /// pointer 300 units.
        /// </summary>
        IEnumerator RaycastToUpgradeSMPanelCoroutine(Transform overlayButtonTransform)
        {
            yield return new WaitForSeconds(1.0f);

            ChangeRaycast(overlayButtonTransform, showPointer: true);
            _pointer.transform.DOLocalMoveY(300.0f, 0);
        }

        public void Return(Transform backButton)
        {
            SendAnalytics(21);

            // Hides the upgrade hint and uses the flipY offset and tilt for the back button.
            ChangeRaycast(backButton.transform, hidePrevDialogue: true, flipY: true);
        }

        public void ReturnToBattlePage()
        {
            // Turned off again here because it is disabled by StartMainScenePart only once.
            _menuUI.GetComponent<MenuCharacterClick>().enabled = false;

            ChangeRaycast(_menuUI.GetComponent<MenuUI>().bottomMenuPanel.fightButton.transform);
            _pointer.transform.DOLocalRotate(new Vector3(0.0f, 0.0f, 115.0f), 0);
            _pointer.transform.DOLocalMove(new Vector3(0.0f, 50.0f, 0.0f), 0);
            SendAnalytics(23);
        }

        public void StartConsumablesPart(ConsumDropSlot consumDropSlot, Transform mySlot)
        {
            HideDialogueWindow();
            // The dialogue is hidden now, while the pointer and new hint only appear after the
            // half-second delay.
            StartCoroutine(InitConsumablesPart(consumDropSlot, mySlot));
        }


        /// <summary>
        /// Keeps a popup reachable alongside the current target; passing false removes the same
        /// RectTransform.
        /// </summary>
        public void AddPopUpToRaycast(Transform transform, bool toAdd = true)
        {
            if (toAdd)
            {
                _raycastBlocker._targets.Add(transform.GetComponent<RectTransform>());
            }
            else
            {
                _raycastBlocker._targets.Remove(transform.GetComponent<RectTransform>());
            }
        }

        IEnumerator InitConsumablesPart(ConsumDropSlot consumDropSlot, Transform mySlot)
        {
            yield return new WaitForSeconds(0.5f);

            // Both ends are set before ChangeRaycast, which starts the loop to
            // _emptySlotTransform.
            _emptySlotTransform = mySlot;
            _dragNDropElement = consumDropSlot.transform;

            ChangeRaycast(consumDropSlot.transform, true);
            _activeDialoguePanel = VUI.Instance.ShowDialogueWindow(DequeueDialogues(), 5, false, false);
            // Added after ChangeRaycast, since that call leaves only the drag source as a target.
            _raycastBlocker._targets.Add(mySlot.GetComponent<RectTransform>());
        }

        /// <summary>
        /// Loop with -1 repeats forever: jump to startPoint, pulse the scale, glide to the drop
        /// slot in one second, pulse again.
        /// </summary>
        public void StartSequence(Vector3 startPoint)
        {
            _sequence.Kill();
            _sequence = DOTween.Sequence();

            _sequence.Append(_pointer.transform.DOMove(startPoint, 0));
            _sequence.Append(_pointer.transform.DOScale(1.5f, 0.3f));
            _sequence.Append(_pointer.transform.DOScale(1.2f, 0.3f));
            _sequence.Append(_pointer.transform.DOMove(_emptySlotTransform.position, 1));
            _sequence.Append(_pointer.transform.DOScale(1.5f, 0.3f));

            _sequence.SetLoops(-1);
        }

        /// <summary>
        /// Shows the reward stored from the step 4 response, then removes the tutorial UI and the
        /// manager.
        /// </summary>
        private void EndTutorial()
        {
            SendAnalytics(31);
            VAnalytics.Instance.TutorialEnd();

            VUI.Instance.ShowNewResPanel(_prizeList, VLocale.Instance.Text("SID_TUTOR_PRIZE_TEXT"), true, false);
            TutorialIsInProgress = false;

            if (_canvas.GetComponent<RaycastBlocker>() != null)
            {
                Destroy(_canvas.GetComponent<RaycastBlocker>());
            }

            Destroy(_tutorialRaycaster.gameObject);

            DestroyTutorial();
        }

        /// <summary>
        /// Destroying the object runs OnDestroy, which unsubscribes the event and scene handlers.
        /// </summary>
        public void DestroyTutorial()
        {
            VUI.Instance.ShowCollectionNotification();
            Destroy(gameObject);
        }
        #endregion










        #region CombatScene Methods
        /// <summary>
        /// Reloads moves for the second combat and requests the next step; the loader stays on
        /// until other code hides it.
        /// </summary>
        public void StartSecondCombat()
        {
            VUI.Instance.Loader(true);

            SendAnalytics(27);

            GetSpecialInfoForCombat(TutorInfo.combatsData[1].UID);
            GetStep(_step);

            _raycastBlocker._targets.Clear();
        }

        /// <summary>
        /// Only the first battle advances the combat steps on attack events.
        /// </summary>
        public void ProcessAttackEvent(string turnResult)
        {
            if (!IsSecondBattle())
                ChangeTutorLocalStep();
        }

        private void StartCombatPart()
        {
            SetCurrentStep(TutorialStep.START_COMBAT);
            CombatUI.Instance.historyPanel.HidePanel();

            _canvas = GameObject.FindGameObjectWithTag("OverlayCanvas");
            // The blocker goes on the CombatUI under the overlay canvas rather than on the canvas
            // itself.
            _raycastBlocker = _canvas.GetComponentInChildren<CombatUI>().gameObject.AddComponent<RaycastBlocker>();
            _battleBottomPanel = FindObjectOfType<BattleBottomPanel>();

            if (_battleBottomPanel == null)
                GameLogger.Log("BattlePanel object was not found!", GameLogger.LogLevel.ERROR);
        }

        /// <summary>
        /// Takes the next turn's entry and splits it into the moves to point at; with none left,
        /// the player plays freely on the bottom panel.
        /// </summary>
        private void CheckSpecialsInfo()
        {
            if (_playersSpecials.Count > 0)
            {
                var specList = _playersSpecials.Dequeue().Split(',');
                SetCurrentStep(TutorialStep.COMBAT_USE_SPECIAL);

                foreach (var spec in specList)
                {
                    _specialsThisTurn.Enqueue(spec);
                }

                PointToSpecialMove();
            }
            else
            {
                SetCurrentStep(TutorialStep.COMBAT_PLAY);
                if (_pointer != null)
                {
                    Destroy(_pointer);
                }

                ChangeRaycastTarget(_battleBottomPanel.GetComponent<RectTransform>(), true);
                _activeDialoguePanel = VUI.Instance.ShowDialogueWindow(DequeueDialogues(), 4);
            }
        }

        private void PointToSpecialMove(bool changeDialogues = true)
        {
            if (_specialsThisTurn.Count > 0)
            {
                var sm = _specialsThisTurn.Dequeue();
                // Trimmed because IDs in an entry like "a, b" keep the space after the comma.
                var element = _battleBottomPanel.GetSMElement(sm.Trim());

                if (element != null)
                {
                    if (changeDialogues)
                        _activeDialoguePanel = VUI.Instance.ShowDialogueWindow(DequeueDialogues(), 4, false, false);

                    InstanstiatePointer();
                    ChangeRaycastTarget(element.GetComponent<RectTransform>(), true);
                }
                else
                {
                    if (!IsSecondBattle())
                        SendAnalytics();

                    _activeDialoguePanel = VUI.Instance.ShowDialogueWindow(DequeueDialogues(), 4);
                    GameLogger.Log("Player doesn't have this move in hand: " + sm, GameLogger.LogLevel.ERROR);

                    SetCurrentStep(TutorialStep.COMBAT_PLAY);
                    ChangeRaycastTarget(_battleBottomPanel.GetComponent<RectTransform>(), true);

                    if (_pointer != null)
                        Destroy(_pointer);
                }
                
            }
        }

        /// <summary>
        /// Points at the next move of the turn without a new hint, or at the end-turn button once
        /// the turn's moves are used.
        /// </summary>
        private void OnUseSpecial()
        {
            if (_specialsThisTurn.Count > 0)
            {
                Destroy(_pointer);
                PointToSpecialMove(false);
            }
            else
            {
                HideDialogueWindow();

                SetCurrentStep(TutorialStep.COMBAT_ATTACK);
                ChangeRaycastTarget(_battleBottomPanel.endTurnButton.GetComponent<RectTransform>(), true);
                _activeDialoguePanel = VUI.Instance.ShowDialogueWindow(DequeueDialogues(), 4, false, false);
            }

            SendAnalytics();
        }

        /// <summary>
        /// The next ChangeTutorLocalStep call from COMBAT_WAIT starts the next scripted turn.
        /// </summary>
        private void OnTurnClick()
        {
            SetCurrentStep(TutorialStep.COMBAT_WAIT);
            SendAnalytics();
            HideDialogueWindow();
            Destroy(_pointer);
        }

        public bool IsSecondBattle()
        {
            return _step > 2;
        }
        #endregion
    }
}
