/*
 * Chat and mail tab panel whose Init opens the tab page chosen by the given value; GetPrefab loads
 * it as a main-scene prefab.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace NordeRen
{
    public class ChatsMailPanel : MonoBehaviour
    {
        #region fields
        public TabsContainer tabsContainer;
        public RuntimeAnimatorController animatorController;
        #endregion


        #region Methods

        #region Public methods
        public void Init(int tabTopOpen)
        {
            // The value is passed straight to the tabs container.
            tabsContainer.OpenTabPage(tabTopOpen);
        }
        #endregion

        #region Static methods
        public static GameObject GetPrefab()
        {
			return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("ChatsMailPanel");
        }
        #endregion

        #endregion
    }
}
