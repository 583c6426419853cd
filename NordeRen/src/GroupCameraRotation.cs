/*
 * Turns a camera pivot from single-pointer drags, moves a child camera in or out with a two-finger
 * pinch, and can shake the pivot briefly. Init must run first: it rescales the drag thresholds to
 * the overlay canvas size and stores the camera, and Update does nothing until Init has run. Each
 * drag locks to one axis, either yaw around world up or pitch clamped near level. After release
 * the last drag delta loses a tenth of itself each frame, so the rotation coasts to a stop. A
 * two-finger touch takes over the frame and skips drag handling.
 */
using System.Collections;
using UnityEngine;
using NordeRen;

namespace NordeRen
{
	public class GroupCameraRotation : MonoBehaviour {
		public enum Direction {
			HORIZONTAL,
			VERTICAL,
			NONE
		}

		/// <summary>
		/// Threshold below which the decaying rotation amount counts as zero.
		/// </summary>
		public float epsilon = 0.01f;

		/// <summary>
		/// Pitch is kept in 0..verticalUpperLimit or verticalLowerLimit..360 degrees, roughly ten
		/// degrees either side of level with the defaults.
		/// </summary>
		public float verticalUpperLimit = 10f;
		public float verticalLowerLimit = 351f;

		/// <summary>
		/// These three start as raw ratios and are turned into canvas-relative values by
		/// InitVariables.
		/// </summary>
		public float deltaPosMin = 2000f;
		public float verticalDivider = 150f;
		public float horizontalDivider = 200f;

		private Direction _direction = Direction.NONE;

		private Vector2 _prevMousePos;
		private Vector2 _deltaPos;

		private Camera _camera;

		[Header("Zoom")]
	    public float perspectiveZoomSpeed = 0.01f; 
	    public float upperZoomLimit = 12f;
		public float lowerZoomLimit = 4f;

	    [Header("Shake")]
	    public bool enableShake = true;
		public float shakeDuration = 0.3f;
		public float shakeAmount = 0.2f;
		public float shakeDecreaseFactor = 2f;

		[HideInInspector]
		public Vector3 startCameraPosition;
		
		private bool _isInitialized;
		
		public void Init(GameObject cameraGameObject)
		{
			// Used as Euler angles, not a position: pitch -10 and yaw -38.4 degrees.
			startCameraPosition = new Vector3(-10, -38.4f);
			Input.multiTouchEnabled = true;
			var canvasGO = GameObject.FindGameObjectWithTag("OverlayCanvas");
			if (canvasGO != null)
			{
				InitVariables(canvasGO);  
			}
			_camera = cameraGameObject.GetComponent<Camera>();

			if (AMonoSingleton<NordeRen>.Instance.MM.ArenaProps.combatType == TypeDefs.Combat.ArenaProperties.CombatType.GROUP)
			{
				transform.localEulerAngles = startCameraPosition;
			}

			_isInitialized = true;
		}

		private void InitVariables(GameObject canvasGameObject)
		{
			var canvasRect = canvasGameObject.GetComponent<RectTransform>().rect;
			// With a canvas 1080 wide and 1920 high, the defaults become 0.54, 5.4 and 12.8.
			deltaPosMin = canvasRect.width / deltaPosMin;
			horizontalDivider = canvasRect.width / horizontalDivider;
			verticalDivider = canvasRect.height / verticalDivider;
		}

		void OnDestroy() {
			Input.multiTouchEnabled = false;
		}

		void Update()
		{
			if(!_isInitialized)
			{
				return;
			}

			if (ProcessMultitouch())
			{
				return;
			}

			if (Input.GetMouseButtonDown(0))
			{
				// A new press clears the previous drag's coasting delta and unlocks the axis.
				_prevMousePos = _deltaPos = Vector2.zero;
				_direction = Direction.NONE;
			}
			
			if (Input.GetMouseButtonUp(0))
			{
				_prevMousePos = Vector2.zero;
			}

			if (Input.GetMouseButton(0))
			{
				var currMousePos = Input.mousePosition;
	            // Vector2.zero marks "no previous sample", so the first held frame only records
	            // the position; a pointer that is really at the origin is treated the same way.
	            if (_prevMousePos == Vector2.zero)
	            {
	                _prevMousePos = currMousePos;
	                return;
	            }
	            // Previous minus current, scaled down by 3: dragging right gives a negative x,
	            // which RotateCamera negates again.
	            _deltaPos = (_prevMousePos - (Vector2)currMousePos) / 3f;
	            _prevMousePos = currMousePos;

	            // A magnitude of at least 0.5 means within 60 degrees of straight up or down: a
	            // delta of (3, 4) gives 0.8 and locks VERTICAL, while (4, 1) gives about 0.24 and
	            // locks HORIZONTAL.
	            float movedDirection = Vector3.Dot(_deltaPos.normalized, Vector3.up);

				// The axis is locked once per press, on the first delta larger than deltaPosMin;
				// smaller jitters leave it NONE, and RotateCamera then does nothing.
				if (_direction == Direction.NONE && _deltaPos.magnitude > deltaPosMin)
				{
					if (movedDirection >= 0.5f || movedDirection <= -0.5f)
	                    _direction = Direction.VERTICAL;
					else
						_direction = Direction.HORIZONTAL;
				}
			}
			// With no axis locked the y delta is taken, but RotateCamera ignores it.
			var rotationAmount = _direction == Direction.HORIZONTAL ? _deltaPos.x : _deltaPos.y;
			if (!rotationAmount.AlmostEquals(0.0f, epsilon))
			{
				RotateCamera(rotationAmount);
				if (_direction == Direction.HORIZONTAL)
				{	
					if (Mathf.Abs(_deltaPos.x) > epsilon)
					{
						// Subtracting a tenth each frame turns an x of 5 into 4.5, then 4.05, and
						// so on until it falls within epsilon and is cleared. While the button is
						// held the delta is recomputed every frame, so the decay only shows after
						// release.
						_deltaPos.x -= rotationAmount / 10.0f;
					}
					else
					{
						_deltaPos = Vector2.zero;
					}
				}
				else if (_direction == Direction.VERTICAL)
				{
					if (Mathf.Abs(_deltaPos.y) > epsilon)
					{
						_deltaPos.y -= rotationAmount / 10.0f;
					}
					else
					{
						_deltaPos = Vector2.zero;
					}
				}
			}
			else
			{
				_deltaPos = Vector2.zero;
			}
		}

