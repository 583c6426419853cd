/*
 * Fills one boost card from a BoostInfo: a sprite and a localized title and description picked by
 * the boost ID, and a countdown to the boost's end time. Init works out the seconds left against
 * UTC now, then either starts TimerCoroutine, which rewrites the label once per second, or hides
 * the timer when the boost has already ended.
 */
using System;
using System.Collections;
using TypeDefs.Boosts;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class BoostElement : MonoBehaviour
    {
        public Image image;
        public GameObject timerContainer;
        public Text timerLabel;
        public Text title;
        public Text description;

        public void Init(BoostInfo boostInfo)
        {
            image.sprite = AMonoSingleton<VAssets>.Instance.GetBoostImage(boostInfo.ID.ToString());
            title.text = AMonoSingleton<VLocale>.Instance.Text("SID_BOOST_" + boostInfo.ID);
            description.text = AMonoSingleton<VLocale>.Instance.Text("SID_BOOST_" + boostInfo.ID + "_D");
            // endTime is subtracted from UtcNow, so it is read as a UTC time; an end time now or
            // in the past gives zero or less and hides the timer.
            double timeSec = (boostInfo.endTime - DateTime.UtcNow).TotalSeconds;

            if (timeSec > 0)
            {
                StartCoroutine(TimerCoroutine(timeSec));
            }
            else
            {
                timerContainer.SetActive(false);
            }
        }

        private IEnumerator TimerCoroutine(double timeSec)
        {

            // Suffixes for days, hours, minutes and seconds; a Russian system language swaps in
            // Cyrillic ones.
            string[] timeIds = new string[] { "d", "h", "m", "s" };
            if (Application.systemLanguage == SystemLanguage.Russian)
            {
                timeIds = new string[] { "д", "ч", "м", "с" };
            }
            while (timeSec >= 0)
            {
                TimeSpan sec = TimeSpan.FromSeconds(timeSec);

                // Under one day the days part is dropped and the font is set to 22, so 3725
                // seconds shows as 01h 02m 05s.
                if (sec.Days == 0)
                {
                    timerLabel.fontSize = 22;
                    timerLabel.text = string.Format("{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1}", sec.Hours, timeIds[1], sec.Minutes, timeIds[2], sec.Seconds, timeIds[3]);
                }
                else
                {
                    timerLabel.text = string.Format("{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}", sec.Days, timeIds[0], sec.Hours, timeIds[1], sec.Minutes, timeIds[2], sec.Seconds, timeIds[3]);
                }

                // Each pass takes off one second and then waits one second, so the loop stops
                // after showing a value below one second.
                timeSec--;
                yield return new WaitForSeconds(1);
            }
        }
    }
}
