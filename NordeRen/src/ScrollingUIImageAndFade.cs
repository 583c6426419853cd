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
                // image's own copy of its material.
                _material = new Material(image.material);
                image.material = _material;
                _material.SetFloat("_Speed", speed);
                _material.SetColor("_TintColor", tintColor);
            }
        }

        void OnDestroy()
        {
            if (_material != null)
            {
                Destroy(_material);
            }
        }
    }
}
