/*
 * Acts as the single entry point for the combat scene's UI. Other code calls this singleton, and
 * it forwards to the bottom action panel, the history strip and the turn text, skipping the bottom
 * and history panels when they are unassigned. InitUI must run first, because it caches the tagged
 * overlay canvas that UpdateHistoryUsedMove passes on for move pop-ups. The class also opens modal
 * panels for special-move and character info, shows the battle result or loads the main scene, and
 * can fade out and lock the UI.
 */
using System.Collections.Generic;
using DG.Tweening;
using TypeDefs.Character;
using TypeDefs.Combat;
using TypeDefs.Combat.Logic;
using UnityEngine;
using Logger = NordeRen.GameLogger;

namespace NordeRen
{
    public class CombatUI : AMonoSingleton<CombatUI>
    {
        public BattleBottomPanel battleBottomPanel;

        public HistoryPanel historyPanel;

        public TurnIndicationText turnText;

        /// <summary>
        /// Found by tag in InitUI and stays null until InitUI has run.
        /// </summary>
        private Canvas _overlayCanvas;

        protected override void Init()
        {
            base.Init();
        }

        public void InitUI(CombatCharacter.Phase currentPhase, CombatCharacter player, UnityEngine.Events.UnityAction onEndTurnCallback, UnityEngine.Events.UnityAction<string> onConsumableClick, UnityEngine.Events.UnityAction<SMBase> onSpecialMoveClick, Dictionary<int, Dictionary<int, CombatCharacter>> teams, CombatCharacter currentEnemy, bool isTurnOnEndButton)
        {
            _overlayCanvas = GameObject.FindGameObjectWithTag("OverlayCanvas").GetComponent<Canvas>();
            // Consumables are always shown here. OnStickerButtonClicked is handed in as the
            // sticker callback and relays the click back to this same panel.
            battleBottomPanel.Init(isShowConsumables: true, onConsumableClick, player, onSpecialMoveClick, onEndTurnCallback, isTurnOnEndButton, OnStickerButtonClicked);
            battleBottomPanel.Show(0f);
            if (historyPanel != null)
            {
                historyPanel.Init();
            }
            // Both the panel and the end-turn button are active only while currentPhase is
            // OFFENSE, whichever character is passed.
            UpdateBottomPanel(player, currentPhase == CombatCharacter.Phase.OFFENSE);
            UpdateEndTurnButton(currentPhase == CombatCharacter.Phase.OFFENSE, player.phase, player.waitTurns);
        }

        public void ShowUI(CombatCharacter cc, bool isTurnOn, CombatCharacter offenderCC)
        {
            // Both characters are required, because the offender's team decides the turn text
            // below.
            if (cc == null || offenderCC == null)
            {
                Logger.Log("Character is NULL", Logger.LogLevel.ERROR);
                return;
            }
            // A dead character never gets an active turn, even when isTurnOn is true.
            UpdateBottomPanel(cc, isTurnOn && cc.Live);
            UpdateEndTurnButton(isTurnOn && cc.Live, cc.phase, cc.waitTurns);
            // The turn text colour depends on whether cc is on the same team as the current
            // offender.
            turnText.SetTextAndColor(cc.phase, offenderCC.teamId == cc.teamId);
        }

        public void UpdateHistoryUsedMove(TypeDefs.Character.Specials.UseMove move, bool isConsumable, int ownerID, string name, bool isVisible, bool isMyTeammate)
        {
            if (historyPanel != null)
            {
                // _overlayCanvas comes from InitUI; move pop-ups are parented to it rather than to
                // the history strip.
                historyPanel.UpdateHistoryUsedMove(move, ownerID, name, isConsumable, isVisible, isMyTeammate, _overlayCanvas.transform);
            }
        }

        public void UpdateHistoryTurn(int ownerID, string name, bool isOffense, bool isMyTeammate, PlayerTurnResult.ResultType result, Transform startingPoint)
        {
            if (historyPanel != null)
            {
                historyPanel.UpdateHistoryTurn(ownerID, name, isOffense, isMyTeammate, result, startingPoint);
            }
        }

        /// <summary>
        /// Returns the modal created by VUI, or null when the prefab is missing. lvl is passed
        /// through unchanged, with -1 as its default.
        /// </summary>
        public ModalPanel ShowBattleSpecialMoveInfoPanel(SMBase specialMoveInfo, int lvl = -1)
        {
            GameObject prefab = BattleSpecialMoveInfoPanel.GetPrefab();
            if (prefab == null)
            {
                Logger.Log("There is no BattleSpecialMoveInfoPanel prefab", Logger.LogLevel.ERROR);
                return null;
            }
            GameObject gameObject = Object.Instantiate(prefab);
            BattleSpecialMoveInfoPanel component = gameObject.GetComponent<BattleSpecialMoveInfoPanel>();
            component.Init(specialMoveInfo, lvl, false, true);
            ModalPanel result = AMonoSingleton<VUI>.Instance.ShowPanel(null, false, null, component.transform, true, false, true, false, true, null, null, null, null, null);
            return result;
        }

