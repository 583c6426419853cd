// Plain stand-in for the game's server (not a rebuild: no game rules but the prices of Prices.cs): crafting, and selling, repairing and upgrading gear (SELL_EQUIPMENT); a gear break.
using System;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Codes;
using TypeDefs.Craft;
using TypeDefs.Resources;
using TypeDefs.Utils.Config;

namespace GameServer
{
    public partial class StandInServer
    {
        partial void AddWorkshopHandlers()
        {
            Handlers[OperationCode.Craft] = Craft;
            Handlers[OperationCode.SellGear] = SellGear;
        }

        /// <summary>The craft machine's modifier reels: the reply names one modifier for each.</summary>
        const int CRAFT_MODIFIER_REELS = 4;

        /// <summary>
        /// The crafted gear is a new copy of the first gear of the world's GearsInfo config, added to the inventory, with
        /// the durability of the player's league's CraftInfo and one modifier per reel: reel n takes the info entry
        /// n (cycling through the entries). It costs the CraftInfo's first craft cost, craft-boosted, as the craft machine shows it.
        /// </summary>
        Dictionary<byte, object> Craft(Dictionary<byte, object> request)
        {
            CraftInfo craft = World.Config<CraftInfoCollection>(ConfigNames.CRAFT_INFO).Get(World.Profile.LeagueUID);
            if (Pay(request, CraftBoosted(craft.craftCost[0])) is Dictionary<byte, object> unpaid) return unpaid;
            GearDictionary gears = World.Config<GearDictionary>(ConfigNames.GEARS_INFO);
            Gear gear = new Gear(gears.Get(Seed.GEARS[0]));
            gear.durability = new Resource(craft.durability);
            gear.boost = new List<Modifier>();
            for (int i = 0; i < CRAFT_MODIFIER_REELS; i++)
            {
                CraftMFInfo info = craft.info[i % craft.info.Count];
                gear.boost.Add(new Modifier(info.type, info.val));
            }
            World.Profile.Inventory.AddGear(gear);
            return new Dictionary<byte, object>
            {
                { (byte)ResponseParameterCode.Gear, gear.ToByteArray() },
                { (byte)ResponseParameterCode.ModifierList, new ModifierList(gear.boost).ToByteArray() },
                { (byte)ResponseParameterCode.ResourceList, Resources() },
            };
        }

        /// <summary>
        /// LEVEL_INDEX tells what is done with the gear GEAR_ID. Sell: the gear leaves the inventory and the character
        /// wearing it (an unknown gear answers the empty guid: not sold). Repair: durability back to its maximum.
        /// Upgrade: the gear as it is. Repair and upgrade take the price the client pays for them; a sale pays nothing.
        /// </summary>
        Dictionary<byte, object> SellGear(Dictionary<byte, object> request)
        {
            Guid guid = Guid.Parse((string)request[(byte)ParameterCode.GEAR_ID]);
            SellGearType type = (SellGearType)(int)request[(byte)ParameterCode.LEVEL_INDEX];
            Gear gear = World.Profile.Inventory.GetGearByID(guid);

            if (type == SellGearType.SELL)
            {
                if (gear != null)
                {
                    World.Profile.Inventory.RemoveGear(guid);
                    Unequip(guid);
                }
                return new Dictionary<byte, object>
                {
                    { (byte)ParameterCode.RESOURCE_LIST, Resources() },
                    { (byte)ParameterCode.GEAR_GUID, (gear == null ? Guid.Empty : guid).ToByteArray() },
                };
            }

            if (gear == null) return Error("Unknown gear: " + guid);

            if (type == SellGearType.REPAIR)
            {
                if (Pay(request, RepairPrice(gear)) is Dictionary<byte, object> unpaid) return unpaid;
                gear.durability.count = gear.durability.maxCount;
                foreach (Gear copy in EquippedCopies(guid)) copy.durability.count = copy.durability.maxCount;
                return new Dictionary<byte, object>
                {
                    { (byte)ParameterCode.SUCCESS, true },
                    { (byte)ParameterCode.GEAR_GUID, gear.ToByteArray() },
                    { (byte)ParameterCode.DURABILITY, gear.durability.count },
                };
            }

            if (Pay(request, CraftBoosted(World.Config<CraftInfoCollection>(ConfigNames.CRAFT_INFO).upgradeInfo.GetUpgradeCostByRarity(gear.rarity))) is Dictionary<byte, object> unpaidUpgrade) return unpaidUpgrade;
            return new Dictionary<byte, object>
            {
                { (byte)ParameterCode.GEAR_GUID, gear.ToByteArray() },
                { (byte)ParameterCode.MAX_DURABILITY, gear.durability.maxCount },
            };
        }

        /// <summary>
        /// What a fight's end tells when a gear breaks (which one is the caller's choice): its durability drops to 0,
        /// it leaves the character wearing it, and GEAR_BREAK is pushed with it.
        /// </summary>
        public Gear BreakGear(Guid guid)
        {
            Gear gear = World.Profile.Inventory.GetGearByID(guid);
            gear.durability.count = 0;
            Unequip(guid);
            PushEvent(EventCode.GearBreak, new Dictionary<byte, object> { { (byte)ParameterCode.GEAR, gear.ToByteArray() } });
            return gear;
        }

        /// <summary>The copies of the gear in the gear lists of the world's characters.</summary>
        List<Gear> EquippedCopies(Guid guid)
        {
            List<Gear> copies = new List<Gear>();
            foreach (Character character in World.Characters.Values)
            {
                if (character.Gears == null) continue;
                foreach (Gear gear in character.Gears)
                {
                    if (gear.guid == guid) copies.Add(gear);
                }
            }
            return copies;
        }

        void Unequip(Guid guid)
        {
            foreach (Character character in World.Characters.Values) character.RemoveGear(guid);
        }
    }
}
