using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class ScrollingUIImageAndFade : MonoBehaviour
    {
        public Color tintColor;
        public float speed;
        public Image image;

        private Material _material;

        // Use this for initialization
        void Start()
        {
            if (image != null && image.enabled)
            {
                // Material properties are set only when the image is enabled, and they go to the
                // image's material.
                _material = image.material;
                _material.SetFloat("_Speed", speed);
                _material.SetColor("_TintColor", tintColor);
            }
        }
    }
}
