/*
 * Destroys every active MissionUpdatePopUp in the scene; MissionsPanel calls it once its mission
 * list is built.
 */
using UnityEngine;

namespace NordeRen
{
    public class MissionsController : MonoBehaviour
    {
        public void DestroyPopUps()
        {
            var missionPopUps = FindObjectsOfType<MissionUpdatePopUp>();
            if (missionPopUps != null
                && missionPopUps.Length > 0)
            {
                for (int i = 0; i < missionPopUps.Length; i++)
                {
                    missionPopUps[i].DestroyPopup();
                }
            }
        }
    }
}
