/*
 * Holds layout fields but switches itself off on its first Start.
 */
using UnityEngine;

namespace NordeRen
{
    public class IPhoneXUIAdjuster : MonoBehaviour
    {
        public Vector3 xyz;

        public RectTransform rectTransform;

        public Vector3 rightBottom = Vector3.zero;
        private void Start()
        {
            enabled = false;
        }
    }
}
