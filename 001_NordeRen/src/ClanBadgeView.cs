using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
	/// <summary>
	/// View of clan badge that changable.
	/// </summary>
	// Token: 0x0200076E RID: 1902
	public class ClanBadgeView : MonoBehaviour
	{
		public Image iconImage;

		public Button button;

		private UnityAction<ClanBadgeView> _clickCallback;

		// Token: 0x1700087F RID: 2175
		// (get) Token: 0x06003559 RID: 13657 RVA: 0x0015E646 File Offset: 0x0015CA46
		public string Name { get; private set; }

		// Token: 0x17000880 RID: 2176
		// (get) Token: 0x0600355A RID: 13658 RVA: 0x0015E64F File Offset: 0x0015CA4F
		public bool IsBack { get; private set; }

		/// <summary>
		/// Init badge view.
		/// </summary>
		/// <param name="badgeName"></param>
		/// <param name="isBack"></param>
		/// <param name="clickCallback"></param>
		// Token: 0x0600355B RID: 13659 RVA: 0x0015E658 File Offset: 0x0015CA58
		public void Init(string badgeName, bool isBack, UnityAction<ClanBadgeView> clickCallback)
		{
			this._clickCallback = clickCallback;
			this.Name = badgeName;
			this.IsBack = isBack;
			// The same name can resolve to different sprites depending on whether it is used as a
			// back or a front.
			this.iconImage.sprite = AMonoSingleton<VAssets>.Instance.GetClanBadgeIcon(badgeName, this.IsBack);
			// With a null callback no listener is added, so the badge is display only.
			if (this._clickCallback != null)
			{
				this.button.onClick.AddListener(new UnityAction(this.OnClick));
			}
		}

		/// <summary>
		/// Button click; invokes the callback.
		/// </summary>
		// Token: 0x0600355C RID: 13660 RVA: 0x0015E6BD File Offset: 0x0015CABD
		private void OnClick()
		{
			// The view passes itself, so the receiver can read both Name and IsBack.
			if (this._clickCallback != null)
			{
				this._clickCallback(this);
			}
		}
	}
}
