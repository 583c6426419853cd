/*
 * Drives the 3D side of a combat scene: it builds the arena, camera, character models and their
 * health-bar panels from a combat state, then plays each queued turn as animations, effects,
 * sounds and UI updates. Turns arrive through EnqueueAnimation and are played one at a time. The
 * offender's animation starts from the queue, StartDefenderAnimation is called from outside when
 * the hit lands, and OnAnimationComplete closes the turn and pulls the next one. The shared
 * _readyToPlay flag, the _models dictionary keyed by combat character ID and the current _animUnit
 * tie these steps together. InitCombatModels must run first, because most public methods return
 * early or do nothing while _models is null.
 */
using System;
using System.Linq;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using TypeDefs.Combat;
using UnityEngine.Events;
using TypeDefs.Character;
using TypeDefs.Combat.Effects;
using TypeDefs.Character.Specials;
using TypeDefs.General.Matchmaking;
using TypeDefs.Combat.Logic;

namespace NordeRen
{
    public class CombatVisualsCTR : MonoBehaviour
    {
        /// <summary>
        /// Raised through OnTurnResultPlayEvent with an animation or outcome name such as "WIN",
        /// "Death", "USE_SPECIAL" or an attack trigger; listeners receive only that string.
        /// </summary>
        public delegate void OnTurnResultEvent(string result);
        public event OnTurnResultEvent onTurnResultEvent;

        /// <summary>
        /// Delay passed to VSound.PlayVoiceSound so the announcer comment follows the defender's
        /// reaction instead of starting with it.
        /// </summary>
        private const float VOICE_COMMENT_DELAY = 0.5f;

        private GameObject _environment;
        /// <summary>
        /// Stays -1 until InitCombatModels stores the local player's combat character ID; used to
        /// decide which events and timers concern the local player.
        /// </summary>
        private int _playerID = -1;
        /// <summary>
        /// True while no turn animation is running; OnPlayAnimation clears it and
        /// OnAnimationComplete sets it again only when the queue is empty, so two turns never play
        /// at once.
        /// </summary>
        private bool _readyToPlay = true;
        private CombatVFXCTR _vfxCTR;
        private CombatSceneController _combatSceneController;
        private TypeDefs.Combat.ArenaProperties.CombatType _combatType;
        private bool _modelsInitialized;
        public bool ModelsInitialized { get { return _modelsInitialized; } }

        //Animation
        private AnimationUnit _animUnit;
        /// <summary>
        /// Keyed by combat character ID; filled once per character in InitPlayer, and every lookup
        /// by ID below depends on it.
        /// </summary>
        private Dictionary<int, CombatCharacterModel> _models;
        /// <summary>
        /// Turns waiting to be shown; dequeued only when _readyToPlay is true or straight from
        /// OnAnimationComplete.
        /// </summary>
        private Queue<AnimationUnit> _playQueue;
        /// <summary>
        /// Attack trigger names chosen at random for a non-crit offender animation.
        /// </summary>
        private List<string> _attackingAnimations;
        private int _myTeamID;

        /// <summary>
        /// Becomes true if any character loaded at init carries the "GEAR_DENIED" gear effect and
        /// is not reset anywhere in this class.
        /// </summary>
        private bool _gearDontWork;

        // Effects
        private Effect _resurrectionEffect;

        /// <summary>
        /// Order matters: the VFX controller and the collections are created before the early
        /// return, so _models is non-null even if the player lookup fails, while _modelsInitialized
        /// stays false in that case. _combatType is set before InitEnvironment because the camera
        /// choice depends on it.
        /// </summary>
        public void InitCombatModels(CombatStateInfo currentState, int playerID, DateTime timerStartTime, UnityAction<int> selectOpponentCallback = null)
        {
            _vfxCTR = gameObject.AddComponent<CombatVFXCTR>();
            _vfxCTR.InitVFX(currentState, NordeRen.Instance.MM.ArenaProps);
            _playerID = playerID;
            _models = new Dictionary<int, CombatCharacterModel>();
            _playQueue = new Queue<AnimationUnit>();
            _attackingAnimations = new List<string>() { "A", "B", "C" };
            _resurrectionEffect = null;

            // Without the local player's character there is no team to orient the scene around, so
            // initialization stops here.
            CombatCharacter playerCharacter = currentState.GetCharacterByID(_playerID);
            if (playerCharacter == null)
            {
                GameLogger.Log("There is no character in CombatState with this ID: " + _playerID, GameLogger.LogLevel.VERBOSE);
                return;
            }
            _myTeamID = playerCharacter.teamId;
            _combatType = NordeRen.Instance.MM.ArenaProps.combatType;

            if (InitEnvironment(playerCharacter.UID))
            {
                // Opponent selection by clicking exists only outside duels, so a duel passes a
                // null callback and no click components get added.
                InitPlayers(currentState, _combatType != TypeDefs.Combat.ArenaProperties.CombatType.DUEL ? selectOpponentCallback : null);
            }
            else
            {
                GameLogger.Log("Cant init invironment", GameLogger.LogLevel.ERROR);
            }
            CombatUI.Instance.battleBottomPanel.SetManaLabel(playerCharacter.Mana);
            VSound.Instance.InitCombatSFXs();
            CombatCharacter offender = currentState.GetOffender();
            if (offender != null)
            {
                // The second argument tells the UI whether the current offender is on the local
                // player's team.
                CombatUI.Instance.SetTurnIdicationText(playerCharacter.phase, playerCharacter.teamId == offender.teamId);
            }

            // Restores the opponent-selection markers when the state arrives in the middle of a
            // selection step; buttons are active only if the local player is the one selecting.
            if (_combatType != TypeDefs.Combat.ArenaProperties.CombatType.DUEL && currentState.selectInfo != null)
            {
                ShowSelectOpponentButtons(currentState.selectInfo.possibleOpponents, playerCharacter.phase == CombatCharacter.Phase.SELECT_OPP);
            }

            _modelsInitialized = true;
        }

