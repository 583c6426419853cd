/*
 * Switches between a fixed set of league pages through a row of tabs, keeping one tab selected and
 * its page open. Tab i drives pagesArray[i], so the two arrays must line up by index. Init decides
 * whether the back button is shown and what it calls.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
    public class LeagueListPanel : MonoBehaviour
    {
        public BasePage[] pagesArray;

        public Transform tabsContainer;
        public TabView[] tabsList;

        public Button backButton;
        public LeagueMapPanel leagueMapPanel;

        private int _activeTabIndex;

        private void Start()
        {
            // Each tab is given its index and the shared click handler, which reports that index
            // back.
            for (int i = 0; i < tabsList.Length; i++)
            {
                int tabIndex = i;
                tabsList[i].Init(tabIndex, OnTabButtonClick);
            }

            // Starts on the tab at index 2, so tabsList and pagesArray need at least three
            // entries.
            OpenTabPage(2);
        }

        public void Init(UnityAction backCallback, bool initForNewLEague = false)
        {
            leagueMapPanel.InitForNewLeague = initForNewLEague;
            // For a new league the back button is hidden and backCallback is ignored; otherwise a
            // non-null callback is added as a listener.
            if (initForNewLEague)
            {
                backButton.gameObject.SetActive(false);
            }
            else
            {
                if (backCallback != null)
                {
                    backButton.onClick.AddListener(backCallback);
                }
            }
        }

        private void OnTabButtonClick(int tabIndexOpen)
        {
            OpenTabPage(tabIndexOpen);
        }

        private void OpenTabPage(int tabIndexOpen)
        {
            _activeTabIndex = tabIndexOpen;

            EnableOneDisableOthers(_activeTabIndex);
        }

        private void EnableOneDisableOthers(int enablePageIndex)
        {
            // Every tab is visited. The selected one gets Switch(true) and Open, and all the
            // others get Switch(false) and Close(false), even if they are already in that state.
            for (int i = 0; i < tabsList.Length; i++)
            {
                bool isSelected = enablePageIndex == i ? true : false;
                tabsList[i].Switch(isSelected);
                SwitchPage(i, isSelected);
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

        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("LeagueListPanel");
        }
    }
}
