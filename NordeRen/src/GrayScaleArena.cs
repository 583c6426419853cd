/*
 * Toggles a grayscale effect by writing the "_GrayScaleFactor" float into every material of each
 * listed mesh renderer: 1 for On and 0 for Off.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NordeRen {
    public class GrayScaleArena : MonoBehaviour {
        public List<MeshRenderer> affectedObjects;


        public void On() {
            SetGrayScaleFactor(1.0f);
        }

        public void Off() {
            SetGrayScaleFactor(0);
        }

        private void SetGrayScaleFactor(float factor) {
            if (affectedObjects != null && affectedObjects.Count > 0) {
                for (var i = 0; i < affectedObjects.Count; i++) {
                    MeshRenderer mr = affectedObjects[i];
                    // Renderer.materials returns per-renderer material instances, so the change
                    // reaches only these renderers and not other users of the shared material.
                    Material[] materials = mr.materials;
                    for (var j = 0 ; j < materials.Length ; j++) {
                        if (materials[j] != null) {
                            materials[j].SetFloat("_GrayScaleFactor", factor);
                        }
                    }
                }
            }
        }
    }
}
