/*
 * On start, replaces the scene's render skybox with the assigned material when one is set.
 */
using UnityEngine;

namespace NordeRen {
    public class CustomSkybox : MonoBehaviour {
        public Material customSkybox;


        private void Start() {
            if (customSkybox != null) {
                RenderSettings.skybox = customSkybox;
            }
        }
    }
}
