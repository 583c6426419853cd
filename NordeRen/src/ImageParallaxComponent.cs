/*
 * Shifts a UI element's anchored position with device tilt for a parallax effect, kept inside a
 * square of mMaxDelta around its starting position. Awake records the origin and the bounds. Each
 * Update adds an accelerometer-driven offset scaled by dumpCoef, clamps it and applies it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NordeRen
{
    [RequireComponent(typeof(RectTransform))]
    public class ImageParallaxComponent : MonoBehaviour
    {
        public float mMaxDelta = 20.0f;
        public float dumpCoef = 1f;
        private float accSensetivity = -5f;

        private Vector3 originPos;
        private Vector3 currentPos;
        private RectTransform rectTransform;

        private Vector2 min;
        private Vector2 max;

        private Vector3 prevMousePos;
        private Vector3 currMousePos;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();

            if (rectTransform == null)
            {
                enabled = false;
                return;
            }

            originPos = rectTransform.anchoredPosition3D;
            currentPos = originPos;
            // Bounds are fixed here, so changing mMaxDelta later does not move them; with 20 and
            // an origin of (100, 50) the range is x 80..120 and y 30..70.
            min = new Vector2(originPos.x - mMaxDelta, originPos.y - mMaxDelta);
            max = new Vector2(originPos.x + mMaxDelta, originPos.y + mMaxDelta);
        }

        private void Update()
        {
            // A zero or negative coefficient or range turns the effect off, and the image stays
            // where it last was.
            if (dumpCoef <= 0 || mMaxDelta <= 0)
                return;

            HandleAccelerometer();
        }

        /// <summary>
        /// Moves the image opposite to the mouse's motion since the last change; a zero previous
        /// position counts as unset, so the first call only records the mouse.
        /// </summary>
        private void HandleMouse() {
            if (prevMousePos == Vector3.zero) {
                prevMousePos = Input.mousePosition;
            }

            currMousePos = Input.mousePosition;
            var dirVector = prevMousePos - currMousePos;

            if (dirVector != Vector3.zero) {
                currentPos += dirVector * Time.smoothDeltaTime * dumpCoef;
                ClampBorders();
                rectTransform.anchoredPosition3D = currentPos;
                prevMousePos = currMousePos;
            }
        }

        private void HandleAccelerometer() {
            var deltaX = Mathf.Clamp(Input.acceleration.x, -1f, 1f) * accSensetivity;
            // Adding 0.5 makes a phone tilted toward the user (y about -0.5) neutral; the clamp
            // limits the input to -0.5..1, so with sensitivity -5 each step adds between 2.5 and
            // -5 to y, times dumpCoef.
            var deltaY = Mathf.Clamp(Input.acceleration.y + 0.5f, -0.5f, 1f) * accSensetivity;
            // Offsets accumulate every frame, so a steady tilt drifts the image until a border
            // stops it.
            currentPos += new Vector3(deltaX, deltaY, 0f) * dumpCoef;

            ClampBorders();
            rectTransform.anchoredPosition3D = currentPos;
        }

        /// <summary>
        /// Each axis is clamped on its own, so x can sit on a border while y still moves.
        /// </summary>
        private void ClampBorders() {
            if (currentPos.x > max.x) {
                currentPos.x = max.x;
            }
            if (currentPos.x < min.x) {
                currentPos.x = min.x;
            }
            if (currentPos.y > max.y) {
                currentPos.y = max.y;
            }
            if (currentPos.y < min.y) {
                currentPos.y = min.y;
            }
        }
    }
}
