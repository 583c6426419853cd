/*
 * Runs the client side of a turn-based combat from server events. Each subscribed event code lands
 * in a thread-safe queue. A coroutine hands each queued event to a worker thread that decodes its
 * parameters into typed fields, then dispatches the decoded event on the main thread. Dispatch is
 * gated by an animation state: while a turn result animates (IN_TURN), new events are parked in a
 * second queue and replayed in arrival order once OnAnimationComplete is called. Handlers refresh
 * the cached combat state and update the visuals, combat UI and tutorial for the local player,
 * whose ID comes from the start-combat event. Player actions go out through the server operations
 * object, and combat end triggers a profile refresh and an analytics summary built against data
 * captured at combat start.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ExitGames.Client.Photon;
using TypeDefs.Codes;
using TypeDefs.Combat;
using TypeDefs.Combat.Logic;
using TypeDefs.Consumables;
using TypeDefs.General.Matchmaking;
using TypeDefs.Resources;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace NordeRen
{
    public class CombatStateCTR : MonoBehaviour
    {
        /// <summary>
        /// States the dispatcher checks. Only IN_TURN blocks event handling. USING marks a special
        /// move or consumable effect in play. THINKING and WAITING both allow dispatch, but they
        /// change how effects and supply stickers are shown.
        /// </summary>
        public enum AnimationState
        {
            NONE,
            THINKING,
            WAITING,
            USING,
            IN_TURN,
            DEAD
        }

        /// <summary>
        /// Server-side ID of the local character. It stays -1 until a start-combat event carries
        /// CombatCharID, and while it is -1, RefreshCombatState leaves _currentPhase untouched.
        /// </summary>
        private int _playerID = -1;
        /// <summary>
        /// Enemy the local player targets. It is taken from the character at start and re-read
        /// after every finished animation, then used as the aim of special moves and passed to the
        /// combat-end visuals.
        /// </summary>
        private int _currentEnemyID = -1;
        /// <summary>
        /// Local character's phase, re-read from each refreshed state once _playerID is known; it
        /// decides whether the UI shows offense controls.
        /// </summary>
        private CombatCharacter.Phase _currentPhase;

        /// <summary>
        /// Turn-result events waiting to animate; QueueTurnResults and OnAnimationComplete each
        /// take out the oldest one.
        /// </summary>
        private Queue<CombatEvent> _consequense = null;
        private CombatSceneController _sceneCTR = null;
        /// <summary>
        /// Local time stamped at combat start and whenever a turn result reaches dispatch; visuals
        /// use it for turn indication and timers.
        /// </summary>
        private DateTime _turnResultTime;
        private TurnResult _turnResult = null;
        /// <summary>
        /// Last combat state received. Nearly every handler looks characters up in it, so the
        /// start-combat event must set it before those handlers run.
        /// </summary>
        private CombatStateInfo _currentState = null;
        private AnimationState _animationState = AnimationState.NONE;

        /// <summary>
        /// Events that arrived while a turn animation was playing, kept in arrival order for
        /// ProcessEnqueuedEvents.
        /// </summary>
        private Queue<CombatEvent> _combatEvent;

        /// <summary>
        /// Time.time at combat start, set by InitAnalyticaData; combat duration for analytics is
        /// measured from it.
        /// </summary>
        private float _startBattleTime = -1;
        /// <summary>
        /// Snapshot of the local character's consumables at start, padded to two slots, compared at
        /// combat end to see which were used.
        /// </summary>
        private List<Consumable> _consumablesOnStart = null;
        private CombatVisualsCTR CombatVisuals => AMonoSingleton<CombatController>.Instance.CombatVisuals;

        public BattlePerfomance battlePerfomance = null;

        // Filled on the main thread and emptied by the decoding worker thread.
        private ConcurrentQueue<CombatEvent> _unprocesedEvents = null;

        /// <summary>
        /// Cap on undecoded events. It applies only before the battle models exist; past it, the
        /// oldest event is dropped.
        /// </summary>
        private int _queueMaxSize = 10;

        /// <summary>
        /// Guard that keeps at most one ProcessCombatEventCoroutine draining the queue at a time.
        /// </summary>
        private bool _processCombatEventCoroutineIsRunning = false;

        /// <summary>
        /// Removes the server callbacks so a destroyed component receives no further events.
        /// </summary>
        private void OnDestroy()
        {
            Unsubscribe();
        }

        /// <summary>
        /// Must run before combat events arrive, since it creates the turn-result and replay queues
        /// the handlers use.
        /// </summary>
        public void Init()
        {
            // Without a server instance no callbacks are registered, but the queues and the
            // WAITING state below are still set up.
            if (AMonoSingleton<VServer>.Exist)
            {
                // One handler serves every code; OnGameEvent only queues the event, and
                // ProcessGameEvent later switches on the code.
                AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.StartCombat, OnGameEvent);
                AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.OnTurnResult, OnGameEvent);
                AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.OnSelectOpponent, OnGameEvent);
                AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.OnNextTurn, OnGameEvent);
                AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.OnCombatEnd, OnGameEvent);
                AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.OnUseSpecialMove, OnGameEvent);
                AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.OnUseConsumable, OnGameEvent);
                AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.OnEffectAffect, OnGameEvent);
                AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.OnAddEffect, OnGameEvent);
                AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.OnRemoveEffect, OnGameEvent);
                AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.OnAddSpecials, OnGameEvent);
                AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.OnRemoveSpecials, OnGameEvent);
                AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.OnAddMana, OnGameEvent);
                AMonoSingleton<VServer>.Instance.AddEventCallback(EventCode.SendSticker, OnGameEvent);
            }

            _consequense = new Queue<CombatEvent>();
            _combatEvent = new Queue<CombatEvent>();
            SetAnimationState(AnimationState.WAITING);
        }

        /// <summary>
        /// Order matters: InitCombatVars sets _currentState and _playerID, which the visuals need
        /// to build the models and register the opponent-selection callback.
        /// </summary>
        private void InitCombat(CombatEvent newEvent)
        {
            SetAnimationState(AnimationState.THINKING);
            InitCombatVars(newEvent);
            CombatVisuals.InitCombatModels(_currentState, _playerID, _turnResultTime, OnSelectOpponentClick);
            // Turns on the performance tracker whose data SendAnalytics later sends.
            battlePerfomance.enabled = true;
        }

        private void InitCombatVars(CombatEvent newEvent)
        {
            // Runs before _playerID is read below. On the first start event, _playerID is still
            // -1, so the phase refresh inside is skipped and the phase is taken from the character
            // at 111.
            RefreshCombatState(newEvent);

            // If the event lacks the ID, the previous _playerID is kept.
            if (newEvent.parameters.ContainsKey((byte) EventParameterCode.CombatCharID))
            {
                _playerID = (int) newEvent.parameters[(byte) EventParameterCode.CombatCharID];
            }

            CombatCharacter myCharacter = _currentState.GetCharacterByID(_playerID);

            // If the local character is not in the state, the enemy, phase and analytics baseline
            // all stay unset.
            if (myCharacter != null)
            {
                _currentEnemyID = myCharacter.currentEnemyID;
                _currentPhase = myCharacter.phase;
                InitAnalyticaData(myCharacter.Consumables);
            }
        }

        /// <summary>
        /// Replaces _currentState only when the event carries a CombatState parameter; otherwise
        /// the previous state stays in use.
        /// </summary>
        private void RefreshCombatState(CombatEvent newEvent)
        {
            var parameterCode = (byte) EventParameterCode.CombatState;

            if (newEvent.parameters.ContainsKey(parameterCode))
            {
                // Prefers the object the worker thread already decoded; only when that is missing
                // is the raw byte array deserialized here, on the calling thread.
                CombatStateInfo cs = newEvent.cState;
                if (cs == null)
                {
                    cs = Serializable<CombatStateInfo>.FromByteArray((byte[]) newEvent.parameters[parameterCode]);
                }

                _currentState = cs;

                if (_playerID != -1)
                {
                    _currentPhase = _currentState.GetCharacterByID(_playerID).phase;
                }
            }
        }

        /// <summary>
        /// Expects _currentState to already hold the state from the same event, which
        /// ProcessTurnResultEvent guarantees by refreshing the state first.
        /// </summary>
        private void RefreshTurnResult(CombatEvent newEvent)
        {
            var parameterCode = (byte) EventParameterCode.TurnResult;

            if (newEvent.parameters.ContainsKey(parameterCode))
            {
                _turnResult = newEvent.turnResult;

                var myChar = _currentState.GetCharacterByID(_playerID);

                // The end-turn button is disabled only when the local player was the attacker; a
                // defender's controls are not touched here.
                if (_turnResult.offense.playerID == _playerID)
                {
                    AMonoSingleton<CombatUI>.Instance.UpdateEndTurnButton(false, myChar.phase, myChar.waitTurns);
                }

                CombatVisuals.DisableSelectOpponentButtons();
                AMonoSingleton<CombatUI>.Instance.UpdateBottomPanel(_currentState.GetCharacterByID(_playerID), false);

                var attacker = _currentState.GetCharacterByID(_turnResult.offense.playerID);
                if (attacker != null)
                {
                    CombatVisuals.StopPlayersTimer(attacker.ID);
                }

                // Carries the target's HP, the attacker's HP and a flag for whether the local
                // player is involved. For example, with local ID 2, an attack by 5 on 2 gives
                // true, while 5 on 7 gives false.
                AnimationUnit animUnit = new AnimationUnit(_turnResult,
                    _currentState.GetCharacterByID(_turnResult.offense.aimID).HP,
                    _currentState.GetCharacterByID(_turnResult.offense.playerID).HP,
                    _turnResult.offense.aimID == _playerID || _turnResult.offense.playerID == _playerID);

                CombatVisuals.EnqueueAnimation(animUnit);
                // From here on, ProcessGameEvent parks every incoming event until
                // OnAnimationComplete replays them.
                SetAnimationState(AnimationState.IN_TURN);

                // The tutorial only hears about attacks made by the local player, as the name of
                // the offender's result type.
                if (AMonoSingleton<TutorialManager>.Exist &&
                    AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress && _turnResult.offense.playerID == _playerID)
                {
                    AMonoSingleton<TutorialManager>.Instance.ProcessAttackEvent(_turnResult.data.offenderResult.resultType.ToString());
                }
            }
        }

        /// <summary>
        /// Called when a turn animation ends. A pending turn result is refreshed and enqueued
        /// first, which sets IN_TURN again. The state is still forced to WAITING afterwards, and
        /// ProcessEnqueuedEvents then replays parked events until one of them starts another
        /// animation.
        /// </summary>
        public void OnAnimationComplete()
        {
            if (_consequense.Count > 0)
            {
                ProcessTurnResultEvent(_consequense.Dequeue());
            }

            CombatVisuals.UpdateTurnIndication(_currentState, _turnResultTime);
            CombatCharacter myCharacter = _currentState.GetCharacterByID(_playerID);
            AMonoSingleton<CombatUI>.Instance.ShowUI(myCharacter, _currentPhase == CombatCharacter.Phase.OFFENSE,
                _currentState.GetOffender());
            SetAnimationState(AnimationState.WAITING);
            ProcessEnqueuedEvents();
            // The target can change during a turn, so it is re-read from the freshest state after
            // each animation.
            _currentEnemyID = _currentState.GetCharacterByID(_playerID).currentEnemyID;
        }
        
        /// <summary>
        /// The response handler is empty; incoming SendSticker events are shown by
        /// ProcessSendStickerEvent.
        /// </summary>
        public void SendSticker(StickerType stickerType)
        {
            AMonoSingleton<VServer>.Instance.OPS.SendSticker(stickerType, OnSendStickerResponse);
        }

        /// <summary>
        /// Requires a combat state to have been received; it reads from _currentState directly.
        /// </summary>
        public CombatCharacter GetCharacterByID(int id)
        {
            return _currentState.GetCharacterByID(id);
        }

        /// <summary>
        /// The turn sent carries only the player ID. The end-turn button and bottom panel are
        /// disabled at once, without waiting for the response, which CombatController handles.
        /// </summary>
        private void OnEndTurnClick()
        {
            PlayerTurn myTurn = GetTurnObject();
            AMonoSingleton<VServer>.Instance.OPS.MakeTurn(myTurn, AMonoSingleton<CombatController>.Instance.OnTurnResponse);
            var myChar = _currentState.GetCharacterByID(_playerID);

            if(myChar != null)
            {
                AMonoSingleton<CombatUI>.Instance.UpdateEndTurnButton(false, myChar.phase,
                    myChar.waitTurns);
                AMonoSingleton<CombatUI>.Instance.UpdateBottomPanel(myChar, false);
            }
            else
            {
                GameLogger.Log("MyCharacter is null!", GameLogger.LogLevel.ERROR);
            }
        }

        /// <summary>
        /// The aim is read fresh from the current state, unlike OnSpecialMoveClick, which uses the
        /// cached _currentEnemyID.
        /// </summary>
        private void OnConsumableClick(string consumID)
        {
            TypeDefs.Character.Specials.UseMove consum = new TypeDefs.Character.Specials.UseMove();
            consum.moveID = consumID;
            consum.aim = _currentState.GetCharacterByID(_playerID).currentEnemyID;
            consum.owner = _playerID;
            AMonoSingleton<VServer>.Instance.OPS.UseConsumable(consum,
                AMonoSingleton<CombatController>.Instance.OnUseConsumableResponse);
        }

        /// <summary>
        /// A null move is ignored. The request names the move by uid, with the local player as
        /// owner and the cached enemy as aim.
        /// </summary>
        private void OnSpecialMoveClick(TypeDefs.Character.SMBase specialMove)
        {
            if (specialMove == null)
            {
                return;
            }

            TypeDefs.Character.Specials.UseMove sm = new TypeDefs.Character.Specials.UseMove
            {
                moveID = specialMove.uid,
                owner = _playerID,
                aim = _currentEnemyID
            };

            AMonoSingleton<VServer>.Instance.OPS.UseSpecial(sm, AMonoSingleton<CombatController>.Instance.OnUseSpecialResponse);
        }

        /// <summary>
        /// Handed to the visuals at InitCombat as the opponent button callback. The buttons are
        /// disabled right after sending, and the response is only logged.
        /// </summary>
        public void OnSelectOpponentClick(int id)
        {
            SelectOpponentInfo soi = new SelectOpponentInfo();
            soi.selectResult = id;
            soi.offenderID = _playerID;
            GameLogger.Log("ON SELECT!!! " + id, GameLogger.LogLevel.VERBOSE);
            AMonoSingleton<VServer>.Instance.OPS.SelectOpponent(soi, (OperationResponse response, bool error) =>
            {
                GameLogger.Log("ON SELECT RESPONSE!", GameLogger.LogLevel.VERBOSE);
            });
            
            CombatVisuals.DisableSelectOpponentButtons();
        }
        
        private PlayerTurn GetTurnObject()
        {
            PlayerTurn playerTurn = new PlayerTurn();
            playerTurn.playerID = _playerID;

            return playerTurn;
        }

        /// <summary>
        /// Stops as soon as a replayed event sets IN_TURN, leaving the rest parked for the next
        /// OnAnimationComplete. For example, with [AddEffect, TurnResult, NextTurn] parked,
        /// AddEffect is handled, TurnResult starts an animation, and NextTurn waits.
        /// </summary>
        private void ProcessEnqueuedEvents()
        {
            while (_combatEvent.Count > 0 && _animationState != AnimationState.IN_TURN)
            {
                CombatEvent combatEvent = _combatEvent.Dequeue();
                ProcessGameEvent(combatEvent);
            }

            // If no replayed event started an animation, the controller settles in THINKING.
            if (_animationState != AnimationState.IN_TURN)
            {
                SetAnimationState(AnimationState.THINKING);
            }
        }

        public void LoseConnection()
        {
            Unsubscribe();
        }

        /// <summary>
        /// Only USING returns to THINKING, so a turn result that set IN_TURN during the effect is
        /// not overwritten.
        /// </summary>
        public void OnUseSpecialMoveEnd()
        {
            if (_animationState == AnimationState.USING)
            {
                SetAnimationState(AnimationState.THINKING);
            }
        }

        public void SetAnimationState(AnimationState state)
        {
            _animationState = state;
        }

        /// ANSWERS ///////////////////////////////////////////////////////////
        private void OnSendStickerResponse(OperationResponse response, bool error)
        {
        }

        /// <summary>
        /// Removes the same fourteen codes Init registers; the order of removal differs but the set
        /// is the same.
        /// </summary>
        private void Unsubscribe()
        {
            if (AMonoSingleton<VServer>.Exist)
            {
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.StartCombat, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.OnSelectOpponent, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.OnTurnResult, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.OnNextTurn, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.OnCombatEnd, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.OnUseSpecialMove, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.OnUseConsumable, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.OnEffectAffect, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.OnAddEffect, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.OnRemoveEffect, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.OnAddSpecials, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.OnRemoveSpecials, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.OnAddMana, OnGameEvent);
                AMonoSingleton<VServer>.Instance.RemoveEventCallback(EventCode.SendSticker, OnGameEvent);
            }
        }

        /// <summary>
        /// Copies the consumable list and pads it to two slots with placeholder consumables whose
        /// uid is "empty" and count 1. For example, a single consumable A gives [A, empty], and an
        /// empty list gives [empty, empty].
        /// </summary>
        private void InitAnalyticaData(List<Consumable> consumables)
        {
            _consumablesOnStart = new List<Consumable>(consumables);
            if (_consumablesOnStart.Count < 2)
            {
                for (int i = _consumablesOnStart.Count; i < 2; i++)
                {
                    Consumable consum =
                        new Consumable(new ConsumableData(), 1);
                    consum.data.uid = "empty";
                    _consumablesOnStart.Add(consum);
                }
            }

            // The start time is taken here, so combat duration is counted from the first start
            // event that found the local character.
            _startBattleTime = Time.time;
        }

        /// <summary>
        /// Builds one combat-end analytics record. The parts are the arena name, the bot count, the
        /// gems earned, the gear rarities, the sorted deck uids and levels, and the start
        /// consumables with a used flag for each. All are joined with "/" and sent with the elapsed
        /// time. Nothing is sent without matchmaking data or a local character.
        /// </summary>
        public void SendAnalytics(CombatResult combatResult)
        {
            string arenaName = string.Empty;
            
            if (AMonoSingleton<NordeRen>.Instance.MM != null)
            {
                ArenaProperties arenaProps = AMonoSingleton<NordeRen>.Instance.MM.ArenaProps;
                
                if (arenaProps != null)
                {
                    // A clan boss fight is reported under its combat type; every other arena is
                    // reported under its sub-type. Without arena properties, the name stays empty.
                    switch (arenaProps.combatSubType)
                    {
                        case ArenaProperties.CombatSubType.MY_CLAN_BOSS:
                             arenaName = arenaProps.combatType.ToString();
                            break;                        
                        default:
                            arenaName = arenaProps.combatSubType.ToString();
                            break;
                    }
                }

                // Any player whose userID is zero or negative is counted as a bot, across all
                // teams.
                int botCounter = 0;
                MatchInfo myInfo = AMonoSingleton<NordeRen>.Instance.MM.MatchInfo;
                foreach (List<PartyPlayerInfo> team in myInfo.teams.Values)
                {
                    foreach (PartyPlayerInfo player in team)
                    {
                        if (player.pInfo.userID <= 0)
                        {
                            botCounter++;
                        }
                    }
                }

                int gemResult = 0;
                if (combatResult != null)
                {
                    if (combatResult.reward != null)
                    {
                        if (combatResult.reward.ress != null)
                        {
                            for (int k = 0; k < combatResult.reward.ress.Count; k++)
                            {
                                Resource res = combatResult.reward.ress[k];

                                // Only the first GEMS entry of each list counts. For example,
                                // reward GEMS 5 and bonus GEMS 3 give 8, and a second GEMS entry
                                // in either list is ignored.
                                if (res.type == ResType.GEMS)
                                {
                                    gemResult += res.count;
                                    break;
                                }
                            }

                            // Bonus gems are checked only inside this branch, so they count only
                            // when the main reward has a resource list.
                            if (combatResult.bonusReward != null && combatResult.bonusReward.ress != null)
                            {
                                for (int k = 0; k < combatResult.bonusReward.ress.Count; k++)
                                {
                                    Resource res = combatResult.bonusReward.ress[k];

                                    if (res.type == ResType.GEMS)
                                    {
                                        gemResult += res.count;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                CombatCharacter myCharacter = _currentState.GetCharacterByID(_playerID);

                if (myCharacter == null)
                {
                    GameLogger.Log("Can't retrieve analytics for CC!", GameLogger.LogLevel.ERROR);
                    return;
                }

                //проходимся по всем в команде пока не найдем меня и получаем мои гиры
                string myGears = string.Empty;
                // Scans only the local character's own team for the entry whose playerID matches
                // it, then stops at the first hit.
                foreach (PartyPlayerInfo owner in myInfo.teams[myCharacter.teamId])
                {
                    if (owner.mInfo.playerID == myCharacter.ID)
                    {
                        if (owner.pInfo.character.Gears != null)
                        {
                            // Rarities are joined with "/" and padded with "empty" up to three
                            // slots, then the trailing slash is cut. For example, one gear of
                            // rarity R gives "R/empty/empty".
                            foreach (TypeDefs.Craft.Gear gear in owner.pInfo.character.Gears)
                            {
                                myGears = myGears + gear.rarity + "/";
                            }

                            //если все слоты не заполнены, то добиваем пустостями
                            for (int k = owner.pInfo.character.Gears.Count; k < 3; k++)
                            {
                                myGears = myGears + "empty" + "/";
                            }

                            myGears = myGears.Remove(myGears.Length - 1, 1);
                            break;
                        }
                    }
                }

                //получаем данные по колоде
                string decksUIDs = string.Empty;
                string decksLvls = string.Empty;
                if (myCharacter.Deck != null)
                {
                    List<string> sortedDeckUIDs = new List<string>();
                    Dictionary<string, int> levelsByUid = new Dictionary<string, int>();
                    foreach (TypeDefs.Character.SMBase smBase in myCharacter.Deck)
                    {
                        sortedDeckUIDs.Add(smBase.uid);
                        // Each uid in the deck must be distinct, since Dictionary.Add throws on a
                        // repeated key.
                        levelsByUid.Add(smBase.uid, smBase.lvl.lvl);
                    }

                    // Sorting makes the same deck produce the same strings whatever order it is
                    // held in, with levels written in the same order.
                    sortedDeckUIDs.Sort();
                    for (int i = 0; i < sortedDeckUIDs.Count; i++)
                    {
                        decksLvls = decksLvls + levelsByUid[sortedDeckUIDs[i]] + "/";
                    }

                    // For example, deck {B at level 3, A at level 1} gives uids "A/B" and levels
                    // "1/3".
                    decksUIDs = string.Join("/", sortedDeckUIDs.ToArray());
                    decksLvls = decksLvls.Remove(decksLvls.Length - 1, 1);
                }

                //получаем данные по расходникам
                string startConsumData = string.Empty;
                string isUsedResult = string.Empty;
                if (myCharacter.Consumables != null && _consumablesOnStart != null)
                {
                    foreach (Consumable cons in _consumablesOnStart)
                    {
                        startConsumData = startConsumData + cons.data.uid + "/";

                        // A slot counts as used when it held a real consumable that the character
                        // no longer has. For example, start [A, empty] with A gone gives "A/empty"
                        // and used flags "1/0".
                        if (cons.data.uid != "empty" && !myCharacter.Consumables.Contains(cons))
                        {
                            isUsedResult += "1/";
                        }
                        else
                        {
                            isUsedResult += "0/";
                        }
                    }
                    isUsedResult = isUsedResult.Remove(3, 1);
                    startConsumData = startConsumData.Remove(startConsumData.Length - 1, 1);
                }

                // Seconds since InitAnalyticaData; the value is truncated to whole seconds when
                // sent.
                float combatTimeSpent = Time.time - _startBattleTime; 
                int winStreakResult = combatResult.winStreak;

                AMonoSingleton<VAnalytics>.Instance.CombatEnd(myInfo.guid.ToString(), arenaName, botCounter,
                    myCharacter.UID, (int) combatTimeSpent, combatResult.result.ToString(), gemResult, decksUIDs,
                    decksLvls, startConsumData, isUsedResult, myGears, winStreakResult);

                // The performance tracker reports separately, keyed by the same match guid.
                if (battlePerfomance != null && myInfo != null)
                {
                    battlePerfomance.SendAnalytics(myInfo.guid.ToString());
                }
            }
            else
            {
                GameLogger.Log("MM is null!", GameLogger.LogLevel.ERROR);
            }
        }

        //Хендлим все игровые события асинхронно и ставим в очередь
        private void OnGameEvent(EventCode eCode, Dictionary<byte, object> parameters)
        {
            // Created lazily on the first event, so it exists before the coroutine or
            // EnqueueEvents read it.
            if (_unprocesedEvents == null)
            {
                _unprocesedEvents = new ConcurrentQueue<CombatEvent>();
            }

            EnqueueEvents(eCode, parameters);

            // A coroutine starts only if none is running, and then for START_BATTLE or once the
            // battle models are ready; a running one drains whatever is queued meanwhile.
            if (!_processCombatEventCoroutineIsRunning && (CombatVisuals != null && CombatVisuals.ModelsInitialized ||
                eCode == EventCode.StartCombat))
            {
                StartCoroutine(ProcessCombatEventCoroutine());
            }
        }

        /// <summary>
        /// Before the battle models exist, an eleventh queued event pushes out the oldest. For
        /// example, events 1 to 11 leave 2 to 11. Once the models are ready, the queue grows
        /// without a cap.
        /// </summary>
        private void EnqueueEvents(EventCode eCode, Dictionary<byte, object> parameters)
        {
            _unprocesedEvents.Enqueue(new CombatEvent(eCode, parameters));
            if (_unprocesedEvents.Count > _queueMaxSize)
            {
                if (CombatVisuals == null || !CombatVisuals.ModelsInitialized)
                {
                    _unprocesedEvents.TryDequeue(out _);
                }
            }
        }

        //Процессим эту очередь во второстепенном потоке
        private IEnumerator ProcessCombatEventCoroutine()
        {
            // Drains the queue one event at a time, with decoding on a worker thread and dispatch
            // on the main thread, so no two events are ever handled at once.
            CombatEvent newEvent = null;
            bool threadFinished = false;

            _processCombatEventCoroutineIsRunning = true;
            // The flag is set before the first yield, so further events arriving this frame join
            // the queue instead of starting a second coroutine.
            yield return null;

            while (_unprocesedEvents.Count > 0)
            {
                newEvent = null;
                threadFinished = false;

                // Each iteration uses a fresh thread that decodes exactly one event; work in it
                // must stay off the Unity API, which is main-thread only.
                Thread t = new Thread(() =>
                {
                    _unprocesedEvents.TryDequeue(out CombatEvent queuedEvent);
                    newEvent = ProcessEventObject(queuedEvent);
                    threadFinished = true;
                }) {IsBackground = false};
                t.Start();

                // Polls once per frame, at the end of the frame, until the worker reports that
                // decoding is done.
                while (!threadFinished)
                {
                    yield return new WaitForEndOfFrame();
                }

                // Back on the main thread, where the UI and visuals can be touched.
                ProcessGameEvent(newEvent);
                // Waits a frame between events, so each event's UI work lands on its own frame.
                yield return null;
            }

            _processCombatEventCoroutineIsRunning = false;
        }

        //обработка игровых эвентов
        private void ProcessGameEvent(CombatEvent newEvent)
        {
            // The timestamp is taken at dispatch, so a parked turn result is stamped again when it
            // is replayed.
            if (newEvent.eventCode == EventCode.OnTurnResult)
            {
                _turnResultTime = DateTime.Now;
            }
            else if(newEvent.eventCode == EventCode.SendSticker)
            {
                // Stickers are shown in any animation state and are never parked behind a turn
                // animation.
                ProcessSendStickerEvent(newEvent.parameters);
                return;
            }
            else if (newEvent.eventCode == EventCode.OnAddEffect)
            {
                // A resurrection-helper effect that the visuals store is consumed here. If they do
                // not store it, it falls through to normal effect handling.
                if (newEvent.effect != null && newEvent.effect.uid == "E_RESURRECTION_HELPER")
                {
                    if (CombatVisuals.SaveResurrectionEffect(newEvent.effect, newEvent.cc))
                    {
                        return;
                    }
                }
            }

            // Outside IN_TURN, each code goes to its own handler; codes without a case are
            // ignored.
            if (_animationState != AnimationState.IN_TURN)
            {
                switch (newEvent.eventCode)
                {
                    case EventCode.StartCombat:
                        ProcessStartCombatEvent(newEvent);
                        break;
                    case EventCode.OnSelectOpponent:
                        ProcessSelectOpponentEvent(newEvent);
                        break;
                    case EventCode.OnNextTurn:
                        ProcessNextTurnEvent(newEvent);
                        break;
                    case EventCode.OnTurnResult:
                        QueueTurnResults(newEvent);
                        break;
                    case EventCode.OnCombatEnd:
                        ProcessCombatEndEvent(newEvent);
                        break;
                    case EventCode.OnUseSpecialMove:
                        ProcessUseSpecialEvent(newEvent);
                        break;
                    case EventCode.OnUseConsumable:
                        ProcessUseConsumableEvent(newEvent);
                        break;
                    case EventCode.OnEffectAffect:
                        ProcessEffectAffectEvent(newEvent);
                        break;
                    case EventCode.OnAddEffect:
                        ProcessAddRemoveEffect(newEvent, true);
                        break;
                    case EventCode.OnRemoveEffect:
                        ProcessAddRemoveEffect(newEvent, false);
                        break;
                    case EventCode.OnAddSpecials:
                        ProcessAddSpecials(newEvent);
                        break;
                    case EventCode.OnRemoveSpecials:
                        ProcessRemoveSpecials(newEvent);
                        break;
                    case EventCode.OnAddMana:
                        ProcessAddManaEvent(newEvent);
                        break;
                }
            }
            else
            {
                // During a turn animation, events wait here in arrival order for
                // OnAnimationComplete.
                _combatEvent.Enqueue(newEvent);
            }
        }

        /// <summary>
        /// Runs on the worker thread. Each call reads one parameter code into one typed field of
        /// the event, so handlers can use the objects instead of raw parameters.
        /// </summary>
        private CombatEvent ProcessEventObject(CombatEvent newEvent)
        {
            newEvent.FillInTheField(EventParameterCode.CombatState, ref newEvent.cState);
            newEvent.FillInTheField(EventParameterCode.CombatCharObject, ref newEvent.cc);
            newEvent.FillInTheField(EventParameterCode.TurnResult, ref newEvent.turnResult);
            newEvent.FillInTheField(EventParameterCode.UseMove, ref newEvent.useMove);
            newEvent.FillInTheField(EventParameterCode.EffectAffect, ref newEvent.effectAffect);
            newEvent.FillInTheField(EventParameterCode.EffectObj, ref newEvent.effect);
            newEvent.FillInTheField(EventParameterCode.SMBaseObj, ref newEvent.smBase);
            newEvent.FillInTheField(EventParameterCode.CombatResult, ref newEvent.combatResult);
            newEvent.FillInTheField(EventParameterCode.SelectOpponentInfo, ref newEvent.selectInfo);

            return newEvent;
        }

        /// <summary>
        /// A start event that arrives once the models exist is logged and ignored, so combat is set
        /// up only once.
        /// </summary>
        public void ProcessStartCombatEvent(CombatEvent newEvent)
        {
            if (CombatVisuals.ModelsInitialized)
            {
                GameLogger.Log("Second Init Combat", GameLogger.LogLevel.ERROR);
                return;
            }

            // The start time becomes the first turn's reference for the timers.
            _turnResultTime = DateTime.Now;

            InitCombat(newEvent);
            
            CombatCharacter myCharacter = _currentState.GetCharacterByID(_playerID);
            // Wires the UI buttons to this controller's click handlers. It needs the phase, enemy
            // and state that InitCombat has just set.
            AMonoSingleton<CombatUI>.Instance.InitUI(_currentPhase, myCharacter, OnEndTurnClick, OnConsumableClick, OnSpecialMoveClick,
                _currentState.teams, _currentState.GetCharacterByID(_currentEnemyID), _currentPhase == CombatCharacter.Phase.OFFENSE);
            CombatVisuals.UpdateTurnIndication(_currentState, _turnResultTime);
            
            if (AMonoSingleton<TutorialManager>.Exist &&
                AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress)
            {
                AMonoSingleton<TutorialManager>.Instance.ChangeTutorLocalStep();
            }
        }

        /// <summary>
        /// Only successful moves are shown. The owner's VFX plays with its current HP, and the
        /// state becomes USING until OnUseSpecialMoveEnd.
        /// </summary>
        private void ProcessUseSpecialEvent(CombatEvent newEvent)
        {
            RefreshCombatState(newEvent);
            if (_currentState == null)
            {
                GameLogger.Log("current state is null", GameLogger.LogLevel.ERROR);
                return;
            }

            if (newEvent.useMove != null)
            {
                var result = newEvent.useMove;
                if (result.result)
                {
                    var owner = _currentState.GetCharacterByID(result.owner);
                    if (owner == null)
                    {
                        GameLogger.Log("Owner of used SM not found", GameLogger.LogLevel.ERROR);
                        return;
                    }

                    CombatVisuals.PlayVFXForSM(result, owner, _animationState, owner.HP, false);

                    SetAnimationState(AnimationState.USING);
                    var myChar = _currentState.GetCharacterByID(_playerID);

                    if (myChar != null)
                    {
                        // The local owner gets a refreshed bottom panel and a tutorial step; when
                        // someone else used the move, the local UI gets SetBlinded instead.
                        if (result.owner == _playerID)
                        {
                            AMonoSingleton<CombatUI>.Instance.UpdateBottomPanel(myChar, true);
                            if (AMonoSingleton<TutorialManager>.Exist &&
                                AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress)
                            {
                                AMonoSingleton<TutorialManager>.Instance.ChangeTutorLocalStep();
                            }
                        }
                        else
                        {
                            AMonoSingleton<CombatUI>.Instance.SetBlinded(myChar);
                        }

                        AMonoSingleton<CombatUI>.Instance.UpdateHistoryUsedMove(result, false, owner.ID, 
                            CombatVisuals.GetName(owner.ID), owner.visible, owner.teamId == myChar.teamId);
                    }
                    else
                    {
                        GameLogger.Log("MyCharacter not found on scene", GameLogger.LogLevel.ERROR);
                    }
                }
            }
        }

        /// <summary>
        /// Works like ProcessUseSpecialEvent, but passes 0 for HP and true as the consumable flag
        /// to the VFX, and refreshes everyone's health at once.
        /// </summary>
        private void ProcessUseConsumableEvent(CombatEvent newEvent)
        {
            RefreshCombatState(newEvent);
            if (_currentState == null)
            {
                GameLogger.Log("current state is null", GameLogger.LogLevel.ERROR);
                return;
            }

            if (newEvent.useMove != null)
            {
                var result = newEvent.useMove;
                if (result.result)
                {
                    var owner = _currentState.GetCharacterByID(result.owner);

                    if (owner == null)
                    {
                        GameLogger.Log("Owner of Consum not found", GameLogger.LogLevel.ERROR);
                        return;
                    }

                    CombatVisuals.PlayVFXForSM(result, owner, _animationState, 0, true);

                    SetAnimationState(AnimationState.USING);
                    CombatVisuals.UpdateEveryonesHealth(_currentState);

                    var myChar = _currentState.GetCharacterByID(_playerID);

                    if (myChar != null)
                    {
                        if (result.owner == _playerID)
                        {
                            // Marks the consumable used on the local panel before the panel is
                            // redrawn from the fresh state.
                            AMonoSingleton<CombatUI>.Instance.battleBottomPanel.SetConsumUsed(result.moveID);
                            AMonoSingleton<CombatUI>.Instance.UpdateBottomPanel(_currentState.GetCharacterByID(_playerID), true);
                        }

                        AMonoSingleton<CombatUI>.Instance.UpdateHistoryUsedMove(result, true, owner.ID, owner.Name, owner.visible, owner.teamId == _currentState.GetCharacterByID(_playerID).teamId);
                    }
                    else
                    {
                        GameLogger.Log("MyCharacter not found on scene", GameLogger.LogLevel.ERROR);
                    }
                }
            }
        }

        /// <summary>
        /// The queue is first-in first-out. When it is empty, the new result is processed directly.
        /// When older results are pending, the oldest goes first and the new one waits for
        /// OnAnimationComplete.
        /// </summary>
        private void QueueTurnResults(CombatEvent newEvent)
        {
            _consequense.Enqueue(newEvent);
            ProcessTurnResultEvent(_consequense.Dequeue());
        }

        /// <summary>
        /// The state must be refreshed before the turn result, which reads characters and HP from
        /// it.
        /// </summary>
        private void ProcessTurnResultEvent(CombatEvent newEvent)
        {
            RefreshCombatState(newEvent);
            RefreshTurnResult(newEvent);
        }

        /// <summary>
        /// Only the VFX is played when the state is THINKING and the target is not the current
        /// offender. For example, an effect on a defender between turns gives processOnlyVFX true.
        /// </summary>
        private void ProcessEffectAffectEvent(CombatEvent newEvent)
        {
            RefreshCombatState(newEvent);
            if (newEvent.effectAffect != null)
            {
                var effectAffect = newEvent.effectAffect;
                bool processOnlyVFX = _animationState == AnimationState.THINKING && 
                                      !(_currentState.GetOffender().ID == effectAffect.aim);

                CombatVisuals.PlayVFXForEffect(effectAffect, processOnlyVFX);
                CombatVisuals.UpdateEveryonesHealth(_currentState);
            }
        }

        /// <summary>
        /// With a result, the collection and profile are refreshed. Without one, the client goes
        /// straight back to the main scene.
        /// </summary>
        private void ProcessCombatEndEvent(CombatEvent newEvent)
        {
            if (newEvent.combatResult != null)
            {
                CombatResult combatResult = newEvent.combatResult;
                if (combatResult != null)
                {
                    AMonoSingleton<NordeRen>.Instance.User.UpdateMyCollection();
                    // The end-of-combat visuals run only when the profile update succeeds.
                    AMonoSingleton<NordeRen>.Instance.User.UpdateUserProfileAfterCombat(isSuccess =>
                    {
                        if (isSuccess)
                        {
                            CombatVisuals.ProcessCombatEnd(combatResult, _currentEnemyID);
                        }
                    });

                    // Analytics are skipped whenever a tutorial manager exists, whether or not a
                    // tutorial is running.
                    if (!AMonoSingleton<TutorialManager>.Exist)
                    {
                        SendAnalytics(combatResult);
                    }
                }
            }
            else
            {
                AMonoSingleton<NordeRen>.Instance.LoadMainScene(1f);
            }
        }

        /// <summary>
        /// Only changes to the local character's specials reach the bottom panel; others are
        /// ignored.
        /// </summary>
        private void ProcessRemoveSpecials(CombatEvent newEvent)
        {
            if (newEvent.smBase != null && newEvent.cc != null)
            {
                var cc = newEvent.cc;
                if (cc.id == _playerID)
                {
                    AMonoSingleton<CombatUI>.Instance.RemoveSMFromBottomPanel(newEvent.smBase);
                }
            }
        }

        /// <summary>
        /// As with removal, only the local character's new specials are added to the bottom panel.
        /// </summary>
        private void ProcessAddSpecials(CombatEvent newEvent)
        {
            if (newEvent.smBase != null && newEvent.cc != null)
            {
                var cc = newEvent.cc;
                if (cc.id == _playerID)
                {
                    var sm = newEvent.smBase;
                    AMonoSingleton<CombatUI>.Instance.AddSMToBottomPanel(sm);
                }
            }
        }

        /// <summary>
        /// Effects are drawn on any character; the bottom panel is refreshed only for the local
        /// one, with offense controls when its phase is OFFENSE.
        /// </summary>
        private void ProcessAddRemoveEffect(CombatEvent newEvent, bool toAdd)
        {
            if (newEvent.effect != null && newEvent.cc != null)
            {
                var cc = newEvent.cc;
                var effect = newEvent.effect;

                if (_animationState != AnimationState.IN_TURN)
                {
                    CombatVisuals.ProcessAddRemoveEffect(cc, effect, toAdd);
                    if (cc.id == _playerID)
                    {
                        AMonoSingleton<CombatUI>.Instance.UpdateBottomPanel(cc,
                            cc.phase == CombatCharacter.Phase.OFFENSE);
                    }
                }
            }
        }

        /// <summary>
        /// The turn text changes only for the local offender. Buttons appear when the selecting
        /// character is the current offender in the cached state; otherwise only the turn
        /// indication is cleared.
        /// </summary>
        private void ProcessSelectOpponentEvent(CombatEvent newEvent)
        {
            var isMyChar = newEvent.selectInfo.offenderID == _playerID;

            if (isMyChar)
            {
                AMonoSingleton<CombatUI>.Instance.SetTurnIdicationText(CombatCharacter.Phase.SELECT_OPP, false);
            }

            if (_currentState == null)
            {
                GameLogger.Log("Current State is NULL", GameLogger.LogLevel.ERROR);
                return;
            }

            if (_currentState.GetOffender().ID == newEvent.selectInfo.offenderID)
            {
                CombatVisuals.ShowSelectOpponentButtons(newEvent.selectInfo.possibleOpponents, isMyChar);
            }
            else
            {
                CombatVisuals.ClearTurnIndicationForSelect(newEvent.selectInfo.offenderID,
                    newEvent.selectInfo.possibleOpponents,
                    _currentState, isMyChar, _turnResultTime);
            }
        }

        /// <summary>
        /// The state is refreshed before killing characters, showing the UI and updating indication
        /// and damage or armor, so all of them see the new turn.
        /// </summary>
        private void ProcessNextTurnEvent(CombatEvent newEvent)
        {
            GameLogger.Log("NEXT TURN EVENT!", GameLogger.LogLevel.VERBOSE);
            if(AMonoSingleton<NordeRen>.Instance.MM.ArenaProps == null)
            {
                Debug.Log("Arena is null");
            }

            // For non-WORLD combats, and without arena properties, the opponent buttons are
            // cleared on every new turn; in WORLD combats they stay.
            if (AMonoSingleton<NordeRen>.Instance.MM.ArenaProps?.combatType != ArenaProperties.CombatType.WORLD)
            {
                CombatVisuals.DisableSelectOpponentButtons();
            }

            RefreshCombatState(newEvent);

            CombatVisuals.KIllOnNextTurn(_currentState);
            
            CombatCharacter myCharacter = _currentState.GetCharacterByID(_playerID);
            AMonoSingleton<CombatUI>.Instance.ShowUI(myCharacter, _currentPhase == CombatCharacter.Phase.OFFENSE, _currentState.GetOffender());
            CombatVisuals.UpdateTurnIndication(_currentState, _turnResultTime);
            CombatVisuals.UpdateDmgArmorOnNewTurn(_currentState);
            SetAnimationState(AnimationState.THINKING);

            // The tutorial advances only on turns where the new state puts the local player in
            // OFFENSE.
            if (AMonoSingleton<TutorialManager>.Exist &&
                AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress &&
                newEvent.cState.GetCharacterByID(_playerID).phase == CombatCharacter.Phase.OFFENSE)
            {
                AMonoSingleton<TutorialManager>.Instance.ChangeTutorLocalStep();
            }
        }

        /// <summary>
        /// Only the local character's mana label is updated.
        /// </summary>
        private void ProcessAddManaEvent(CombatEvent newEvent)
        {
            if (newEvent.cc != null)
            {
                CombatCharacter cc = newEvent.cc;
                if (cc.id == _playerID)
                {
                    AMonoSingleton<CombatUI>.Instance.battleBottomPanel.SetManaLabel(cc.Mana);;
                }
            }
        }

        /// <summary>
        /// Both the sender and the sticker parameters must be present; otherwise nothing is shown.
        /// </summary>
        private void ProcessSendStickerEvent(Dictionary<byte, object> parameters)
        {
            byte senderIDParam = (byte)EventParameterCode.CombatCharID;
            byte stickerIDParam = (byte)EventParameterCode.StickerType;
            
            if (parameters.ContainsKey(senderIDParam) && parameters.ContainsKey(stickerIDParam))
            {
                int senderID = (int)parameters[senderIDParam];
                // The sticker id is parsed from its string form, ignoring case. A value not in
                // StickerType is not shown.
                StickerType stickerID;
                if (!Enum.TryParse(parameters[stickerIDParam].ToString(), true, out stickerID))
                {
                    return;
                }

                // Only a SUPPLY sticker can be marked as from using: in THINKING or WAITING, or in
                // USING when the local phase is not OFFENSE. For example, SUPPLY while USING on
                // offense gives false.
                bool fromUsing = stickerID == StickerType.SUPPLY &&
                                 ((_animationState == AnimationState.THINKING || _animationState == AnimationState.WAITING ||
                                   (_animationState == AnimationState.USING &&
                                    !(_currentPhase == CombatCharacter.Phase.OFFENSE))));
                CombatVisuals.ShowSticker(senderID, stickerID, fromUsing);
            }
            
        }
    }
}
