/*
 * Formats a Color32 as "#RRGGBBAA", each channel two uppercase hex digits.
 */
using UnityEngine;

public static class ColorUtils {

	public static string ColorToHex(Color32 color)
	{
		return "#" + color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2")+ color.a.ToString("X2");
	}
}
