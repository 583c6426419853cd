/*
 * Ends a chest animation by hiding the light, stopping the animator and resetting the image scale.
 * It re-shows the tap-to-open hint only if a ChestController exists whose openingPaidChestNum is
 * -1. It also plays the chest-receiving UI sound.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
	public class DisableAnimator : MonoBehaviour 
	{
		public Image image;
		public GameObject lightImage;
		public Animator animator;
		public GameObject tapToOpenContainer;

		public void DisableAnimatorComponent()
		{
			lightImage.SetActive(false);
			animator.enabled = false;

			image.transform.localScale = Vector3.one;

			if (tapToOpenContainer != null && NordeRen.Instance.User != null)
			{
				ChestController chestController = FindObjectOfType<ChestController>();
				if (chestController != null && chestController.openingPaidChestNum == -1)
				{
					tapToOpenContainer.SetActive(true);
				}
			}
		}

		public void StartChestReceivingSound()
		{
			VSound.Instance.PlayUISound(UISFXHelper.UISounds.CHEST_RECEIVING);
		}
	}
}
