/*
 * Routes pointer input over a list of DragIcon items, telling taps, vertical swipes and horizontal
 * swipes apart, so that vertical moves act on the icon while horizontal moves page a
 * ScrollHorizontalPanel. Update polls mouse button 0 each frame. On press it raycasts through this
 * object's GraphicRaycaster for the selected DragIcon. While the button is held it classifies
 * movement with GetSwipeType and imitates pointer or drag events on that icon. On release it
 * either pages the panel or finishes the imitated press. While the panel animates a page change,
 * Update does nothing and scrollRect stays disabled until the panel's finish event calls
 * OnScrollViewFinishScroll.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// GraphicRaycaster is required because GetRaycastResultList reads it with GetComponent.
    /// </summary>
    [RequireComponent(typeof(GraphicRaycaster), typeof(Image))]
    public class SwipeList : MonoBehaviour
    {
        private enum SwipeType
        {
            NONE = 0,
            LEFT = 1,
            RIGHT = 2,
            UP = 3,
            DOWN = 4
        }

        public ScrollHorizontalPanel scrollHorizontalPanel;
        public ScrollRect scrollRect;

        /// <summary>
        /// When true, a press that stays below the swipe threshold for timeLimit seconds is turned
        /// into an imitated tap at once.
        /// </summary>
        public bool isTimeLimit = false;
        /// <summary>
        /// Enables horizontal paging on release. It is read in both OnEnable and OnDisable, which
        /// subscribe and unsubscribe OnScrollViewFinishScroll.
        /// </summary>
        public bool isCallHorizScrollMoves = false;

        /// <summary>
        /// Minimum pointer travel, in screen pixels, before a move counts as a swipe.
        /// </summary>
        private float SECOND_POS_THRESHOLD = 12.0f;

        // scrolling horizontal panel dont block clicks and must block drag icon
        // if panel begin Scroll
        // change scrollRect enable
        private bool _isScrollViewScrolling = false;

        private bool _isDown = false;
        /// <summary>
        /// Screen position where the current press began.
        /// </summary>
        private Vector3 _startClickPos;
        /// <summary>
        /// Selected DragIcon hit on press, or null when the press did not start on one; while it is
        /// null the rest of Update ignores the press until release.
        /// </summary>
        private GameObject _clickedObject;
        /// <summary>
        /// True from press until the first swipe is classified, so a swipe is classified only once
        /// per press.
        /// </summary>
        private bool _isCheckForSecondPoint;
        /// <summary>
        /// Direction of the first classified swipe, or NONE for a tap; reset on release.
        /// </summary>
        private SwipeType _swipeTypeMade;
        /// <summary>
        /// Set once a swipe is classified, which cancels the timeLimit tap for this press.
        /// </summary>
        private bool _isThereWasMoveOnDown;

        private float _timePressDownMade = 0;

        // время нажатия незаметно для игры
        // но нажатия отсекаются
        public float timeLimit = 0.05f;
        /// <summary>
        /// Set after an imitated tap so that the rest of the same press is ignored; cleared on any
        /// frame without the button held.
        /// </summary>
        private bool _isBlockDown = false;
        private EventSystem _eventSystem;

        private void Awake()
        {
            // Caches the current EventSystem at Awake; the selection check on press uses this
            // instance.
            _eventSystem = EventSystem.current;
        }

        private void OnEnable()
        {
            if (isCallHorizScrollMoves)
            {
                scrollHorizontalPanel.scrollFinishEvent += OnScrollViewFinishScroll;
            }
        }

        private void OnDisable()
        {
            if (isCallHorizScrollMoves)
            {
                scrollHorizontalPanel.scrollFinishEvent -= OnScrollViewFinishScroll;
            }
        }

        // clicked object must 
        // focused (selected) by event systemt
        // and does not have select animation
        // so no onSelect method is needed
        private void Update()
        {
            // While the panel is animating a page change all input is ignored, including releases.
            if (_isScrollViewScrolling)
            {
                return;
            }

            // MOUSE BUTTON DOWN
            if (Input.GetMouseButton(0))
            {
                if (_isBlockDown)
                {
                    return;
                }

                // Press setup runs only on the first frame the button is held.
                if (!_isDown)
                {
                    _isDown = true;
                    _startClickPos = Input.mousePosition;
                    _timePressDownMade = Time.time;

                    // find container
                    // and container will send
                    // point to drag icons
                    // event we will imitiate press event (Down, Up)
                    // if swipe and second point
                    // release event and imitate def swipe (up/leftRight)

                    // Check ray casts
                    List<RaycastResult> raycastResultList = GetRaycastResultList(_startClickPos);
                    if (raycastResultList.Count > 0)
                    {
                        for (int i = 0; i < raycastResultList.Count; i++)
                        {
                            GameObject go = raycastResultList[i].gameObject;
                            // Only a hit that has a DragIcon and is the EventSystem's currently
                            // selected object is taken, and the first such hit in raycaster order
                            // wins. A press elsewhere leaves _clickedObject null.
                            if (go == gameObject || go.GetComponent<DragIcon>() != null)
                            {
                                DragIcon dragIcon = go.GetComponent<DragIcon>();
                                if (dragIcon != null && go == _eventSystem.currentSelectedGameObject)
                                {
                                    _clickedObject = go;
                                    _isCheckForSecondPoint = true;

                                    break;
                                }
                            }
                        }
                    }
                }

                if (isTimeLimit && !_isThereWasMoveOnDown && _clickedObject != null)
                {
                    // Example: with timeLimit 0.05 and a press at Time.time 10.00, a frame at
                    // 10.05 or later without a swipe imitates the tap, clears the press and blocks
                    // until release, so the later release sends nothing.
                    if (Time.time >= _timePressDownMade + timeLimit)
                    {
                        DragIcon dragIcon = _clickedObject.GetComponent<DragIcon>();

                        if (dragIcon != null)
                        {
                            dragIcon.ImitatePointerDownUp();

                            // notice about block
                            _isDown = false;

                            _swipeTypeMade = SwipeType.NONE;
                            _clickedObject = null;

                            // block while pointer is down
                            _isBlockDown = true;

                            return;
                        }
                    }
                }

                if (_isCheckForSecondPoint && _clickedObject != null)
                {
                    SwipeType sType = GetSwipeType(_startClickPos, Input.mousePosition);
                    // Once travel reaches the threshold, the direction is fixed for the rest of
                    // the press.
                    if (sType != SwipeType.NONE)
                    {
                        _isCheckForSecondPoint = false;
                        _swipeTypeMade = sType;
                        _isThereWasMoveOnDown = true;

                        DragIcon dragIcon = _clickedObject.GetComponent<DragIcon>();
                        // change to swipes events
                        if (dragIcon != null)
                        {
                            // A vertical swipe on an unblocked icon starts an imitated press.
                            // Horizontal swipes, and any swipe on a blocked icon, start an
                            // imitated drag with scrollRect instead.
                            if (!dragIcon.IsBlock)
                            {
                                if (sType == SwipeType.UP || sType == SwipeType.DOWN)
                                {
                                    dragIcon.ImitatePointerDown();

                                    return;
                                }
                            }

                            dragIcon.ImitateDragBegin(scrollRect);
                        }
                    }
                }
            }
            // MOUSE BUTTON UP
            else
            {
                if (_isDown)
                {
                    if (_clickedObject != null)
                    {
                        // Horizontal swipes, and presses whose clicked object is this object
                        // itself, page the panel. Vertical swipes and taps finish the imitated
                        // press on the icon.
                        if (_clickedObject == gameObject || _swipeTypeMade == SwipeType.LEFT || _swipeTypeMade == SwipeType.RIGHT)
                        {
                            if (isCallHorizScrollMoves)
                            {
                                // The direction is recomputed from the release position, falling
                                // back to the swipe recorded during the press and then to the sign
                                // of the horizontal travel. The last fallback applies only when no
                                // horizontal swipe was recorded: a release at x 300 after a start
                                // at x 305 gives LEFT.
                                SwipeType sType = GetSwipeType(_startClickPos, Input.mousePosition);
                                if (sType != SwipeType.LEFT && sType != SwipeType.RIGHT)
                                {
                                    sType = _swipeTypeMade;
                                }

                                if (sType != SwipeType.LEFT && sType != SwipeType.RIGHT)
                                {
                                    if (_startClickPos.x != Input.mousePosition.x)
                                    {
                                        if (_startClickPos.x > Input.mousePosition.x)
                                        {
                                            sType = SwipeType.LEFT;
                                        }
                                        else
                                        {
                                            sType = SwipeType.RIGHT;
                                        }
                                    }
                                }

                                // MOVE RIGHT - Scroll view to left
                                if (sType == SwipeType.LEFT)
                                {
                                    // A leftward swipe calls MoveRight and a rightward swipe calls
                                    // MoveLeft. Input and scrollRect are locked only when that
                                    // call returns true, and they stay locked until the finish
                                    // event.
                                    if (scrollHorizontalPanel.MoveRight())
                                    {
                                        _isScrollViewScrolling = true;
                                        scrollRect.enabled = false;
                                    }
                                }
                                // MOVE LEFT - Scroll view to right
                                else if (sType == SwipeType.RIGHT)
                                {
                                    if (scrollHorizontalPanel.MoveLeft())
                                    {
                                        _isScrollViewScrolling = true;
                                        scrollRect.enabled = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            DragIcon dragIcon = _clickedObject.GetComponent<DragIcon>();
                            // change to swipes events
                            if (dragIcon != null)
                            {
                                // Vertical swipes end the press started earlier by
                                // ImitatePointerDown; with no swipe, the whole tap is imitated at
                                // release.
                                if (_swipeTypeMade == SwipeType.DOWN || _swipeTypeMade == SwipeType.UP)
                                {
                                    dragIcon.ImitatePointerUp(true);
                                }
                                else
                                {
                                    dragIcon.ImitatePointerDownUp();
                                }
                            }
                        }
                    }

                    // Press state is reset whether or not any event was sent.
                    _isDown = false;
                    _swipeTypeMade = SwipeType.NONE;
                    _clickedObject = null;
                    _isThereWasMoveOnDown = false;
                    _isCheckForSecondPoint = false;
                }

                // Cleared on every frame without the button held, so a block set by the time limit
                // lasts only until release.
                _isBlockDown = false;
            }
        }

        private SwipeType GetSwipeType(Vector3 startPos, Vector3 endPos)
        {
            Vector3 dir = endPos - startPos;
            // Moves shorter than SECOND_POS_THRESHOLD give NONE.
            if (dir == Vector3.zero || dir.magnitude < SECOND_POS_THRESHOLD)
            {
                return SwipeType.NONE;
            }

            dir.Normalize();
            // Dividing x by 3.5 means a move counts as horizontal only when |x| >= 3.5 * |y|,
            // which is within about 16 degrees of horizontal. For example, the unit direction
            // (0.9, 0.44) becomes x 0.26, which is less than 0.44, so it is UP.
            dir = new Vector2(dir.x / 3.5f, dir.y); // vertical swipe must be liner (untill threshold larger for horiz swipe)

            // Ties go to horizontal.
            if (Mathf.Abs(dir.x) >= Mathf.Abs(dir.y))
            {
                if (dir.x > 0)
                {
                    return SwipeType.RIGHT;
                }
                else
                {
                    return SwipeType.LEFT;
                }
            }
            else
            {
                if (dir.y > 0)
                {
                    return SwipeType.UP;
                }
                else
                {
                    return SwipeType.DOWN;
                }
            }
        }

        private List<RaycastResult> GetRaycastResultList(Vector2 pos)
        {
            GraphicRaycaster gr = GetComponent<GraphicRaycaster>();
            // A fresh PointerEventData with only its position set is passed to the raycaster, with
            // no EventSystem attached.
            PointerEventData ped = new PointerEventData(null);
            ped.position = pos;

            List<RaycastResult> results = new List<RaycastResult>();
            gr.Raycast(ped, results);

            return results;
        }

        /// <summary>
        /// Handler for the panel's scrollFinishEvent; it re-enables input handling and scrollRect
        /// after a page change.
        /// </summary>
        private void OnScrollViewFinishScroll()
        {
            _isScrollViewScrolling = false;
            scrollRect.enabled = true;
        }
    }
}
