/*
 * Spins its object by rotate, in degrees per second, using the smoothed frame time.
 */
using UnityEngine;

namespace NordeRen
{
	public class Rotation : MonoBehaviour
	{
		public Vector3 rotate;

		void LateUpdate()
		{
			transform.Rotate(rotate * Time.smoothDeltaTime);
		}
	}
}
