/*
 * Builds flat user summaries, either from a UserProfile or from explicit values, for lists such as
 * friends or rankings. UserInfoCollection wraps a list of these summaries. InventoryEvents only
 * declares the delegate signatures that inventory change subscribers must match.
 */
using System;

using System.Collections.Generic;

using System.Resources;

using TypeDefs.Resources;
using TypeDefs.Utils;
using TypeDefs.Consumables;
using TypeDefs.Craft;

namespace TypeDefs.General {
    /// <summary>
    /// Class to serlialize and deserialize user info for the userprofile
    /// </summary>
    [Serializable]
    public class UserInfo : Serializable<UserInfo> {

        public long UserID;
        public string Name;
        public string FacebookID;
        public int League;
        public int Rating;
        public bool IsOnline;
        public DateTime LastOnline;
        public int Position;

        /// <summary>
        /// Write-only setter that turns a SubscriptionType name into HasSubscription: "WEEK" gives
        /// true, while "NONE", null or an empty string leave it false. Enum.Parse throws on a
        /// string that is neither a member name nor a number.
        /// </summary>
        public string SetSubscription {
            set {
                // Cleared before parsing so that assigning "NONE" after "MONTH" turns the flag off
                // again instead of keeping the earlier true.
                HasSubscription = false;
                if(!string.IsNullOrEmpty(value)) {
                   TypeDefs.Shop.ShopEntry.SubscriptionType type = (TypeDefs.Shop.ShopEntry.SubscriptionType) Enum.Parse(typeof(TypeDefs.Shop.ShopEntry.SubscriptionType), value);
                    
                    if(type != TypeDefs.Shop.ShopEntry.SubscriptionType.NONE)
                        HasSubscription = true;

                }
            }
        }

        public bool HasSubscription;

        public UserInfo() {

        }

        /// <summary>
        /// Meant for a user who is online right now, so IsOnline is always true here. Rating is
        /// read from the RATING resource in the inventory, and Position stays 0.
        /// </summary>
        public UserInfo(UserProfile onlineUser) {
            UserID = onlineUser.ID;
            Name = onlineUser.Name;
            FacebookID = onlineUser.FacebookID;
            League = onlineUser.LeagueUID;
            Rating = onlineUser.Inventory.GetResCount(TypeDefs.Resources.ResType.RATING);
            IsOnline = true;
            LastOnline = onlineUser.LastOnline;
            HasSubscription = onlineUser.Subscription != TypeDefs.Shop.ShopEntry.SubscriptionType.NONE;
        }

        /// <summary>
        /// Presence form: carries online state and last-seen time but leaves Position at 0.
        /// </summary>
        public UserInfo(long userID, string name, string facebookID, int league, int rating, bool isOnline, DateTime lastOnline, bool hasSubscription) {
            UserID = userID;
            Name = name;
            FacebookID = facebookID;
            League = league;
            Rating = rating;
            IsOnline = isOnline;
            LastOnline = lastOnline;
            HasSubscription = hasSubscription;
        }

        /// <summary>
        /// Ranking form: sets Position, but IsOnline stays false and LastOnline stays at
        /// default(DateTime), so a reader must not take those as real presence data.
        /// </summary>
        public UserInfo(long userID, string name, string facebookID, int league, int rating, int position, bool hasSubscription) {
            UserID = userID;
            Name = name;
            FacebookID = facebookID;
            League = league;
            Rating = rating;
            Position = position;
            HasSubscription = hasSubscription;
        }
    }

    /// <summary>
    /// Collection of the user infos.
    /// </summary>
    [Serializable]
    public class UserInfoCollection : Serializable<UserInfoCollection>
    {
        /// <summary>
        /// Filled with an empty list by the parameterless constructor, so code can add items
        /// without a null check.
        /// </summary>
        public List<UserInfo> collection;

        public UserInfoCollection() {
            collection = new List<UserInfo>();
        }
    }

	public class InventoryEvents
	{
        public InventoryEvents()
        {
        }

        /// <summary>
        /// Delegate to subscribe the Character SMA inventory changes.
        /// </summary>
        public delegate void Inventory_OnSMSChange(bool added, string uid, int amount, bool donate = false);

        /// <summary>
        /// Delegate to subscribe the game resource inventory changes.
        /// </summary>
        public delegate void Inventory_OnRessChange(bool added, Resource res);

        /// <summary>
        /// Delegate. To subscribe the gear inventory changes.
        /// </summary>
        public delegate void Inventory_OnGearChange(bool added, Gear gear);

        /// <summary>
        /// Delegate ot subscribe the inventory chances for the consumables.
        /// </summary>
        public delegate void Inventory_OnConsumChange(bool added, Consumable cs);
	}
}
