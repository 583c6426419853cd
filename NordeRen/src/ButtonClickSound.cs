/*
 * Plays a configured UI sound when the Button on the same object is clicked, unless
 * isExternalControl is set, in which case other code calls Click itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
	public class ButtonClickSound : MonoBehaviour
	{
		[Tooltip("To avoid OnClick by default. It usesd when Click function is calling by external objects.")]
		public bool isExternalControl;
		private Button button;

		public UISFXHelper.UISounds sound = UISFXHelper.UISounds.CLICK;

		private void Start()
		{
			button = GetComponent<Button>();
			if (button != null)
			{
				button.onClick.AddListener(OnClick);
			}
		}

		private void OnDestroy()
		{
			if (button != null)
			{
				// This clears every listener on the Button, including ones that other components
				// added.
				button.onClick.RemoveAllListeners();
			}
		}

		private void OnClick()
		{
			if (isExternalControl)
			{
				return;
			}

			Click();
		}

		public void Click()
		{
			if (VSound.Exist)
			{
				VSound.Instance.PlayUISound(sound);
			}
		}
	}
}
