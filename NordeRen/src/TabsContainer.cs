/*
 * Pairs tab buttons with pages by array position. Awake gives each tab its index and sets it
 * passive; a click, or a direct OpenTabPage call, makes that tab active and opens its page while
 * every other tab turns passive and its page closes.
 */
using UnityEngine;
using UnityEngine.Events;

namespace NordeRen
{
    public class TabsContainer : MonoBehaviour
    {
        public BasePage[] pagesArray;
        public TabView[] tabsList;

        /// <summary>
        /// -1 means no tab is open yet, so the first OpenTabPage call always goes through, even
        /// with index 0.
        /// </summary>
        private int _activeTabIndex = -1;

        public int ActiveTabIndex
        {
            get { return _activeTabIndex; }
        }

        private void Awake()
        {
            for (int i = 0; i < tabsList.Length; i++)
            {
                int tabIndex = i;
                tabsList[i].Init(tabIndex, OnTabButtonClick);
            }

            foreach (TabView tabView in tabsList)
            {
                tabView.Switch(false);
            }
        }

        public void OpenTabPage(int tabIndexOpen)
        {
            // Opening the tab that is already open is ignored, so its page is not opened again.
            if (_activeTabIndex == tabIndexOpen)
            {
                return;
            }

            _activeTabIndex = tabIndexOpen;
            EnableOneDisableOthers(_activeTabIndex);
        }

        private void OnTabButtonClick(int tabIndexOpen)
        {
            OpenTabPage(tabIndexOpen);
        }

        private void EnableOneDisableOthers(int enablePageIndex)
        {
            // The loop runs over tabsList and indexes pagesArray at the same positions, so
            // pagesArray needs at least as many entries. OpenTabPage(1) with three tabs opens page
            // 1 and closes pages 0 and 2. An index outside the range closes every page.
            for (int i = 0; i < tabsList.Length; i++)
            {
                bool setEnable = enablePageIndex == i ? true : false;
                tabsList[i].Switch(setEnable);
                SwitchPage(i, setEnable);
            }
        }

        private void SwitchPage(int pageIndex, bool isActive)
        {
            if (isActive)
            {
                pagesArray[pageIndex].Open();
            }
            else
            {
                pagesArray[pageIndex].Close(false);
            }
        }
    }
}
