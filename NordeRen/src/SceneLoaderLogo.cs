/*
 * Drives the scene-loading logo. It swaps in a seasonal sprite inside a fixed date window, and
 * Show and Hide start the IN and OUT animator triggers. OnHideComplete finally deactivates the
 * object.
 */
using System;
using UnityEngine;

namespace NordeRen
{
    public class SceneLoaderLogo : MonoBehaviour
    {
        public Animator anim;
        public UnityEngine.UI.Image logoImage;
        public Sprite seasonLogo;

        private DateTime startDate = new DateTime(2017, 12, 10);
        private DateTime endDate = new DateTime(2018, 1, 21);

        private void Start()
        {
            // The date window is checked by calendar date in UTC; the start day counts, the end
            // day does not.
            bool onSeason = (startDate <= DateTime.UtcNow.Date && endDate > DateTime.UtcNow.Date);
            if (onSeason && logoImage != null && seasonLogo != null)
            {
                logoImage.sprite = seasonLogo;
            }
        }

        public void Show()
        {
            // An already active logo is not restarted, so neither the IN trigger nor the sound
            // repeats.
            if (gameObject.activeSelf)
            {
                return;
            }
            gameObject.SetActive(true);
            // Moving to the last sibling draws the logo over its sibling UI.
            transform.SetAsLastSibling();
            anim.SetTrigger("IN");
            AMonoSingleton<VSound>.Instance.PlayUISound(UISFXHelper.UISounds.BATTLE_FOUND);
        }

        public void Hide()
        {
            // The object must be active for the OUT trigger to play its animation.
            gameObject.SetActive(true);
            anim.SetTrigger("OUT");
        }

        public void OnHideComplete()
        {
            gameObject.SetActive(false);
        }
    }
}
