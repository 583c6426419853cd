/*
 * Alternates between spinning by rotateSpeed degrees per second for rotateTime seconds and
 * standing still for waitTime seconds. One countdown times both phases.
 */
using UnityEngine;

namespace NordeRen {
    public class RotateAndStill : MonoBehaviour {
        public float rotateTime = 2f;
        public float waitTime = 2f;
        public Vector3 rotateSpeed;

        private bool _rotateInAction;
        private float _currentTime;

        private void Start() {
            _rotateInAction = true;
            _currentTime = rotateTime;
        }

        private void Update() {
            if ( _rotateInAction ) {
                // The phase switches on the first frame that sees the countdown at or below zero.
                // Resetting the timer drops any overshoot past zero.
                if ( _currentTime <= 0f ) {
                    _rotateInAction = false;
                    _currentTime = waitTime;
                }
            } else {
                if ( _currentTime <= 0f ) {
                    _rotateInAction = true;
                    _currentTime = rotateTime;
                }
            }

            if ( _rotateInAction ) {
                transform.Rotate( rotateSpeed * Time.smoothDeltaTime);
            }

            _currentTime -= Time.deltaTime;
        }

    }
}
