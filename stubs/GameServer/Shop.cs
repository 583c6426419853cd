// Plain stand-in for the game's server (not a rebuild: no game rules but the prices of Prices.cs): shop purchases (check and buy; an entry priced in game resources takes its price, the daily bonus is free once, others are unpaid unless a test marks one paid; a paid subscription is kept on the profile), and the daily bonus list.
using System;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Consumables;
using TypeDefs.General;
using TypeDefs.Resources;
using TypeDefs.Shop;
using TypeDefs.Utils;
using TypeDefs.Codes;

namespace GameServer
{
    public partial class StandInServer
    {
        /// <summary>Skus of purchases a test has marked paid; each BUY_SHOP_ENTRY of one uses up one mark.</summary>
        readonly List<string> _paidPurchases = new List<string>();

        /// <summary>For tests only: the next purchase of sku is paid (CHECK_SHOP_ENTRY approves it, BUY_SHOP_ENTRY grants it).</summary>
        public void MarkNextPurchasePaid(string sku)
        {
            _paidPurchases.Add(sku);
        }

        partial void AddShopHandlers()
        {
            Handlers[OperationCode.CheckShopEntry] = CheckShopEntry;
            Handlers[OperationCode.BuyShopEntry] = BuyShopEntry;
            Handlers[OperationCode.GetDailyBonus] = GetDailyBonus;
        }

        Dictionary<byte, object> CheckShopEntry(Dictionary<byte, object> request)
        {
            string sku = (string)request[(byte)ParameterCode.SHOP_ENTRY_UID];
            return new Dictionary<byte, object> { { (byte)ParameterCode.RESULT, _paidPurchases.Contains(sku) } };
        }

        /// <summary>
        /// An entry priced in game resources (which the client buys without the store) takes its price; the daily
        /// bonus is free until consumed; any other purchase answers SUCCESS false unless paid. A purchase grants the
        /// entry's (or sale's) reward, and a subscription's type (LEVEL_INDEX) becomes the profile's.
        /// </summary>
        Dictionary<byte, object> BuyShopEntry(Dictionary<byte, object> request)
        {
            string sku = (string)request[(byte)ParameterCode.SHOP_ENTRY_UID];
            ShopEntry entry = World.Profile.DailyOffer == null ? null : World.Profile.DailyOffer.GetOffer(sku);
            if (entry == null) entry = Seed.Shop().GetEntry(sku);
            Resource price = entry != null && entry.cost != null && entry.cost.count > 0 ? entry.cost : null;
            bool dailyBonus = sku == "DailyBonus";
            if (dailyBonus ? World.Profile.DailyBonus.isConsumed : price == null && !_paidPurchases.Remove(sku))
            {
                return new Dictionary<byte, object> { { (byte)ParameterCode.SUCCESS, false } };
            }
            if (Pay(request, price) is Dictionary<byte, object> unpaid) return unpaid;

            Sale sale = entry == null ? World.Sales.collection.Find(s => s.uid == sku) : null;
            if (entry == null && sale == null)
            {
                return Error("Unknown shop entry: " + sku);
            }
            Reward reward = entry != null ? entry.reward : sale.reward;
            if (sale != null) World.Sales.collection.Remove(sale);
            if (dailyBonus) World.Profile.DailyBonus.isConsumed = true;

            UserInventory inv = World.Profile.Inventory;
            inv.AddRess(reward.ress);
            inv.AddGears(reward.gears);
            inv.AddSMS(reward.sms);
            ChestContentCollection chests = new ChestContentCollection();
            foreach (ChestInfo.ChestType type in reward.chests)
            {
                // The chest opens at once with the plainest content: its config's resources at their count.
                ChestContent content = new ChestContent { type = type };
                ChestInfo info = Seed.Chests().GetInfoLeagueType(World.Profile.LeagueUID, type);
                if (info != null) foreach (Resource res in info.ress) content.reward.ress.Add(new Resource(res.type, res.count));
                inv.AddRess(content.reward.ress);
                chests.collection.Add(content);
            }

            Dictionary<byte, object> reply = new Dictionary<byte, object>
            {
                { (byte)ParameterCode.SUCCESS, true },
                { (byte)ParameterCode.COLLECTION_LIST, World.Characters.ToByteArray() },
                { (byte)ParameterCode.REWARD, reward.ToByteArray() },
                { (byte)ParameterCode.RESOURCE_LIST, Resources() },
            };
            if (chests.collection.Count > 0) reply[(byte)ParameterCode.CHEST_LIST] = chests.ToByteArray();
            if (entry != null && entry.type == ShopEntry.ShopEntryType.SUBSCRIPTION)
            {
                // The subscription gives the first boost of the config.
                World.Profile.Boosts.boosts.Add(Seed.Boosts().boosts[0]);
                reply[(byte)ParameterCode.TRIAL_STATUS] = 1;
                reply[(byte)ParameterCode.BOOST] = World.Profile.Boosts.ToByteArray();
                if (request.TryGetValue((byte)ParameterCode.LEVEL_INDEX, out object subscription))
                {
                    World.Profile.Subscription = (ShopEntry.SubscriptionType)(int)subscription;
                }
            }
            return reply;
        }

        Dictionary<byte, object> GetDailyBonus(Dictionary<byte, object> request)
        {
            return new Dictionary<byte, object> { { (byte)ParameterCode.DAILY_BONUSES, World.Profile.DailyBonus.ToByteArray() } };
        }
    }

    public static partial class Seed
    {
        /// <summary>The daily bonus as the player's one daily offer: free, today's bonus resource.</summary>
        public static ShopEntry DailyBonusOffer()
        {
            ShopEntry e = new ShopEntry { uid = "DailyBonus", type = ShopEntry.ShopEntryType.RES, sticker = "" };
            e.reward.ress.Add(DailyBonuses()[0].res);
            return e;
        }

        public static SaleCollection Sales()
        {
            Sale sale = new Sale
            {
                ID = 1, uid = "SALE_STARTER", name = "Starter", headerImage = "", stickerID = "", startTime = DateTime.UtcNow, endTime = DateTime.UtcNow.AddDays(1),
                reqChars = new List<string>(), blockChars = new List<string>(), ressLimit = new List<Resource>(), sms = new List<StringIntIntPair>(),
                reward = new Reward(), duration = 86400,
            };
            sale.reward.ress.Add(new Resource(ResType.GEMS, 100));
            return new SaleCollection(new List<Sale> { sale });
        }
    }
}
