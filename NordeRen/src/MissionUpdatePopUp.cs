/*
 * Shows a small progress notice for one Task after a delay, unless the missions panel is already
 * on screen.
 */
using System.Collections;
using System.Collections.Generic;
using TypeDefs.Activities;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
	public class MissionUpdatePopUp : MonoBehaviour
	{
        private const float DELAY_BEFORE_SHOW = 1f;

        public Image icon;
		public Text titleLabel;
		public Text descLabel;
		public Slider slider;
		public Text progressText;
		
		public void Init(Task task, float delay)
		{
			icon.sprite = VAssets.Instance.GetIconForMission(task.uid);
			titleLabel.text = VLocale.Instance.Text(task.title);
			descLabel.text = VLocale.Instance.Text(task.description);
			slider.value = (float)task.progress.count / task.progress.maxCount;
			progressText.text = task.progress.count.ToString() + "/" + task.progress.maxCount.ToString();
            StartCoroutine(ShowWithDelay(delay));
		}

        /// <summary>
        /// Waits for delay plus DELAY_BEFORE_SHOW, so a delay of 0.5 gives 1.5 seconds.
        /// FindObjectOfType finds only active objects, so the popup is destroyed while a
        /// MissionsPanel is showing; otherwise its Animator is enabled so the popup plays.
        /// </summary>
        private IEnumerator ShowWithDelay(float delay) {
            yield return new WaitForSeconds(delay + DELAY_BEFORE_SHOW);
            MissionsPanel panel = FindObjectOfType<MissionsPanel>();
            if(panel != null) {
                DestroyPopup();
            } else {
                GetComponent<Animator>().enabled = true;
            }
        }

        public void DestroyPopup()
        {
            if (this.gameObject != null)
            {
                Destroy(this.gameObject);
            }
        }
    }
}
