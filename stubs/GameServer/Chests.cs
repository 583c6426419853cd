// Plain stand-in for the game's server (not a rebuild: no game rules but the prices of Prices.cs and the chest timers): the chest slots (start, end of the timer, collect, speed up one or all), the rewarded ad view, and the end of a boost.
using System;
using System.Collections.Generic;
using TypeDefs.Boosts;
using TypeDefs.Codes;
using TypeDefs.Consumables;
using TypeDefs.General;
using TypeDefs.Resources;
using TypeDefs.Utils;
using TypeDefs.Utils.Config;

namespace GameServer
{
    public partial class StandInServer
    {
        /// <summary>The reply key the client reads a ChestSlot from (no ResponseParameterCode name means it).</summary>
        const byte CHEST_SLOT_KEY = 49;

        partial void AddChestHandlers()
        {
            Handlers[OperationCode.StartOpenChest] = StartOpenChest;
            Handlers[OperationCode.GetChestContent] = OpenChestSlot;
            Handlers[OperationCode.SpeedUpChest] = SpeedUpChest;
            Handlers[OperationCode.AdView] = AdWatched;
        }

        /// <summary>The slot's timer starts with the config's time for its chest; CHEST_OPENED carries it.</summary>
        Dictionary<byte, object> StartOpenChest(Dictionary<byte, object> request)
        {
            ChestSlot slot = RequestedSlot(request);
            if (slot == null || slot.free) return Error("No chest in this slot.");

            ChestTypeIntPair timer = World.Config<ChestInfoCollection>(ConfigNames.CHEST_INFO).GetTimerForType(slot.cType);
            slot.remainedTime = timer == null ? 0 : timer.data;
            slot.startTime = DateTime.UtcNow;
            slot.endTime = slot.startTime.AddSeconds(slot.remainedTime);
            PushEvent(EventCode.ChestTimerStart, new Dictionary<byte, object> { { (byte)ParameterCode.ChestSlot, slot.ToByteArray() } });
            return new Dictionary<byte, object>();
        }

        /// <summary>
        /// The chest is opened once its timer has run out (or was ended by a speed-up): its content (ChestInfo.Unbox
        /// of the player's league) goes to the inventory, the slot is emptied.
        /// </summary>
        Dictionary<byte, object> OpenChestSlot(Dictionary<byte, object> request)
        {
            ChestSlot slot = RequestedSlot(request);
            if (slot == null || slot.free) return Error("No chest in this slot.");
            if (slot.startTime == default(DateTime) || slot.endTime > DateTime.UtcNow) return Error("The chest's timer has not run out.");

            return new Dictionary<byte, object>
            {
                { (byte)ResponseParameterCode.BoolData, true },
                { (byte)ResponseParameterCode.ChestContent, Unbox(slot).ToByteArray() },
                { CHEST_SLOT_KEY, World.Profile.Inventory.ChestSlots[slot.num].ToByteArray() },
            };
        }

        /// <summary>
        /// One slot (no MOD): opened at once, as OPEN_CHEST_SLOT. All (MOD true): every chest's timer is over.
        /// One slot takes the gems its speed-up button shows (SpeedUpPrice); all takes none, the amount spent 0.
        /// </summary>
        Dictionary<byte, object> SpeedUpChest(Dictionary<byte, object> request)
        {
            if (request.ContainsKey((byte)ParameterCode.MOD))
            {
                foreach (ChestSlot each in World.Profile.Inventory.ChestSlots)
                {
                    if (!each.free) EndTimer(each);
                }
                return new Dictionary<byte, object>
                {
                    { (byte)ResponseParameterCode.BoolData, true },
                    { (byte)ResponseParameterCode.ResourceList, Resources() },
                    { (byte)ResponseParameterCode.IntData, 0 },
                };
            }

            ChestSlot slot = RequestedSlot(request);
            if (slot == null || slot.free) return Error("No chest in this slot.");
            Resource gems = SpeedUpPrice(slot);
            if (Pay(request, gems) is Dictionary<byte, object> unpaid) return unpaid;
            ChestContent content = Unbox(slot);
            return new Dictionary<byte, object>
            {
                { (byte)ResponseParameterCode.ChestContent, content.ToByteArray() },
                { (byte)ResponseParameterCode.IntData, gems.count },
                { CHEST_SLOT_KEY, World.Profile.Inventory.ChestSlots[slot.num].ToByteArray() },
                { (byte)ResponseParameterCode.ResourceList, Resources() },
            };
        }

