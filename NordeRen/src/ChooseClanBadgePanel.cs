using System;
using System.Collections.Generic;
using TypeDefs;
using TypeDefs.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
	/// <summary>
	/// Panel that allow user to choose a clan badge (front and back).
	/// </summary>
	public class ChooseClanBadgePanel : MonoBehaviour
	{
		public ClanBadgeView clanBadgeViewPrefab;

		public Transform backContainer;

		public Transform frontContainer;

		public ScrollRect scrollRectBack;

		public ScrollRect scrollRectFront;

		public ClanIcon finalIcon;

		private ModalPanel _panel;

		private UnityAction<StringPair> _choosedCallback;

		private string _choosedBack;

		private string _choosedFront;

		/// <summary>
		/// Init current state with a <see cref="T:TypeDefs.Utils.StringPair" /> values; invoke the choosed callback when the Ok button is clicked.
		/// </summary>
		/// <param name="currentBadge"></param>
		/// <param name="choosedCallback"></param>
		public void Init(StringPair currentBadge, UnityAction<StringPair> choosedCallback, ModalPanel panel)
		{
			// The preview starts from the current badge, with the first value as the back and the
			// second as the front.
			this.finalIcon.SetBack(AMonoSingleton<VAssets>.Instance.GetClanBadgeIcon(currentBadge.first, true));
			this.finalIcon.SetFront(AMonoSingleton<VAssets>.Instance.GetClanBadgeIcon(currentBadge.second, false));
			this._panel = panel;
			this._choosedCallback = choosedCallback;
			// Scrolling stays off until the panel's show animation finishes; OnShowComplete turns
			// it back on.
			this.scrollRectFront.enabled = false;
			this.scrollRectBack.enabled = false;
			this._panel.showCompleteEvent += this.OnShowComplete;
			panel.SetupButton(AMonoSingleton<VLocale>.Instance.Text("SID_OK"), new UnityAction(this.OnOkClick), false);
			// Fronts come from the config list, while backs are the fixed colour names below.
			List<string> frontIcons = AMonoSingleton<VConfigs>.Instance.AvailableClanIcons();
			foreach (string frontName in frontIcons)
			{
				ClanBadgeView frontView = UnityEngine.Object.Instantiate<ClanBadgeView>(this.clanBadgeViewPrefab, this.frontContainer, false);
				frontView.Init(frontName, false, new UnityAction<ClanBadgeView>(this.OnBadgeClick));
			}
			List<string> backColors = new List<string>
			{
				"black",
				"blue",
				"green",
				"purple",
				"red"
			};
			foreach (string backName in backColors)
			{
				ClanBadgeView backView = UnityEngine.Object.Instantiate<ClanBadgeView>(this.clanBadgeViewPrefab, this.backContainer, false);
				backView.Init(backName, true, new UnityAction<ClanBadgeView>(this.OnBadgeClick));
			}
		}

		private void OnDestroy()
		{
			// The handler is detached here as well, in case the panel is destroyed before its show
			// ever completes.
			if (this._panel != null)
			{
				this._panel.showCompleteEvent -= this.OnShowComplete;
			}
		}

		/// <summary>
		/// Ok button clicked; invokes the choosed callback with the chosen back and front.
		/// </summary>
		private void OnOkClick()
		{
			if (this._choosedCallback != null)
			{
				// A side the user never clicks is passed as null, not as the current badge value,
				// so pressing Ok without choosing both sides yields null entries.
				this._choosedCallback(new StringPair(this._choosedBack, this._choosedFront));
			}
		}

		/// <summary>
		/// A badge pressed; determinate badge type and set as current choosed.
		/// </summary>
		/// <param name="clanBadgeView"></param>
		private void OnBadgeClick(ClanBadgeView clanBadgeView)
		{
			if (clanBadgeView.IsBack)
			{
				this._choosedBack = clanBadgeView.Name;
				this.finalIcon.SetBack(clanBadgeView.iconImage.sprite);
			}
			else
			{
				this._choosedFront = clanBadgeView.Name;
				this.finalIcon.SetFront(clanBadgeView.iconImage.sprite);
			}
		}

		private void OnShowComplete()
		{
			// This runs only once: the handler detaches itself before enabling the scroll views.
			this._panel.showCompleteEvent -= this.OnShowComplete;
			this.scrollRectFront.enabled = true;
			this.scrollRectBack.enabled = true;
		}

		/// <summary>
		/// Get this panel prefab.
		/// </summary>
		/// <returns></returns>
		public static GameObject GetPrefab()
		{
			return AMonoSingleton<VAssets>.Instance.GetMainScenePrefab("ChooseClanBadgePanel");
		}
	}
}
