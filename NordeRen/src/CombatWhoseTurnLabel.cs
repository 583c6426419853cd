/*
 * Holds several small combat UI components: a label that pops in to announce whose turn it is, a
 * data holder pairing an effect with a combat character, the reference holder for one effect row,
 * the end-turn button with its countdown, and the scrolling move history. EndTurnButton switches
 * between the clickable button, a select-target hint and a wait-turns counter, based on turn and
 * phase. It also runs a once-per-second countdown coroutine that starts a looping colour pulse
 * near the end. HistoryPanel groups consecutive entries by owner into containers and scrolls after
 * each update.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class CombatWhoseTurnLabel : MonoBehaviour
    {
        public Text label;

        public void Show(bool isPlayerTurn, float delayBeforeSec)
        {
            label.enabled = true;
            // Resetting to scale zero makes every Show play the full pop-in, whatever state an
            // earlier tween left.
            base.transform.localScale = Vector3.zero;
            label.text = ((!isPlayerTurn) ? AMonoSingleton<VLocale>.Instance.Text("SID_ENEMY_TURN") : AMonoSingleton<VLocale>.Instance.Text("SID_YOUR_TURN"));
            // OutBack overshoots slightly past scale 1 before settling. The delay lets callers
            // line the pop-in up with other animations.
            base.transform.DOScale(1f, 0.5f).SetDelay(delayBeforeSec).SetEase(Ease.OutBack);
        }

        public void Hide(float delayBeforeSec)
        {
            // Killing the transform's tweens first stops a pending Show from scaling it back up
            // after the hide.
            base.transform.DOKill();
            base.transform.DOScale(0f, 0.5f).SetDelay(delayBeforeSec).SetEase(Ease.OutCubic);
        }
    }
    /// <summary>
    /// Plain data holder pairing an effect with a combat character and a flag. The constructor only
    /// copies its arguments.
    /// </summary>
    public class DelayedEffectInfo
    {
        public TypeDefs.Combat.Effect effect;

        public TypeDefs.Combat.CombatCharacter combatCharacter;

        public bool toAdd;

        public DelayedEffectInfo(TypeDefs.Combat.Effect e, TypeDefs.Combat.CombatCharacter cc, bool t)
        {
            effect = e;
            combatCharacter = cc;
            toAdd = t;
        }
    }
    /// <summary>
    /// Reference holder for one effect row. CombatCharacterInfoPanel.FillEffect sets iconImage and
    /// descritionLabel on each instance.
    /// </summary>
    public class EffectDescriptionBlock : MonoBehaviour
    {
        public UnityEngine.UI.Image iconImage;

        public UnityEngine.UI.Text amountLabel;

        public UnityEngine.UI.Text descritionLabel;
    }
    public class EndTurnButton : MonoBehaviour
    {
        /// <summary>
        /// Hold time between the colour fades of the countdown pulse.
        /// </summary>
        private const float TWEEN_DURATION = 0.3f;

        /// <summary>
        /// True for every combat type except Arena. Only then can the select-target hint and the
        /// wait-turn count appear.
        /// </summary>
        private bool _isGroupFight;

        public Button button;

        public ButtonAnimation buttonAnimation;

        public GameObject waitTurnsContainer;

        public GameObject selectTarget;

        public Text attackText;

        public Text secondsLeftOnTurnLabel;

        public Text secondsLeftOnSelectLabel;

        public Image secondsLeftArrowsImage;

        public Text turnsLeftLabel;

        public Color turnNearEndAllertColor;

        /// <summary>
        /// The countdown label in use: either the on-turn label or the select-target label.
        /// </summary>
        private Text _label;

        /// <summary>
        /// Kept so that ResetColorPulseTweens can kill the looping pulses.
        /// </summary>
        private DG.Tweening.Sequence _labelSequence;

        private DG.Tweening.Sequence _arrowsSequence;

        public void Init(bool isTurnOn, UnityEngine.Events.UnityAction endClickCallback, TypeDefs.Combat.CombatCharacter.Phase phase, int turns)
        {
            // Both listeners are added only when a callback is given. Without one, a click neither
            // calls back nor disables the button.
            if (endClickCallback != null)
            {
                button.onClick.AddListener(endClickCallback);
                button.onClick.AddListener(OnClickButton);
            }
            _isGroupFight = AMonoSingleton<NordeRen>.Instance.MM.ArenaProps.combatType != TypeDefs.Combat.ArenaProperties.CombatType.Arena;
            attackText.text = AMonoSingleton<VLocale>.Instance.Text("SID_ATTACK");
            Change(isTurnOn, phase, turns);
        }

        public void Change(bool isTurnOn, TypeDefs.Combat.CombatCharacter.Phase phase, int turns)
        {
            if (!isTurnOn)
            {
                Hide(button.transform);
                if (_isGroupFight)
                {
                    // While an opponent is being selected, the select hint replaces the wait
                    // counter, and the countdown label switches to the select label.
                    if (phase == TypeDefs.Combat.CombatCharacter.Phase.SELECT_OPP)
                    {
                        Show(selectTarget.transform);
                        Hide(waitTurnsContainer.transform);
                        _label = secondsLeftOnSelectLabel;
                    }
                    else
                    {
                        EnableWaitTurnsContainer(turns);
                    }
                }
                else
                {
                    // Outside group fights the wait container is shown without a turn count.
                    EnableWaitTurnsContainer(0);
                }

                // Whenever the turn is off, any running pulse is stopped and the colours go back
                // to white.
                ResetColorPulseTweens();
                return;
            }
            // Ends any countdown left running from the previous state.
            StopAllCoroutines();
            // Re-enables the button that OnClickButton disabled after the last click.
            button.interactable = true;
            Show(button.transform);
            _label = secondsLeftOnTurnLabel;
            if (_isGroupFight)
            {
                Hide(selectTarget.transform);
                Hide(waitTurnsContainer.transform);
            }
            else
            {
                Hide(waitTurnsContainer.transform);
            }
        }

        public void StartTimerOnEndButton(float seconds)
        {
            // The turn timer block is shown only for a positive duration. At 0 it is hidden, so
            // the coroutine writes to the select label instead.
            secondsLeftOnTurnLabel.transform.parent.gameObject.SetActive(seconds > 0f);
            StopAllCoroutines();
            // Fractions are floored, so 12.7 counts down from 12.
            StartCoroutine(ButtonTimerCoroutine(Mathf.FloorToInt(seconds)));
        }

        private DG.Tweening.Sequence CreateColorSequenceTween(UnityEngine.UI.Graphic graphic, float fadeTimeSec, float intervalSec)
        {
            DG.Tweening.Sequence sequence = DG.Tweening.DOTween.Sequence();
            sequence.Append(graphic.DOColor(turnNearEndAllertColor, fadeTimeSec));
            sequence.AppendInterval(intervalSec);
            sequence.Append(graphic.DOColor(Color.white, fadeTimeSec));
            sequence.AppendInterval(intervalSec);
            // -1 loops forever. With the arguments used here, one cycle is 0.15 s to the alert
            // colour, 0.3 s hold, 0.15 s back to white and 0.3 s hold, 0.9 seconds in all.
            sequence.SetLoops(-1);
            return sequence;
        }

        private void ResetColorPulseTweens()
        {
            if (_labelSequence != null)
            {
                _labelSequence.Kill();
            }

            if (_arrowsSequence != null)
            {
                _arrowsSequence.Kill();
            }

            _labelSequence = null;
            _arrowsSequence = null;
            // Colours are forced back to white, because killing a tween mid-fade would leave them
            // tinted.
            secondsLeftOnTurnLabel.color = Color.white;
            secondsLeftOnSelectLabel.color = Color.white;
            secondsLeftArrowsImage.color = Color.white;
        }

        private System.Collections.IEnumerator ButtonTimerCoroutine(int seconds)
        {
            // Chooses the label by what is visible, so a timer started during selection counts on
            // the select label.
            _label = ((!secondsLeftOnTurnLabel.gameObject.activeInHierarchy) ? secondsLeftOnSelectLabel : secondsLeftOnTurnLabel);
            bool isColorTweenStarted = false;
            ResetColorPulseTweens();
            // Starting from 12, it shows 12, 11 and so on down to 0, one real second apart, 13
            // ticks in all. WaitForSecondsRealtime ignores timeScale.
            while (seconds >= 0)
            {
                _label.text = seconds.ToString();
                seconds--;
                // The check comes after the decrement, so the pulse starts on the tick that shows
                // 9. A timer started at 9 or lower pulses from its first tick.
                if (!isColorTweenStarted && seconds < 9)
                {
                    _labelSequence = CreateColorSequenceTween(_label, 0.15f, TWEEN_DURATION);
                    _arrowsSequence = CreateColorSequenceTween(secondsLeftArrowsImage, 0.15f, TWEEN_DURATION);
                    isColorTweenStarted = true;
                }
                yield return new WaitForSecondsRealtime(1f);
            }
            // The looping pulses outlive this coroutine and keep running until
            // ResetColorPulseTweens is called.
            yield return null;
        }

        private void Show(Transform transform)
        {
            transform.gameObject.SetActive(true);
        }

        private void Hide(Transform transform)
        {
            transform.gameObject.SetActive(false);
        }

        private void EnableWaitTurnsContainer(int turns)
        {
            StopAllCoroutines();
            Hide(button.transform);
            Hide(selectTarget.transform);
            Show(waitTurnsContainer.transform);
            // Zero or negative turns hide the counter but leave the wait container visible.
            if (turns <= 0)
            {
                turnsLeftLabel.gameObject.SetActive(false);
                return;
            }
            turnsLeftLabel.gameObject.SetActive(true);
            turnsLeftLabel.text = turns.ToString();
        }
        private void OnClickButton()
        {
            // Blocks repeat clicks until Change shows the button again for a new turn.
            button.interactable = false;
        }
    }
    public class HistoryPanel : MonoBehaviour
    {
        public GameObject playerTurnPrefab;

        public GameObject singleSMPrefab;

        public GameObject popUpPrefab;

        public Transform content;

        public ScrollRect scrollRect;

        public Color myTeamColor;

        public Color enemyTeamColor;

        public Sprite invisibleSprite;

        public UnityEngine.UI.Button closeButton;

        private UnityEngine.Animator _animator;

        /// <summary>
        /// Receives entries while the same owner keeps acting. CheckCurrentID replaces it when the
        /// owner changes.
        /// </summary>
        private GameObject _currentPlayerTurnContainer;

        /// <summary>
        /// Starts true, so the first HidePanel call fires HIDE.
        /// </summary>
        private bool _panelIsShown = true;

        private DG.Tweening.Tweener _tweener;

        /// <summary>
        /// -1 means no container has been created yet.
        /// </summary>
        private int _currentID = -1;

        public void Init()
        {
            _animator = GetComponent<Animator>();
            if (_animator == null)
            {
                GameLogger.Log("Animator for History Panel is not initialized!", GameLogger.LogLevel.ERROR);
            }
            // The close button toggles the panel through HidePanel rather than only hiding it.
            closeButton.onClick.AddListener(HidePanel);
        }

        public void UpdateHistoryTurn(int ownerID, string name, bool isOffense, bool isMyTeammate, TypeDefs.Combat.PlayerTurnResult.ResultType result, Transform startingPoint)
        {
            CheckCurrentID(ownerID, isMyTeammate, name);
            // The container is guaranteed to exist here, because CheckCurrentID just ran.
            _currentPlayerTurnContainer.GetComponent<PlayersTurnHistory>().UpdateDefenseOffense(name, isMyTeammate, isOffense, result, startingPoint, base.transform);
            TweenMoveHistoryPanel();
        }

        public void UpdateHistoryUsedMove(TypeDefs.Character.Specials.UseMove move, int ownerID, string name, bool isConsum, bool isVisible, bool isMyTeammate, Transform overlayCanvas)
        {
            // The pop-up reveals the move only when it is visible or comes from a teammate. The
            // same rule applies to the history icon below.
            Object.Instantiate(popUpPrefab, overlayCanvas, false).GetComponent<UsedMovePopUp>().Init(isConsum, isVisible || isMyTeammate, move.moveID);
            CheckCurrentID(ownerID, isMyTeammate, name);
            // Move icons go under the container's second child, so the player-turn prefab needs at
            // least two children.
            GameObject obj = Object.Instantiate(singleSMPrefab, _currentPlayerTurnContainer.GetComponent<PlayersTurnHistory>().transform.GetChild(1), false);
            obj.GetComponent<HistorySMElement>().Init(move.moveID, isConsum, isVisible || isMyTeammate, (!isMyTeammate) ? enemyTeamColor : myTeamColor, move.level);
            TweenMoveHistoryPanel();
        }

        private void TweenMoveHistoryPanel()
        {
            if (_tweener != null)
            {
                _tweener.Kill();
            }

            // The previous scroll tween is killed first so two scrolls never fight. The strip then
            // scrolls to horizontal normalized position 1, its right end, over 0.3 seconds.
            _tweener = DG.Tweening.DOTween.To(() => scrollRect.horizontalNormalizedPosition, delegate(float x)
            {
                scrollRect.horizontalNormalizedPosition = x;
            }, 1f, 0.3f);
        }

        private void CheckCurrentID(int ownerID, bool isMyTeammate, string name)
        {
            // Consecutive entries by one owner share a container, so owners 3, 3, 5, 3 give three
            // containers. An ownerID of -1 matches the sentinel and starts a new container every
            // time.
            if (_currentID == -1 || ownerID != _currentID)
            {
                _currentPlayerTurnContainer = Object.Instantiate(playerTurnPrefab, content, false);
                _currentPlayerTurnContainer.GetComponent<PlayersTurnHistory>().InitEmpty(name, isMyTeammate);
                _currentID = ownerID;
            }
        }

        public void HidePanel()
        {
            // Fetched here as well, in case HidePanel runs before Init.
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }
            if (_panelIsShown)
            {
                _animator.SetTrigger("HIDE");
            }
            else
            {
                _animator.SetTrigger("SHOW");
            }
            _panelIsShown = !_panelIsShown;
        }
    }
}
