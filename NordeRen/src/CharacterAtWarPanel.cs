/*
 * Shows a countdown over the character view while the active character is committed to the clan
 * tower or war, and keeps that character out of other fights while it is shown. Start and OnEnable
 * both lead into ClanUpdateEvent, which also runs on the clan module's data and event updates.
 * ClanUpdateEvent decides visibility, caches the end of the current tower event or the next or
 * current war event, and restarts TimerCoroutine. The coroutine ticks once a second and hides the
 * container when the time runs out.
 */
using System;
using System.Collections;
using TypeDefs.Clans.ClanData;
using TypeDefs.Clans.InfoSettings;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class CharacterAtWarPanel : MonoBehaviour
    {
        public Text timerLabel;
        public GameObject innerContainer;

        public bool isCollectionPanel;
        /// <summary>
        /// End of the counted-down event; a default DateTime marks it as unset, and its first value
        /// is kept until the panel is hidden again.
        /// </summary>
        private DateTime warEndTime;

        private void Start()
        {
            if (TutorialManager.Exist || !NordeRen.Exist ||
                NordeRen.Instance.User == null || !NordeRen.Instance.User.Profile.TutorialIsDone ||
                NordeRen.Instance.User.Profile.clanUID <= 0 || NordeRen.Instance.Clan == null)
            {
                return;
            }
            NordeRen.Instance.Clan.onGetClanDataEvent += ClanUpdateEvent;
            NordeRen.Instance.Clan.onClanEventUpdateEvent += ClanEventUpdateEvent;
            timerLabel.text = VLocale.Instance.Text("SID_AVAILABLE_IN");

            if (NordeRen.Instance.Clan.WarData == null)
            {
                // With no war data yet, clan data is requested and the display waits for
                // onGetClanDataEvent, subscribed above; otherwise it refreshes at once.
                NordeRen.Instance.Clan.GetClanData(NordeRen.Instance.User.Profile.clanUID, true, new int[1] { 1});
            }
            else
            {
                ClanUpdateEvent();
            }
        }

        private void OnEnable()
        {
            // The same guards as Start, including the existence checks for NordeRen and its User.
            if (TutorialManager.Exist || !NordeRen.Exist ||
                NordeRen.Instance.User == null || !NordeRen.Instance.User.Profile.TutorialIsDone ||
                NordeRen.Instance.User.Profile.clanUID <= 0)
            {
                return;
            }
            ClanUpdateEvent();
        }

        private void OnDisable()
        {
            // Coroutines do not resume on re-enable, so OnEnable's call to ClanUpdateEvent is what
            // restarts the timer.
            StopAllCoroutines();
        }

        private void OnDestroy()
        {
            if (NordeRen.Exist && NordeRen.Instance.Clan != null)
            {
                NordeRen.Instance.Clan.onGetClanDataEvent -= ClanUpdateEvent;
                NordeRen.Instance.Clan.onClanEventUpdateEvent -= ClanEventUpdateEvent;
            }
        }

        private void ClanUpdateEvent(ClanDataResponse response = null)
        {
            // Stops any running timer first so repeated updates never leave two coroutines writing
            // the label.
            StopAllCoroutines();
            if (NordeRen.Instance.Clan == null || NordeRen.Instance.User == null)
            {
                warEndTime = new DateTime();
                innerContainer.SetActive(false);
                VUI.Instance.EnableCharacterForFight(true);
                VUI.Instance.CheckClanNotification();
                return;
            }
            ClanData clanData = NordeRen.Instance.Clan.ClanData;
            // Shown when the user is in a clan with loaded data and either the character is in the
            // tower, this is a collection panel, or the character has donated during a TOWER
            // event.
            if (NordeRen.Instance.User.Profile.clanUID > 0 && clanData != null && 
                (NordeRen.Instance.User.ActiveCharacter.TowerSpecific.inTower || 
                    this.isCollectionPanel ||
                    (NordeRen.Instance.User.ActiveCharacter.TowerSpecific.donated && clanData.currentEvent.type == ClanEventData.EventType.TOWER)))
            {
                // Unity cannot start a coroutine on an inactive object, so the update is skipped
                // here and repeated by OnEnable.
                if (!gameObject.activeInHierarchy)
                {
                    return;
                }
                innerContainer.SetActive(true);
                if (clanData.currentEvent.type == ClanEventData.EventType.TOWER)
                {
                    // Later updates reuse the cached end time instead of rereading the event.
                    if (warEndTime == new DateTime())
                    {
                        warEndTime = clanData.currentEvent.end.ToLocalTime();
                    }
                    StartCoroutine(TimerCoroutine());
                    timerLabel.enabled = true;
                }
                else if (clanData.currentEvent.type == ClanEventData.EventType.WAR)
                {
                    ClanEventInfo warInfo = VConfigs.Instance.GetClansGeneralInfo().warEventInfo;
                    if (warInfo == null)
                    {
                        GameLogger.Log("No WarInfo in GeneralSettings", GameLogger.LogLevel.ERROR);
                    }
                    else
                    {
                        if (warEndTime == new DateTime())
                        {
                            // For a war, the end comes from the war schedule in the general clan
                            // settings, not from currentEvent.
                            warEndTime = ClanEventData.GetNextOrCurrentEvent(warInfo).end.ToLocalTime();
                        }
                        StartCoroutine(TimerCoroutine());
                    }
                    timerLabel.enabled = true;
                }
                // The hidden branch below re-enables the character for fights.
                VUI.Instance.EnableCharacterForFight(false);
            }
            else
            {
                warEndTime = new DateTime();
                innerContainer.SetActive(false);
                VUI.Instance.EnableCharacterForFight(true);
            }
            VUI.Instance.CheckClanNotification();
        }
        
        private void ClanEventUpdateEvent()
        {
            ClanUpdateEvent();
        }

        private IEnumerator TimerCoroutine()
        {
            innerContainer.SetActive(true);
            // Time left is computed once and then lowered by one per one-second wait, without
            // rereading the clock. Example: 90.5 s shows "01m 30s", then "01m 29s", and the loop
            // ends once the value drops below zero.
            float timeLeftSec = (float)(warEndTime.ToLocalTime() - DateTime.Now).TotalSeconds;
            string timerText = VLocale.Instance.Text("SID_AVAILABLE_IN");
            while (timeLeftSec >= 0)
            {
                TimeSpan sec = TimeSpan.FromSeconds(timeLeftSec);
                timerLabel.text = timerText + " " + CreateTimeDateString(sec);
                timeLeftSec--;
                yield return new WaitForSeconds(1f);
            }

            innerContainer.SetActive(false);
        }

        private string CreateTimeDateString(TimeSpan time)
        {
            string[] letters = new[] {"d", "h", "m", "s"};
            if (Application.systemLanguage == SystemLanguage.Russian)
            {
                letters = new[] {"д", "ч", "м", "с"};
            }

            // Days appear only when non-zero: 1 d 2 h 3 m 4 s gives "01d 02h 03m 04s", while 5 h 7
            // m 9 s gives "05h 07m 09s". The letters are strings, so their D1 specifier has no
            // effect.
            string pattern = (time.Days == 0)
                ? "{2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}"
                : "{0:D2}{1:D1} {2:D2}{3:D1} {4:D2}{5:D1} {6:D2}{7:D1}";

            return string.Format(pattern, time.Days, letters[0], time.Hours, letters[1], time.Minutes, letters[2],
                time.Seconds, letters[3]);
        }
        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("CharacterIsAtWarPanel");
        }
    }
}
