/*
 * Turns a press-and-hold into an info popup. One of the Init methods records where and when the
 * press began and which item to describe, and Update then checks the held left mouse button each
 * frame. Moving more than 10 pixels before the popup opens cancels it, and holding for 0.1 s opens
 * the matching panel and blocks drags. Releasing the button closes the panel and removes the
 * component.
 */
using TypeDefs.Character;
using TypeDefs.Consumables;
using TypeDefs.Craft;
using UnityEngine;

namespace NordeRen
{
    public class PopupPointerCheck : MonoBehaviour
    {
        /// <summary>
        /// Seconds the press must be held before the popup opens.
        /// </summary>
        private const float DELAY_BEFORE_OPEN = 0.1f;
        /// <summary>
        /// Pointer travel in screen pixels that cancels the hold before opening.
        /// </summary>
        private const float DIST_FROM_CLICK_OPEN = 10f;

        private ConsumableInfo _consumableInfo;
        private SMBase _specialMoveInfo;
        private Gear _gear;
        private Vector3 _startClickPos;
        private ModalPanel _modalPanel;

        private float _timeClicked;
        private bool _isOpened;
        /// <summary>
        /// Level passed to the special-move panel; it stays -1 unless InitForSMInfo sets one.
        /// </summary>
        private int _lvl = -1;

        public void InitForConsumInfo(Vector3 startClickPos, ConsumableInfo consumableInfo)
        {
            _consumableInfo = consumableInfo;
            Init(startClickPos);
        }

        public void InitForSMInfo(Vector3 startClickPos, SMBase specialMoveInfo, int lvl = -1)
        {
            _specialMoveInfo = specialMoveInfo;
            _lvl = lvl;
            Init(startClickPos);
        }

        public void InitForGearInfo(Vector3 startClickPos, Gear gear)
        {
            _gear = gear;
            Init(startClickPos);
        }

        private void Init(Vector3 startClickPos) 
        {
            _startClickPos = startClickPos;
            // Time.time at the press is the base for the hold delay.
            _timeClicked = Time.time;
        }
        
        private void Update()
        {
            if (Input.GetMouseButton(0))
            {
                if (!_isOpened)
                {
                    // Measured in screen pixels against Input.mousePosition: a press at (100,100)
                    // now at (105,108) is about 9.4 px away and keeps waiting, while (112,100) is
                    // 12 px away and cancels. Once the popup is open this check no longer runs, so
                    // moving does not close it.
                    if (Mathf.Abs(Vector2.Distance(_startClickPos, Input.mousePosition)) > DIST_FROM_CLICK_OPEN)
                    {
                        // Destroy removes only this component, at the end of the frame; the
                        // GameObject stays.
                        Destroy(this);
                        DragIcon.isBlockAnyDrag = false;
                        
                    }
                    else if (Time.time - _timeClicked >= DELAY_BEFORE_OPEN)
                    {
                        _isOpened = true;
                        DragIcon.isBlockAnyDrag = true;
                        
                        // A drag already in progress is ended so it does not continue under the
                        // popup.
                        if (DragIcon.itemBeingDragged != null)
                        {
                            DragIcon.itemBeingDragged.FinishDrag();
                        }
                        
                        // The first non-null item wins, in the order consumable, special move,
                        // gear; calling more than one Init method keeps all the fields that were
                        // set.
                        if (_consumableInfo != null)
                        {
                            _modalPanel = AMonoSingleton<VUI>.Instance.ShowConsumableInfoPanel(_consumableInfo, false, false);
                        }
                        else if (_specialMoveInfo != null)
                        {
                            _modalPanel = AMonoSingleton<CombatUI>.Instance.ShowBattleSpecialMoveInfoPanel(_specialMoveInfo, _lvl);
                        }
                        else if (_gear != null)
                        {
                            _modalPanel = AMonoSingleton<VUI>.Instance.ShowGearInfoPanel(_gear, false, null, null, null);
                        }
                    }
                }
            }
            else
            {
                // Release always lifts the drag block, closes any opened panel through VUI and
                // removes the component, whether or not a popup was shown.
                DragIcon.isBlockAnyDrag = false;
                if (_modalPanel != null)
                {
                    AMonoSingleton<VUI>.Instance.ClosePanel(_modalPanel);
                }
                
                Destroy(this);
            }
        }
    }
}