        public void ShowBattleResultPanel(CombatResult cResult)
        {
            // With no reward or no reward resources, no result panel is shown and the main scene
            // is loaded directly.
            if (cResult.reward == null || cResult.reward.ress == null)
            {
                AMonoSingleton<NordeRen>.Instance.LoadMainScene(1f);
                return;
            }
            GameObject battleResultPrefab = AMonoSingleton<VAssets>.Instance.GetBattleResultPrefab();
            if (battleResultPrefab == null)
            {
                Logger.Log("BattleResult prefab is null!", Logger.LogLevel.ERROR);
                return;
            }
            Transform transform = GameObject.FindGameObjectWithTag("OverlayCanvas").transform;
            if (transform != null)
            {
                // The result panel is placed on the overlay canvas, so it stays visible after this
                // UI is hidden below.
                BattleResultPanel component = Object.Instantiate(battleResultPrefab, transform).GetComponent<BattleResultPanel>();
                if (component != null)
                {
                    component.Init(cResult, AMonoSingleton<NordeRen>.Instance.User.ActiveCharacter);
                }
            }
            // This UI is hidden only after a result panel was attempted. A missing prefab returns
            // earlier and leaves it active.
            base.gameObject.SetActive(false);
        }

        public void OnStickerButtonClicked()
        {
            if (battleBottomPanel != null)
            {
                battleBottomPanel.OnStickerButtonClicked();
            }
        }

        public void SetTurnIdicationText(CombatCharacter.Phase phase, bool isMyTeammate = false)
        {
            turnText.SetTextAndColor(phase, isMyTeammate);
        }

        public void DisableCombatUI()
        {
            CanvasGroup component = GetComponent<CanvasGroup>();
            if (component != null)
            {
                component.interactable = false;
                // Interaction is cut off at once while the alpha fades to 0 over 0.5 seconds.
                // Without a CanvasGroup nothing changes.
                component.DOFade(0f, 0.5f);
            }
        }

        public void ShowCharacterInfoPanel(TypeDefs.Character.Character cc, string playersName, int id, bool isMyTeam)
        {
            GameObject prefab = CombatCharacterInfoPanel.GetPrefab();
            if (prefab != null)
            {
                GameObject gameObject = Object.Instantiate(prefab);
                // The gear-disabled state is read from the combat visuals each time the panel
                // opens.
                gameObject.GetComponent<CombatCharacterInfoPanel>().Init(cc, playersName, id, isMyTeam, AMonoSingleton<CombatController>.Instance.CombatVisuals.GearDontWork());
                AMonoSingleton<VUI>.Instance.ShowPanel(null, false, null, gameObject.transform, true, true, true, true, true, null, null, null, null, null);
            }
        }

        public void UpdateEndTurnButton(bool isTurnOn, CombatCharacter.Phase phase, int turns)
        {
            if (battleBottomPanel != null)
            {
                battleBottomPanel.UpdateEndTurnButton(isTurnOn, phase, turns);
            }
        }

        public void UpdateBottomPanel(CombatCharacter combatCharacter, bool isTurnOn)
        {
            if (battleBottomPanel != null)
            {
                battleBottomPanel.UpdatePanel(combatCharacter, isTurnOn);
            }
        }

        public void StartTimerOnEndButton(float seconds)
        {
            if (battleBottomPanel != null)
            {
                battleBottomPanel.StartTimerOnEndButton(seconds);
            }
        }

        public void SetBlinded(CombatCharacter combatCharacter)
        {
            if (battleBottomPanel != null)
            {
                battleBottomPanel.SetBlindIfNeeded(combatCharacter);
            }
        }

        /// <summary>
        /// Null moves and a missing bottom panel are ignored, here and in AddSMToBottomPanel.
        /// </summary>
        public void RemoveSMFromBottomPanel(SMBase smBase)
        {
            if (smBase != null && !(battleBottomPanel == null))
            {
                battleBottomPanel.RemoveSMFromPanel(smBase);
            }
        }

        public void AddSMToBottomPanel(SMBase smBase)
        {
            if (smBase != null && !(battleBottomPanel == null))
            {
                battleBottomPanel.AddSMToPanel(smBase);
            }
        }
    }
}
