/*
 * Shows or hides the boosts button, opens the boosts panel on click and counts down to the soonest
 * end time among the user's boosts. Init subscribes the click and does the first refresh, and
 * OnEnable repeats the refresh only after that. Each refresh stops the running countdown, picks an
 * end time and starts a new countdown that calls the refresh again when it runs out, so the timer
 * moves on from one boost to the next.
 */
using System;
using System.Collections;
using TypeDefs.General.User;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class BoostsButton : MonoBehaviour
    {
        public GameObject boostsContainer;
        public Text timerLabel;
        public Button boostsButton;

        /// <summary>
        /// Stays false until Init has run, so OnEnable does not read the profile or start a
        /// countdown before setup.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Refreshes the countdown each time the button is shown again after Init.
        /// </summary>
        void OnEnable()
        {
            if (_isInitialized)
            {
                UpdateTimer(AMonoSingleton<NordeRen>.Instance.User.Profile.Boosts);
            }
        }

        public void Init()
        {
            UserBoosts userBoosts = AMonoSingleton<NordeRen>.Instance.User.Profile.Boosts;
            boostsButton.onClick.AddListener(OnBoostsButtonClick);
            UpdateTimer(userBoosts);
            _isInitialized = true;
        }

        private void OnBoostsButtonClick()
        {
            AMonoSingleton<VUI>.Instance.ShowBoostsPanel();
        }

        private void UpdateTimer(UserBoosts userBoosts)
        {
            // Stops the old countdown so only one runs per refresh.
            StopAllCoroutines();

            if (userBoosts != null && userBoosts.boosts != null && userBoosts.boosts.Count > 0)
            {
                boostsContainer.SetActive(true);
                // Index 0 is used without a null check; only later entries are skipped when null.
                DateTime earlierDateEnd = userBoosts.boosts[0].endTime; ;
                if (userBoosts.boosts.Count > 1)
                {
                    for (int i = 1; i < userBoosts.boosts.Count; i++)
                    {
                        if (userBoosts.boosts[i] == null)
                        {
                            continue;
                        }
                        // A held end time that has already passed is replaced by any later entry,
                        // while a future one is replaced only by an earlier future one. For
                        // example, with now at 10 and end times 5, 30, 20, the held value goes 5,
                        // then 30, then 20. If no entry is in the future, the last non-null entry
                        // is kept and the label is hidden below.
                        if (earlierDateEnd <= DateTime.UtcNow || (userBoosts.boosts[i].endTime > DateTime.UtcNow && userBoosts.boosts[i].endTime < earlierDateEnd))
                        {
                            earlierDateEnd = userBoosts.boosts[i].endTime;
                        }
                    }
                }

                // Shows the countdown of whichever boost ends first.
                double timeSec = (earlierDateEnd - DateTime.UtcNow).TotalSeconds;
                if (timeSec > 0)
                {
                    timerLabel.enabled = true;
                    // Re-enabled here because an earlier refresh may have hidden the label.
                    StartCoroutine(TimerCoroutine(timeSec));
                }
                else
                {
                    // The label is hidden until a later refresh finds an active boost.
                    timerLabel.enabled = false;
                }
            }
            else
            {
                // No boosts at all hides the whole container, not just the label.
                boostsContainer.SetActive(false);
            }
        }

        private IEnumerator TimerCoroutine(double timeSec)
        {
            string[] timeIds = new string[] { "d", "h", "m", "s" };
            if (Application.systemLanguage == SystemLanguage.Russian)
            {
                timeIds = new string[] { "д", "ч", "м", "с" };
            }
            // Fractional seconds are kept. Starting at 2.5, the values 2.5, 1.5 and 0.5 show 02s,
            // 01s and 00s, and the loop stops at -0.5, so the refresh comes about a second after
            // 00s is shown.
            while (timeSec >= 0)
            {
                TimeSpan sec = TimeSpan.FromSeconds(timeSec);

                if (sec.Days == 0)
                {
                    timerLabel.fontSize = 22;
                    // D2 pads each number to two digits, e.g. 3725 seconds shows 01h 02m 05s. The
                    // unit letters are strings, so D1 has no effect on them.
                    timerLabel.text = string.Format("{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1}", sec.Hours, timeIds[1], sec.Minutes, timeIds[2], sec.Seconds, timeIds[3]);
                }
                else
                {
                    timerLabel.text = string.Format("{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}", sec.Days, timeIds[0], sec.Hours, timeIds[1], sec.Minutes, timeIds[2], sec.Seconds, timeIds[3]);
                }

                timeSec--;
                yield return new WaitForSeconds(1);
            }

            // When that countdown ends, it recalculates for the next boost to expire.
            UpdateTimer(AMonoSingleton<NordeRen>.Instance.User.Profile.Boosts);
        }
    }
}
