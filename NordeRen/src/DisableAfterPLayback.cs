/*
 * Deactivates its object once the assigned particle system's duration has passed after each
 * enable, or almost at once when none is assigned.
 */
using UnityEngine;

namespace NordeRen
{
    public class DisableAfterPlayback : MonoBehaviour
    {
        public ParticleSystem mainSystem;

        private void OnEnable()
        {
            var delay = 0f;
            if (mainSystem != null)
            {
                delay = mainSystem.main.duration;

            }
            Invoke("Disable", delay);
        }

        private void Disable()
        {
            if (gameObject != null)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
