/*
 * Counts a player's first fifteen combats outside the tutorial and keeps the running count in
 * VConfigs. For each of those combats it builds a numbered fight event from key/value string
 * pairs. Init stores the metrica handle and marks the component initialised.
 */
using System.Collections.Generic;
using TypeDefs;
using UnityEngine;

namespace NordeRen
{
    public class SoftAnalyticsEvents : MonoBehaviour
    {
        private IYandexAppMetrica _yandex;
        private bool _initialized;

        public void Init(IYandexAppMetrica metrica)
        {
            _yandex = metrica;
            _initialized = true;
        }

        /// <summary>
        /// A stored count below 15 is raised by one and sent as the event number, so a stored 3
        /// becomes 4 and is sent as NUM=4.
        /// </summary>
        private void LogFirstCombats()
        {
            if (TutorialManager.Exist)
                return;

            int limit = 15;
 
            if (VConfigs.Exist)
            {  
                int index = VConfigs.Instance.CombatsCount;
                if (index < limit)
                {
                    index = index + 1;

                    if (NordeRen.Exist)
                    {
                        var profile = NordeRen.Instance.User?.Profile;
                        var stats = profile?.Stats;

                        if (stats != null)
                        {
                            // A profile with 15 or more finished fights sends no event, though the
                            // stored count still advances.
                            int c = stats.defeats + stats.wins + stats.draws;
                            if (c < limit)
                                LogCustomEvent(Constants.Analitycs.EventNames.FIGHT, GetParams(Constants.Analitycs.ParameterNames.NUM, index.ToString()));
                        }
                    }

                    // The count is saved even when no event was sent, so it stops growing at 15.
                    VConfigs.Instance.CombatsCount = index;
                }
            }
        }

        /// <summary>
        /// Arguments are read as key, value pairs, and null, empty or odd-length input yields an
        /// empty dictionary. A repeated key makes Add throw.
        /// </summary>
        private Dictionary<string, object> GetParams(params string[] data)
        {
            var result = new Dictionary<string, object>();
            if (data == null)
                return result;

            if (data.Length == 0 || data.Length % 2 != 0)
                return result;

            for (int i = 0; i < data.Length; i = i + 2)
                result.Add(data[i], data[i + 1]);

            return result;
        }

        private void LogCustomEvent(string eventName, Dictionary<string, object> parameters)
        {
        }
    }
}
