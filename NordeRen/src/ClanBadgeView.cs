using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
	/// <summary>
	/// View of clan badge that changable.
	/// </summary>
	public class ClanBadgeView : MonoBehaviour
	{
		public Image iconImage;

		public Button button;

		private UnityAction<ClanBadgeView> _clickCallback;

		public string Name { get; private set; }

		public bool IsBack { get; private set; }

		/// <summary>
		/// Init badge view.
		/// </summary>
		/// <param name="badgeName"></param>
		/// <param name="isBack"></param>
		/// <param name="clickCallback"></param>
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
