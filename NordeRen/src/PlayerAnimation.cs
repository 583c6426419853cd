/*
 * Drives one fighter model in combat from animation events: the Animator calls the public On*
 * methods, which move the model, chain triggers and report back to the combat controller. An
 * attack starts in MoveCloserTo. When the fighter is already at minDistance it plays the attack
 * trigger at once; otherwise it plays SHIFT_IN and stores a stop point. The jump events tween to
 * _stop and then play the attack. On completion, SHIFT_OUT jumps back to the parent's position
 * before completion is reported. It also toggles weapon trails and effect objects and runs a
 * one-second real-time slow motion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace NordeRen {
    public class PlayerAnimation : MonoBehaviour {
        public Transform ancorPoint;
        public float hpBarOffset;
        public float minDistance = 3.3f;
        public float speed = 1.0f;
        public Animator animator;
        public bool slowMoActive;
        public List<XftWeapon.XWeaponTrail> weaponTrails;
        public SkinnedMeshRenderer skinnedMesh;
        public GameObject CRIT_EXTRA_VFX;
        public GameObject HIT_A_VFX;
        public GameObject WIN_VFX;

        /// <summary>
        /// True between the forward shift and the attack. It tells the jump and completion events
        /// whether a return jump is still due.
        /// </summary>
        private bool _requiresToMoveBack;
        /// <summary>
        /// Attack trigger name kept from MoveCloserTo, to be played once the forward jump lands.
        /// </summary>
        private string _type;
        /// <summary>
        /// World target for the next jump tween: the point near the defender on the way in, the
        /// parent's position on the way back.
        /// </summary>
        private Vector3 _stop;

        /// <summary>
        /// Outside a combat controller, only the scene named CombatTEST forwards the hit, to its
        /// TestingCamera.
        /// </summary>
        public void OnHitEvent() {
            if (CombatController.Exist) {
                CombatController.Instance.CombatVisuals.StartDefenderAnimation();
            } else if (SceneManager.GetActiveScene().name == "CombatTEST") {
                FindObjectOfType<TestingCamera>().StartDefenderAnimation();
            }
        }

        /// <summary>
        /// After the attack, the first completion queues the return jump. The completion after
        /// landing back is the one reported to CombatVisuals.
        /// </summary>
        public void OnAnimationCompleteEvent() {
            if (_requiresToMoveBack) {
                _stop = transform.parent.position;
                _requiresToMoveBack = false;
                PlayTrigger("SHIFT_OUT");
            } else if (CombatController.Exist) {
                CombatController.Instance.CombatVisuals.OnAnimationComplete();
            }
        }

        public void OnStartJumping() {
            // The tween lasts speed seconds, so a larger speed value gives a slower jump.
            transform.DOMove(_stop, speed);
        }

        /// <summary>
        /// With a return still due, the forward jump has just landed and the attack plays.
        /// Otherwise the return jump has landed and the sequence completes.
        /// </summary>
        public void OnEndJumping() {
            if (_requiresToMoveBack) {
                PlayTrigger(_type);
            } else {
                OnAnimationCompleteEvent();
            }
        }

        public void OnUseSpecialMoveEnd() {
            if (CombatController.Exist) {
                CombatController.Instance.CombatState.OnUseSpecialMoveEnd();
            }
        }

        public void OnSlowMotion() {
            if (slowMoActive) {
                StartCoroutine(SlowMotionEffect());
            }
        }

        public void TrailEnable() {
            if (weaponTrails != null && weaponTrails.Count > 0) {
                for (var i = 0; i < weaponTrails.Count; i++) {
                    weaponTrails[i].Activate();
                }
            }
        }

        public void TrailDisable() {
            if (weaponTrails != null && weaponTrails.Count > 0) {
                for (var i = 0; i < weaponTrails.Count; i++) {
                    // Only trails that are active and enabled are deactivated, whereas TrailEnable
                    // activates every listed trail.
                    if (weaponTrails[i].isActiveAndEnabled) {
                        weaponTrails[i].Deactivate();
                    }
                }
            }
        }

        public void EnableVFX() {
            if (CRIT_EXTRA_VFX != null ) {
                CRIT_EXTRA_VFX.SetActive(true);
            }
        }

        public void PlayTitanGunVFX() {
            if (HIT_A_VFX != null ) {
                HIT_A_VFX.SetActive(true);
            }
        }

        public void PlayWinVFX() {
            if (WIN_VFX != null ) {
                WIN_VFX.SetActive(true);
            }
        }

        public void OnDanceEnd() {
            gameObject.GetComponent<Animator>().SetBool("Dance" ,false );
        }
        private IEnumerator SlowMotionEffect() {
            if (CombatController.Exist && CombatController.Instance.CombatVisuals != null) {
                CombatController.Instance.CombatVisuals.OnSlowMotion(true);
            }

            // Slows game time to a tenth. The wait below uses realtimeSinceStartup, which
            // timeScale does not affect, so the effect lasts one real second rather than ten.
            Time.timeScale = 0.1f;
            if (VSound.Exist) {
                VSound.Instance.SlowMoEffect(true);
            }

            float start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < start + 1) {
                yield return null;
            }

            Time.timeScale = 1.0f;
            if (VSound.Exist) {
                VSound.Instance.SlowMoEffect(false);
            }

            // Clearing slowMoActive makes later OnSlowMotion events do nothing until something
            // sets it again.
            slowMoActive = false;
            if (CombatController.Exist && CombatController.Instance.CombatVisuals != null) {
                CombatController.Instance.CombatVisuals.OnSlowMotion(false);
            }
        }

        public void PlayTrigger(string trigger) {
            animator.SetBool("Dance" , false);
            animator.SetTrigger(trigger);
        }

        public void MoveCloserTo(CombatCharacterModel defender, string type) {
            _type = type;
            // The distance check below uses this transform's position, while the stop point is
            // computed from the defender's parent position.
            transform.LookAt(defender.transform); //avoid jump after shifting, smooth transition between animations
            // Within 0.001 of minDistance, the fighter attacks in place with no shift, so no
            // return jump is scheduled.
            if ((Vector3.Distance(transform.position, defender.transform.position) - minDistance)
                .AlmostEquals(0, 0.001f)) {
                _requiresToMoveBack = false;
                PlayTrigger(_type);
                return;
            }

            PlayTrigger("SHIFT_IN");
            Vector3 tmpPoints = defender.transform.parent.position;
            // The stop point lies on the line from the defender's parent toward this fighter,
            // minDistance away. For example, a fighter at (10,0,0), a defender parent at the
            // origin and minDistance 3.3 give (3.3,0,0).
            _stop = minDistance *
                    Vector3.Normalize(transform.position - tmpPoints) + tmpPoints;
            _requiresToMoveBack = true;
        }
    }

}
