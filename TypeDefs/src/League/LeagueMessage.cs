/*
 * Describes one league chat message together with its author's id and name, stamped with the
 * current UTC time when it is created. LeagueMessageCollection holds a list of these messages.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using TypeDefs.Utils;

namespace TypeDefs.League
{
    [Serializable]
    public class LeagueMessage : Serializable<LeagueMessage> {

        public virtual DateTime time { get; set; }

        public virtual string text { get; set; }

        public virtual long userID { get; set; }

        public virtual string userName { get; set; }

        public LeagueMessage(string text, long userID, string userName) {
            this.text = text;
            this.userID = userID;
            this.userName = userName;
            // UtcNow keeps timestamps comparable across servers and clients in different time
            // zones.
            this.time = DateTime.UtcNow;
        }
    }

    [Serializable]
    public class LeagueMessageCollection : Serializable<LeagueMessageCollection> {

        /// <summary>
        /// Collection of messages
        /// </summary>
        public List<LeagueMessage> collection = new List<LeagueMessage>();

        /// <summary>
        /// The list always starts empty and never null.
        /// </summary>
        public LeagueMessageCollection() {
            this.collection = new List<LeagueMessage>();
        }
    }
}
