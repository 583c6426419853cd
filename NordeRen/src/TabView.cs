/*
 * Shows one tab's active or passive look by swapping the sprite, the tint, the label colour and
 * the font. On click it reports its own index to the callback given in Init. Init must run before
 * Switch, because Switch uses the Image cached there.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class TabView : MonoBehaviour
    {
        public Sprite activeTabImage;
        public Sprite passiveTabImage;

        public Color activeTabColor;
        public Color passiveTabColor;

        public Color activeLabelColor;
        public Color passiveLabelColor;

        public Font activeFont;
        public Font passiveFont;

        public Text textLabel;

        /// <summary>
        /// Starts as false, so a first Switch(false) returns at once and leaves the components as
        /// they already look.
        /// </summary>
        public bool IsActive { get; private set; }

        private Image _tabImage;
        private Button _tabButton;

        private int _tabIndex;
        private UnityAction<int> _callback;

        public void Init(int tabIndex, UnityAction<int> callback)
        {
            _tabIndex = tabIndex;
            _callback = callback;

            _tabImage = GetComponent<Image>();
            var tabButton = GetComponent<Button>();
            // A null callback means no click listener is added, so the tab only changes its look
            // when told to.
            if (_callback != null)
            {
                tabButton.onClick.AddListener(OnClickButton);
            }
        }

        public void Switch(bool isActive)
        {
            // Repeated calls with the same state do nothing, so the components are only rewritten
            // on a real change.
            if (IsActive == isActive)
            {
                return;
            }

            IsActive = isActive;
            _tabImage.sprite = IsActive ? activeTabImage : passiveTabImage;
            _tabImage.color = IsActive ? activeTabColor : passiveTabColor;
            textLabel.color = IsActive ? activeLabelColor : passiveLabelColor;
            textLabel.font = IsActive ? activeFont : passiveFont;
        }

        private void OnClickButton()
        {
            if (_callback != null)
            {
                _callback(_tabIndex);
            }
        }
    }
}
