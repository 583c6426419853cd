/*
 * Defines a timed sale with league limits, required and blocked characters, resource limits and a
 * Reward, plus a collection wrapper for lists of sales.
 */
using System;
using System.Collections.Generic;
using TypeDefs.General;
using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Shop
{
    [System.Serializable]
    public class Sale : TypeDefs.Utils.Serializable<Sale>
    {
        public long ID { get; set; }

        public string uid { get; set; }
        public string name { get; set; }
        public string headerImage { get; set; }

        public int minLeague { get; set; }
        public int maxLeague { get; set; }

        public DateTime startTime { get; set; }
        /// <summary>
        /// UserSalesData.Refresh overwrites this with the user's own end time, so after a refresh
        /// it no longer holds the configured value.
        /// </summary>
        public DateTime endTime { get; set; }

        public int priority { get; set; }
        public string stickerID { get; set; }
        
        public List<string> reqChars { get; set; }
        public List<string> blockChars { get; set; }
        public List<Resource> ressLimit { get; set; }
        /// <summary>
        /// StringUtils can write a list of these as comma-separated uid=first/second entries and
        /// read it back.
        /// </summary>
        public List<StringIntIntPair> sms { get; set; }
        public int forDonators { get; set; }

        public Reward reward { get; set; }
		
		/// <summary>
		/// Length in hours: UserSalesData.Refresh adds it to the current UTC time with AddHours.
		/// </summary>
		public int duration { get; set; }
    }

    [System.Serializable]
    public class SaleCollection : TypeDefs.Utils.Serializable<SaleCollection>
    {
        public List<Sale> collection = new List<Sale>();

        public SaleCollection()
        {
            collection = new List<Sale>();
        }

        /// <summary>
        /// Keeps the caller's list reference; the parameterless form starts from an empty list.
        /// </summary>
        public SaleCollection(List<Sale> items)
        {
            collection = items;
        }
    }
}
