/*
 * Shows a localized dialogue box at one of several preset positions. Optionally the box closes on
 * tap, showing the overlay and a tap hint, and optionally it shades the background. Hide fades and
 * shrinks the box over 0.4 seconds with DOTween, then ClosePanel advances the tutorial's local
 * step if the box was tap-closable and a tutorial is running, and destroys the panel.
 */
namespace NordeRen
{
	using UnityEngine;
	using UnityEngine.UI;
	using DG.Tweening;

	public class DialoguePanel : MonoBehaviour 
	{
		public Text infoText;
		public Transform panel;
		public Image overlayImage;
		public Text tapText;
		public Color shadowed;
		public Vector2[] positions;

		private bool _closeOnTap;

		public void Init (string dialogueSID, int positionIndex, bool closeOnTap = false, bool shadowBackground = false)
		{
			// positionIndex must fall within positions.
			panel.GetComponent<RectTransform>().anchoredPosition = positions[positionIndex];
			infoText.text = AMonoSingleton<VLocale>.Instance.Text(dialogueSID);

			if (closeOnTap)
			{
				_closeOnTap = true;
				tapText.enabled = true;
				overlayImage.enabled = true;
				// The first Button among the children receives the tap.
				GetComponentInChildren<Button>().onClick.AddListener(Hide);
			}

			if (shadowBackground)
			{
				overlayImage.color = shadowed;
			}
		}

		private void ClosePanel ()
		{
			// Exist is checked before Instance is used.
			if (AMonoSingleton<TutorialManager>.Exist && _closeOnTap && AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress)
			{
				AMonoSingleton<TutorialManager>.Instance.ChangeTutorLocalStep();
			}
		
			Destroy(gameObject);
		}

		public void Hide ()
		{
			panel.GetComponent<Image>().DOFade(0f, 0.4f);
			panel.DOScale(0f, 0.4f).SetEase(Ease.OutCirc).OnComplete(ClosePanel);
		}
	}
}
