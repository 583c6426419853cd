/*
 * A tab bar that keeps one page open. Each TabView reports clicks through OnTabButtonClick, and
 * opening a tab switches every tab and its page of the same index on or off.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace NordeRen
{
	public class MissionsAchievementsPanel : MonoBehaviour
	{
		public BasePage[] pagesArray;
		public Transform tabsContainer;
		
		public TabView[] tabsList;
		
		public Button backButton;

		public int PanelID { get; private set; }
		public int ActiveTabIndex { get{return _activeTabIndex;}}
		
		/// <summary>
		/// Starts at -1 so that the OpenTabPage(0) call in Init is not skipped by the same-index
		/// check.
		/// </summary>
		private int _activeTabIndex = -1;
		
		public void Init(UnityAction backCallback, int panelID = 0)
		{
			PanelID = panelID;
			for(int i = 0; i < tabsList.Length;i++)
			{
				int index = i;
				tabsList[i].Init(index, OnTabButtonClick);
			}
			if (backCallback != null) backButton.onClick.AddListener(backCallback);
			
			foreach(TabView tab in tabsList)
			{
				tab.Switch(false);
			}
			
			OpenTabPage(0);	
		}
		
		public void SetTabsVisibility(bool isVisible)
		{
			foreach(TabView tab in tabsList)
			{
				tab.gameObject.SetActive(isVisible);
			}
		}
		
		
		private void OnTabButtonClick(int tabIndexOpen)
		{
			OpenTabPage(tabIndexOpen);
		}
		
		private void OpenTabPage(int tabIndexOpen)
		{
			if(_activeTabIndex == tabIndexOpen){return;}

			_activeTabIndex = tabIndexOpen;
			EnableOneDisableOthers(_activeTabIndex);
		}
		
		/// <summary>
		/// pagesArray is indexed by tab index, so it needs at least as many entries as tabsList.
		/// Every page except the chosen one is closed with Close(false).
		/// </summary>
		private void EnableOneDisableOthers(int enablePageIndex)
		{
			for(int i = 0; i < tabsList.Length; i++)
			{
				//Enable/hide button tabs
				bool isActive = enablePageIndex == i ? true : false;
				tabsList[i].Switch(isActive);
				SwitchPage(i, isActive);
			}
		}
		
		private void SwitchPage(int pageIndex, bool isActive)
		{
			if(isActive)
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
