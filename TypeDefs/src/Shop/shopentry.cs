using System;

using System.Xml.Serialization;

using TypeDefs.Utils;
using TypeDefs.General;
using TypeDefs.Character;
using TypeDefs.Resources;

namespace TypeDefs.Shop
{
    /// <summary>
    /// Shop offer as served to the client; the constructor always gives it a non-null reward, while
    /// cost, costString and sticker stay null until set.
    /// </summary>
    [Serializable]
    public class ShopEntry : Serializable<ShopEntry> {

        /// <summary>
        /// UID of the entry
        /// </summary>
        public string uid { get; set; }
    

        /// <summary>
        /// Values are fixed integers, so renumbering changes what stored or transmitted entries
        /// mean.
        /// </summary>
        public enum ShopEntryType : int {
            RES = 0,
            CHEST = 1,
            GEAR = 2,
            SM = 3,
            SALE = 4,
            BOOST = 5,
            SUBSCRIPTION = 6
        }

        /// <summary>
        /// NONE must stay 0: user summaries and migration snapshots test against NONE to decide
        /// whether a player has a subscription.
        /// </summary>
        public enum SubscriptionType : int {
            NONE = 0,
            WEEK = 1,
            MONTH = 2,
            QUARTER = 3,
            HALF_YEAR = 4,
            YEAR = 5
        }

        /// <summary>
        /// Type of the entry
        /// </summary>
        public ShopEntryType type { get; set; }

        /// <summary>
        /// Reward for the entry
        /// </summary>
        public Reward reward { get; set; }

        /// <summary>
        /// Cost of the entry
        /// </summary>
        public Resource cost { get; set; }

        /// <summary>
        /// String value of the cost
        /// </summary>
        public string costString { get; set; }

        /// <summary>
        /// Sticker above the box
        /// </summary>
        public string sticker { get; set; }

        /// <summary>
        /// Additional sale label or not
        /// </summary>
        public bool sale { get; set; }

        public ShopEntry() {
            reward = new Reward();
        }

        /// <summary>
        /// Shows costString, not cost, so the text matches what the player sees.
        /// </summary>
        public override string ToString() {
            return string.Format("ShopEntry: {0} {1} {2} {3}", uid, type, reward, costString);
        }
    }
}