        /// <summary>
        /// Returns true only when both the environment prefab and the camera are found. In a duel
        /// the camera is looked up by the local character's UID, otherwise the shared "groupfight"
        /// camera is used. A missing CombatSceneController or AudioSource is logged or skipped and
        /// does not fail setup.
        /// </summary>
        private bool InitEnvironment(string characterType)
        {
            if (NordeRen.Instance.MM.ArenaProps == null)
            {
                GameLogger.Log("Arena Props is null!", GameLogger.LogLevel.ERROR);
                return false;
            }
            GameObject preEnv = VAssets.Instance.GetEnvironment(NordeRen.Instance.MM.ArenaProps.environment);

            if (preEnv != null)
            {
                _environment = Instantiate(preEnv);

                GameObject cameraObject = VAssets.Instance.GetCombatCamera(_combatType == TypeDefs.Combat.ArenaProperties.CombatType.DUEL ? characterType : "groupfight");
                if (cameraObject != null)
                {
                    _combatSceneController = _environment.GetComponent<CombatSceneController>();
                    if (_combatSceneController != null)
                    {
                        _combatSceneController.SetUpCameraPosition(cameraObject);
                    }
                    else
                    {
                        GameLogger.Log("No CombatSceneController in this Arena!", GameLogger.LogLevel.ERROR);
                    }

                    AudioSource audio = _environment.GetComponentInChildren<AudioSource>();
                    if (audio != null)
                    {
                        // The arena's ambient audio follows the user's sound volume setting.
                        audio.volume = VSound.Instance.GetSoundVolume();
                    }
                }
                else
                {
                    GameLogger.Log("Camera for combat with this name is not found: " + characterType + "_camera", GameLogger.LogLevel.ERROR);
                    return false;
                }
                // The loading indicator is hidden only on success; each failure path returns false
                // and leaves it as it was.
                VUI.Instance.Loader(false);
                return true;
            }
            else
            {
                GameLogger.Log("Environment not found " + NordeRen.Instance.MM.ArenaProps.environment, GameLogger.LogLevel.ERROR);
                return false;
            }
        }

        /// <summary>
        /// Visits every character of every team. UIDs are de-duplicated so character sounds load
        /// once per character type; for example, two fighters sharing one UID trigger a single
        /// InitCombatSoundsForCharacter call.
        /// </summary>
        private void InitPlayers(CombatStateInfo currentState, UnityAction<int> selectOpponentCallback = null)
        {
            List<string> uids = new List<string>();
            foreach (Dictionary<int, CombatCharacter> team in currentState.teams.Values)
            {
                foreach (CombatCharacter character in team.Values)
                {
                    InitPlayer(character, selectOpponentCallback);
                    if (!uids.Contains(character.UID))
                    {
                        uids.Add(character.UID);
                    }
                }
            }

            for (int i = 0; i < uids.Count; i++)
            {
                VSound.Instance.InitCombatSoundsForCharacter(uids[i]);
            }
        }

        /// <summary>
        /// Needs _combatSceneController and _myTeamID from earlier setup: the model is placed on
        /// the near or far side by comparing its team with the local team. If the health-bar panel
        /// or PlayerAnimation component is missing, it returns before the model is registered in
        /// _models.
        /// </summary>
        private void InitPlayer(CombatCharacter combatCharacter, UnityAction<int> selectOpponentCallback = null)
        {
            //Getting player info
            PlayerInfo playerInfo = GetPlayerInfo(combatCharacter);

            //Initiating model
            GameObject preModel = VAssets.Instance.GetCharacterPrefab(combatCharacter.UID);
            GameObject combatModel = Instantiate(preModel);
            SetupSkin(combatModel, playerInfo.character);
            _combatSceneController.SetUpPlayerPosition(combatModel, combatCharacter.teamId == _myTeamID);

            // Initiating UI for user
            GameObject healthBarObj = Instantiate(VAssets.Instance.GetUIForCombatCharacter(), combatModel.transform, false);
            HealthBarPanel healthBarPanel = healthBarObj.GetComponent<HealthBarPanel>();
            PlayerAnimation playerAnimation = combatModel.GetComponent<PlayerAnimation>();
            if (healthBarPanel != null && playerAnimation != null)
            {
                // The panel is anchored at the animation's anchor point and offset, and receives
                // the selection callback so the health bar can also act as a selection button.
                healthBarPanel.InitHPPanel(combatCharacter, _myTeamID, playerAnimation.ancorPoint, playerAnimation.hpBarOffset, playerInfo, selectOpponentCallback);
            }
            else
            {
                GameLogger.Log("UIElements not initialized for userID = " + playerInfo.userID, GameLogger.LogLevel.ERROR);
                return;
            }

            CombatCharacterModel characterModel = combatModel.GetComponent<CombatCharacterModel>();
            characterModel.Init(combatCharacter, healthBarPanel, playerAnimation);

            if (selectOpponentCallback != null)
            {
                // Added disabled; selection is turned on later through ShowSelectOpponentButtons,
                // which enables the model's BoxCollider.
                CombatCharacterClick playerClick = combatModel.AddComponent<CombatCharacterClick>();
                playerClick.Init(selectOpponentCallback, combatCharacter.ID);
                playerClick.enabled = false;
            }

            _models.Add(combatCharacter.ID, characterModel);

            // Characters that are already dead when the scene loads get the death animation and a
            // hidden health bar right away.
            if (!combatCharacter.Live)
            {
                KillCharacter(combatCharacter.ID);
            }

            if (combatCharacter.GearEffects.Contains("GEAR_DENIED"))
            {
                _gearDontWork = true;
            }
        }

