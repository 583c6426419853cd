/*
 * Keeps a player's resources, consumables, gear, collected SMS, chest weights and chest slots, and
 * raises change events when amounts move. Resources sit in a dictionary keyed by the integer value
 * of their type. Consumables are keyed by data uid and gear by guid, and those two dictionaries
 * are null rather than empty whenever nothing is held: constructors turn empty ones into null, add
 * methods create them on first use, and removals set them back to null when the last entry goes.
 * Resource, consumable and gear methods share one lock and fire their events while holding it. The
 * SMS methods forward to the collection object without it.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Consumables;
using TypeDefs.Craft;
using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.General
{
    [Serializable]
    public class UserInventory : Serializable<UserInventory>
    {
        //chest
        public List<ChestTypeIntPair> ChestWeights;
        public List<ChestSlot> ChestSlots;

        //Collectors Dump
        private UserSMSCollection CollectedSMS;

        /// <summary>
        /// Keyed by (int)res.type, so there is at most one entry per resource type; GetRes and
        /// GetAllRess hand out the stored Resource objects themselves.
        /// </summary>
        private Dictionary<int, Resource> Resources;
        private Dictionary<string, Consumable> Consumables;
        private Dictionary<Guid, Gear> Gears;

        /// <summary>
        /// Taken by the accessors and mutators of Resources, Consumables and Gears; the SMS methods
        /// and ChestSlots do not use it.
        /// </summary>
        private object _lock = new object();

        //events
        [field: NonSerialized]
        public event InventoryEvents.Inventory_OnRessChange onRessChange;

        [field: NonSerialized]
        public event InventoryEvents.Inventory_OnGearChange onGearChange;

        [field: NonSerialized]
        public event InventoryEvents.Inventory_OnSMSChange onSMSChange;

        [field: NonSerialized]
        public event InventoryEvents.Inventory_OnConsumChange onConsumChange;

        //properties
        public int ConsumableAmount
        {
            // Counts distinct consumable uids, not the sum of their amounts: three units of one
            // consumable give 1.
            get
            {
                lock (_lock)
                {
                    if (Consumables == null || Consumables.Count == 0)
                    {
                        return 0;
                    }
                    else
                        return Consumables.Count;
                }
            }
        }
        public int GearsAmount
        {
            get
            {
                lock (_lock)
                {
                    if (Gears == null || Gears.Count == 0)
                    {
                        return 0;
                    }
                    else
                        return Gears.Count;
                }
            }
        }

        //constructor
        public UserInventory()
        {
            // Resources and the SMS collection start empty, while Consumables and Gears start
            // null, which the rest of the class reads as nothing held; ChestSlots also stays null.
            Resources = new Dictionary<int, Resource>();
            CollectedSMS = new UserSMSCollection();
            Consumables = null;
            Gears = null;
            ChestWeights = null;
        }

        public UserInventory(Dictionary<int, Resource> resources, UserSMSCollection SMSCollection, Dictionary<string, Consumable> consumables, Dictionary<Guid, Gear> gears, List<ChestTypeIntPair> chestWeights, List<ChestSlot> chestSlots)
        {
            Resources = resources;
            CollectedSMS = SMSCollection;
            // An empty consumables or gears dictionary is stored as null, the same form the other
            // methods use for empty. The given dictionaries and lists are stored themselves, not
            // copied.
            if(consumables != null && consumables.Count == 0)
            {
                consumables = null;
            }
            Consumables = consumables;
            if (gears != null && gears.Count == 0)
            {
                gears = null;
            }
            Gears = gears;
            ChestWeights = chestWeights;
            ChestSlots = chestSlots;
        }

        //containts
        public bool SetRes(Resource res)
        {
            // For a type already held, the stored object keeps its identity and takes count and
            // maxCount from res. For a new type, res itself is stored, not a copy, so later
            // changes to res show up in the inventory. No change event fires.
            lock (_lock)
            {
                if (res == null)
                    return false;
                int id = ( int )res.type;
                if(Resources.ContainsKey(id))
                {
                    Resources[id].count = res.count;
                    Resources[id].maxCount = res.maxCount;
                }
                else
                {
                    Resources.Add(id, res);
                }
                return true;
            }
        }
        public bool HasRes(Resource res)
        {
            lock (_lock)
            {
                if (res == null)
                    return false;
                int id = ( int )res.type;
                if (Resources.ContainsKey(id))
                {
                    // Holding exactly the requested amount passes: 100 stored gold against a
                    // request for 100 returns true. A type not held returns false, even when
                    // res.count is 0.
                    return Resources[id].count >= res.count;
                }
                else
                    return false;
            }
        }

        public bool HasRess(List<Resource> ress)
        {
            // Each HasRes call takes the lock on its own. An empty list returns true, and a null
            // list throws.
            for (int i = 0; i < ress.Count; i++)
            {
                if (!HasRes(ress[i]))
                    return false;
            }
            return true;
        }

        public void AddRes(Resource res)
        {
            lock (_lock)
            {
                if (res == null)
                    return;
                int id = ( int )res.type;
                if (Resources.ContainsKey(id))
                {
                    // Adding to a held type raises its count; a new type stores a copy of res, so
                    // the caller's object stays separate.
                    Resources[id].count += res.count;
                }
                else
                {
                    Resources.Add(id, new Resource(res));
                }

                if (onRessChange != null)
                {
                    // The event receives the caller's res, meaning the added amount, not the new
                    // total.
                    onRessChange(true, res);
                }
            }
        }

        public void AddRess(List<Resource> ress)
        {
            if (ress == null)
                return;
            for (int i = 0; i < ress.Count; i++)
            {
                AddRes(ress[i]);
            }
        }

        public void PayRes(Resource res)
        {
            lock (_lock)
            {
                if (res == null)
                    return;
                int id = ( int )res.type;
                // Paying for a type that is not held changes nothing and fires no event.
                if (Resources.ContainsKey(id))
                {
                    // Counts stop at zero: 30 stored minus 50 paid leaves 0, and the event still
                    // reports the requested 50.
                    Resources[id].count -= res.count;
                    if (Resources[id].count < 0)
                    {
                        Resources[id].count = 0;
                    }

                    if (onRessChange != null)
                    {
                        onRessChange(false, res);
                    }
                }
            }
        }

        public void PayRess(List<Resource> ress)
        {
            if (ress == null)
                return;
            for (int i = 0; i < ress.Count; i++)
            {
                PayRes(ress[i]);
            }
        }

        public Resource GetRes(ResType type)
        {
            lock (_lock)
            {
                int id = ( int )type;
                if (Resources.ContainsKey(id))
                {
                    // Returns the stored object itself, so changing it changes the inventory.
                    return Resources[id];
                }
                else
                    return null;
            }
        }

        public int GetResCount(ResType type)
        {
            lock (_lock)
            {
                int id = ( int )type;
                if (Resources.ContainsKey(id))
                {
                    return Resources[id].count;
                }
                else
                    return 0;
            }
        }

        public List<Resource> GetAllRess()
        {
            lock (_lock)
            {
                if (Resources != null)
                {
                    // The list is new, but it holds the stored Resource objects.
                    return new List<Resource>(Resources.Values);
                }
                else
                    return new List<Resource>();
            }
        }

        //consumables
        public bool SetConsum(Consumable consum)
        {
            lock (_lock)
            {
                // Works only once Consumables exists. While the inventory holds no consumables the
                // dictionary is null and this returns false, whereas AddConsumable creates it. A
                // consum without data or with an empty uid is also refused. An existing entry is
                // replaced outright, not summed.
                if (Consumables != null && consum != null && consum.data != null && !string.IsNullOrEmpty(consum.data.uid))
                {
                    if (Consumables.ContainsKey(consum.data.uid))
                    {
                        Consumables[consum.data.uid] = consum;
                    }
                    else
                    {
                        Consumables.Add(consum.data.uid, consum);
                    }

                    return true;
                }
                else
                    return false;
            }
        }

        public Consumable GetConsumable(string uid)
        {
            lock (_lock)
            {
                if (Consumables != null && !string.IsNullOrEmpty(uid))
                {
                    if (Consumables.ContainsKey(uid))
                    {
                        return Consumables[uid];
                    }
                }

                return null;
            }
        }

        public void AddConsumables(List<Consumable> css)
        {
            if (css == null)
                return;
            for (int i = 0; i < css.Count; i++)
            {
                AddConsumable(css[i]);
            }
        }
        public void AddConsumable(Consumable cs)
        {
            lock (_lock)
            {
                if (cs == null)
                    return;
                if (Consumables == null)
                    Consumables = new Dictionary<string, Consumable>();
                // cs.data.uid is used as the key without checks, so cs.data must be set and the
                // uid non-null. A held uid gets cs.amount added to its stored entry. A new uid
                // stores cs itself, so later amount changes on that entry act on the caller's
                // object.
                if (Consumables.ContainsKey(cs.data.uid))
                {
                    Consumables[cs.data.uid].amount += cs.amount;
                }
                else
                {
                    Consumables.Add(cs.data.uid, cs);
                }

                if (onConsumChange != null)
                {
                    onConsumChange(true, cs);
                }
            }
        }
        public bool HasConsumable(string id)
        {
            lock (_lock)
            {
                if (Consumables == null)
                    return false;
                else
                    return Consumables.ContainsKey(id);
            }
        }
        /// <summary>
        /// Fails with no change when the uid is absent or holds fewer than count units. Example:
        /// amount 3 with count 1 leaves 2; amount 1 with count 1 removes the entry, and removing
        /// the last entry sets Consumables back to null.
        /// </summary>
        public bool RemoveConsumable(string id, int count = 1)
        {
            lock (_lock)
            {
                if (Consumables == null)
                    return false;
                if (Consumables.ContainsKey(id))
                {
                    if (Consumables[id].amount >= count)
                    {
                        Consumables[id].amount -= count;
                        // The event gets a new Consumable that carries only the removed count. It
                        // is built before the entry can be dropped, because after removal
                        // Consumables[id] would no longer resolve.
                        Consumable temp = new Consumable(Consumables[id].data, count);

                        if (Consumables[id].amount == 0)
                        {
                            Consumables.Remove(id);
                            if(Consumables.Count == 0)
                            {
                                Consumables = null;
                            }
                        }
                        if (onConsumChange != null)
                        {
                            onConsumChange(false, temp);
                        }
                        return true;
                    }
                }
                return false;
            }
        }
        public List<Consumable> GetAllConsumables()
        {
            lock (_lock)
            {
                if (Consumables != null)
                {
                    // Returns an empty list, not null, when nothing is held.
                    return new List<Consumable>(Consumables.Values);
                }
                else
                    return new List<Consumable>();
            }
        }

        //gears
        public void AddGear(Gear newGear)
        {
            lock (_lock)
            {
                if (Gears == null)
                    Gears = new Dictionary<Guid, Gear>();
                // A gear whose guid is already present is skipped with no event. newGear must not
                // be null, which AddGears ensures by skipping null entries.
                if (!Gears.ContainsKey(newGear.guid))
                {
                    Gears.Add(newGear.guid, newGear);

                    if (onGearChange != null)
                    {
                        onGearChange(true, newGear);
                    }
                }
            }
        }
        public void AddGears(List<Gear> gears)
        {
            if (gears == null)
                return;
            for (int i = 0; i < gears.Count; i++)
            {
                Gear gear = gears[i];
                if (gear != null)
                {
                    AddGear(gear);
                }
            }
        }

        public Gear GetGear(Guid guid)
        {
            lock (_lock)
            {
                if (Gears == null)
                    return null;
                if (Gears.ContainsKey(guid))
                {
                    return Gears[guid];
                }
                else
                    return null;
            }
        }

        public Gear RemoveGear(Guid guid)
        {
            lock (_lock)
            {
                if (Gears == null)
                    return null;
                if (Gears.ContainsKey(guid))
                {
                    Gear gear;
                    Gears.TryGetValue(guid, out gear);

                    if (gear != null)
                    {
                        // Removing the last gear sets Gears to null. The removed gear is returned,
                        // or null when the guid is absent.
                        Gears.Remove(gear.guid);
                        if (Gears.Count == 0)
                            Gears = null;
                        return gear;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gives the same result as GetGear.
        /// </summary>
        public Gear GetGearByID(Guid guid)
        {
            lock (_lock)
            {
                if (Gears == null)
                {
                    return null;
                }

                if (Gears.ContainsKey(guid))
                {
                    return Gears[guid];
                }
                else
                    return null;
            }
        }

        public List<Gear> GetAllGearsList()
        {
            lock (_lock)
            {
                // Unlike GetAllRess and GetAllConsumables, this returns null, not an empty list,
                // when no gear is held.
                if (Gears != null)
                {
                    return new List<Gear>(Gears.Values);
                }
                else
                    return null;
            }
        }

        public Dictionary<Guid, Gear> GetAllGearsDict()
        {
            lock (_lock)
            {
                // Returns the live dictionary, or null, so reads and writes through it after this
                // returns happen outside the lock.
                return Gears;
            }
        }

        //SM Bundle
        public UserSMSCollection GetUserSMSCollection()
        {
            return CollectedSMS;
        }

        public void SetCollectedSMS(UserSMSCollection newCollection)
        {
            CollectedSMS = newCollection;
        }

        public Dictionary<string, IntIntPair> GetSMSCollection()
        {
            if (CollectedSMS == null)
            {
                return null;
            }
            else
                return CollectedSMS.CollectedSMS;
        }

        public void AddSM(string uid, int amount, int level = 1)
        {
            if (CollectedSMS == null)
            {
                return;
            }
            // Does nothing without a collection; otherwise it forwards the call, then fires one
            // add event with the given amount.
            CollectedSMS.AddSM(uid, amount, level);
            if (onSMSChange != null)
            {
                onSMSChange(true, uid, amount, false);
            }
        }

        public void AddSMS(List<StringINTPair> sms)
        {
            if (CollectedSMS == null)
            {
                return;
            }
            CollectedSMS.AddSMS(sms);
            // One add event fires per entry, with each pair's weight as the amount; sms must not
            // be null when a collection exists.
            foreach (StringINTPair smDrop in sms)
            {
                if (onSMSChange != null)
                {
                    onSMSChange(true, smDrop.uid, smDrop.weight, false);
                }
            }
        }

        public bool Donate(string uid)
        {
            if (CollectedSMS == null)
            {
                return false;
            }
            if (CollectedSMS.Donate(uid))
            {
                if (onSMSChange != null)
                {
                    // A successful donation reports one unit removed, with the last flag set; a
                    // failed one fires nothing.
                    onSMSChange(false, uid, 1, true);
                }
                return true;
            }
            else
                return false;
        }

        public StringIntIntPair GetUserSM(string uid)
        {
            if (CollectedSMS == null)
            {
                return null;
            }
            return CollectedSMS.GetUserSM(uid);
        }

        public int GetSmAmount(string uid)
        {
            if (CollectedSMS == null)
            {
                return 0;
            }
            return CollectedSMS.GetSmAmount(uid);
        }

        public int GetSMLevel(string uid)
        {
            // A missing collection gives -1 here, as in UpgradeSM and SMSAmount, while GetSmAmount
            // gives 0 and HasSM gives false.
            if (CollectedSMS == null)
            {
                return -1;
            }
            return CollectedSMS.GetSMLevel(uid);
        }

        public int UpgradeSM(string uid, int cost, int maxLevel = 10)
        {
            if (CollectedSMS == null)
            {
                return -1;
            }

            return CollectedSMS.UpgradeSM(uid, cost, maxLevel);
        }

        public bool HasSM(string uid)
        {
            if (CollectedSMS == null)
            {
                return false;
            }
            return CollectedSMS.Contains(uid);
        }

        public int SMSAmount()
        {
            if (CollectedSMS == null)
            {
                return -1;
            }
            return CollectedSMS.Amount;
        }

        /// <summary>
        /// Has each chest slot refresh its remaining time; does nothing when ChestSlots is null, as
        /// it is after the parameterless constructor.
        /// </summary>
        public void UpdateChestSlots()
        {
            if (ChestSlots != null)
            {
                foreach (ChestSlot cs in ChestSlots)
                {
                    cs.UpdateRemainedTime();
                }
            }
        }
    }
}
