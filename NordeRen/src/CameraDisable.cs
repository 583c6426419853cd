/*
 * Turns off the Animator on this GameObject, if it has one, when DisableAnimator is invoked.
 */
using UnityEngine;
namespace NordeRen
{
    public class CameraDisable : MonoBehaviour
    {
        void DisableAnimator()
        {
            Animator anim = GetComponent<Animator>();
            if (anim != null)
            {
                anim.enabled = false;
            }
        }

    }
}
