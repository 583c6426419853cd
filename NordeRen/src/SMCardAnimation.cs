/*
 * Swaps a card image's material for an effect material from the "sm_icons" bundle, fetched through
 * VAssets when the bundle has it. The material's name is the sprite name plus "_EFFECT_MAT".
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen {
    public class SMCardAnimation : MonoBehaviour {
        public Image image;
       
        private void Start() {
            if (image == null) {
                return;
            }

            string materialName = image.sprite.name + "_EFFECT_MAT";
            // On start the swap is skipped while the image uses the ImageGrayScale material, so
            // that material stays. ChangeMaterial applies the swap regardless.
            if (image != null && !image.material.name.Equals("ImageGrayScale", System.StringComparison.Ordinal) && 
                VAssets.Instance.HasAssetInBundle("sm_icons",materialName)) {
                Material mat = VAssets.Instance.GetPrefabFromAssetBundle<Material>("sm_icons",materialName);
                if (mat != null) {
                    image.material = mat;
                }
            }
        }

        public Material ChangeMaterial() {
            if (image == null) {
                return null;
            }

            string materialName = image.sprite.name + "_EFFECT_MAT";
            if (image != null && VAssets.Instance.HasAssetInBundle("sm_icons", materialName)) {
                Material mat = VAssets.Instance.GetPrefabFromAssetBundle<Material>("sm_icons", materialName);
                if (mat != null) {
                    image.material = mat;
                }

                // Returns the material fetched from the bundle, or null when the asset is absent
                // or fails to load.
                return mat;
            }

            return null;
        }
    }
}
