/*
 * Holds shop entries keyed by uid and gem exchange rates keyed by resource type, and prices
 * resources in gems. Entries and rates are stored once per key, and later duplicates are refused.
 * GetGemsCostFor reads rates through GetExchangeRate, which falls back to a rate of 1 for types
 * that have no rate.
 */
using System;
using System.Collections.Generic;


using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Shop
{
    [System.Serializable]
    public class ShopCollection : TypeDefs.Utils.Serializable<ShopCollection>
    {
        /// <summary>
        /// Keys are ResType values cast to int; values are the number of units of that type that
        /// one gem buys, since cost is count divided by rate.
        /// </summary>
        public Dictionary<int, int> exchangeRate;
        public Dictionary<string, ShopEntry> entries;
        public float speedUpAllChestCoef;

        public ShopCollection()
        {
            this.exchangeRate = new Dictionary<int, int>();
            this.entries = new Dictionary<string, ShopEntry>();
        }

        /// <summary>
        /// Scans all entries in dictionary order; a null entries map yields an empty list rather
        /// than null.
        /// </summary>
        public List<ShopEntry> GetEntriesOfType(ShopEntry.ShopEntryType type)
        {
            List<ShopEntry> results = new List<ShopEntry>();

            if(entries == null)
                return results;

            foreach (ShopEntry entry in entries.Values)
            {
                if (entry.type == type)
                {
                    results.Add(entry);
                }
            }

            return results;
        }

        public ShopEntry GetEntry(string uid)
        {
            if (entries.ContainsKey(uid))
            {
                return entries[uid];
            }

            return null;
        }

        /// <summary>
        /// Returns false and keeps the existing entry when the uid is already present.
        /// </summary>
        public bool AddEntry(ShopEntry entry)
        {
            if (!entries.ContainsKey(entry.uid))
            {
                entries.Add(entry.uid, entry);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The first rate added for a type wins; a repeat returns false and leaves it unchanged. It
        /// takes the same Resource shape that ShopData.exchangeRate lists.
        /// </summary>
        public bool AddExchangeRate(Resource res)
        {
            if (exchangeRate.ContainsKey((int)res.type))
            {
                return false;
            }

            exchangeRate.Add((int)res.type, res.count);
            return true;
        }

        public int GetExchangeRate(ResType resType)
        {
            if(exchangeRate.ContainsKey((int)resType))
            {
                return exchangeRate[(int)resType];
            }

            // Types with no rate default to 1, so their gem cost equals their count.
            return 1;
        }

        /// <summary>
        /// Each resource is rounded on its own before summing: at rate 10, two resources of count
        /// 25 each cost 3 (2.5 rounded away from zero), for a total of 6 rather than the 5 that
        /// rounding the sum would give.
        /// </summary>
        public Resource GetGemsCostFor(List<Resource> ress)
        {
            int gemsCost = 0;
            foreach (Resource res in ress)
            {
                int rate = GetExchangeRate(res.type);
                
                int cost = (int)Math.Round((float)res.count / (float)rate, MidpointRounding.AwayFromZero);

                gemsCost += cost; //total
            }

            return new Resource(ResType.GEMS, gemsCost);
        }

        /// <summary>
        /// Uses the same rounding as the list form: count 14 at rate 4 gives 3.5, which rounds to 4
        /// gems.
        /// </summary>
        public Resource GetGemsCostFor(Resource res)
        {
            int rate = GetExchangeRate(res.type);

            int cost = (int)Math.Round((float)res.count / (float)rate, MidpointRounding.AwayFromZero);
            

            return new Resource(ResType.GEMS, cost);
        }
    }
}