        /// <summary>
        /// Each SkinnedMeshRenderer receives its own new Material built from the skin material, so
        /// changes made to one instance do not spread to others. If no skin material is found, the
        /// prefab's own materials are left in place.
        /// </summary>
        private void SetupSkin(GameObject combatModel, TypeDefs.Character.Character character)
        {
            Material skinMat = VAssets.Instance.GetMaterialForCharacterSkin(character.UID, character.ActiveSkinID);
            SkinnedMeshRenderer[] meshRenderers = combatModel.GetComponentsInChildren<SkinnedMeshRenderer>();
            if (meshRenderers != null && skinMat != null)
            {
                foreach (SkinnedMeshRenderer meshRenderer in meshRenderers)
                {
                    meshRenderer.material = new Material(skinMat);
                }
            }
            else
            {
                GameLogger.Log("Cant find meshRenderer or a material", GameLogger.LogLevel.VERBOSE);
            }
        }

        #region Animation

        /// <summary>
        /// Ignored before InitCombatModels has created the queue. After enqueueing,
        /// CheckAvailability starts playback at once if nothing is running.
        /// </summary>
        public void EnqueueAnimation(AnimationUnit animUnit)
        {
            if (_playQueue == null)
            {
                return;
            }

            _playQueue.Enqueue(animUnit);

            CheckAvailability();
        }

        private void DequeueAnimations()
        {
            // The dequeued unit becomes the shared current turn that StartDefenderAnimation,
            // OnAnimationComplete and SaveResurrectionEffect all read.
            _animUnit = _playQueue.Dequeue();
            StartCoroutine(OnPlayAnimation());
        }

        /// <summary>
        /// Clears _readyToPlay before anything else; Unity runs a coroutine up to its first yield
        /// inside StartCoroutine, so the flag is already false when DequeueAnimations returns. In
        /// group fights the offender and the target also get their OFFENSE and DEFENSE timer
        /// indications.
        /// </summary>
        private IEnumerator OnPlayAnimation()
        {
            _readyToPlay = false;
            // Starting animation for attack 

            CombatCharacterModel offender = GetModel(_animUnit.turnResult.offense.playerID);
            if (_combatType != TypeDefs.Combat.ArenaProperties.CombatType.DUEL)
            {
                offender.GetComponent<PlayerTimer>().SetIndication(CombatCharacter.Phase.OFFENSE);
                CombatCharacterModel aim = GetModel(_animUnit.turnResult.offense.aimID);
                aim.GetComponent<PlayerTimer>().SetIndication(CombatCharacter.Phase.DEFENSE);
            }

            StartOffenderAnimation(offender, _animUnit.turnResult);
            yield return null;
        }

        /// <summary>
        /// An offender result of CRIT plays the "CRIT" trigger; otherwise Random.Range(0, 3) picks
        /// index 0, 1 or 2 of A, B or C, because the integer overload excludes its upper bound. In
        /// group fights the offender moves toward its target with that trigger; in duels it plays
        /// in place, with slow motion when the turn could be the last.
        /// </summary>
        private void StartOffenderAnimation(CombatCharacterModel offender, TurnResult result)
        {
            bool noDmg = result.data.offenderResult.resultType == PlayerTurnResult.ResultType.CRIT;
            string anim = noDmg ? "CRIT" : _attackingAnimations[UnityEngine.Random.Range(0, 3)];
            if (_combatType != TypeDefs.Combat.ArenaProperties.CombatType.DUEL)
            {
                offender.playerAnimation.MoveCloserTo(GetModel(_animUnit.turnResult.offense.aimID), anim);
            }
            else
            {
                offender.playerAnimation.slowMoActive = result.couldBeLastTurn;
                if (noDmg)
                {
                    PlayVFXForAttack("CRIT_VFX", offender.transform);
                }
                offender.playerAnimation.PlayTrigger(anim);
            }

            // Only in a duel, and only when the local player is attacking, is the attack name
            // reported to listeners.
            if (_combatType == TypeDefs.Combat.ArenaProperties.CombatType.DUEL && offender.combatCharacter.ID == _playerID)
            {
                OnTurnResultPlayEvent(anim);
            }

            CombatUI.Instance.UpdateHistoryTurn(offender.combatCharacter.ID, GetName(offender.combatCharacter.ID), true, offender.combatCharacter.teamId == _myTeamID,
                _animUnit.turnResult.data.offenderResult.resultType, offender.hpPanel.upperContainer);
        }

