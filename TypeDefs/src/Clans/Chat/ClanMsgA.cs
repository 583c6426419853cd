using System;
using System.Collections.Generic;
using TypeDefs.Utils;

namespace TypeDefs.Clans.Chat
{
    /// <summary>
    /// Base of every clan chat message. Guid identifies a message across updates: an update
    /// carries the same Guid as the message it replaces.
    /// </summary>
    [Serializable]
    public class ClanMsgA : Serializable<ClanMsgA>
    {
        public Guid Guid { get; set; }

        /// <summary>
        /// Author (or subject) of the message; 0 for a card request that is no longer active.
        /// </summary>
        public long userID { get; set; }
        public string userName { get; set; }

        /// <summary>
        /// UTC time the message was posted.
        /// </summary>
        public DateTime created { get; set; }

        /// <summary>
        /// UTC time the message stops being active (a card request's end).
        /// </summary>
        public DateTime end { get; set; }

        public ClanMsgA()
        {
        }
    }

    /// <summary>
    /// A plain text message written by a member.
    /// </summary>
    [Serializable]
    public class ClanTextMessage : ClanMsgA
    {
        public string msgText { get; set; }

        public ClanTextMessage()
        {
        }
    }

    /// <summary>
    /// A notice about a member: joined, left, kicked or changed role.
    /// </summary>
    [Serializable]
    public class ClanNotification : ClanMsgA
    {
        public enum Type
        {
            NEW_MEMBER,
            LEAVE,
            KICK,
            CHANGE_ROLE
        }

        public Type type { get; set; }

        /// <summary>
        /// The member the notice is about.
        /// </summary>
        public long subjectUserID { get; set; }

        public ClanNotification()
        {
        }
    }

    /// <summary>
    /// A member's request for cards of one special move, filled by the other members' donations.
    /// </summary>
    [Serializable]
    public class ClanSmRequest : ClanMsgA
    {
        public enum State
        {
            REQUEST
        }

        public State state { get; set; }
        public string smUID { get; set; }

        /// <summary>
        /// Cards received so far, out of maxAmount.
        /// </summary>
        public int recd { get; set; }
        public int maxAmount { get; set; }

        /// <summary>
        /// How many cards one member may give to this request.
        /// </summary>
        public int maxDonatePerUser { get; set; }

        /// <summary>
        /// Donations by donor user id.
        /// </summary>
        public Dictionary<long, ClanSmDonate> donators { get; set; }

        public ClanSmRequest()
        {
            donators = new Dictionary<long, ClanSmDonate>();
        }
    }

    /// <summary>
    /// What one member gave to a card request.
    /// </summary>
    [Serializable]
    public class ClanSmDonate
    {
        public int amount { get; set; }

        public ClanSmDonate()
        {
        }
    }

    /// <summary>
    /// A war attack on a tower point: userID/userName is the attacker, defClanUID the defending
    /// clan, line and slot the point (both 0-based).
    /// </summary>
    [Serializable]
    public class ClanWarMsg : ClanMsgA
    {
        public enum Type
        {
            ATT_WIN,
            ATT_LOSE
        }

        public Type type { get; set; }
        public long defClanUID { get; set; }
        public int line { get; set; }
        public int slot { get; set; }

        public ClanWarMsg()
        {
        }
    }

    /// <summary>
    /// Outcome of a clan war; progress of each short info is the clan's score.
    /// </summary>
    [Serializable]
    public class ClanWarResultMsg : ClanMsgA
    {
        public TypeDefs.Clans.ClanData.ShortClanInfo homeClan { get; set; }
        public TypeDefs.Clans.ClanData.ShortClanInfo enemyClan { get; set; }

        public ClanWarResultMsg()
        {
        }
    }
}
