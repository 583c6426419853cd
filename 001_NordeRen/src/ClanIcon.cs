using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
	// Token: 0x02000770 RID: 1904
	public class ClanIcon : MonoBehaviour
	{
		/// <summary>
		/// The back and front images are drawn as separate layers that make up one clan badge.
		/// </summary>
		public Image imageBack;

		public Image imageFront;

		// Token: 0x0600356B RID: 13675 RVA: 0x0015EA2D File Offset: 0x0015CE2D
		public void SetBack(Sprite back)
		{
			this.imageBack.sprite = back;
		}

		// Token: 0x0600356C RID: 13676 RVA: 0x0015EA3B File Offset: 0x0015CE3B
		public void SetFront(Sprite front)
		{
			this.imageFront.sprite = front;
		}
	}
}
