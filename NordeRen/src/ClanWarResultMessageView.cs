/*
 * Fills a chat entry that reports a finished clan war. Init copies each side's badge, name and
 * progress into its own widgets, sets a slider to the home clan's share of the combined progress,
 * and compares the two progress values to pick a win, defeat or draw sprite and localized text.
 * UpdateView does nothing, so the entry changes only when Init runs again.
 */
using UnityEngine;
using TypeDefs.Clans.Chat;
using UnityEngine.UI;

namespace NordeRen {
    public class ClanWarResultMessageView : MonoBehaviour, IClanMessage {
        public ClanIcon clan1Icon;
        public Text clan1NameLabel;
        public Text clan1PointsLabel;
        public ClanIcon clan2Icon;
        public Text clan2NameLabel;
        public Text clan2PointsLabel;
        public Image resultImage;
        public Text resultLabel;

        public Slider warProgressSlider;

        public Sprite winSprite;
        public Sprite defeatSprite;
        public Sprite drawSprite;

        public void Init (ClanWarResultMsg clanWarResultMsg)
        {
            var homeClan = clanWarResultMsg.homeClan;
            var homeProgress = homeClan.progress;

            // The first icon value becomes the back layer (flag true) and the second the front
            // layer (flag false); the enemy badge below follows the same order.
            clan1Icon.SetBack (AMonoSingleton<VAssets>.Instance.GetClanBadgeIcon (homeClan.icon.first, true));
            clan1Icon.SetFront (AMonoSingleton<VAssets>.Instance.GetClanBadgeIcon (homeClan.icon.second, false));
            clan1NameLabel.text = homeClan.name;
            clan1PointsLabel.text = homeProgress.ToString ();

            var enemyClan = clanWarResultMsg.enemyClan;
            var enemyProgress = enemyClan.progress;

            clan2Icon.SetBack (AMonoSingleton<VAssets>.Instance.GetClanBadgeIcon (enemyClan.icon.first, true));
            clan2Icon.SetFront (AMonoSingleton<VAssets>.Instance.GetClanBadgeIcon (enemyClan.icon.second, false));
            clan2NameLabel.text = enemyClan.name;
            clan2PointsLabel.text = enemyProgress.ToString ();

            // Equal progress, including 0 against 0, always centers the slider at 1 of 2.
            if (homeProgress == enemyProgress) {
                warProgressSlider.maxValue = 2;
                warProgressSlider.value = 1;
            } else {
                var sliderMax = homeClan.progress + enemyClan.progress;
                // A sum of zero or less would leave no usable range; for example, 3 and -5 sum to
                // -2, so the maximum becomes 1.
                if (sliderMax <= 0) {
                    sliderMax = 1;
                }

                warProgressSlider.maxValue = sliderMax;

                // A negative side makes a share meaningless, so the slider goes fully to the
                // leader: 3 against -5 gives value 1 of 1, and -5 against 3 gives 0.
                if (homeClan.progress < 0 || enemyClan.progress < 0) {
                    warProgressSlider.value = (homeClan.progress - enemyClan.progress) > 0 ? sliderMax : 0;
                } else {
                    // For 30 against 10 the maximum is 40 and the value is 30, so the slider is
                    // three quarters full.
                    warProgressSlider.value = homeClan.progress;
                }
            }

            if (homeProgress > enemyProgress) {
                resultImage.sprite = winSprite;
                resultLabel.text = AMonoSingleton<VLocale>.Instance.Text ("SID_WIN");
            } else if (homeProgress < enemyProgress) {
                resultImage.sprite = defeatSprite;
                resultLabel.text = AMonoSingleton<VLocale>.Instance.Text ("SID_LOSE");
            } else {
                resultImage.sprite = drawSprite;
                resultLabel.text = AMonoSingleton<VLocale>.Instance.Text ("SID_DRAW");
            }
        }

        public void UpdateView(ClanMsgA clanMsgA)
        {
        }
    }

}
