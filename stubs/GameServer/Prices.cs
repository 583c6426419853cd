// Plain stand-in for the game's server (not a rebuild): its price rule: prices taken from the player's resources, and the prices the client computes.
using System;
using System.Collections.Generic;
using System.Linq;
using TypeDefs.Boosts;
using TypeDefs.Codes;
using TypeDefs.Consumables;
using TypeDefs.Craft;
using TypeDefs.General;
using TypeDefs.Resources;
using TypeDefs.Shop;
using TypeDefs.Utils.Config;

namespace GameServer
{
    public partial class StandInServer
    {
        /// <summary>
        /// Takes the price (null or empty entries cost nothing) from the world's inventory and returns null. When part of it
        /// is lacking, a request with MOD true pays that part in gems at the shop config's exchange rate (the rate
        /// VBankClerk.GetExchangeRate reads). Otherwise, or with too few gems for it, nothing is taken: NotEnoughRess is
        /// pushed with the price (TOTAL_LACKING_RES_COST) and the gems the repeat with MOD takes (RESOURCE: what
        /// NoResPanel shows for "buy for gems" and checks the player holds), and the error reply is returned.
        /// </summary>
        Dictionary<byte, object> Pay(Dictionary<byte, object> request, params Resource[] price)
        {
            UserInventory inventory = World.Profile.Inventory;
            List<Resource> cost = price.Where(res => res != null && res.count > 0).ToList();
            List<Resource> lacking = new List<Resource>();
            foreach (Resource res in cost)
            {
                if (!inventory.HasRes(res)) lacking.Add(new Resource(res.type, res.count - inventory.GetResCount(res.type)));
            }
            if (lacking.Count == 0)
            {
                inventory.PayRess(cost);
                return null;
            }

            // The repeat with MOD: all the player holds of each priced resource, and gems for the rest.
            List<Resource> withGems = new List<Resource> { World.Config<ShopCollection>(ConfigNames.SHOP_INFO).GetGemsCostFor(lacking) };
            foreach (Resource res in cost) withGems.Add(new Resource(res.type, Math.Min(res.count, inventory.GetResCount(res.type))));
            Resource gems = new Resource(ResType.GEMS, withGems.Where(res => res.type == ResType.GEMS).Sum(res => res.count));
            object mod;
            if (request.TryGetValue((byte)ParameterCode.MOD, out mod) && (bool)mod && inventory.HasRes(gems))
            {
                inventory.PayRess(withGems);
                return null;
            }
            PushEvent(EventCode.NotEnoughRess, new Dictionary<byte, object>
            {
                { (byte)ParameterCode.TOTAL_LACKING_RES_COST, new ResourceList { ress = cost }.ToByteArray() },
                { (byte)ParameterCode.RESOURCE, gems.ToByteArray() },
            });
            return Error("Not enough resources.");
        }

        /// <summary>The coefficient of the player's boost of this kind; 1 without it.</summary>
        float BoostCoef(BoostID id)
        {
            BoostInfo boost = World.Profile.Boosts.boosts.Find(b => b.ID == id);
            return boost == null ? 1f : boost.boostCoef;
        }

        /// <summary>The cost times the player's craft boost, truncated, as User.GetCraftBoostCoeff scales it.</summary>
        Resource CraftBoosted(Resource cost)
        {
            return cost == null ? null : new Resource(cost.type, (int)(cost.count * BoostCoef(BoostID.CRAFT_MACHINE_COST)));
        }

        /// <summary>The repair price as the client pays it: the rarity's repair cost per missing durability point, craft-boosted.</summary>
        Resource RepairPrice(Gear gear)
        {
            List<Resource> costs = World.Config<CraftInfoCollection>(ConfigNames.CRAFT_INFO).repairInfo.repairCost;
            if ((int)gear.rarity >= costs.Count) return null;
            return CraftBoosted(new Resource(costs[(int)gear.rarity].type, costs[(int)gear.rarity].count * (gear.durability.maxCount - gear.durability.count)));
        }

        /// <summary>
        /// The gems a slot's speed-up costs, as its ChestSlotElement computes them: the seconds left (or, before its start,
        /// the chest's timer times the CHEST_TIME boost) over the gold exchange rate, rounded up.
        /// </summary>
        Resource SpeedUpPrice(ChestSlot slot)
        {
            float seconds = (int)(slot.endTime.ToLocalTime() - DateTime.Now).TotalSeconds;
            if (seconds <= 0)
            {
                seconds = World.Config<ChestInfoCollection>(ConfigNames.CHEST_INFO).GetTimerForType(slot.cType).data * BoostCoef(BoostID.CHEST_TIME);
            }
            int rate = World.Config<ShopCollection>(ConfigNames.SHOP_INFO).GetExchangeRate(ResType.GOLD);
            return new Resource(ResType.GEMS, (int)Math.Ceiling(seconds / rate));
        }
    }
}