        /// <summary>
        /// Plays the target's reaction for the current turn; it does nothing if no turn has been
        /// dequeued yet. The outcome VFX is keyed by finalResult's name. A DODGE defender result
        /// plays "DODGE", DEFENDED or CRIT plays "HIT", and anything else falls back to "NONE".
        /// </summary>
        public void StartDefenderAnimation()
        {
            if (_animUnit != null)
            {
                PlayVFXForAttack(_animUnit.turnResult.data.finalResult.ToString(), GetModel(_animUnit.turnResult.offense.aimID).transform);
                CombatCharacterModel aim = GetModel(_animUnit.turnResult.offense.aimID);
                string anim = "NONE";

                if (_animUnit.turnResult.data.defenderResult.resultType == PlayerTurnResult.ResultType.DODGE)
                {
                    anim = "DODGE";
                }
                else if (_animUnit.turnResult.data.defenderResult.resultType == PlayerTurnResult.ResultType.DEFENDED ||
                    _animUnit.turnResult.data.defenderResult.resultType == PlayerTurnResult.ResultType.CRIT)
                {
                    anim = "HIT";
                }
                // A resurrection saved for this target is shown here as an added effect and then
                // cleared, so OnAnimationComplete will not play its VFX for the same turn.
                if (_resurrectionEffect != null && _resurrectionEffect.owner.ID == _animUnit.turnResult.offense.aimID)
                {
                    PlayForAddEffect(_resurrectionEffect, aim.transform, true);
                    _resurrectionEffect = null;
                }

                aim.playerAnimation.PlayTrigger(anim);

                PlayVoiceComment(_animUnit.turnResult.data.defenderResult.resultType, _animUnit.turnResult.data.offenderResult.resultType);

                // Duels notify listeners when the local player is the target; group fights shake
                // the group camera instead.
                if (_combatType == TypeDefs.Combat.ArenaProperties.CombatType.DUEL)
                {
                    if (_animUnit.turnResult.offense.aimID == _playerID)
                    {
                        OnTurnResultPlayEvent(anim);
                    }
                }
                else
                {
                    if (_combatSceneController != null)
                    {
                        GroupCameraRotation cameraRotation = _combatSceneController.groupCamRotation;

                        if (cameraRotation != null)
                        {
                            cameraRotation.ShakeCamera();
                        }
                    }
                }

                // Health bars take the HP values carried by the animation unit, not values from a
                // live state.
                UpdatePlayersHealth(_animUnit);
                TurnResultIndication(_animUnit.turnResult);

                CombatCharacterModel defender = GetModel(_animUnit.turnResult.offense.aimID);
                // The history entry for the defender is skipped if its model or character is
                // missing, even though the health and VFX steps above have already run.
                if (defender == null || defender.combatCharacter == null)
                {
                    return;
                }
                CombatUI.Instance.UpdateHistoryTurn(defender.combatCharacter.ID, GetName(defender.combatCharacter.ID), false, defender.combatCharacter.teamId == _myTeamID,
                    _animUnit.turnResult.data.defenderResult.resultType, defender.hpPanel.upperContainer);
            }
        }

        /// <summary>
        /// Ends the current turn. A resurrection effect still saved at this point plays its VFX,
        /// keyed by the effect uid, on its owner. Any side at 0 HP or below is killed. Then the
        /// next queued turn starts, or _readyToPlay returns to true. The combat state is notified
        /// in both cases.
        /// </summary>
        public void OnAnimationComplete()
        {
            if (_resurrectionEffect != null)
            {
                PlayVFXForAttack(_resurrectionEffect.uid, GetModel(_resurrectionEffect.owner.ID).transform);
            }
            _resurrectionEffect = null;
            if (_animUnit.aimHP <= 0)
            {
                KillCharacter(_animUnit.turnResult.offense.aimID);
            }
            if (_animUnit.offenderHP <= 0)
            {
                KillCharacter(_animUnit.turnResult.offense.playerID);
            }
            if (_playQueue.Count > 0)
            {
                DequeueAnimations();
            }
            else
            {
                _readyToPlay = true;
            }

            CombatController.Instance.CombatState.OnAnimationComplete();
        }

        /// <summary>
        /// Waits until the running turn animation has finished, so the end sequence does not cut
        /// into it. The bottom panel is then updated and the end-turn button is reset before the
        /// final sequence starts.
        /// </summary>
        private IEnumerator StartCombatEndCoroutine(CombatResult combatResult, int enemyID)
        {
            while (!_readyToPlay) { yield return null; }

            // The bottom panel is updated only when the local player has a non-null model.
            CombatCharacterModel playerModel;
            if (_models != null && _models.TryGetValue(_playerID, out playerModel) && playerModel != null)
            {
                CombatUI.Instance.UpdateBottomPanel(playerModel.combatCharacter, false);
            }
            CombatUI.Instance.UpdateEndTurnButton(false, CombatCharacter.Phase.SELECT, -1);
            StartCoroutine(PlayCombatEndCoroutine(combatResult, enemyID));
        }

