/*
 * Shows the daily-bonus button in Start only while the profile's bonus is still unconsumed; a
 * click opens the shop and hides the button once the bonus counts as consumed.
 */
using UnityEngine;
using NordeRen;

namespace NordeRen
{
    public class DailyBonusBtn : MonoBehaviour
    {
        public CanvasGroup canvasGroup;


        private void Start()
        {
            if (AMonoSingleton<NordeRen>.Exist && !AMonoSingleton<NordeRen>.Instance.User.Profile.DailyBonus.isConsumed)
            {
                Show();
            }
        }

        public void OnClick()
        {
            AMonoSingleton<VUI>.Instance.ShowShopPanel();
            // The consumed flag is read right after the shop opens, so the button hides only if
            // that flag is already set by then.
            if (AMonoSingleton<NordeRen>.Exist && AMonoSingleton<NordeRen>.Instance.User.Profile.DailyBonus.isConsumed)
            {
                this.gameObject.SetActive(false);
            }
        }

        private void Show()
        {
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 1f;
                canvasGroup.blocksRaycasts = true;
            }
        }
    }
}
