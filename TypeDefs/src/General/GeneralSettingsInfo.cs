using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

using TypeDefs.Utils;
using TypeDefs.Resources;

namespace TypeDefs.General {
    /// <summary>
    /// Game-wide tuning loaded as one object. The list and resource members stay null unless they
    /// are present in the data.
    /// </summary>
    [Serializable]
    public class GeneralSettingsInfo : Serializable<GeneralSettingsInfo> {

        /// <summary>
        /// vslue of the active deck sizes
        /// </summary>
        public int activeDeckSize { get; set; }

        /// <summary>
        /// Miniumum league needed to unlock story
        /// </summary>
        public int storyUnlockLeague { get; set; }

        /// <summary>
        /// Miniumum league needed to unlock team pvp
        /// </summary>
        public int teamPvPUnlockLeague { get; set; }

        /// <summary>
        /// Miniumum league needed to unlock clans
        /// </summary>
        public int clansUnlockLeague { get; set; }

        /// <summary>
        /// How many missions are needed to get chest.
        /// </summary>
        public int missionsTillChest { get; set; }

        /// <summary>
        /// Max # of messages in the global chat.
        /// </summary>
        public int maxMessagesInChat { get; set; }

        /// <summary>
        /// Amount of the top players to show.
        /// </summary>
        public int leagueTopAmount { get; set; }

        /// <summary>
        /// Amount of the nearest players on the list.
        /// </summary>
        public int leagueUserTopAmount { get; set; }

        /// <summary>
        /// Amount of time in sec to wait for the friend to answer on start game challenge.
        /// </summary>
        public int waitFriendSec { get; set; }

        /// <summary>
        /// Days when donator from clan will receive SM back to his collection.
        /// </summary>
        public int donatorLastDays { get; set; }

        /// <summary>
        /// Cost of the user name change
        /// </summary>
        public Resource userNameChangeCost {get;set;}

        /// <summary>
        /// Cost of the character name change
        /// </summary>
        public Resource charNameChangeCost {get;set;}

        /// <summary>
        /// Reward for the link with the facebook account.
        /// </summary>
        public Resource facebookConnectReward {get;set;}

        /// <summary>
        /// Settings for the ad reward on box count up
        /// </summary>
        public AdSettings adSettings { get; set; }

        /// <summary>
        /// Page URLs to open in a browser
        /// </summary>
        public List<string> pageURLs {get;set;}

        /// <summary>
        /// The constructor sets nothing, so ints default to 0 and reference members to null when
        /// absent.
        /// </summary>
        public GeneralSettingsInfo() {

        }


        /// <summary>
        /// Limits for speeding up a chest by watching ads; pair with UserAd, which counts views per
        /// day.
        /// </summary>
        [Serializable] 
        public class AdSettings : Serializable<AdSettings> {

            /// <summary>
            /// how many how minutes does ad speed up the chest
            /// </summary>
            public int chestSpeedUpPerViewMin {get;set;}

            /// <summary>
            /// maximum views per day
            /// </summary>
            public int maxViewsPerDay {get;set;}
        }
    }
}