        /// <summary>
        /// After a 2 second pause every timer stops and every health bar is hidden. Winning-team
        /// models play "WIN", with one event per winner, and all others are killed. A FATAL_ERROR
        /// result waits 3.5 seconds more before the connection is dropped and the result panel
        /// appears.
        /// </summary>
        private IEnumerator PlayCombatEndCoroutine(CombatResult combatResult, int currentEnemyID)
        {
            CombatUI.Instance.DisableCombatUI();

            yield return new WaitForSeconds(2.0f);


            int winTeamID = combatResult.winTeamID;

            foreach (CombatCharacterModel character in _models.Values)
            {
                StopPlayersTimer(character.combatCharacter.ID);
                character.hpPanel.DisableHPBar(true);
                if (character.combatCharacter.teamId == winTeamID)
                {
                    character.playerAnimation.PlayTrigger("WIN");
                    OnTurnResultPlayEvent("WIN");
                }
                else
                {
                    KillCharacter(character.combatCharacter.ID);
                }
            }

            if (combatResult.result == CombatResult.Result.FATAL_ERROR)
            {
                yield return new WaitForSeconds(3.5f);
            }

            CombatController.Instance.CombatState.LoseConnection();
            CombatUI.Instance.ShowBattleResultPanel(combatResult);
        }

        /// <summary>
        /// Switches the arena's grayscale effect on or off to match slow motion; if the environment
        /// has no GrayScaleArena component, nothing happens.
        /// </summary>
        public void OnSlowMotion(bool on)
        {
            if (_environment != null)
            {
                GrayScaleArena grayScaleArena = _environment.GetComponent<GrayScaleArena>();
                if (grayScaleArena != null)
                {
                    if (on)
                    {
                        grayScaleArena.On();
                    }
                    else
                    {
                        grayScaleArena.Off();
                    }
                }
            }
        }

        /// <summary>
        /// Passes the turn's final result to the VFX controller for the on-screen result
        /// indication.
        /// </summary>
        public void TurnResultIndication(TurnResult res)
        {
            if (_vfxCTR == null || res == null || _vfxCTR == null)
            {
                return;
            }
            _vfxCTR.TurnResultIndication(res.data.finalResult);
        }

        /// <summary>
        /// The owner's model is looked up with the dictionary indexer, so the owner must be
        /// registered. The aim transform stays null when useMove.aim is not a known model. Nothing
        /// is played while state is USING; other states play the special or consumable VFX and the
        /// "USE_SPECIAL" trigger.
        /// </summary>
        public void PlayVFXForSM(UseMove useMove, CombatCharacter owner, CombatStateCTR.AnimationState state, int hp = 0, bool consum = false)
        {
            if (_models == null || owner == null || _vfxCTR == null)
            {
                return;
            }
            CombatCharacterModel model = _models[owner.ID];
            Transform aim = null;
            if (_models.ContainsKey(useMove.aim))
            {
                aim = _models[useMove.aim].transform;
            }

            CombatCharacterModel playerModel = null;
            if (_models.TryGetValue(_playerID, out playerModel))
            {
                if (playerModel != null && playerModel.combatCharacter != null)
                {
                    if (owner.teamId != playerModel.combatCharacter.teamId)
                    {
                        // Moves by invisible enemies are rewritten to the "INVISIBLE" move ID, so
                        // the local player sees a generic effect; this changes the passed UseMove
                        // object itself.
                        if (!owner.visible)
                        {
                            useMove.moveID = "INVISIBLE";
                        }
                    }
                }
            }

            if (state != CombatStateCTR.AnimationState.USING)
            {
                if (!consum)
                {
                    _vfxCTR.UseSM(useMove, model.transform, aim);
                }
                else
                {
                    _vfxCTR.UseConsum(useMove, model.transform, aim);
                }

                model.playerAnimation.PlayTrigger("USE_SPECIAL");
                if (owner.ID == _playerID)
                {
                    OnTurnResultPlayEvent("USE_SPECIAL");
                }
            }
        }

        public void PlayVFXForEffect(EffectAffect effectAffect, bool isWaitingState)
        {
            if (_vfxCTR == null || _models == null)
            {
                return;
            }
            _vfxCTR.EffectAffect(effectAffect, _models[effectAffect.aim].transform);

            // The hit reaction plays only in the waiting state and only for damage, for example
            // deltaHP -5; a heal such as +5 shows only the VFX.
            if (isWaitingState && effectAffect.deltaHP < 0)
            {
                _models[effectAffect.aim].playerAnimation.PlayTrigger("HIT");
            }
        }

        public void PlayForAddEffect(Effect effect, Transform pos, bool toAdd)
        {
            if (_vfxCTR == null)
            {
                return;
            }

            if (toAdd)
            {
                _vfxCTR.EffectADD(effect, pos);
            }
            else
            {
                _vfxCTR.EffectREMOVE(effect, pos);
            }
        }


