/*
 * Builds the boosts list when the panel opens: Init keeps the modal panel, subscribes to its
 * show-complete event and creates one BoostElement from the prefab under parentTransform for each
 * boost in the user's profile. When the panel reports that its show has finished, OnShowComplete
 * unsubscribes and enables the scroll rect.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class BoostsPanel : MonoBehaviour
    {
        public GameObject boostInfoPrefab;
        public Transform parentTransform;
        public ScrollRect scrollRect;

        private ModalPanel _panel;

        public void Init(ModalPanel panel)
        {
            _panel = panel;
            _panel.showCompleteEvent += OnShowComplete;
            TypeDefs.General.User.UserBoosts userBoosts = AMonoSingleton<NordeRen>.Instance.User.Profile.Boosts;
            foreach (TypeDefs.Boosts.BoostInfo boostInfo in userBoosts.boosts)
            {
                // Null entries are logged and skipped, so one bad entry doesn't stop the rest of
                // the list from being built.
                if (boostInfo != null)
                {
                    GameObject boostInfoObject = Instantiate(boostInfoPrefab, parentTransform);
                    BoostElement boostElement = boostInfoObject.GetComponent<BoostElement>();
                    // A prefab instance without a BoostElement stays in the list but is never
                    // filled in.
                    if (boostElement != null)
                    {
                        boostElement.Init(boostInfo);
                    }
                }
                else
                {
                    GameLogger.Log("BoostInfo is null", GameLogger.LogLevel.ERROR);
                }
            }
        }

        private void OnShowComplete()
        {
            // Unsubscribing here means the handler runs only once per Init, even if the panel
            // shows again.
            _panel.showCompleteEvent -= OnShowComplete;
            scrollRect.enabled = true;
        }

        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("BoostsPanel");
        }
    }
}
