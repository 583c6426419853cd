/*
 * Spins this object about its vertical axis when the player drags from a point over a character (a
 * hit whose parent is tagged "CharPos"); after release the spin coasts and fades out.
 */
using UnityEngine;


namespace NordeRen
{
	public class MenuCharRotation : MonoBehaviour
	{
		private Vector2 _prevMousePos;
		private Vector2 _deltaPos;
		private bool raycastHit;

		private void Update()
		{
			if(Input.GetMouseButtonDown(0))
			{
				RaycastHit hit;

				if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
				{
					if(hit.transform.parent.CompareTag("CharPos"))
					{
						raycastHit = true;
					}
					else
					{
						raycastHit = false;
					}
				}
				else
				{
					raycastHit = false;
				}

				_prevMousePos = _deltaPos = Vector2.zero;
			}

			if(Input.GetMouseButton(0))
			{
				var temp = (Vector2)Input.mousePosition;

				// Zero marks "no previous position", so the first held frame only records the
				// pointer.
				if(_prevMousePos == Vector2.zero)
				{
					_prevMousePos = temp;
					return;
				}

				// Moving from x=100 to x=130 gives -10, a turn of -10 degrees that frame.
				_deltaPos = (_prevMousePos - temp) / 3;
				_prevMousePos = temp;
			}
			else
			{
				_deltaPos.x *= 0.9f;
			}

			if(!_deltaPos.x.AlmostEquals(0, 0.001f) && raycastHit)
			{
				gameObject.transform.Rotate(new Vector3(0, _deltaPos.x, 0));
			}
			else
			{
				_deltaPos = Vector2.zero;
			}
		}
	}
}
