/*
 * Container panel that fades its CanvasGroup in and out over 0.3 seconds. Init shows or hides the
 * close button, wires it to VUI.CloseTopGeneralPanel and keeps a close callback. Hide either
 * destroys the panel after running the callback or deactivates it and reports the hide; Show can
 * interrupt a running hide. The inherited IsHiding flag keeps these paths from overlapping.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NordeRen
{
	public class GeneralPanel : GeneralPanelShowHide
	{
		public Transform content;
		public Button closeButton;
		public CanvasGroup canvasGroup;

		private UnityAction _closeCallback;

		public void Init(bool isShowCloseButton, UnityAction closeCallback)
		{
			closeButton.gameObject.SetActive(isShowCloseButton);
            
			if (isShowCloseButton)
			{
				closeButton.onClick.AddListener(VUI.Instance.CloseTopGeneralPanel);
			}

			_closeCallback = closeCallback;
		}

		public override void Hide(bool isDestroy)
		{
			// A second Hide while already fading out returns early, so only one completion
			// callback runs.
			if (IsHiding || gameObject == null)
			{
				return;
			}
			
			canvasGroup.interactable = false;
			
			IsHiding = true;
            
			closeButton.interactable = false;
            
			// Kills a running fade-in so its OnShowTweenFinish cannot turn interaction back on
			// during the fade-out.
			canvasGroup.DOKill();
			Tweener tweener = canvasGroup.DOFade(0f, 0.3f);
            
			if (isDestroy)
			{
				tweener.OnComplete(OnFadeOutCompleteDelete);
			}
			else
			{
				tweener.OnComplete(OnFadeOutComplete);
			}
		}

		/// <summary>
		/// When called during a hide, Show kills the fade-out so its completion never deactivates
		/// or destroys the panel; the CanvasGroup stays non-interactable until the fade-in ends.
		/// </summary>
		public override void Show()
		{
			if (IsHiding)
			{
				StopHiding();
			}
			
			gameObject.SetActive(true);
			canvasGroup.alpha = 0f;

			canvasGroup.DOFade(1f, 0.3f).OnComplete(OnShowTweenFinish);
		}

		/// <summary>
		/// The close callback runs before Destroy, while the panel object still exists.
		/// </summary>
		private void OnFadeOutCompleteDelete()
		{
			if (_closeCallback != null)
			{
				_closeCallback();
			}
			
			Destroy(gameObject);
		}
		
		private void OnFadeOutComplete()
		{
			OnCompleteHide();
			gameObject.SetActive(false);
		}

		private void OnShowTweenFinish()
		{
			canvasGroup.interactable = true;
            
			closeButton.interactable = true;
			
            IsHiding = false;
		}

		protected override void StopHiding()
		{
			closeButton.interactable = true;
			canvasGroup.DOKill();
			IsHiding = false;
		}

		public static GameObject GetPrefab()
		{
			return VAssets.Instance.GetMainScenePrefab("GeneralPanel");
		}
	}
}
