using System.Xml.Serialization;
using System;

using System.Collections.Generic;
using System.Linq;

using TypeDefs.Utils;

using TypeDefs.Resources;

namespace TypeDefs.General {
	/// <summary>
	/// Class to serialize collected SMS
	/// </summary>
	[Serializable]
	public class UserSMSCollection : Serializable<UserSMSCollection> {
		
		/// <summary>
		/// Dictionary that holds the collected SMA's. (SMA UID , Amount and level)
		/// </summary>
		private Dictionary<string, global::TypeDefs.Utils.IntIntPair> collectedSMS;

        /// <summary>
        /// The lock that is used to sync the access to the userSM colleciton
        /// </summary>
        
        private object _lock  = new object();

        /// <summary>
        /// Amount of Unique SMA's in the profile
        /// </summary>
        public int Amount {
            // Reads under the lock, so the count is consistent with concurrent Add or Upgrade
            // calls.
            get {
                lock(_lock) {
                    if(collectedSMS != null)
                        return collectedSMS.Count;
                    else
                        return 0;
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers bypass the lock. It may also be
        /// null.
        /// </summary>
        public Dictionary<string, global::TypeDefs.Utils.IntIntPair> CollectedSMS {
            get
            {
                return collectedSMS;
            }
        }
		
		/// <summary>
		/// constructor
		/// </summary>
		public UserSMSCollection() {
            // Stays null until the first AddSM; every reader treats null as empty.
            collectedSMS = null;
        }
		
		/// <summary>
		/// An empty dictionary is not kept, so the field stays null. A null argument throws.
		/// </summary>
		public UserSMSCollection( Dictionary<string, global::TypeDefs.Utils.IntIntPair> collectedSMS ) {

            if(collectedSMS.Count > 0)
                this.collectedSMS = collectedSMS;
        }

        /// <summary>
        /// Upgrades SM level.
        /// Returns new level, -1 if the operation fails
        /// </summary>
        /// <returns>The new level, or -1.</returns>
        /// <param name="uid">Uid.</param>
        /// <param name="cost">Cost.</param>
        public int UpgradeSM(string uid, int cost, int maxLevel = 10) {

            lock(_lock) 
            {

                if(collectedSMS == null)
                    return -1;

                // can not be unlocked yet
                if(!collectedSMS.ContainsKey(uid))
                    return -1;

                // HasSM and RemoveSM take no lock themselves; they rely on the caller already
                // holding _lock.
                if(HasSM(uid, cost)) {

                    // The cost is taken before the cap is checked, so upgrading at maxLevel still
                    // spends SMs and returns maxLevel.
                    RemoveSM(uid, cost);
                    
                    // The pair's second value is the level, its first is the amount.
                    int newLevel = collectedSMS[uid].second + 1;

                    if (newLevel > maxLevel) {
                        newLevel = maxLevel;
                    }

                    collectedSMS[uid].second = newLevel;
                    return newLevel;
                }
                else {

                    return -1;
                }
            }
        }
		
		/// <summary>
		/// Adds the SM.
		/// </summary>
        public void AddSM( string uid, int amount, int level = 1 ) {

            lock(_lock)
            {
                // no negative transaction
                if(String.IsNullOrEmpty(uid) || amount <= 0)
				    return;
				
				// The dictionary is created lazily on the first valid add.
				if(collectedSMS == null){
					collectedSMS = new Dictionary<string, IntIntPair>();
				}

			    //if item already collected, add to existing one
                if(collectedSMS.ContainsKey(uid)) {

                    // On a repeat add only the amount grows; the level argument is ignored for an
                    // existing uid.
                    int currAmount = collectedSMS[uid].first;
                    currAmount += amount;

                    collectedSMS[uid].first = currAmount;
                }
                else {

                    collectedSMS.Add(uid, new IntIntPair(amount, level));
                }
            }
		}

        /// <summary>
        /// Adds the SM.
        /// </summary>
        public void AddSMS( List<StringINTPair> sms) {

            // The lock is not held across the loop; each AddSM locks separately, so other threads
            // can interleave between pairs.
            if(sms == null)
                return;
			
			for(int z=0; z<sms.Count; z++){
				
				var pair = sms[z];
				
				// The pair's weight is used as the amount and the default level is 1; null pairs
				// are skipped.
				if(pair != null)
                    AddSM(pair.uid, pair.weight); 
				
			}
        }

		/// <summary>
		/// Gets the user SM.
		/// </summary>
		/// <returns>The user SM.</returns>
		/// <param name="uid">Uid.</param>
		public StringIntIntPair GetUserSM( string uid ){
			
            lock(_lock) 
            {
                // no negative transaction
                if(String.IsNullOrEmpty(uid) || collectedSMS == null)
                    return null;

                // sanity check
                if(!collectedSMS.ContainsKey(uid))
                    return null;

			    // A snapshot copy: changing it does not touch the collection.
			    return new StringIntIntPair(uid, collectedSMS[uid].first, collectedSMS[uid].second);
            }
		}

        /// <summary>
        /// Gets the amount of the user SM. Return 0 if not available
        /// </summary>
        /// <returns>The sm amount.</returns>
        /// <param name="uid">Uid.</param>
        public int GetSmAmount(string uid) {

            lock(_lock) 
            {
                // no negative transaction
                if(String.IsNullOrEmpty(uid))
                    return 0;

                if(collectedSMS == null)
                    return 0;

                // sanity check
                if(!collectedSMS.ContainsKey(uid))
                    return 0;
				
			    return collectedSMS[uid].first;
            }
		}
		
		/// <summary>
		/// Gets the SM level.
		/// </summary>
		/// <returns>The SM level.</returns>
		/// <param name="uid">Uid.</param>
		public int GetSMLevel(string uid){
			
            lock(_lock) 
            {
                // no negative transaction
                if(String.IsNullOrEmpty(uid))
                    return 1;

                if(collectedSMS == null)
                    return 1;

                // sanity check
                if(!collectedSMS.ContainsKey(uid))
                    return 1;
				
				// A stored level of 0 or below is reported as 1, the same value as for missing or
				// unknown SMs.
				int level = collectedSMS[uid].second;
				// lecvel from config is 0
				if(level <= 0)
					level = 1;
				
			    return level;
            }
		}

        /// <summary>
        /// Determines if this instance contains the specified uid.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance contains the specified uid; otherwise, <c>false</c>.
        /// </returns>
        /// <param name="uid">Uid.</param>
        public bool Contains(string uid) {
			
            lock(_lock) 
            {
                if(collectedSMS == null)
                    return false;

				return collectedSMS.ContainsKey(uid);

            }
        }


        /// <summary>
        /// Determines if the SM can be donated by the given uid, and then automatically
        /// removes it from the inventory.
        /// </summary>
        /// <param name="uid">Uid of the SM to be donated.</param>
        public bool Donate(string uid) {

            // The lock is re-entrant, so RemoveSM's calls run on the same held lock.
            lock(_lock) 
            {
                return RemoveSM(uid, 1);
            }
        }

        /// <summary>
        /// Determines if the user has the enough of the given SM
        /// </summary>
        /// <param name="uid">Uid of the SM to be donated.</param>
        /// <param name="amount">Amount of the SM's needed.</param>
        private bool HasSM(string uid, int amount) {

            // no negative transaction
            if(String.IsNullOrEmpty(uid) || amount <= 0)
                return false;

            if(collectedSMS == null)
                return false;

            // sanity check
            if(!collectedSMS.ContainsKey(uid))
                return false;

            int currAmount = collectedSMS[uid].first;

            // An amount of 0 or below is already rejected above, so this never approves an empty
            // transaction.
            return currAmount >= amount;
        }

        /// <summary>
        /// Removes the SM from inventory.
        /// </summary>
        /// <param name="uid">Uid of the SM.</param>
        /// <param name="amount">Amount to be removed.</param>
        private bool RemoveSM(string uid, int amount) {

            // no negative transaction
            if(HasSM(uid, amount)) {
                int currAmount = collectedSMS[uid].first;
                currAmount -= amount;

                // HasSM guaranteed currAmount >= amount, so this clamp only guards against a
                // negative amount and never fires in practice.
                if (currAmount<=0){
                    currAmount=0;
                }

                // At 0 the entry is kept with its level, so Amount still counts it and the level
                // survives.
                collectedSMS[uid].first = currAmount;
                return true;
            } else
                return false;
        }
	}
}
