/*
 * News items, user gifts and their collections, each inheriting byte-array round-tripping from
 * Serializable<T>. A News item carries a time window, a league range and a Reward. NewsCollection
 * pairs a news list with clan invites, and UserGiftCollection wraps a list of gifts.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Clans.ClanData;
using TypeDefs.General;
using TypeDefs.Utils;

namespace TypeDefs.News
{
    [System.Serializable]
    public class News : TypeDefs.Utils.Serializable<News>
    {
        public long ID { get; set; }
        public string title { get; set; }
        public string shortDesc { get; set; }
        public string description { get; set; }
        public string imgURL { get; set; }
        public string link { get; set; }
        public DateTime startTime { get; set; }
        public DateTime endTime { get; set; }
        public int minLeague { get; set; }
        public int maxLeague { get; set; }
        public Reward reward { get; set; }
        public bool isNew { get; set; }
    }

    [System.Serializable]
    public class NewsCollection : TypeDefs.Utils.Serializable<NewsCollection>
    {
        public List<News> newsCollection = new List<News>();
        public List<ClanData> clanInvites = new List<ClanData>();

        /// <summary>
        /// Both lists start empty, so a collection built this way has no null lists.
        /// </summary>
        public NewsCollection() 
        {
            newsCollection = new List<News>();
            clanInvites = new List<ClanData>();
        }

        /// <summary>
        /// Stores the caller's list reference as the news list, so later changes to items show
        /// here; clanInvites keeps the empty list from its field initializer.
        /// </summary>
        public NewsCollection(List<News> items)
	    {
            newsCollection = items;
	    }
    }

    [System.Serializable]
    public class UserGift : TypeDefs.Utils.Serializable<UserGift>
    {
        /// <summary>
        /// ADMIN is pinned to 0 and the others follow as 1 and 2, so inserting a member before an
        /// existing one changes that member's numeric value.
        /// </summary>
        public enum Type
        {
            ADMIN = 0,
            CHALLENGE,
            SUBSCRIPTION
        }

        public long ID { get; set; }
        public string title { get; set; }

        public string message { get; set; }
        public Reward reward { get; set; }

        public Type type { get; set; }

    }

    [System.Serializable]
    public class UserGiftCollection : TypeDefs.Utils.Serializable<UserGiftCollection>
    {
        public List<UserGift> collection = new List<UserGift>();

        /// <summary>
        /// This is the only constructor; it keeps the caller's list reference as the collection.
        /// </summary>
        public UserGiftCollection(List<UserGift> items)
        {
            collection = items;
        }
    }
}
