/*
 * Sends attribution events to AppsFlyer. Start sets the developer key and app id, and initialises
 * the SDK with the name of the object that receives its callbacks. The Track methods post rich
 * events whose values are all strings. Purchases, tutorial completion and league changes each map
 * to an AppsFlyer event name with a few af_ parameters.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace NordeRen {
    public class VAppsFlyer : MonoBehaviour {
        /// <summary>
        /// Runs once when the component starts. The key, app id and callback object name are passed
        /// as literal strings.
        /// </summary>
        void Start() {
            AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
            AppsFlyer.setAppID("YOUR_APP_ID");
            AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY", "AppsFlyerTrackerCallbacks");
        }

        /// <summary>
        /// Sends content id, content type, currency and revenue in one event named "af_revenue",
        /// the same text as the revenue parameter key.
        /// </summary>
        public void TrackPurchase(string contentID, string contentType, string currency, float revenue) {
            // All AppsFlyer rich-event values are strings, so revenue is formatted with the
            // invariant culture, e.g. "4.99" under any locale.
            AppsFlyer.trackRichEvent("af_revenue", new Dictionary<string, string>(){
                {AF_PARAM_CONTENT_ID, contentID},
                {AF_PARAM_CONTENT_TYPE, contentType},
                {AF_PARAM_CURRENCY, currency},
                {AF_PARAM_REVENUE, revenue.ToString(CultureInfo.InvariantCulture)}
            });
        }

        /// <summary>
        /// Sends the character ID as af_content_id on the tutorial-completion event.
        /// </summary>
        public void TrackTutorialComplete(string characterID) {
            AppsFlyer.trackRichEvent(AF_EVENT_TUTORIAL_COMPLETE, new Dictionary<string, string>(){
                {AF_PARAM_CONTENT_ID, characterID}
            });
        }

        /// <summary>
        /// The league number is sent as the af_level value of the af_level_achieved event.
        /// </summary>
        public void TrackNewLeagueEvent(int leagueID) {
            AppsFlyer.trackRichEvent(AF_EVENT_NEW_LEAGUE, new Dictionary<string, string>(){
                {AF_PARAM_LEVEL, leagueID.ToString()}
            });
        }

        #region Constants

        private const string AF_EVENT_NEW_LEAGUE = "af_level_achieved";
        private const string AF_PARAM_LEVEL = "af_level";
        private const string AF_PARAM_CONTENT_ID = "af_content_id";
        private const string AF_PARAM_CONTENT_TYPE = "af_content_type";
        private const string AF_PARAM_CURRENCY = "af_currency";
        private const string AF_PARAM_REVENUE = "af_revenue";
        private const string AF_EVENT_TUTORIAL_COMPLETE = "af_tutorial_completion";

        #endregion
    }
}
