using System;
using System.Linq;

using System.Collections.Generic;

using TypeDefs.Utils;
using TypeDefs.Character;
using TypeDefs.Resources;
using TypeDefs.Shop;

namespace TypeDefs.General {
    /// <summary>
    /// Batch of player snapshots; profiles is never null after construction.
    /// </summary>
    [Serializable]
    public class MigrateInfo : Serializable<MigrateInfo>
    {
        /// <summary>
        /// Holds one snapshot per player.
        /// </summary>
        public List<MigrateUserInfo> profiles {get;set;}

        public MigrateInfo() {
            
            this.profiles = new List<MigrateUserInfo>();
        }
    }

    /// <summary>
    /// Flat snapshot of one player, built from a live profile so it can be serialized and moved.
    /// </summary>
    [Serializable]
    public class MigrateUserInfo : Serializable<MigrateUserInfo> {

        /// <summary>
        /// user profile account ID.
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// User name
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// User league id.
        /// </summary>
        public int league { get; set; }

        /// <summary>
        /// Amount of the rating.
        /// </summary>
        public int rating { get; set; }

        /// <summary>
        /// Amount of gold.
        /// </summary>
        public int gold { get; set; }

        /// <summary>
        /// Amount of gems.
        /// </summary>
        public int gems { get; set; }

        /// <summary>
        /// If user has subscription.
        /// </summary>
        public bool hasSubscription { get; set; }

        /// <summary>
        /// User clan uid/
        /// </summary>
        public long clanUID { get; set; }

        /// <summary>
        /// User clan name.
        /// </summary>
        public string clanName { get; set; }

        /// <summary>
        /// User clan icon.
        /// </summary>
        public StringPair clanIcon { get; set; }

        /// <summary>
        /// PvP stats of the user.
        /// </summary>
        public UserStats stats { get; set; }

        /// <summary>
        /// Amount of the SM's. That is enough to show on the other client user card.
        /// </summary>
        public int cardsOwned { get; set; }

        /// <summary>
        /// User characters, that are information about level and skin.
        /// </summary>
        public List<MigrateCharacterInfo> characters { get; set; }

        public MigrateUserInfo() {

            characters = new List<MigrateCharacterInfo>();
        }

        /// <summary>
        /// Constructor from the user info and list of his characters.
        /// </summary>
        public MigrateUserInfo(UserProfile user, List<Character.Character> chars) {

            // Throws if user or its Inventory is null.
            this.ID = user.ID;
            this.league = user.LeagueUID;
            this.name = user.Name;

            // Rating, gold and gems are read as resource counts from the inventory.
            this.rating = user.Inventory.GetResCount(ResType.RATING);
            this.gold = user.Inventory.GetResCount(ResType.GOLD);
            this.gems = user.Inventory.GetResCount(ResType.GEMS);

            // Reduced to a flag, so the subscription type is not kept.
            hasSubscription = user.Subscription != ShopEntry.SubscriptionType.NONE;

            //user clan
            this.clanUID = user.clanUID;
            // Stats is assigned by reference from the profile, so later changes to the profile
            // show through it.
            this.stats = user.Stats;

            // Counts distinct SMs owned, not the total number of copies.
            cardsOwned = user.Inventory.SMSAmount();

            this.characters = new List<MigrateCharacterInfo>();

            // A null list yields an empty characters list, not null.
            if(chars != null) {
                foreach(var ch in chars) {
                    characters.Add(new MigrateCharacterInfo(ch));
                }
            }
        }
    }

    /// <summary>
    /// Character snapshot. It has no Serializable&lt;&gt; base, unlike its siblings.
    /// </summary>
    [Serializable]
    public class MigrateCharacterInfo {        

        /// <summary>
        /// Serialied name of the character
        /// </summary>
        public string UID { get; set; }

        /// <summary>
        /// Level of the character
        /// </summary>
        public int level { get; set; }

        /// <summary>
        /// Char active skin uid.
        /// </summary>
        public string skin { get; set; }

        public MigrateCharacterInfo() {
            
        }

        public MigrateCharacterInfo(Character.Character character){
            // A null character gives an entry with a null UID, level 0 and a null skin; it is
            // still added to the list.
            if(character != null) {
                this.UID = character.UID;
                this.level = character.Level;
                this.skin = character.ActiveSkinID;
            }
        }
    }
}
