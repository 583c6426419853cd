/*
 * A modal yes/no panel. Init sets the text and an optional image, then wires each button to run
 * the caller's callback followed by closing the panel through VUI using its id. The prefab is
 * looked up by name.
 */
namespace NordeRen
{
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Events;

	public class ConfirmationPanel : MonoBehaviour
	{
		public Text infoLabel;
		public Image image;
		public GameObject buttonsContainer;
		public Button yesButton;
		public Button noButton;

		/// <summary>
		/// A value of -1 means no id was given, and Close then does nothing.
		/// </summary>
		private int _panelID = -1;

		public void Init (string infoText, UnityAction yesButtonCallback, UnityAction noButtonCallback, Sprite sprite, int panelID)
		{
			_panelID = panelID;

			infoLabel.text = infoText;

			// The caller's callback is registered before Close.
			if (yesButtonCallback != null)
				yesButton.onClick.AddListener(yesButtonCallback);
			yesButton.onClick.AddListener(Close);

			if (noButtonCallback != null)
				noButton.onClick.AddListener(noButtonCallback);
			noButton.onClick.AddListener(Close);

			// With no sprite, the image is hidden rather than left empty.
			if (sprite != null)
				image.sprite = sprite;
			else
				image.enabled = false;
		}

		private void Close ()
		{
			if (_panelID != -1)
				AMonoSingleton<VUI>.Instance.ClosePanel(_panelID);
		}

		public static GameObject GetPrefab ()
		{
			return AMonoSingleton<VAssets>.Instance.GetGeneralUIPrefab("ConfirmationPanel");
		}
	}
	
}
