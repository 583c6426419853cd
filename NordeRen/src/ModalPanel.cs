/*
 * Builds and runs a configurable modal popup. Init wires up the overlay, optional custom content,
 * an optional animator, the title, the close button and one action button, and it has to run
 * before Show. Show either tweens the overlay and panel in from the stored pointer position or
 * fires the animator's "Show" trigger. Close is guarded by IsClosing: it runs the close callback,
 * disables further clicks, and hides the panel by the same two routes. On the tween route the hide
 * ends in Delete, which removes the panel from VUI's list and destroys its GameObject, and
 * GetPrefab caches the prefab in a static field shared by all instances.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class ModalPanel : BaseModalPanel
    {
        #region CONSTANTS
        /// <summary>
        /// Seconds for the tweened intro; the outro uses the shorter 0.3 s below.
        /// </summary>
        public const float SHOW_IN_DURATION = 0.4f;
        public const float HIDE_OUT_DURATION = 0.3f;
        #endregion

        public CanvasGroup overlayCG;
        public Transform panel;
        public Image topImage;
        public Image topIcon;
        public Sprite[] topIcons;
        public Transform content;
        public Button closeButton;
        public GameObject titleContainer;
        public Text titleLabel;
        public GameObject buttonsContainer;
        public Button button1;
        public Text button1Label;
        public Animator animator;
        public GameObject tapToExitLabel;
        public Image bcgrPanelImage;
        public Image panelTitleGlare1Image;
        public Image panelTitleGlare2Image;

        public Color buttonNegativeColor;
        
        /// <summary>
        /// Position the panel grows out of on show and shrinks back to on hide; it is set once in
        /// Init.
        /// </summary>
        private Vector3 _fromMousePos;
        private UnityAction _closeCallback;
        private static GameObject _prefab;

        public event UnityAction showCompleteEvent;
        public bool IsOpened { get; private set; }
        
        public void Init(int id, string title, bool isShowCloseButton, UnityAction closeCallback, 
            Transform customPartGO, bool isShowOverlay, bool isCloseOnOverlay, bool isOverlayBlock,
            bool isShowOnlyCustomPart, bool isShowBcgr,
            string button1Text, UnityAction button1Callback, 
            RuntimeAnimatorController animatorController, Sprite topSprite, Vector3 fromMousePos,
            UnityAction closeOverlayCallback)
        {
            ID = id;
            _fromMousePos = fromMousePos;
            _closeCallback = closeCallback;

            // The hint label follows isCloseOnOverlay even when the overlay itself ends up hidden.
            tapToExitLabel.SetActive(isCloseOnOverlay);
            if (isShowOverlay)
            {
                if (isCloseOnOverlay)
                {
                    var overlayButton = overlayCG.GetComponent<Button>();
                    // UnityEvent listeners run in the order they were added, so this callback
                    // fires before Close, and Close then also fires _closeCallback.
                    if (closeOverlayCallback != null)
                    {
                        overlayButton.onClick.AddListener(closeOverlayCallback);
                    }

                    overlayButton.onClick.AddListener(Close);
                }

                // With isOverlayBlock false the overlay stays visible but neither takes clicks nor
                // stops raycasts, so taps pass through to what lies beneath it and its Button is
                // not clicked.
                overlayCG.interactable = isOverlayBlock;
                overlayCG.blocksRaycasts = isOverlayBlock;
            }
            else
            {
                overlayCG.gameObject.SetActive(false);
            }

            if (customPartGO != null)
            {
                // Passing false keeps the custom part's local layout values under content, and
                // making it the first sibling puts it ahead of the prefab's own content children.
                customPartGO.SetParent(content, false);
                customPartGO.SetAsFirstSibling();
            }

            if (animatorController != null)
            {
                animator.runtimeAnimatorController = animatorController;
                animator.enabled = true;
            }

            if (!isShowBcgr)
            {
                bcgrPanelImage.enabled = false;
                panelTitleGlare1Image.enabled = false;
                panelTitleGlare2Image.enabled = false;
            }
            
            //isShowOnlyCustomPart
            if (isShowOnlyCustomPart)
            {
                titleContainer.SetActive(false);
                buttonsContainer.SetActive(false);
                return;
            }
            
            if (topSprite != null)
            {
                topImage.gameObject.SetActive(true);
                topImage.sprite = topSprite;
            }
            else
            {
                topImage.gameObject.SetActive(false);
            }

            SetTitle(title);

            if (isShowCloseButton)
            {
                closeButton.gameObject.SetActive(true);
                closeButton.onClick.AddListener(Close);
            }
            else
            {
                closeButton.gameObject.SetActive(false);
            }

            // With no title and no close button, the whole title bar is hidden, not just the
            // label.
            if (title == null && !isShowCloseButton)
            {
                titleContainer.SetActive(false);
            }

            SetupButton(button1Text, button1Callback);

        }

        public override void Show()
        {
            // A panel with no animator controller uses DOTween; one given a controller in Init
            // relies on the animator's "Show" state instead.
            if (animator.runtimeAnimatorController == null)
            {
                // From() makes the fade run from alpha 0 up to the overlay's current alpha.
                overlayCG.DOFade(0, SHOW_IN_DURATION).From();
                StartCoroutine(ShowPanelCoroutine(_fromMousePos, Vector3.zero, SHOW_IN_DURATION));
            }
            else
            {
                animator.SetTrigger("Show");
            }
            
            AMonoSingleton<VSound>.Instance.PlayUISound(UISFXHelper.UISounds.WIN_OPEN);
        }

        public override void Close()
        {
            // Every call after the first is ignored, whether it comes from the close button, the
            // overlay or code.
            if (IsClosing)
            {
                return;
            }

            if (_closeCallback != null)
            {
                // The callback runs before anything is disabled or hidden.
                _closeCallback();
            }

            IsClosing = true;

            // Both click sources are switched off so that no second close request arrives during
            // the outro.
            overlayCG.GetComponent<Button>().enabled = false;
            closeButton.enabled = false;

            Hide();
            
            AMonoSingleton<VSound>.Instance.PlayUISound(UISFXHelper.UISounds.WIN_CLOSE);
        }

        public void SetOverlayClickable(bool isClickable)
        {
            overlayCG.interactable = isClickable;
        }

        /// <summary>
        /// Listeners accumulate: each call with a callback adds another one to button1 without
        /// removing earlier ones. A null text hides the whole button row.
        /// </summary>
        public void SetupButton(string button1Text, UnityAction button1Callback, bool isNegativeColor = false)
        {
            if (button1Text != null)
            {
                buttonsContainer.SetActive(true);
                button1Label.text = button1Text;
                if (button1Callback != null)
                {
                    button1.onClick.AddListener(button1Callback);
                }

                if (isNegativeColor)
                {
                    // The tint goes to the Image on the button's first child, so that child must
                    // exist.
                    button1.transform.GetChild(0).GetComponent<Image>().color = buttonNegativeColor;
                }
            }
            else
            {
                buttonsContainer.SetActive(false);
            }
        }

        public void SetTopIcon(bool isAlarm)
        {
            topIcon.enabled = true;
            // topIcons needs at least two entries: index 0 for alarm, index 1 otherwise.
            topIcon.sprite = isAlarm ? topIcons[0] : topIcons[1];
        }

        public void SetTitle(string newTitle)
        {
            // A null title hides only the label; a non-null one sets the text but does not
            // re-activate a label hidden earlier.
            if (newTitle == null)
            {
                titleLabel.gameObject.SetActive(false);
            }
            else
            {
                titleLabel.text = newTitle;
            }
        }

        private System.Collections.IEnumerator ShowPanelCoroutine(Vector3 fromPos, Vector3 toPos, float durationSec)
        {
            // Starting at zero scale keeps the panel invisible during the one-frame wait before it
            // is placed at the pointer position.
            panel.localScale = Vector3.zero;
            yield return null;
            panel.position = _fromMousePos;
            panel.DOScale(1, durationSec).SetEase(Ease.OutCirc);
            // The completion callback sits on the position tween, so showCompleteEvent and
            // IsOpened follow it; scale and position both last durationSec with OutCirc easing.
            panel.GetComponent<RectTransform>().DOAnchorPos3D(toPos, durationSec).SetEase(Ease.OutCirc).OnComplete(OnCompleteShow);
        }

        private void OnCompleteShow()
        {
            if (showCompleteEvent != null)
            {
                showCompleteEvent();
            }

            // IsOpened becomes true only after the listeners have been notified.
            IsOpened = true;
        }

        private void Hide()
        {
            IsOpened = false;
            
            if (animator.runtimeAnimatorController == null)
            {
                // Killing running tweens first stops an unfinished show from fighting the hide
                // tweens.
                overlayCG.DOKill();
                panel.DOKill();

                overlayCG.DOFade(0, HIDE_OUT_DURATION);

                panel.DOScale(0, HIDE_OUT_DURATION).SetEase(Ease.OutCirc);
                // Delete is chained to the move back to the pointer position; on the animator
                // route it is not called here.
                panel.DOMove(_fromMousePos, HIDE_OUT_DURATION).SetEase(Ease.OutCirc).OnComplete(Delete);
            }
            else
            {
                animator.SetTrigger("Hide");
            }
        }

        private void Delete()
        {
            // Relies on Unity's overloaded null comparison, which treats a destroyed object as
            // null.
            if (gameObject != null)
            {
                // The panel leaves VUI's list before its tweens are killed and its GameObject is
                // destroyed.
                AMonoSingleton<VUI>.Instance.RemovePanelFromList(this);
                overlayCG.DOKill();
                panel.DOKill();
                Destroy(gameObject);
            }
        }

        public static GameObject GetPrefab()
        {
            // Loaded through VAssets on first use, then reused by every later call.
            if (_prefab == null)
            {
                _prefab = AMonoSingleton<VAssets>.Instance.GetGeneralUIPrefab("ModalPanel");
            }

            return _prefab;
        }
    }
}
