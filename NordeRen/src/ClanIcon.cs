/*
 * Shows a clan badge as two stacked images, a back and a front, whose sprites are set separately.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
	public class ClanIcon : MonoBehaviour
	{
		public Image imageBack;

		public Image imageFront;

		public void SetBack(Sprite back)
		{
			this.imageBack.sprite = back;
		}

		public void SetFront(Sprite front)
		{
			this.imageFront.sprite = front;
		}
	}
}