        /// <summary>
        /// Plays a named one-off VFX on the given transform; it reads _vfxCTR without a null check,
        /// so it relies on InitCombatModels having run.
        /// </summary>
        public void PlayVFXForAttack(string id, Transform transform)
        {
            _vfxCTR.OtherEffect(id, transform);
        }

        #endregion

        #region SoundComment

        /// <summary>
        /// Only DEFENDED and DODGE defender results get a voice line, with the crit variant when
        /// the offender critted; every other result stays silent.
        /// </summary>
        private void PlayVoiceComment(PlayerTurnResult.ResultType defenderRes, PlayerTurnResult.ResultType offenderRes)
        {
            switch (defenderRes)
            {
                case PlayerTurnResult.ResultType.DEFENDED:
                    VSound.Instance.PlayVoiceSound(offenderRes == PlayerTurnResult.ResultType.CRIT ? CombatSFX.VoiceSound.HIT_CRIT : CombatSFX.VoiceSound.DEFENDED, VOICE_COMMENT_DELAY);
                    break;
                case PlayerTurnResult.ResultType.DODGE:
                    VSound.Instance.PlayVoiceSound(offenderRes == PlayerTurnResult.ResultType.CRIT ? CombatSFX.VoiceSound.MISS_CRIT : CombatSFX.VoiceSound.MISS, VOICE_COMMENT_DELAY);
                    break;
            }
        }

        /// <summary>
        /// With dance set, the model's Animator bool "Dance" is switched on and is not switched off
        /// here.
        /// </summary>
        public void ShowSticker(int combatCharID, StickerType stickerType, bool dance = false)
        {
            if (_models != null)
            {
                _models[combatCharID].hpPanel.ShowSticker(stickerType);
                if (dance)
                {
                    _models[combatCharID].playerAnimation.animator.SetBool("Dance", true);
                }
            }
        }

        #endregion

