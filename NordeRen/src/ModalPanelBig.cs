/*
 * Drives a larger modal with a header, title, subtitle, custom content, one action button and a
 * share or login button. Init stores three callbacks and places the custom part and header. It
 * also picks between the share and login buttons from SocialManager's login state, subscribing to
 * its change event while the user is logged out. Button handlers run their callback and then
 * Close, which is guarded by IsClosing and either fades the CanvasGroup out and then calls Delete,
 * or fires the animator's "Hide" trigger when a controller was set. The close callback runs only
 * from the close button, and OnDestroy drops the subscription if SocialManager still exists.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
namespace NordeRen
{
    public class ModalPanelBig : BaseModalPanel
    {
        #region CONSTANTS
        /// <summary>
        /// Duration of the pop-in scale of each visible button in ShowButtonsWithAnimation.
        /// </summary>
        private const float BUTTON_SCALEIN_TIME_SEC = 0.5f;

        private const float SHOW_IN_DURATION = 0.4f;
        private const float HIDE_OUT_DURATION = 0.4f;
        #endregion

        public CanvasGroup canvasGroup;
        public Image overlay;
        public Button closeButton;
        
        public Image gradImage;
        public Image topImage;
        public Transform topHeaderContainer;
        public Transform charLevelContainer;
        public Transform titleContainer1;
        public Text titleLabel;
        public Text title2Label;
        public Text subtitleLabel;

        public Transform content;
        
        public GameObject buttonsContainer;
        public Button button1;
        public Text button1Label;
        public Button shareButton;
        public Button loginFBButton;
        
        public Animator animator;

        public Image glowTitleImage;

        private UnityAction _closeCallback;
        private UnityAction _button1Callback;
        private UnityAction _shareClickCallback;

        private static GameObject _prefab;

        /// <summary>
        /// Removing a handler that OnSocNetworkChanged already removed has no effect on a C# event,
        /// so this is harmless after a login. Exist is checked first so nothing is done when the
        /// manager is gone.
        /// </summary>
        private void OnDestroy()
        {
            if (AMonoSingleton<SocialManager>.Exist)
            {
                AMonoSingleton<SocialManager>.Instance.socNetworkChangedEvent -= OnSocNetworkChanged;
            }
        }

        public void Init(int id, string title, string subtitle, bool isShowCloseButton, 
            UnityAction closeCallback, Transform customPartGO,
            string button1Text, UnityAction button1Callback, UnityAction shareClickCallback,
            RuntimeAnimatorController animatorController, Sprite topSprite,  Transform topHeaderGo)
        {
            ID = id;
            _closeCallback = closeCallback;
            _button1Callback = button1Callback;
            _shareClickCallback = shareClickCallback;

            // Passing false keeps the custom part's local layout under content, and making it the
            // first sibling puts it ahead of the prefab's content children.
            if (customPartGO != null)
            {
                customPartGO.SetParent(content, false);
                customPartGO.SetAsFirstSibling();
            }

            if (animatorController != null)
            {
                animator.runtimeAnimatorController = animatorController;
                animator.enabled = true;
            }

            // A non-null sprite is set but its activation is left to the prefab; a null one hides
            // the image.
            if (topSprite != null)
            {
                topImage.sprite = topSprite;
            }
            else
            {
                topImage.gameObject.SetActive(false);
            }

            if (topHeaderGo != null)
            {
                topHeaderGo.SetParent(topHeaderContainer, false);
            }
            else
            {
                // Without a header object, the header container's parent is hidden, taking
                // everything under that parent with it.
                topHeaderContainer.parent.gameObject.SetActive(false);
            }

            // A null title leaves the prefab's text in place rather than hiding the label.
            if (title != null)
            {
                titleLabel.text = title;
            }

            if (subtitle != null)
            {
                subtitleLabel.text = subtitle;
            }
            else
            {
                subtitleLabel.gameObject.SetActive(false);
            }

            if (isShowCloseButton)
            {
                // The close button routes through OnCloseClick so that the close callback fires;
                // Close on its own does not run it.
                closeButton.onClick.AddListener(OnCloseClick);
            }
            else
            {
                closeButton.gameObject.SetActive(false);
            }

            // The listener is added whatever the text; when button1Text is null, SetupButton hides
            // the button it sits on.
            button1.onClick.AddListener(OnButton1Click);
            
            SetupButton(button1, button1Label, button1Text);

            if (shareClickCallback != null) 
            {
                shareButton.onClick.AddListener(OnFBShareButtonClick);
                // Logged in: the share button shows and the login button is hidden. Logged out:
                // the share button stays hidden until OnSocNetworkChanged reports a login.
                if (AMonoSingleton<SocialManager>.Instance.IsLoggedIn)
                {
                    loginFBButton.gameObject.SetActive(false);
                }
                else
                {
                    shareButton.gameObject.SetActive(false);
                    AMonoSingleton<SocialManager>.Instance.socNetworkChangedEvent += OnSocNetworkChanged;
                }
            }
            else
            {
                shareButton.gameObject.SetActive(false);
                loginFBButton.gameObject.SetActive(false);
            }

        }
        
        public override void Show()
        {
            // Without a controller the CanvasGroup fade is used; with one, the animator's "Show"
            // state takes over.
            if (animator.runtimeAnimatorController == null)
            {
                // Alpha is set to 0 first so the fade always runs from 0 to 1 over 0.4 s, whatever
                // the prefab's alpha.
                canvasGroup.alpha = 0;
                canvasGroup.DOFade(1, SHOW_IN_DURATION);
            }
            else
            {
                animator.SetTrigger("Show");
            }
        }

        public override void Close()
        {
            if (IsClosing)
            {
                return;
            }

            // Close itself disables no buttons; the click handlers disable their own button where
            // needed.
            IsClosing = true;

            Hide();
        }

        /// <summary>
        /// Each active button is set to zero scale at once and grows to full size over 0.5 s with
        /// an OutBack overshoot after delayBeforeSec, while hidden buttons are left alone. Call
        /// this after Init so button visibility is already settled.
        /// </summary>
        public void ShowButtonsWithAnimation(float delayBeforeSec)
        {
            const Ease ease = Ease.OutBack;
            if (button1.IsActive())
            {
                button1.transform.localScale = Vector3.zero;
                button1.transform.DOScale(Vector3.one, BUTTON_SCALEIN_TIME_SEC).SetEase(ease).SetDelay(delayBeforeSec);
            }
            
            if (shareButton.IsActive())
            {
                shareButton.transform.localScale = Vector3.zero;
                shareButton.transform.DOScale(Vector3.one, BUTTON_SCALEIN_TIME_SEC).SetEase(ease).SetDelay(delayBeforeSec);
            }

            if (loginFBButton.IsActive())
            {
                loginFBButton.transform.localScale = Vector3.zero;
                loginFBButton.transform.DOScale(Vector3.one, BUTTON_SCALEIN_TIME_SEC).SetEase(ease).SetDelay(delayBeforeSec);
            }
        }

        public void SetTitle2Label(string title2, Color color)
        {
            title2Label.gameObject.SetActive(true);
            title2Label.text = title2;
            title2Label.color = color;
        }

        public void SetGlowTitle(Sprite glowSprite)
        {
            // titleContainer1 takes the sibling index held by the header container's parent,
            // moving the title into that slot of its own parent's child order.
            titleContainer1.SetSiblingIndex(topHeaderContainer.parent.GetSiblingIndex());
            glowTitleImage.gameObject.SetActive(true);
            glowTitleImage.sprite = glowSprite;
        }

        /// <summary>
        /// Hides the header, close button, gradient, title and subtitle; the button row follows
        /// isShowButtons, which hides it by default.
        /// </summary>
        public void SetShowOnlyContent(bool isShowButtons = false)
        {
            closeButton.gameObject.SetActive(false);
            gradImage.gameObject.SetActive(false);
            topImage.gameObject.SetActive(false);
            topHeaderContainer.gameObject.SetActive(false);
            titleContainer1.gameObject.SetActive(false);
            subtitleLabel.gameObject.SetActive(false);
            
            buttonsContainer.SetActive(isShowButtons);
        }
        
        private void Hide()
        {
            if (animator.runtimeAnimatorController == null)
            {
                // Delete runs only when the fade completes; on the animator route it is not called
                // here.
                canvasGroup.DOFade(0, HIDE_OUT_DURATION).OnComplete(Delete);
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
                AMonoSingleton<VUI>.Instance.RemovePanelFromList(this);
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Shows the button with the given text, or hides it when the text is null.
        /// </summary>
        private void SetupButton(Button button, Text label, string buttonText)
        {
            if (buttonText != null)
            {
                button.gameObject.SetActive(true);
                label.text = buttonText;
            }
            else
            {
                button.gameObject.SetActive(false);
            }
        }

        private void OnSocNetworkChanged(SocNetworkType networkType, bool isLoggedIn)
        {
            // Only a login is handled; a logout report changes nothing. After the swap the handler
            // unsubscribes itself, so it reacts once.
            if (isLoggedIn)
            {
                // Unity's overloaded null check skips buttons that have already been destroyed.
                if (loginFBButton != null)
                {
                    loginFBButton.gameObject.SetActive(false);
                }

                if (shareButton != null)
                {
                    shareButton.gameObject.SetActive(true);
                }

                if (AMonoSingleton<SocialManager>.Exist)
                {
                    AMonoSingleton<SocialManager>.Instance.socNetworkChangedEvent -= OnSocNetworkChanged;
                }
            }
        }

        private void OnCloseClick()
        {
            // Disabled first so that a second click during the callback or the outro has no
            // effect.
            closeButton.interactable = false;
            if (_closeCallback != null)
            {
                _closeCallback();
            }

            Close();
        }

        /// <summary>
        /// Runs the share callback and then closes; the close callback is not run on this path.
        /// </summary>
        private void OnFBShareButtonClick()
        {
            if (_shareClickCallback != null)
            {
                _shareClickCallback();
            }

            Close();
        }

        private void OnButton1Click()
        {
            // The button is made non-interactable before its callback runs, then the panel closes;
            // the close callback is not run on this path.
            button1.interactable = false;

            if (_button1Callback != null)
            {
                _button1Callback();
            }
            Close();
        }
        
        public static GameObject GetPrefab()
        {
            // Loaded through VAssets on first use, then reused by every later call.
            if (_prefab == null)
            {
                _prefab = AMonoSingleton<VAssets>.Instance.GetGeneralUIPrefab("ModalPanelBig");
            }

            return _prefab;
        }
    }
}
