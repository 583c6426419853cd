/*
 * One segment of the story panel's quest line. Each setter paints the background and border images
 * with the completed, not-completed or current color pair set in the inspector. The segment has no
 * state; the last setter called decides how it looks.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
	public class QuestProgressRectView : MonoBehaviour
	{
		public Image bcgrImage;
		public Image borderImage;

		public Color bcgrCompletedColor;
		public Color bcgrNotCompletedColor;
		public Color bcgrCurrentColor;

		public Color borderCompletedColor;
		public Color borderNotCompletedColor;
		public Color borderCurrentColor;

		public void SetCompleted()
		{
			bcgrImage.color = bcgrCompletedColor;
			borderImage.color = borderCompletedColor;
		}

		public void SetNotCompleted()
		{
			bcgrImage.color = bcgrNotCompletedColor;
			borderImage.color = borderNotCompletedColor;
		}

		public void SetCurrent()
		{
			bcgrImage.color = bcgrCurrentColor;
			borderImage.color = borderCurrentColor;
		}
	}
}