        /// <summary>
        /// Applies the HP values from a full state to every health bar. When a character has 0 HP
        /// or below and no turn is playing, it either starts the next queued turn or tells the
        /// combat state that animation is complete. Once a turn has started, _readyToPlay is false,
        /// so later dead characters in the same pass do not start another one.
        /// </summary>
        public void UpdateEveryonesHealth(CombatStateInfo state)
        {
            if (_models == null)
            {
                return;
            }
            foreach (Dictionary<int, CombatCharacter> team in state.teams.Values)
            {
                foreach (CombatCharacter character in team.Values)
                {
                    _models[character.ID].hpPanel.UpdateHealth(character.HP);

                    if (character.HP <= 0 && _readyToPlay)
                    {
                        if (_playQueue.Count > 0)
                        {
                            DequeueAnimations();
                        }
                        else
                        {
                            CombatController.Instance.CombatState.OnAnimationComplete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any modelled character that is missing from the new state or no longer alive is killed;
        /// KillCharacter ignores characters already marked dead.
        /// </summary>
        public void KIllOnNextTurn(CombatStateInfo combatStateInfo)
        {
            if (_models != null)
            {
                foreach (CombatCharacterModel character in _models.Values)
                {
                    CombatCharacter newState = combatStateInfo.GetCharacterByID(character.combatCharacter.ID);
                    if (newState == null || !newState.Live)
                    {
                        KillCharacter(character.combatCharacter.ID);
                    }
                }
            }
        }

        /// <summary>
        /// The target and the offender are updated from the animation unit's aimHP and offenderHP;
        /// both IDs must exist in _models.
        /// </summary>
        public void UpdatePlayersHealth(AnimationUnit unit)
        {
            if (_models != null)
            {
                _models[unit.turnResult.offense.aimID].hpPanel.UpdateHealth(unit.aimHP);
                _models[unit.turnResult.offense.playerID].hpPanel.UpdateHealth(unit.offenderHP);
            }
        }

        /// <summary>
        /// Dead characters are skipped, so their armor and damage panels keep their last values.
        /// </summary>
        public void UpdateDmgArmorOnNewTurn(CombatStateInfo combatStateInfo)
        {
            foreach (Dictionary<int, CombatCharacter> team in combatStateInfo.teams.Values)
            {
                foreach (CombatCharacter character in team.Values)
                {
                    CombatCharacterModel model = GetModel(character.ID);
                    if (model != null && model.hpPanel != null && character.Live)
                    {
                        model.hpPanel.UpdateArmorPanel(character.armor, character.dmg);
                    }
                }
            }
        }

        /// <summary>
        /// Both models turn to face each other at once, but only when the first character is alive
        /// and both IDs are known.
        /// </summary>
        public void RotatePairs(int id1, int id2)
        {
            if (_models != null && _models.ContainsKey(id1) && _models.ContainsKey(id2))
            {
                if (_models[id1].combatCharacter.Live)
                {
                    StartCoroutine(RotateOpponents(_models[id1].transform, _models[id2].transform));
                    StartCoroutine(RotateOpponents(_models[id2].transform, _models[id1].transform));
                }
            }
        }

        /// <summary>
        /// Each model's timer shows its character's new phase, or NONE if the character is gone
        /// from the state. OFFENSE and SELECT_OPP also start a countdown. For the local player the
        /// end button gets the remaining time minus the time passed since timerTime; for example,
        /// 30 seconds left and a timer started 4 seconds ago gives 26.
        /// </summary>
        public void UpdateTurnIndication(CombatStateInfo state, DateTime timerTime)
        {
            if (_models == null)
            {
                return;
            }
            foreach (CombatCharacterModel character in _models.Values)
            {
                CombatCharacter newState = state.GetCharacterByID(character.combatCharacter.ID);
                character.hpPanel.UpdateTurnIndication(newState);

                if (newState != null)
                {
                    if (_combatType != TypeDefs.Combat.ArenaProperties.CombatType.DUEL)
                    {
                        RotatePairs(newState.ID, newState.currentEnemyID);
                    }

                    character.GetComponent<PlayerTimer>().SetIndication(newState.phase);
                    if (newState.phase == CombatCharacter.Phase.OFFENSE || newState.phase == CombatCharacter.Phase.SELECT_OPP)
                    {
                        character.GetComponent<PlayerTimer>().TurnIndicationOn(newState.remainedTurnTime, timerTime);
                        if (newState.ID == _playerID)
                        {
                            CombatUI.Instance.StartTimerOnEndButton((float)(newState.remainedTurnTime - (DateTime.Now - timerTime).TotalSeconds));
                        }
                    }
                }
                else
                {
                    character.GetComponent<PlayerTimer>().SetIndication(CombatCharacter.Phase.NONE);
                }
            }
        }

        /// <summary>
        /// Writes new phases into the passed state objects: SELECT_OPP for the offender, SELECT for
        /// possible opponents and NONE for everyone else. Only the offender's countdown is started.
        /// </summary>
        public void ClearTurnIndicationForSelect(int offenderID, List<int> possibleOpponents, CombatStateInfo stateInfo, bool isMyTurn, DateTime timerTime)
        {
            if (_models == null)
            {
                return;
            }
            ShowSelectOpponentButtons(possibleOpponents, isMyTurn);

            foreach (CombatCharacterModel character in _models.Values)
            {
                CombatCharacter newState = stateInfo.GetCharacterByID(character.combatCharacter.ID);
                if (newState != null)
                {
                    if (newState.ID == offenderID)
                    {
                        newState.phase = CombatCharacter.Phase.SELECT_OPP;
                        character.GetComponent<PlayerTimer>().TurnIndicationOn(newState.remainedTurnTime, timerTime);

                        if (newState.ID == _playerID)
                        {
                            CombatUI.Instance.StartTimerOnEndButton((float)(newState.remainedTurnTime - (DateTime.Now - timerTime).TotalSeconds));
                        }
                    }
                    else if (possibleOpponents.Contains(newState.ID))
                    {
                        newState.phase = CombatCharacter.Phase.SELECT;
                    }
                    else
                    {
                        newState.phase = CombatCharacter.Phase.NONE;
                    }
                    character.GetComponent<PlayerTimer>().SetIndication(newState.phase);
                }
                else
                {
                    character.GetComponent<PlayerTimer>().SetIndication(CombatCharacter.Phase.NONE);
                }
            }
        }

        /// <summary>
        /// The ID must be present in _models once models exist, because the dictionary indexer is
        /// used.
        /// </summary>
        public void StopPlayersTimer(int id)
        {
            if (_models != null)
            {
                _models[id].GetComponent<PlayerTimer>().TurnIndicationOff();
            }
        }

        /// <summary>
        /// Characters without a model are ignored. The team flag lets the panel show the effect as
        /// friendly or hostile.
        /// </summary>
        public void ProcessAddRemoveEffect(CombatCharacter cc, Effect effect, bool toAdd)
        {
            if (_models == null || cc == null)
            {
                return;
            }
            if (_models.ContainsKey(cc.ID))
            {
                HealthBarPanel hp = _models[cc.ID].hpPanel;

                if (hp != null)
                {
                    hp.AddRemoveEffect(cc, cc.teamId == _myTeamID, effect, toAdd);
                }

                PlayForAddEffect(effect, _models[cc.ID].transform, toAdd);
            }
        }

        /// <summary>
        /// Copying the delegate is not needed here because the event is raised only from this
        /// component's own methods.
        /// </summary>
        public void OnTurnResultPlayEvent(string result)
        {
            if (onTurnResultEvent != null)
            {
                onTurnResultEvent(result);
            }
        }

        /// <summary>
        /// The opponents' timer indications are always cleared and the selection VFX marks their
        /// positions. Only on the local player's turn are their select buttons and colliders
        /// enabled, so they can be clicked. Every ID in the list must be a registered model.
        /// </summary>
        public void ShowSelectOpponentButtons(List<int> opponents, bool isMyTurn)
        {
            if (_models == null)
            {
                return;
            }

            List<Transform> opponentsPos = new List<Transform>();
            for (int i = 0; i < opponents.Count; i++)
            {
                CombatCharacterModel model = _models[opponents[i]];
                if (isMyTurn)
                {
                    model.hpPanel.EnableSelectOpponentButton(true);
                    model.GetComponent<BoxCollider>().enabled = true;
                }

                model.GetComponent<PlayerTimer>().SetIndication(CombatCharacter.Phase.NONE);
                opponentsPos.Add(model.transform);
            }

            if (_vfxCTR != null)
            {
                _vfxCTR.SelectOpponent(opponentsPos);
            }
        }

        /// <summary>
        /// Turns off the button and collider on every model, not only on the previous opponents,
        /// and clears the selection markers.
        /// </summary>
        public void DisableSelectOpponentButtons()
        {
            if (_models == null)
            {
                return;
            }

            foreach (CombatCharacterModel character in _models.Values)
            {
                character.hpPanel.EnableSelectOpponentButton(false);
                character.GetComponent<BoxCollider>().enabled = false;
            }

            if (_vfxCTR != null)
            {
                _vfxCTR.SelectOpponent(null);
            }
        }

        /// <summary>
        /// Returns null only before initialization; an unknown ID makes the dictionary indexer
        /// throw KeyNotFoundException.
        /// </summary>
        public CombatCharacterModel GetModel(int id)
        {
            if (_models == null)
            {
                GameLogger.Log("Models are not initiated yet!", GameLogger.LogLevel.ERROR);
                return null;
            }
            return _models[id];
        }

        public string GetName(int iD)
        {
            if (_models == null)
            {
                return string.Empty;
            }
            return _models[iD].playersName;
        }

        public bool GearDontWork()
        {
            return _gearDontWork;
        }

        /// <summary>
        /// Keeps only one resurrection at a time: the effect is stored only if none is held (or the
        /// held one has no uid) and the character is the current turn's target. It sets the
        /// effect's owner and expects a turn to be current, because it reads _animUnit.
        /// </summary>
        public bool SaveResurrectionEffect(Effect effect, CombatCharacter combatCharacter)
        {
            if (_resurrectionEffect == null || string.IsNullOrEmpty(_resurrectionEffect.uid))
            {
                if (combatCharacter.ID == _animUnit.turnResult.offense.aimID)
                {
                    _resurrectionEffect = effect;
                    _resurrectionEffect.owner = combatCharacter;
                    return true;
                }
            }
            return false;
        }

        #region Service

        /// <summary>
        /// Without models there is nothing to animate, so the connection is dropped and the result
        /// shown at once; otherwise the end sequence waits for the running turn.
        /// </summary>
        public void ProcessCombatEnd(CombatResult combatResult, int id)
        {
            if (_models == null)
            {
                CombatController.Instance.CombatState.LoseConnection();
                CombatUI.Instance.ShowBattleResultPanel(combatResult);
            }
            else
            {
                StartCoroutine(StartCombatEndCoroutine(combatResult, id));
            }
        }

        /// <summary>
        /// Starts the next turn only when one is queued and nothing is playing; this is the single
        /// entry point EnqueueAnimation uses.
        /// </summary>
        public void CheckAvailability()
        {
            if (_playQueue.Count > 0 && _readyToPlay)
            {
                DequeueAnimations();
            }
        }

        /// <summary>
        /// The isDead flag makes repeated calls play the death animation, VFX and health-bar hiding
        /// only once. The duel "Death" event, however, fires on every call made for the local
        /// player's ID, whether or not the model was already dead.
        /// </summary>
        private void KillCharacter(int id)
        {
            if (_models == null)
            {
                return;
            }

            if (_models.ContainsKey(id))
            {
                CombatCharacterModel model = _models[id];
                if (!model.isDead)
                {
                    model.isDead = true;
                    model.playerAnimation.PlayTrigger("Death");
                    PlayVFXForAttack("DEAD_VFX", model.transform);
                    model.hpPanel.DisableHPBar(false);
                }
            }
            if (id == _playerID && NordeRen.Instance.MM.ArenaProps.combatType == TypeDefs.Combat.ArenaProperties.CombatType.DUEL)
            {
                OnTurnResultPlayEvent("Death");
            }
        }

        /// <summary>
        /// Looks up the character's entry by matching playerID within its own team's party list,
        /// and returns null when there is no match info or no match.
        /// </summary>
        private PlayerInfo GetPlayerInfo(CombatCharacter cc)
        {
            MatchInfo info = NordeRen.Instance.MM.MatchInfo;
            if (info == null)
            {
                return null;
            }

            foreach (PartyPlayerInfo ppi in info.teams[cc.teamId])
            {
                if (ppi.mInfo.playerID == cc.ID)
                {
                    return ppi.pInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Each step turns player1 5% of the way toward player2 and adds the frame's deltaTime,
        /// until about one second has been counted. LookAt then snaps it exactly onto the target,
        /// whatever the easing reached.
        /// </summary>
        private IEnumerator RotateOpponents(Transform player1, Transform player2)
        {
            float time = 0f;
            while (time < 1.0f)
            {
                var rot = Quaternion.LookRotation(player2.position - player1.position);
                player1.rotation = Quaternion.Slerp(player1.rotation, rot, 0.05f);
                time += Time.deltaTime;
                yield return new WaitForSeconds(Time.deltaTime);
            }
            player1.transform.LookAt(player2);
            yield return null;
        }

        #endregion
    }
}
