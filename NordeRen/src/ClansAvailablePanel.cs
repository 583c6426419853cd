/*
 * Shows a clans notice: Init marks it as shown and wires its button, which opens the social panel,
 * triggers the close animation and disables the overlay.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
	public class ClansAvailablePanel : MonoBehaviour
	{
		public Button  button;
		public Button  overlayButton;
		public Animator animator;

		public void Init()
		{
			VConfigs.Instance.IsClansAvailablePanelShown = 2;
			button.onClick.AddListener(OnMainButtonClick);
		}

		void OnMainButtonClick()
		{
			VUI.Instance.ShowSocialPanel();
			animator.SetTrigger ("Close");
			overlayButton.interactable = false;
		}

		void OnPanelClosed()
		{
			Destroy(gameObject);
		}

		public static GameObject GetPrefab()
		{
			return VAssets.Instance.GetMainScenePrefab("ClansAvailablePanel");
		}
	}
}
