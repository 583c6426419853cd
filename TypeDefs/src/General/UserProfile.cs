/*
 * Holds one player's account data: ids, linked platform ids, inventory, league, missions, story
 * progress, daily bonus, ads, boosts, stats, clan and shop state. One constructor builds a new
 * profile with starting resources. The other restores a saved one and parses active consumables
 * from a comma-separated string. SetActiveConsumables and GetMissingResInfo work through the
 * inventory: the first takes consumables out of it, and the second compares requested resources
 * with held counts.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Activities;
using TypeDefs.Consumables;
using TypeDefs.DailyBonus;
using TypeDefs.General.User;
using TypeDefs.Resources;
using TypeDefs.Shop;
using TypeDefs.Utils;

namespace TypeDefs.General
{
    [System.Serializable]
    public class UserProfile : Serializable<UserProfile>
    {
        //meta
        public long ID
        {
            get;
            set;
        }
        public string IMEI
        {
            get;
            set;
        }
        public string ActiveCharID
        {
            get;
            set;
        }
        public List<string> ActiveConsumables
        {
            get;
            set;
        }
        public UserInventory Inventory
        {
            get;
            set;
        }
        public string FacebookID
        {
            get;
            set;
        }
        public string GPGS_ID
        {
            get;
            set;
        }
        public string GameCenterID
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public int LeagueUID
        {
            get;
            set;
        }
        public int MaxConsumables
        {
            get;
            set;
        }
        public int MaxGears
        {
            get;
            set;
        }
        public DateTime Created
        {
            get;
            set;
        }
        public DateTime LastOnline
        {
            get;
            set;
        }
        public DateTime LastDonate
        {
            get;
            set;
        }
        public bool TutorialIsDone
        {
            get;
            set;
        }
        public List<Task> ActiveMissions
        {
            get;
            set;
        }
        public DateTime MissionsDateTime
        {
            get;
            set;
        }
        public UserStoryProgress StoryProgress
        {
            get;
            set;
        }
        public DailyBonusList DailyBonus
        {
            get;
            set;
        }
        public UserAd Ad
        {
            get;
            set;
        }
        public User.UserBoosts Boosts
        {
            get;
            set;
        }
        public UserStats Stats
        {
            get;
            set;
        }
        public long clanUID
        {
            get;
            set;
        }

        //Shop
        public UserDailyOffer DailyOffer
        {
            get;
            set;
        }
        public UserSalesData SalesData
        {
            get;
            set;
        }

        public ShopEntry.SubscriptionType Subscription { get; set; }

        /// <summary>
        /// A new profile gets 500 gold, 150 gems and 0 rating in its inventory. ID, names,
        /// missions, daily bonus, story progress and boosts keep their defaults.
        /// </summary>
        public UserProfile(string IMEI)
        {
            this.IMEI = IMEI;
            Inventory = new UserInventory();
            Inventory.AddRes(new Resource(ResType.GOLD, 500, -1));
            Inventory.AddRes(new Resource(ResType.GEMS, 150, -1));
            Inventory.AddRes(new Resource(ResType.RATING, 0, -1));
            ActiveCharID = null;
            ActiveConsumables = new List<string>();
            LeagueUID = -1;
            Stats = new UserStats();
            Ad = new UserAd();
            Created = DateTime.UtcNow;
            LastOnline = DateTime.UtcNow;
            SalesData = new UserSalesData();
            Subscription = ShopEntry.SubscriptionType.NONE;
        }

        /// <summary>
        /// Stores the given objects as they are. MaxConsumables, MaxGears, LastDonate, DailyOffer,
        /// SalesData and Boosts are not set here and keep their defaults.
        /// </summary>
        public UserProfile(long id, string imei, string activeCharID, string activeConsumable, UserInventory inventory,
            string facebookID, string gpgsID, string gameCenterID, string name, int leagueUID, bool tutIsDone, UserStats stats,
            UserAd ad, DailyBonusList dailyBonus, List<Task> activeMissions, DateTime missionsDateTime,
            UserStoryProgress storyProgress, long clanUID, DateTime created, DateTime lastOnline, ShopEntry.SubscriptionType subsType)
        {
            this.ID = id;
            this.IMEI = imei;
            this.ActiveCharID = activeCharID;
            InitActiveConsumables(activeConsumable);
            this.Inventory = inventory;
            this.FacebookID = facebookID;
            this.GPGS_ID = gpgsID;
            this.GameCenterID = gameCenterID;
            this.Name = name;
            this.LeagueUID = leagueUID;
            this.TutorialIsDone = tutIsDone;
            this.Stats = stats;
            this.Ad = ad;
            DailyBonus = dailyBonus;
            ActiveMissions = activeMissions;
            MissionsDateTime = missionsDateTime;
            this.StoryProgress = storyProgress;
            this.clanUID = clanUID;
            Created = created;
            LastOnline = lastOnline;
            Subscription = subsType;
        }

        /// <summary>
        /// Collects shortfalls only: a resource held in enough quantity adds nothing, so an empty
        /// result means every requested count is covered. ress must not be null.
        /// </summary>
        public ResourceList GetMissingResInfo(List<Resource> ress)
        {
            List<Resource> missRess = new List<Resource>();
            foreach (Resource res in ress)
            {
                Resource missRes = GetMissResInfo(res);
                if (missRes != null)
                {
                    missRess.Add(missRes);
                }
            }
            ResourceList resList = new ResourceList();
            resList.ress = missRess;
            return resList;
        }

        public ResourceList GetMissingResInfo(Resource res)
        {
            List<Resource> ress = new List<Resource>() {res};
            return GetMissingResInfo(ress);
        }

        //if one of uids is not present returns false
        public bool SetActiveConsumables(string[] uids)
        {
            // The old active list is cleared before the checks (callers give it back to the
            // inventory first), so a failed call leaves it empty.
            ActiveConsumables.Clear();
            if (uids == null)
                return true;
            // Every uid is checked before any is taken, so a failed call takes nothing.
            for (int i = 0; i < uids.Length; i++)
            {
                Consumable consumable = Inventory.GetConsumable(uids[i]);
                // FindAll counts how often the uid appears, so ["a", "a"] needs at least two units
                // of a. A null or empty uid finds no consumable and fails the call.
                if (consumable == null || consumable.amount < Array.FindAll(uids, uid => uid == uids[i]).Length)
                    return false;
            }
            for (int i = 0; i < uids.Length; i++)
            {
                // Each activation uses up one unit from the inventory.
                if (Inventory.RemoveConsumable(uids[i]))
                {
                    ActiveConsumables.Add(uids[i]);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsFreeNameChange()
        {
            // A name counts as the default when it is Player followed by text that long.TryParse
            // accepts. Player123 and Player-5 return true. Player alone, PlayerOne and a number
            // beyond the long range return false. Name must not be null.
            if (Name.Length > 6 && Name.Substring(0, 6) == "Player")
            {
                long num;
                if (long.TryParse(Name.Substring(6), out num))
                {
                    return true;
                }
            }
            return false;
        }


        #region Private Functions

        /// <summary>
        /// Splits on commas and keeps every piece: "a,b" gives two uids, and "a,,b" also keeps an
        /// empty one. A null or empty string leaves the list empty.
        /// </summary>
        void InitActiveConsumables(string activeConsumables)
        {
            ActiveConsumables = new List<string>();
            if (string.IsNullOrEmpty(activeConsumables))
            {
            }
            else
            {
                string[] activeUIDs = activeConsumables.Split(new[] {','});
                if (activeUIDs.Length == 0)
                {
                    return;
                }
                for (int i = 0; i < activeUIDs.Length; i++)
                {
                    ActiveConsumables.Add(activeUIDs[i]);
                }
            }
        }

        private Resource GetMissResInfo(Resource res)
        {
            Resource missRes = null;
            int need = Inventory.GetResCount(res.type);
            // need holds the amount owned. Asking for 300 gold with 120 held gives miss 180 and
            // Resource(GOLD, 180, 120); with 300 or more held it returns null.
            int miss = res.count - need;
            if (miss > 0)
            {
                missRes = new Resource(res.type, miss, need);
            }
            return missRes;
        }

        public override string ToString()
        {
            // Only ID and IMEI appear in the text.
            string data = "UserProfile - " + "ID: " + ID + ", IMEI: " + IMEI;
            return data;
        }

        #endregion
    }
}
