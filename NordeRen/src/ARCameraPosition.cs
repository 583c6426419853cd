/*
 * Shows an on-screen arrow that points toward the sprite renderer `rend` whenever that sprite is
 * outside the main camera's view. Start places one arrow prefab under the object tagged
 * "OverlayCanvas". Each frame, Update hides the arrow while the sprite is visible and otherwise
 * calls PointToWorld to turn the arrow toward it.
 */
using UnityEngine;
namespace NordeRen
{

    public class ARCameraPosition : MonoBehaviour
    {
        public SpriteRenderer rend;
        public GameObject arrowPrefab;

        private Transform worldPointer;
        void Start()
        {
            GameObject canvasGo = Instantiate(arrowPrefab, GameObject.FindGameObjectWithTag("OverlayCanvas").transform, false);
            if (canvasGo != null)
            {
                worldPointer = canvasGo.transform;
            }
        }

        void Update()
        {
            if (worldPointer == null) return;
            Vector3 viewportPosition = Camera.main.WorldToViewportPoint(rend.transform.position);
            // The sprite counts as visible only when it is in front of the camera (z > 0) and
            // strictly inside the 0 to 1 viewport range on both axes, so a sprite exactly on an
            // edge still gets the arrow.
            if (viewportPosition.z > 0 && viewportPosition.x < 1 && viewportPosition.x > 0 && viewportPosition.y < 1 && viewportPosition.y > 0)
            {
                worldPointer.gameObject.SetActive(false);
            }
            else
            {
                PointToWorld();
            }
        }

        private void PointToWorld()
        {
            worldPointer.gameObject.SetActive(true);
            if (worldPointer == null) return;

            Vector3 onScreenPos = Camera.main.WorldToViewportPoint(rend.transform.position);
            // The direction is measured from the viewport centre, and giving the centre the same z
            // makes dir.z zero, so the direction is flat on screen.
            Vector3 dir = onScreenPos - new Vector3(0.5f, 0.5f, onScreenPos.z);
            // Vector3.Angle gives an unsigned 0 to 180 degree angle from screen-up, and the sign
            // of -dir.x picks the side. For example, a target to the right (dir.x > 0) gives a
            // negative z rotation, which turns the arrow clockwise.
            float angle = Vector3.Angle(dir, new Vector3(0f, 1f, 0f));

            worldPointer.localRotation = Quaternion.Euler(0f, 0f, angle * Mathf.Sign(-dir.x));
        }
    }
}