        /// <summary>A view counts for today; a chest speed-up ends the slot's timer, which CHEST_SLOT_CHANGED tells.</summary>
        Dictionary<byte, object> AdWatched(Dictionary<byte, object> request)
        {
            World.Profile.Ad.todayViews++;
            World.Profile.Ad.lastView = DateTime.UtcNow;
            Dictionary<byte, object> reply = new Dictionary<byte, object> { { (byte)ParameterCode.SUCCESS, true } };

            ChestSlot slot = RequestedSlot(request);
            if (slot != null && !slot.free)
            {
                EndTimer(slot);
                reply[(byte)ParameterCode.ChestSlot] = slot.ToByteArray();
                PushEvent(EventCode.ChestTimerElapsed, new Dictionary<byte, object> { { (byte)ParameterCode.ChestSlot, slot.ToByteArray() } });
            }
            return reply;
        }

        /// <summary>The boost ends: it leaves the profile and the client is told (CallOffBoost, FIRST = boost id).</summary>
        public void EndBoost(BoostID id)
        {
            World.Profile.Boosts.boosts.RemoveAll(b => b.ID == id);
            PushEvent(EventCode.BoostTimerElapsed, new Dictionary<byte, object> { { (byte)ParameterCode.FIRST, (int)id } });
        }

        /// <summary>Each started slot whose end time has passed (in real time) is over: ChestTimerElapsed tells it.</summary>
        void EndElapsedChestTimers()
        {
            foreach (ChestSlot slot in World.Profile.Inventory.ChestSlots)
            {
                if (slot.free || slot.remainedTime <= 0 || slot.endTime > DateTime.UtcNow) continue;
                slot.remainedTime = 0;
                PushEvent(EventCode.ChestTimerElapsed, new Dictionary<byte, object> { { (byte)ParameterCode.ChestSlot, slot.ToByteArray() } });
            }
        }

        ChestSlot RequestedSlot(Dictionary<byte, object> request)
        {
            object num;
            if (!request.TryGetValue((byte)ParameterCode.SLOT_ID, out num)) return null;
            List<ChestSlot> slots = World.Profile.Inventory.ChestSlots;
            int i = (int)num;
            return i >= 0 && i < slots.Count ? slots[i] : null;
        }

        static void EndTimer(ChestSlot slot)
        {
            if (slot.startTime == default(DateTime)) slot.startTime = DateTime.UtcNow;
            slot.endTime = DateTime.UtcNow;
            slot.remainedTime = 0;
        }

        /// <summary>The slot's chest is unboxed into the world's inventory and the slot emptied.</summary>
        ChestContent Unbox(ChestSlot slot)
        {
            ChestContent content = World.Config<ChestInfoCollection>(ConfigNames.CHEST_INFO).GetInfoLeagueType(World.Profile.LeagueUID, slot.cType).Unbox();
            UserInventory inventory = World.Profile.Inventory;
            inventory.AddRess(content.reward.ress);
            if (content.reward.sms != null) inventory.AddSMS(content.reward.sms);
            if (content.reward.consums != null)
            {
                ConsumablesCollection consumables = World.Config<ConsumablesCollection>(ConfigNames.CONSUM_INFO);
                foreach (StringINTPair pair in content.reward.consums)
                {
                    if (pair.weight > 0) inventory.AddConsumable(new Consumable(consumables.Get(pair.uid).data, pair.weight));
                }
            }
            inventory.ChestSlots[slot.num] = new ChestSlot(slot.num);
            return content;
        }
    }
}
