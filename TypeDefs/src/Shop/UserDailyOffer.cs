/*
 * Stores one user's daily offer: a list of shop entries, the UTC time at which the offer was
 * built, and a lookup by entry uid.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Character;

using TypeDefs.Utils;

namespace TypeDefs.Shop
{
    [System.Serializable]
    public class UserDailyOffer : TypeDefs.Utils.Serializable<UserDailyOffer>
    {
        public List<ShopEntry> entries;
        public DateTime startTime;

        /// <summary>
        /// Leaves entries null and startTime at the default DateTime; GetOffer handles the null
        /// list.
        /// </summary>
        public UserDailyOffer()
        { }

        public UserDailyOffer(List<ShopEntry> entries)
        {
            this.entries = entries;
            this.startTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns the first non-null entry whose uid matches sku under ordinal, case-sensitive
        /// comparison, or null if none matches, which includes the case where sku is null.
        /// </summary>
        public ShopEntry GetOffer(string sku)
        {
            if (entries != null)
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    ShopEntry entry = entries[i];
                    if(entry != null)
                    {
                        if (entry.uid.Equals(sku, StringComparison.Ordinal))
                        {
                            return entry;
                        }
                    }
                }
            }
            return null;
        }
    }
}
