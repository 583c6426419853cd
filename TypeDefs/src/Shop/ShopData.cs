/*
 * Describes shop settings in list form: exchange rates as Resource values, entries as a list,
 * daily gear and SMS pairs, and daily count and cost coefficients. Unlike ShopCollection, it is
 * neither marked serializable nor derived from Serializable<T>.
 */
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Shop
{
    public class ShopData
    {
        public List<Resource> exchangeRate { get; set; }
        public float speedAllChestsCoef { get; set; }
        public int newSalesCycleDays { get; set; }

        public List<ShopEntry> entries { get; set; }

        public List<StringINTPair> dailyGears { get; set; }
        public List<StringIntIntPair> dailySMS { get; set; }

        public List<float> dailyCountCoefs { get; set; }
        public List<float> dailyCostCoefs { get; set; }
    }
}
