/*
 * Drives one special-move button in the combat UI. Init or Refresh binds an SMBase and sets the
 * icon, mana label and material. Refresh can also play a tweened card effect: when the slot is
 * emptied it flies the previous move's icon away, and otherwise it drops the new one in. The
 * pointer handlers tell a short tap from a long press. A release within TIME_BEFORE_SLIDER passes
 * the bound move to the click callback. Holding starts TimerCoroutine, which shows and fills
 * timerSlider and then opens an info panel that the release closes. _isAvailable and _isBlind, set
 * through SetAvailable and SetBlindIcon, gate the click and the long press.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Combat;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NordeRen
{
    public class BattleSpecialMoveElement : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        /// <summary>
        /// Seconds the slider takes to fill during a long press, after the TIME_BEFORE_SLIDER wait;
        /// also the length of the first scale-up in the outgoing card effect.
        /// </summary>
        private const float TIME_BEFORE_INFO = 0.2f;

        /// <summary>
        /// Hold time in seconds that splits a tap from a long press: a release within it counts as
        /// a click, and TimerCoroutine waits this long before showing the slider. It also times
        /// each bounce step of the incoming card effect.
        /// </summary>
        private const float TIME_BEFORE_SLIDER = 0.3f;

        private const float FADING_TIME = 0.8f;

        private const float SM_EFFECT_SCALE = 1.5f;

        /// <summary>
        /// Local Y offset the effect card travels: the outgoing card rises to it, and the incoming
        /// card starts there and drops to 0.
        /// </summary>
        private const float FADING_DISTANCE = 300f;

        public GameObject resourceContainer;

        public Text resourceLabel;

        public GameObject levelContainer;

        public Text levelLabel;

        public Image iconImage;

        public Image stunnedImage;

        public Slider timerSlider;

        public ButtonAnimation buttonAnimation;

        public ButtonClickSound buttonClickSound;

        public Button button;

        /// <summary>
        /// Tint per move type, indexed 0 to 4 by GetColorForSMEffect; with fewer than five entries
        /// every type uses entry 0.
        /// </summary>
        public Color[] effectColors;

        public Sprite blindSprite;

        public Sprite emptySprite;

        public Material greyScaleMaterial;

        public GameObject battleSMClickedEffectGO;

        /// <summary>
        /// While false, a tap never reaches the click callback and the animated refresh leaves the
        /// icon material as it is.
        /// </summary>
        private bool _isAvailable = true;

        private ModalPanel _currentPanel;

        /// <summary>
        /// Time.time at the last accepted press, compared in OnPointerUp to decide whether the
        /// release was a tap.
        /// </summary>
        private float _pointerDownTime;

        private SMBase _specialMove;

        private UnityAction<SMBase> _clickCallback;

        /// <summary>
        /// When true, a long press starts no timer, so no info panel opens.
        /// </summary>
        private bool _isBlind;

        public string UID { get; private set; }

        /// <summary>
        /// Passes animate false so the icon and mana label appear at once, with no card effect.
        /// </summary>
        public void Init(SMBase specialMove, UnityAction<SMBase> clickCallback)
        {
            _clickCallback = clickCallback;
            iconImage.enabled = true;
            Refresh(specialMove, false, false);
        }

        /// <summary>
        /// Refresh(null) empties the slot: it disables the button, its animation and its sound,
        /// hides the mana label and shows the grey empty sprite. With a move and animate false the
        /// icon is set here; with animate true it is set only when the effect completes.
        /// </summary>
        public void Refresh(SMBase specialMove, bool isBlind = false, bool animate = true)
        {
            button.interactable = (specialMove != null);
            buttonAnimation.enabled = (specialMove != null);
            buttonClickSound.enabled = (specialMove != null);

            if (animate)
            {
                // Must run before _specialMove is replaced below, because for a null specialMove
                // the effect reads _specialMove to animate the outgoing move's icon.
                CreateSMClickedEffect(specialMove, isBlind);
            }

            if (specialMove == null)
            {
                SetResourceCountText(resourceContainer, resourceLabel, 0, false);

                iconImage.sprite = emptySprite;
                iconImage.material = greyScaleMaterial;
                _specialMove = null;
                UID = null;

                return;
            }

            _specialMove = specialMove;
            UID = _specialMove.uid;

            if (!animate)
            {
                SetBlindIcon(isBlind);
            }
        }

        private void CreateSMClickedEffect(SMBase specialMove, bool isBlind)
        {
            Transform smTransform = Instantiate(battleSMClickedEffectGO, transform).transform;
            // Index 1 draws the effect after the first child and before the later siblings.
            smTransform.SetSiblingIndex(1);

            Sequence smEffectSequence = DOTween.Sequence();

            // Outgoing card: it shows the previous move and fades out. It grows to 1.1 over 0.2s,
            // then rises FADING_DISTANCE while growing to 1.5 over 0.8s, and is destroyed at the
            // end.
            if (specialMove == null)
            {
                Color color = GetColorForSMEffect(_specialMove.type);
                smTransform.GetChild(0).GetComponent<Image>().sprite = isBlind ? blindSprite : VAssets.Instance.GetIconForSpecialMove(_specialMove.uid);
                smTransform.GetComponentInChildren<SMCombatMaterialInOut>().Fade(color, false);

                smEffectSequence.Join(smTransform.DOScale(1.1f, TIME_BEFORE_INFO));
                smEffectSequence.Append(smTransform.DOLocalMoveY(FADING_DISTANCE, FADING_TIME));
                smEffectSequence.Join(smTransform.DOScale(SM_EFFECT_SCALE, FADING_TIME));
                smEffectSequence.OnComplete(() => Destroy(smTransform.gameObject));
            }
            else
            {
                // Incoming card: it starts FADING_DISTANCE above at scale 1.5 and drops to 0 over
                // 0.8s. It then scales to 1.1 and back to 1 over 0.3s each, about 1.4s in total.
                // Only after that are the element's own icon and mana label updated.
                smTransform.GetChild(0).GetComponent<Image>().sprite = isBlind ? blindSprite : VAssets.Instance.GetIconForSpecialMove(specialMove.uid);
                Color color = GetColorForSMEffect(specialMove.type);
                smTransform.GetComponentInChildren<SMCombatMaterialInOut>().Fade(color, true);

                smTransform.localPosition = new Vector3(0f, FADING_DISTANCE, 0f);
                smTransform.localScale = new Vector3(SM_EFFECT_SCALE, SM_EFFECT_SCALE, 1f);

                smEffectSequence.Join(smTransform.DOLocalMoveY(0f, FADING_TIME));
                smEffectSequence.Append(smTransform.DOScale(1.1f, TIME_BEFORE_SLIDER));
                smEffectSequence.Append(smTransform.DOScale(1f, TIME_BEFORE_SLIDER));
                smEffectSequence.OnComplete(() =>
                {
                    // Passing _isAvailable keeps an unavailable move on its grey material; the
                    // value is read when the sequence completes, not when it started.
                    SetBlindIcon(isBlind, _isAvailable);
                    Destroy(smTransform.gameObject);
                });
            }
        }

        private Color GetColorForSMEffect(SMInfo.SMType type)
        {
            // Needs at least five colours; otherwise, and for any type not listed here such as
            // CLASS_4, entry 0 is returned.
            if (effectColors != null && effectColors.Length > 4)
            {
                switch (type)
                {
                    case SMInfo.SMType.BRAWL_NORMAL:
                        return effectColors[0];
                    case SMInfo.SMType.CLASS_1:
                        return effectColors[1];
                    case SMInfo.SMType.CLASS_2:
                        return effectColors[2];
                    case SMInfo.SMType.CLASS_3:
                        return effectColors[3];
                    case SMInfo.SMType.BRAWL_EPIC:
                        return effectColors[4];
                }
            }

            return effectColors[0];
        }

        /// <summary>
        /// Clears the stunned marker in both cases. An available move takes the material from the
        /// SMCardAnimation child, and an unavailable one the grey-scale material.
        /// </summary>
        public void SetAvailable(bool isAvailable)
        {
            _isAvailable = isAvailable;
            SetStunnedIson(false);
            if (_isAvailable)
            {
                iconImage.material = GetComponentInChildren<SMCardAnimation>().ChangeMaterial(); ;
            }
            else
            {
                iconImage.material = greyScaleMaterial;
            }
        }

        /// <summary>
        /// With no bound move it logs a warning and changes nothing. Blind hides the mana cost and
        /// shows blindSprite instead of the move's icon; changeMaterial false keeps the current
        /// material.
        /// </summary>
        public void SetBlindIcon(bool blind, bool changeMaterial = true)
        {
            if (_specialMove == null)
            {
                GameLogger.Log("Special move is null", GameLogger.LogLevel.WARNING);
                return;
            }

            _isBlind = blind;

            SetResourceCountText(resourceContainer, resourceLabel, _specialMove.manaCost, blind);

            if (blind)
            {
                iconImage.sprite = blindSprite;
            }
            else
            {
                iconImage.sprite = VAssets.Instance.GetIconForSpecialMove(_specialMove.uid);
            }

            if (changeMaterial)
            {
                iconImage.material = GetComponentInChildren<SMCardAnimation>().ChangeMaterial();
            }
        }

        public void SetStunnedIson(bool isStunned)
        {
            stunnedImage.enabled = isStunned;
        }

        /// <summary>
        /// The container shows only for a positive number on a non-blind card, so a move costing 0
        /// mana shows no badge.
        /// </summary>
        private void SetResourceCountText(GameObject container, Text label, int number, bool isBlind = false)
        {
            if (number > 0 && !isBlind)
            {
                container.SetActive(true);
                label.text = number.ToString();
            }
            else
            {
                container.SetActive(false);
            }
        }

        /// <summary>
        /// Does nothing without a callback. It waits timeBeforeSlider seconds, shows the slider and
        /// fills it towards 1 over timeBeforeInfo seconds, then calls the callback; stopping the
        /// coroutine at any point skips the callback. With the values OnPointerDown passes, the
        /// slider is half full 0.1s after it appears, and the callback runs about 0.5s after the
        /// press.
        /// </summary>
        private IEnumerator TimerCoroutine(float timeBeforeSlider, float timeBeforeInfo, UnityAction callback)
        {
            if (callback == null)
            {
                yield break;
            }

            yield return new WaitForSeconds(timeBeforeSlider);

            timerSlider.gameObject.SetActive(true);

            float currentTime = 0;
            while (currentTime < timeBeforeInfo)
            {
                timerSlider.value = currentTime / timeBeforeInfo;
                yield return null;
                // Time is added after the yield, so the first frame shows 0 and the loop ends once
                // the elapsed time reaches timeBeforeInfo.
                currentTime += Time.deltaTime;
            }

            callback();
        }

        /// <summary>
        /// Looks the move up again by UID from configs and keeps the shown panel in _currentPanel
        /// so OnPointerUp can close it. In brawl combats the level comes from the brawl settings by
        /// move type instead of from the move.
        /// </summary>
        private void ReadyShowSpecialMoveInfo()
        {
            timerSlider.gameObject.SetActive(false);

            SMBase smBase = VConfigs.Instance.GetSMBase(UID);
            if (smBase != null)
            {
                int lvl = smBase.lvl.lvl;
                if (NordeRen.Instance.MM.ArenaProps.combatSubType == ArenaProperties.CombatSubType.BRAWL)
                {
                    lvl = GetSMLevelBySMType(smBase.type);
                }
                _currentPanel = CombatUI.Instance.ShowBattleSpecialMoveInfoPanel(smBase, lvl);
            }
        }

        /// <summary>
        /// BRAWL_NORMAL and any unlisted type use commonSMLvl, CLASS_4 and BRAWL_EPIC use
        /// epicSMLvl, and CLASS_1 to CLASS_3 use classSMLvl. Missing brawl settings log an error
        /// and give level 1.
        /// </summary>
        private int GetSMLevelBySMType(SMInfo.SMType type)
        {
            TypeDefs.Challenge.BrawlSettingsInfo brawlInfo = VConfigs.Instance.GetChallengesData().brawlInfo;
            if(brawlInfo == null)
            {
                GameLogger.Log("BrawlInfo is null", GameLogger.LogLevel.ERROR);
                return 1;
            }
            switch (type)
            {
                case SMInfo.SMType.BRAWL_NORMAL:
                    return brawlInfo.commonSMLvl;
                case SMInfo.SMType.CLASS_4:
                case SMInfo.SMType.BRAWL_EPIC:
                    return brawlInfo.epicSMLvl;
                case SMInfo.SMType.CLASS_1:
                case SMInfo.SMType.CLASS_2:
                case SMInfo.SMType.CLASS_3:
                    return brawlInfo.classSMLvl;
            }
            return brawlInfo.commonSMLvl; ;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Empty slots ignore presses, so no press time is recorded and no timer starts.
            if (_specialMove == null || string.IsNullOrEmpty(UID))
            {
                return;
            }

            _pointerDownTime = Time.time;
            if (!_isBlind)
            {
                // Hides the slider before a new timer starts, so the fill restarts from the
                // beginning.
                timerSlider.gameObject.SetActive(false);
                StartCoroutine(TimerCoroutine(TIME_BEFORE_SLIDER, TIME_BEFORE_INFO, ReadyShowSpecialMoveInfo));
            }
        }

        /// <summary>
        /// Ends any press: it hides the slider, cancels a pending timer and closes an open info
        /// panel. The bound move reaches the callback only for an available card released within
        /// 0.3s. For example, a press at 10.0s clicks if released at 10.25s but not at 10.4s.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            timerSlider.gameObject.SetActive(false);

            StopAllCoroutines();

            if (_currentPanel != null)
            {
                VUI.Instance.ClosePanel(_currentPanel);
                _currentPanel = null;
            }

            if (_clickCallback != null && _isAvailable && Time.time - _pointerDownTime <= TIME_BEFORE_SLIDER)
            {
                _clickCallback(_specialMove);
            }
        }

        /// <summary>
        /// Leaving the button cancels the timer, so no panel opens; a panel that is already open
        /// stays until pointer up.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            timerSlider.gameObject.SetActive(false);
            StopAllCoroutines();
        }
    }
}
