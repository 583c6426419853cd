/*
 * Sets up one icon in a turn history row and flies a copy of its sprite from a start point to it.
 * Init picks the background by team and the sprite by offense or defense and by result.
 * AnimateTurnResult then spawns the popup, which a coroutine tweens onto the icon over one second
 * before destroying it.
 */
using System.Collections;
using DG.Tweening;
using TypeDefs.Combat;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
	public class HistoryTurnResult : MonoBehaviour
	{
		public GameObject turnResultPopUpPrefab;
		public Image resultImage;
		public Image resultBackground;
		public Sprite myTeamBackground;
		public Sprite enemyTeamBackground;
		public Sprite[] turnResultSprites;

		private ScrollRect _scroll;
		public void Init(PlayerTurnResult.ResultType result, bool isMyTeammate, bool isOffense, Transform startingPoint, Transform parentTransform)
		{
			resultBackground.sprite = isMyTeammate ? myTeamBackground : enemyTeamBackground;
			if(isOffense)
			{
				transform.localEulerAngles = new Vector3(0,0,0);
				// Sprite order is 0 offense win, 1 offense other, 2 defense win, 3 defense other;
				// any result other than WIN takes the second sprite of its pair.
				resultImage.sprite = (result == PlayerTurnResult.ResultType.WIN) ? turnResultSprites[0] : turnResultSprites[1];

				// When the parent row holds exactly two entries, its layout is aligned to the
				// right.
				if (transform.parent.childCount == 2)
				{
					transform.parent.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
				}
			}
			else
			{
				resultImage.sprite = (result == PlayerTurnResult.ResultType.WIN) ? turnResultSprites[2] : turnResultSprites[3];
			}

			AnimateTurnResult(resultImage.sprite, startingPoint, parentTransform);
		}

		private void AnimateTurnResult(Sprite sprite, Transform startPosition, Transform parentTransform)
		{
			if(turnResultPopUpPrefab == null)
			{
				GameLogger.Log("TurnResultPopUp prefab is NULL", GameLogger.LogLevel.ERROR);
				return;
			}

			var go = Instantiate(turnResultPopUpPrefab, parentTransform, false);
			go.transform.position = startPosition.position;
			go.GetComponentInChildren<Image>().sprite = sprite;

			StartCoroutine(TweeningCoroutine(go));
	    }

		private IEnumerator TweeningCoroutine(GameObject go)
		{
			// Waits for the end of the frame, so the icon's position is read after this frame's
			// layout has run.
			yield return new WaitForEndOfFrame();
			var finalPosition = resultImage.transform.position;

			// A target at or past the right edge of the screen is pulled left by the popup's
			// width.
			if(Camera.main.ScreenToViewportPoint(finalPosition).x >= 1f)
			{
				finalPosition = new Vector3(finalPosition.x - go.GetComponent<RectTransform>().rect.width, finalPosition.y);
			}

	        DOTween.To(() => go.transform.position, x => go.transform.position = x, finalPosition, 1.0f).OnComplete(() => { Destroy(go); });
		}
	}
}
