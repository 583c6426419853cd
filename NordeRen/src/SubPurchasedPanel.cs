using UnityEngine;

namespace NordeRen
{
    /// <summary>
    /// Content of the "subscription bought" popup; its texts are set in the prefab and the OK
    /// button comes from the modal panel (VUI.ShowSubPurchasedPanel).
    /// </summary>
    public class SubPurchasedPanel : MonoBehaviour
    {
        public static GameObject GetPrefab()
        {
            return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("SubPurchasedPanel");
        }
    }
}
