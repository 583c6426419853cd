using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    /// <summary>
    /// Full panel with the social tabs (friends, clans, the player's clan). Built like
    /// MissionsAchievementsPanel: every tab starts switched off and the first one opens.
    /// </summary>
    public class SocialPanel : MonoBehaviour
    {
        /// <summary>
        /// Index of the player's clan tab (MyClanPage).
        /// </summary>
        public const int CLAN_TAB = 2;

        public BasePage[] pagesArray;
        public TabView[] tabsList;
        public Button backButton;

        /// <summary>
        /// Stack ID of the general panel holding this one, for VUI.CloseAllFullPanelsAbove.
        /// </summary>
        public int PanelID { get; private set; }
        public int ActiveTabIndex { get { return _activeTabIndex; } }

        /// <summary>
        /// -1 means no tab is open yet, so the first OpenTabPage call is never skipped.
        /// </summary>
        private int _activeTabIndex = -1;

        public void Init(UnityAction backCallback, int panelID)
        {
            PanelID = panelID;
            for (int i = 0; i < tabsList.Length; i++)
            {
                // The index is copied per loop so each tab's callback keeps its own value.
                int index = i;
                tabsList[i].Init(index, OnTabButtonClick);
            }
            if (backCallback != null) backButton.onClick.AddListener(backCallback);

            foreach (TabView tab in tabsList)
            {
                tab.Switch(false);
            }

            OpenTabPage(0);
        }

        private void OnTabButtonClick(int tabIndexOpen)
        {
            OpenTabPage(tabIndexOpen);
        }

        private void OpenTabPage(int tabIndexOpen)
        {
            if (_activeTabIndex == tabIndexOpen) { return; }

            _activeTabIndex = tabIndexOpen;
            for (int i = 0; i < tabsList.Length; i++)
            {
                bool isActive = _activeTabIndex == i;
                tabsList[i].Switch(isActive);
                if (isActive)
                    pagesArray[i].Open();
                else
                    pagesArray[i].Close(false);
            }
        }
    }
}
