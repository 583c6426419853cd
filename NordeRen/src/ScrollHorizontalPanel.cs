/*
 * Scrolls a horizontal ScrollRect's content with DOTween tweens and keeps two optional arrow
 * buttons in step with the scroll position. Arrow clicks and the Move* methods all go through
 * MoveSMContainer. It clamps the target x to the range from -(content width - viewport width) up
 * to 0 and tweens content there. On completion it refreshes the arrows, stores the reached
 * position in _localPosition and raises scrollFinishEvent. With isCheckInUpdate set, Update also
 * re-evaluates the arrows every frame from the normalized position.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using TypeDefs.Character;
using TypeDefs.General;

namespace NordeRen
{
    /// <summary>
    /// Helper class for large scroll panels
    /// </summary>
    public class ScrollHorizontalPanel : MonoBehaviour
    {
        public Button leftButton;       // Left arrow
        public Button rightButton;      // Right arrow
        public Transform viewport;      // Viewport of scroll(Mask)
        public Transform content;       // Transform that contains the items
        public bool isCheckInUpdate;

        /// <summary>
        /// Base position for MoveRight, MoveLeft and MoveBy. It is set in Awake, by
        /// SetStartPosition and whenever a tween completes.
        /// </summary>
        private Vector2 _localPosition;
        private ScrollRect _scrollRect;
        private CanvasGroup _leftButtonCanvasGroup;
        private CanvasGroup _rightButtonCanvasGroup;
        private Ease _easeType = Ease.OutQuad;

        public event UnityAction scrollFinishEvent;

        /// <summary>
        /// Position of scroll content
        /// </summary>
        public Vector2 Position
        {
            get { return content.localPosition; }
        }
        /// <summary>
        /// Value(on X axis) for SnapMove functions
        /// </summary>
        public float MoveByValue { get; set; }

        private void Awake()
        {
            _localPosition = content.localPosition;
        }

        private IEnumerator Start()
        {
            _scrollRect = viewport.GetComponentInParent<ScrollRect>();

            if (leftButton != null)
            {
                _leftButtonCanvasGroup = leftButton.GetComponent<CanvasGroup>();
                leftButton.onClick.AddListener(OnLeftArrowClick);
                // The left arrow starts disabled. The right arrow is disabled after one frame, and
                // only if the content already fits.
                SetEnableButton(leftButton, false);
            }

            if (rightButton != null)
            {
                _rightButtonCanvasGroup = rightButton.GetComponent<CanvasGroup>();
                rightButton.onClick.AddListener(OnRightArrowClick);
            }

            //more than 1 frame
            yield return null;

            if (CheckRightSideContainer() && rightButton != null)
            {
                SetEnableButton(rightButton, false);
            }
        }

        private void Update()
        {
            if (!isCheckInUpdate) return;
            
            // Normalized x of 1 is the right end and 0 the left end; in between, both arrows are
            // enabled. Update needs _scrollRect, which Start assigns before its first yield.
            if (_scrollRect.normalizedPosition.x >= 1)
            {
                SetEnableButton(leftButton, true);
                SetEnableButton(rightButton, false);
            }
            else if (_scrollRect.normalizedPosition.x <= 0)
            {
                SetEnableButton(leftButton, false);
                SetEnableButton(rightButton, true);
            }
            else
            {
                SetEnableButton(leftButton, true);
                SetEnableButton(rightButton, true);
            }
        }

        /// <summary>
        /// Disable sneaky arrows
        /// </summary>
        public void DisableArrows()
        {
            SetEnableButton(leftButton, false);
            SetEnableButton(rightButton, false);
        }

        public void ActivateScroll(bool active)
        {
            SetEnableButton(rightButton, active);
        }

        /// <summary>
        /// Tween move from Left to Right.
        /// For example: Move Left-Arrow from Activated to Deactivated
        /// </summary>
        public bool MoveRight()
        {
            // The width is negated: moving content left by one viewport width reveals the items
            // further right.
            var widthOfContainer = -viewport.GetComponent<RectTransform>().rect.width;

            return MoveSMContainer(_localPosition.x + widthOfContainer);
        }

        /// <summary>
        /// Tween move from Right to Left.
        /// For example: Move Right-Arrow from Activated to Deactivated
        /// </summary>
        public bool MoveLeft()
        {
            var widthOfContainer = viewport.GetComponent<RectTransform>().rect.width;

            return MoveSMContainer(_localPosition.x + widthOfContainer);
        }

        public bool MoveBy(float delta)
        {
            return MoveSMContainer(_localPosition.x + delta);
        }
        
        /// <summary>
        /// The argument is used as the target x itself, not added to _localPosition.
        /// </summary>
        public bool MoveTo(float delta, float deltaTime = 0.3f)
        {
            return MoveSMContainer(delta, deltaTime);
        }

        /// <summary>
        /// Moves scrolling panel to given start point
        /// </summary>
        /// <param name="startPoint">delata</param>
        public void SetStartPosition(float startPoint)
        {
            // A zero-duration tween places content at once. The start point is negated, so
            // SetStartPosition(200) puts content at x = -200 and stores that as the base, with y
            // 0.
            content.DOLocalMoveX(-startPoint, 0);
            _localPosition = new Vector3(-startPoint, 0, 0);
        }

        public void SetTweenEaseType(Ease easeType)
        {
            _easeType = easeType;
        }

        /// <summary>
        /// Stop current move
        /// </summary>
        public void StopMove()
        {
            content.DOKill();
        }

        /// <summary>
        /// Change Enable param for arrow button. If Arrow Activated -> Change content transparency to 1. If Arrow Deactivated -> Change content transparency to 0
        /// </summary>
        /// <param name="button"></param>
        /// <param name="isEnable"></param>
        private void SetEnableButton(Button button, bool isEnable)
        {
            // The early return means alpha changes only on a transition. Each arrow needs a
            // CanvasGroup, fetched in Start.
            if (button == null || button.interactable == isEnable) return;
            button.interactable = isEnable;
            var value = isEnable ? 1 : 0;
            if (button == leftButton)
            {
                _leftButtonCanvasGroup.alpha = value;
            }
            else if(button == rightButton)
            {
                _rightButtonCanvasGroup.alpha = value;
            }
        }

        private void OnRightArrowClick()
        {
            DisableArrows();

            var widthOfContainer = -viewport.GetComponent<RectTransform>().rect.width;
            // A positive MoveByValue replaces the viewport width as the step size.
            if (MoveByValue > 0)
                widthOfContainer = -MoveByValue;
            // Steps from the live position, which may be mid-tween, rather than from
            // _localPosition.
            MoveSMContainer(content.localPosition.x + widthOfContainer);
        }

        private void OnLeftArrowClick()
        {
            DisableArrows();

            var widthOfContainer = viewport.GetComponent<RectTransform>().rect.width;
            if (MoveByValue > 0)
                widthOfContainer = MoveByValue;
            MoveSMContainer(content.localPosition.x + widthOfContainer);
        }

        private bool MoveSMContainer(float toPosX, float deltaTime = 0.3f)
        {
            //kill previous move
            StopMove();

            // Killing the previous tween without completing it skips its OnComplete, so
            // _localPosition keeps the last finished position. Zeroing velocity stops ScrollRect
            // inertia from moving content during the tween.
            _scrollRect.velocity = Vector2.zero;

            float widthOfContainer = content.GetComponent<RectTransform>().rect.width;
            float widthOfMaks = viewport.GetComponent<RectTransform>().rect.width;
            // Example: content 1000 wide in a 400-wide viewport gives maxValue -600. A target of
            // -800 is then clamped to -600, and a target of 50 to 0.
            float maxValue = -(widthOfContainer - widthOfMaks);

            //limits movement
            if (toPosX > 0)
            {
                toPosX = 0;
            }
            else if (toPosX < maxValue)
            {
                toPosX = maxValue;
            }

            content.DOLocalMoveX(toPosX, deltaTime)
                .SetEase(_easeType)
                .OnComplete(DisableEnableArrowsNormalized);
            // Returns true in every case.
            return true;
        }

        private void DisableEnableArrowsNormalized()
        {
            if (leftButton != null)
            {
                // The 0.1 and 0.99 margins treat near-end positions as ends, so an arrow is
                // disabled even if the content stops slightly short of the edge.
                if (_scrollRect.horizontalNormalizedPosition < 0.1f)
                {
                    SetEnableButton(leftButton, false);
                }
                else
                {
                    SetEnableButton(leftButton, true);
                }
            }

            if (rightButton != null)
            {
                if (_scrollRect.horizontalNormalizedPosition > 0.99f)
                {
                    SetEnableButton(rightButton, false);
                }
                else
                {
                    SetEnableButton(rightButton, true);
                }
            }

            _localPosition = content.localPosition;

            scrollFinishEvent?.Invoke();
        }

        private bool CheckRightSideContainer()
        {
            var viewPortMaxX = viewport.GetComponent<RectTransform>().rect.xMax;

            var rect = content.GetComponent<RectTransform>();
            // True when the content's right edge, its local x plus its rect's xMax, lies at or
            // left of the viewport rect's xMax.
            var maxSmContainerX = rect.localPosition.x + rect.rect.xMax;

            return maxSmContainerX <= viewPortMaxX;
        }
    }
}