		private void RotateCamera(float rotationAmount)
		{
			if (_direction == Direction.HORIZONTAL)
			{
				gameObject.transform.Rotate(new Vector3(0, -rotationAmount / horizontalDivider, 0), Space.World);
			}
			else if (_direction == Direction.VERTICAL)
			{
				// localEulerAngles.x comes back in 0..360, so the 180 split separates the two
				// sides of level. For example, 5 + 8 = 13 lies in (10, 180) and snaps to 10, while
				// 355 - 10 = 345 lies in (180, 351) and snaps to 351.
				float camRotation = gameObject.transform.localEulerAngles.x + rotationAmount / verticalDivider;
				if (camRotation < verticalLowerLimit && camRotation > 180f)
				{
					camRotation = verticalLowerLimit;
				}
				else if(camRotation < 180f && camRotation > verticalUpperLimit)
				{
					camRotation = verticalUpperLimit;
				}
				gameObject.transform.localEulerAngles = new Vector3(camRotation, gameObject.transform.localEulerAngles.y,  gameObject.transform.localEulerAngles.z);
			}
		}

	    private bool ProcessMultitouch()
		{
			// Pinch zoom runs only when the camera has an Animator and that Animator is disabled;
			// otherwise the frame falls through to drag handling.
			if (_camera == null || _camera.GetComponent<Animator>() == null || _camera.GetComponent<Animator>().enabled)
			{
				return false;
			}

			if(Input.touchCount == 2)
			{
				Touch touch1 = Input.GetTouch(0);
				Touch touch2 = Input.GetTouch(1);

				Vector2 touchPrev_1 = touch1.position - touch1.deltaPosition;
	            Vector2 touchPrev_2 = touch2.position - touch2.deltaPosition;
	            
				float prevMagnitude = (touchPrev_1 - touchPrev_2).magnitude;
	            float currentMagnitude = (touch1.position - touch2.position).magnitude;

				// Fingers moving apart make this negative, so currentDist is positive and the
				// camera moves forward along its own view axis.
				float difference = prevMagnitude - currentMagnitude;
				
				float currentDist = -perspectiveZoomSpeed * difference;
				_camera.transform.Translate(Vector3.forward * currentDist, Space.Self);
				
				// The clamp moves the camera along its forward axis by the overshoot, which
				// restores the limit distance when the camera faces the pivot; for example, a
				// distance of 13 against a limit of 12 moves it forward by 1.
				var dist = Vector3.Distance(_camera.transform.position, transform.position);
				if (dist > upperZoomLimit)
				{
					_camera.transform.Translate(Vector3.forward * (dist - upperZoomLimit), Space.Self);
				}
				else if (dist < lowerZoomLimit)
				{
					_camera.transform.Translate(Vector3.forward * (dist - lowerZoomLimit), Space.Self);
				}
	            return true;
	        }
	        return false;
	    }

		public void ShakeCamera()
		{
			if(enableShake && _isInitialized)
			{
				StartCoroutine(ShakeCameraCoroutine());
			}
		}

		private IEnumerator ShakeCameraCoroutine ()
		{
			Vector3 originalPos = gameObject.transform.localPosition;

			float shakeTime = shakeDuration;
			while (shakeTime > 0)
			{
				gameObject.transform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount;
				
				// With the default factor of 2, a 0.3 duration lasts about 0.15 s.
				shakeTime -= Time.deltaTime * shakeDecreaseFactor;
				yield return new WaitForSeconds(Time.deltaTime);
			}
			// Restores the position captured at the start, removing the last random offset.
			gameObject.transform.localPosition = originalPos;
		}
	}
}
