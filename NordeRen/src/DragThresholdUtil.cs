/*
 * On Start, scales the event system's drag threshold by screen dpi over 160 without ever lowering
 * it, so 10 at 320 dpi becomes 20.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace NordeRen {

public class DragThresholdUtil : MonoBehaviour
{
	public DragThresholdUtil() { }

	private void Start()
	{
		int iPixelDragThreshold = EventSystem.current.pixelDragThreshold;
		EventSystem.current.pixelDragThreshold = Mathf.Max(iPixelDragThreshold, (int)(iPixelDragThreshold * Screen.dpi / 160f));
	}
}
}
