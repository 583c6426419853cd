/*
 * Colors three hand buttons to show which hand of the active character is in use, and asks the
 * user object to switch hands when another button is clicked. Init wires buttons 0 to 2 to
 * OnButtonClick and highlights the current ActiveHandID. A click on a different hand locks further
 * clicks, reports the choice to the first callback and sends SetActiveHandID. The reply unlocks
 * clicks, re-reads ActiveHandID on success and passes the shown index to the second callback.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class ActiveHandController : MonoBehaviour
    {
        public Button hand0Button;
        public Button hand1Button;
        public Button hand2Button;

        public Image button0Image;
        public Image button1Image;
        public Image button2Image;

        public Text num0Label;
        public Text num1Label;
        public Text num2Label;

        public Color chooseColor;
        public Color notChooseColor;
        
        /// <summary>
        /// Index last drawn as highlighted; UpdateSelectedHandNumber uses it to know which button
        /// to dim.
        /// </summary>
        private int _currentHandIndex;
        private UnityEngine.Events.UnityAction<int> _setActiveHandCallback;
        private UnityEngine.Events.UnityAction<int> _buttonClickedCallback;
        /// <summary>
        /// Cleared on a click that changes the set and restored when the reply arrives, whether or
        /// not it succeeds, and also after an error reply.
        /// </summary>
        bool isCanClick = true;
        
        /// <summary>
        /// Run this once, since every call adds another listener to each button.
        /// buttonClickedCallback fires when a request starts, and setActiveHandCallback fires when
        /// its reply arrives.
        /// </summary>
        public void Init(UnityEngine.Events.UnityAction<int> buttonClickedCallback, UnityEngine.Events.UnityAction<int> setActiveHandCallback)
        {
            _setActiveHandCallback = setActiveHandCallback;
            _buttonClickedCallback = buttonClickedCallback;

            hand0Button.onClick.AddListener(() => OnButtonClick(0));
            hand1Button.onClick.AddListener(() => OnButtonClick(1));
            hand2Button.onClick.AddListener(() => OnButtonClick(2));

            _currentHandIndex = NordeRen.Instance.User.ActiveCharacter.ActiveHandID;
            SetCurrentHand(_currentHandIndex, true);
        }

        public void UpdateSelectedHandNumber()
        {
            int activeHandIndex = NordeRen.Instance.User.ActiveCharacter.ActiveHandID;
            // Dimming before highlighting keeps a button lit when the index has not changed: with
            // 1 in both, the first call dims button 1 and the second relights it.
            SetCurrentHand(_currentHandIndex, false);
            SetCurrentHand(activeHandIndex, true);
            _currentHandIndex = activeHandIndex;
        }

        private void OnButtonClick(int handIndex)
        {
            if (!isCanClick)
                return;

            int activeHandIndex = NordeRen.Instance.User.ActiveCharacter.ActiveHandID; 
            // Clicking the hand that is already active does nothing and leaves clicks unlocked.
            if (handIndex != activeHandIndex)
            {
                isCanClick = false;
                if (_buttonClickedCallback != null)
                    _buttonClickedCallback(handIndex);

                NordeRen.Instance.User.SetActiveHandID(NordeRen.Instance.User.ActiveCharacter.UID, handIndex, OnSetActiveHandIDCallback);
            }
        }

        private void SetCurrentHand(int handIndex, bool isChoose)
        {
            Color color = isChoose ? chooseColor : notChooseColor;
            // Indices outside 0 to 2 match no case and change nothing.
            switch (handIndex)
            {
                case 0:
                    button0Image.color = color;
                    num0Label.color = color;
                    break;
                case 1:
                    button1Image.color = color;
                    num1Label.color = color;
                    break;
                case 2:
                    button2Image.color = color;
                    num2Label.color = color;
                    break;
            }
        }
        
        private void OnSetActiveHandIDCallback(bool isSuccess)
        {
            isCanClick = true;
            if(isSuccess)
                UpdateSelectedHandNumber();
            // Receives the new index after _currentHandIndex has been updated, or the unchanged
            // one after a failure, so the caller's loader is hidden either way.
            if (this._setActiveHandCallback != null)
                this._setActiveHandCallback(_currentHandIndex);
        }
    }
}
