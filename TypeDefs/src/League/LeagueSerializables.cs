using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

using TypeDefs.Utils;
using TypeDefs.General;

namespace TypeDefs.League {
	/// <summary>
	/// class for serialization of the leagues
	/// </summary>
	[Serializable]
	public class LeagueCollection : Serializable<LeagueCollection> {

        /// <summary>
        /// Keyed by league uid; GetByRating relies on the order of this dictionary for its starting
        /// value.
        /// </summary>
        public Dictionary<int, LeagueInfo> collection;

        public LeagueCollection() {
			collection = new Dictionary<int, LeagueInfo>();
		}

        /// <summary>
        /// Gets league with given number
        /// </summary>
        public LeagueInfo Get(int uid) {
            if (collection.ContainsKey(uid))
                return collection[uid];
            else
                return null;
        }

        /// <summary>
        /// Gets league by given rating
        /// </summary>
        public LeagueInfo GetByRating(int rating) {

            //first one is rating 0 , more likely does not exist
            LeagueInfo userLeague = collection.First().Value;

            // Picks the league with the highest ratingReq not above the rating. With thresholds 0,
            // 100 and 300, a rating of 250 gives the 100 league.
            foreach (var info in collection) {
                if(info.Value.ratingReq <= rating) {
                    // Ties on ratingReq keep the league seen first.
                    if(userLeague == null || info.Value.ratingReq > userLeague.ratingReq) {
                        userLeague = info.Value;
                    }
                }
            }

            // If no league's threshold is met, this is the first entry, not null. An empty
            // collection throws on First() instead.
            return userLeague;
        }
	}

    /// <summary>
    /// League info to serialize
    /// </summary>
    [Serializable]
    public class LeagueInfo : Serializable<LeagueInfo> {
		
		/// <summary>
		/// Number of league
		/// </summary>
		public int uid { get; set; }
		
		/// <summary>
		/// Rating requirements
		/// </summary>
		public int ratingReq { get; set; }
		
		/// <summary>
		/// How many consumables can be activated in deck
		/// </summary>
		public int maxConsumables { get; set; }
		
		/// <summary>
		/// How many gears can be activated in deck
		/// </summary>
		public int maxGears { get; set; }

        /// <summary>
        /// The reward to be given to the users when they reach the league.
        /// </summary>
        public Reward reward { get; set; }

        /// <summary>
        /// Requirement to the users to donate or request the SM's for the clan in the
        /// league. 
        /// </summary>
        public SmRequestSettings smReqSettings { get; set; }

        public LeagueInfo() {
		}
	}

    /// <summary>
    /// Per-league limits on donating and requesting SMs, split by common, class and epic rarity.
    /// </summary>
    [Serializable]
    public class SmRequestSettings : Serializable<SmRequestSettings> {

        /// <summary>
        /// Amount of common SM's to donate per day
        /// </summary>
        public int commonReqAmount { get; set; }

        /// <summary>
        /// Amount of class SM's to donate per day
        /// </summary>
        public int classReqAmount { get; set; }

        /// <summary>
        /// Amount of epic SM's to donate per day
        /// </summary>
        public int epicReqAmount { get; set; }

        /// <summary>
        /// Maximum amount of the common SM to request.
        /// </summary>
        public int commonDonateMax { get; set; }

        /// <summary>
        /// Maximum amount of the class SM to request.
        /// </summary>
        public int classDonateMax { get; set; }

        /// <summary>
        /// Maximum amount of the epic SM to request.
        /// </summary>
        public int epicDonateMax { get; set; }

        public SmRequestSettings() {

        }
    }
}
