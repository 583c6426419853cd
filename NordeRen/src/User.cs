/*
 * Keeps the client's copy of the player's profile, inventory and character collection in step with
 * server operations. Public methods send a request through VServer.Instance.OPS and pass a private
 * handler as the callback. Each handler returns at once when error is true; otherwise it reads
 * parameters keyed by ParameterCode bytes, rebuilds payloads with FromByteArray, updates _profile,
 * its Inventory or _myCharacters, and then raises an event or the caller's callback. Rewards from
 * shops, news, gifts, chests and combat go through ProcessMultipleRewards, ProcessReward and
 * ProcessChestContent, and resourcesChangedEvent tells listeners when resources change. The "new"
 * markers for specials, characters and skins are cached from comma-joined strings in VConfigs and
 * written back after each change.
 */
namespace NordeRen
{
	using System;
	using System.Collections.Generic;
	using NordeRenUI;
	using SimpleJSON;
	using UnityEngine;
	using ExitGames.Client.Photon;
	using UnityEngine.Events;
	using TypeDefs.Activities;
	using TypeDefs.Codes;
	using TypeDefs.Character;
	using TypeDefs.Consumables;
	using TypeDefs.Craft;
	using TypeDefs.Resources;
	using TypeDefs.Utils;
	using TypeDefs.General;
	using TypeDefs.Boosts;
	using TypeDefs.Shop;
	using TypeDefs.DailyBonus;

	/// <summary>
	/// Provides access to the player's profile, inventory, characters and rewards
	/// </summary>
	public class User
	{
		#region EVENT LISTENER

		/// <summary>
		/// Raised after local resource changes, from SetProfile, SetInventory, PayRes, AddRes,
		/// SetResourceList, ProcessChestContent and others; the bool tells listeners whether to
		/// animate the change.
		/// </summary>
		public event UnityAction<bool> resourcesChangedEvent;
		public event UnityAction missionsChestCollectedEvent;
		public event UnityAction<bool> onChangeUserNameEvent;
		public event UnityAction<bool> onChangeCharacterNameEvent;
		public event UnityAction onSetActiveSpecialsEvent;
		public event UnityAction onGetCollectionEvent;
		public event UnityAction<string> onSmUpgradedEvent;
		/// <summary>
		/// Arguments are the character UID, the gears taken off that character and the gears now
		/// equipped on it, as computed in OnSetActiveGears.
		/// </summary>
		public event UnityAction<string, List<Gear>, List<Gear>> onActiveGearsChangedEvent;
		/// <summary>
		/// Carries the sold flag and the requested guid; it is raised with false when the request
		/// fails, so listeners always get an answer for a sell.
		/// </summary>
		public event UnityAction<bool, Guid> onGearSellEvent;

		#endregion


		#region PROPERTIES

		public CharactersCollection Characters
		{
			get { return _myCharacters; }
		}

		public UserInventory Inventory
		{
			get
			{
				// Read through _profile on every access, so after SetProfile this returns the new
				// profile's inventory; SetInventory instead swaps the inventory inside the current
				// profile.
				return _profile.Inventory;
			}
		}

		/// <summary>
		/// Set by ProcessMultipleRewards when chests are shown in the same response;
		/// ProcessDelayedReward applies it and clears it. A later deferred reward overwrites one
		/// that was never applied.
		/// </summary>
		public Reward DelayedReward { get; set; }

		/// <summary>
		/// Filled by InitCollection, UpdateMyCollection, ProcessMultipleRewards and
		/// OnGetCollectionResponse; the constructor does not set it, so character lookups need one
		/// of these to run first.
		/// </summary>
		private CharactersCollection _myCharacters;

		public Character ActiveCharacter
		{
			get
			{
				// Resolves the character by the profile's ActiveCharID each time, so changing
				// ActiveCharID changes which character this returns.
				return _myCharacters.Get(Profile.ActiveCharID);
			}
		}

		private UserProfile _profile;

		public UserProfile Profile 
		{
			get { return _profile; } 
		}

		public long InvitedToChallengeID { get; set; }
		/// <summary>
		/// These three lists stay null until the first Add, Remove or Is call for their kind, which
		/// loads them from the matching VConfigs string.
		/// </summary>
		public List<string> NewSpecialsList { get; set; }
		public List<string> NewCharactersList { get; set; }
		public List<string> NewSkinsList { get; set; }
		/// <summary>
		/// Created by UpdateUserProfileAfterCombat. While it is non-null, SetInventory stores a new
		/// inventory without raising resourcesChangedEvent, and the league case of
		/// ProcessCombatEvents writes into it.
		/// </summary>
		public CombatRewardsList CombatRewards { get; set; }

		#endregion

	
		#region CONSTRUCTOR

		/// <summary>
		/// The profile must not be null: SetProfile ignores null, which would leave _profile unset
		/// for Inventory and Profile.
		/// </summary>
		public User(UserProfile profile)
		{
			SetProfile(profile, true);
		}

		#endregion


		#region METHODS

		/// <summary>
		/// Runs only when the garbage collector finalizes this object; the VServer.Exist check
		/// keeps it from touching a server singleton that no longer exists.
		/// </summary>
		~User()
		{
			if (VServer.Exist)
			{
				VServer.Instance.RemoveOpCallback(OperationCode.ChangeName, OnChangeUserNameResponse);
				VServer.Instance.RemoveOpCallback(OperationCode.ChangeCharacterName, OnChangeCharacterNameResponse);
				VServer.Instance.RemoveOpCallback(OperationCode.SetSpecials, OnSetActiveSpecialsResponse);			
			}
		}

		/// <summary>
		/// A null profile is ignored: the old profile stays and no event is raised. Otherwise the
		/// whole profile, inventory included, is replaced.
		/// </summary>
		public void SetProfile(UserProfile newProfile, bool showResourceChangedAnimation = true)
		{
			if (newProfile == null)
			{
				return;
			}

			_profile = newProfile;
      		resourcesChangedEvent?.Invoke(showResourceChangedAnimation);
		}

		/// <summary>
		/// A null inventory is ignored. The inventory is always stored, but the event is withheld
		/// while combat rewards are pending.
		/// </summary>
		public void SetInventory(UserInventory userInventory, bool showResourceChangedAnimation = true)
		{
			if (userInventory == null)
			{
				return;
			}

			_profile.Inventory = userInventory;

			// While CombatRewards exists, listeners are not told about the new inventory here.
			if (this.CombatRewards != null)
			{
				return;
			}

			resourcesChangedEvent?.Invoke(showResourceChangedAnimation);
		}

		/// <summary>
		/// Changes the name of the user.
		/// </summary>
		/// <param name="newName">New name.</param>
		public void ChangeUserName(string newName)
		{
			// The result arrives in OnChangeUserNameResponse, which raises onChangeUserNameEvent.
			VServer.Instance.OPS.ChangeUserName(newName, OnChangeUserNameResponse);
		}

		/// <summary>
		/// Callback of changing user name.
		/// </summary>
		/// <param name="response">Response.</param>
		/// <param name="error">If set to <c>true</c> error.</param>
		private void OnChangeUserNameResponse(OperationResponse response, bool error)
		{
			if (error)
			{
				return;
			}

			bool success = false;

			byte successParamIndex = (byte)ParameterCode.SUCCESS;

			if (response.Parameters.ContainsKey(successParamIndex))
			{
				success = (bool)response.Parameters[successParamIndex];

				if (success)
				{
					byte newNameParamIndex = (byte)ParameterCode.USER_NAME;

					if (response.Parameters.ContainsKey(newNameParamIndex))
					{
						// This updates the profile of NordeRen.Instance.User, which is this object
						// only when this instance is the one held there.
						NordeRen.Instance.User.Profile.Name = response.Parameters[newNameParamIndex].ToString();
					}

					byte updatedResourceListParamIndex = (byte)ParameterCode.RESOURCE_LIST;

					if (response.Parameters.ContainsKey(updatedResourceListParamIndex))
					{
						ResourceList updatedResourcesList = ResourceList.FromByteArray((byte[])response.Parameters[updatedResourceListParamIndex]);
						// SetResourceList writes absolute counts through Inventory.SetRes;
						// OnClaimQuestRewardResponse shows this by adding the current count before
						// it calls SetRes.
						SetResourceList(updatedResourcesList.ress);
					}
				}
			}

			onChangeUserNameEvent?.Invoke(success);
		}

		/// <summary>
		/// Sell the gear.
		/// </summary>
		/// <param name="gearUID">Gear uid.</param>
		public void SellGear(Guid gearGUID, string characterUID)
		{
			GameLogger.Log("Sell gear with guid = " + gearGUID, GameLogger.LogLevel.VERBOSE);
			// The lambda captures the guid and character so the handler can update the right
			// character's gear list.
			VServer.Instance.OPS.SellGear(gearGUID.ToString(), (int)SellGearType.SELL, (response, error)=>
				{
					OnSellGearCallback(response, error, gearGUID, characterUID);
				});
		}

		/// <summary>
		/// A sale counts only when the response holds both RESOURCE_LIST and GEAR_GUID and the
		/// returned guid is not empty; in every other case the event reports false.
		/// </summary>
		private void OnSellGearCallback(OperationResponse response, bool error, Guid gearGUID, string characterUID)
		{
			if (error)
			{
				this.onGearSellEvent?.Invoke(false, gearGUID);
				return;
			}

			byte RESOURCE_LIST_PARAM_INDEX = (byte)ParameterCode.RESOURCE_LIST;
			byte SOLD_GEAR_GUID_INDEX = (byte)ParameterCode.GEAR_GUID;
			bool sold = false;

			if (response.Parameters.ContainsKey(RESOURCE_LIST_PARAM_INDEX) && response.Parameters.ContainsKey(SOLD_GEAR_GUID_INDEX))
			{
				ResourceList updatedRessList = ResourceList.FromByteArray((byte[])response.Parameters[RESOURCE_LIST_PARAM_INDEX]);
				// The Guid(byte[]) constructor needs exactly 16 bytes and throws ArgumentException
				// otherwise.
				Guid soldItem = new Guid((byte[])response.Parameters[SOLD_GEAR_GUID_INDEX]);

				// An empty guid from the server means nothing was sold, so neither the character
				// nor the inventory is touched.
				if (soldItem != Guid.Empty)
				{
					// An empty characterUID skips the character update, for gear that was not
					// equipped.
					if (!string.IsNullOrEmpty(characterUID))
					{
						Character characterWithSoldGear = GetMyCharacter(characterUID);

						if (characterWithSoldGear != null)
						{
							var charGears = characterWithSoldGear.Gears;							

							if (charGears != null)
							{
								// The backward scan removes only the first match found from the
								// end, then stops.
								for (int i = charGears.Count - 1; i >= 0; i--)
								{
									if (charGears[i].guid == soldItem)
									{
										charGears.RemoveAt(i);
										break;
									}
								}

								// The trimmed list is handed back through SetGears so the
								// character applies its own update logic.
								characterWithSoldGear.SetGears(charGears);
							}
						}
					}

					// The gear is taken out of the inventory whether or not a character was
					// updated.
					Inventory.RemoveGear(soldItem);
					sold = true;

					if (updatedRessList != null)
					{
						// The server's resource list is logged to analytics first and then written
						// into the inventory.
						VAnalytics.Instance.ProcessCurrencySpent(updatedRessList.ress, "sell_gear", true, true);
						SetResourceList(updatedRessList.ress);
					}
				}
			}

			this.onGearSellEvent?.Invoke(sold, gearGUID);
		}

		/// <summary>
		/// Repairs the gear.
		/// </summary>
		/// <param name="guid">Guid of the gear player wants to repair.</param>
		/// <param name="callback">Callback with (bool)success, (string)uid of repaired gear, (int)current durability</param>
		public void RepairGear(string guid, UnityAction<bool, Gear, int> callback)
		{
			GameLogger.Log("Repair gear with guid = " + guid, GameLogger.LogLevel.VERBOSE);
			VServer.Instance.OPS.SellGear(guid, (int)SellGearType.REPAIR, (response, error)=>
				{
					OnRepairGearCallback(response, error, callback);
				});
		}

		/// <summary>
		/// The callback runs only when SUCCESS is true. On error, a missing SUCCESS key or a false
		/// value, the caller gets no answer.
		/// </summary>
		private void OnRepairGearCallback(OperationResponse response, bool error, UnityAction<bool, Gear, int> callback)
		{
			if (error)
			{
				return; //There was an error during operation
			}

			bool success = false;

			byte successParamIndex = (byte)ParameterCode.SUCCESS;

			if (response.Parameters.ContainsKey(successParamIndex))
			{
				success = (bool)response.Parameters[successParamIndex];
				GameLogger.Log("OnRepaired Response " + success.ToString(), GameLogger.LogLevel.VERBOSE);
				if(success)
				{
					byte currentDurabilityIndex = (byte)ParameterCode.DURABILITY;
					byte repairedGearGuidIndex = (byte)ParameterCode.GEAR_GUID;
					// For repair, the GEAR_GUID key carries a serialized Gear, not a raw guid.
					// This key and DURABILITY are read without ContainsKey, so a successful
					// response must include both.
					Gear repairedGear = Gear.FromByteArray((byte[])response.Parameters[repairedGearGuidIndex]);
					int currentDurability = (int)response.Parameters[currentDurabilityIndex];

					if (repairedGear != null)
					{
						// The repair cost is looked up from the rarity of the local copy of the
						// gear, not the server's copy.
						Gear gear = AMonoSingleton<NordeRen>.Instance.User.Inventory.GetGearByID(repairedGear.guid);
						Resource repairCost = AMonoSingleton<VConfigs>.Instance.GetRepairCostByGearRarity(gear);
						// The repair price from config is scaled by the craft boost. For example,
						// a cost of 40 with a coefficient of 0.5 becomes 20. With no craft boost
						// the coefficient is 1 and the price is unchanged. GetRepairCostByGearRarity
						// returns a copy, so the config price is not changed.
						repairCost.count = (int)(repairCost.count * this.GetCraftBoostCoeff());
						// PayRes deducts the scaled cost locally and raises resourcesChangedEvent.
						PayRes(repairCost);
						VAnalytics.Instance.HardCurrency(-repairCost.count, "repair_gear");
						// Only durability is copied from the server's gear into the inventory
						// object.
						gear.durability = repairedGear.durability;

						// The equipped character's gear list is matched by guid and updated on its
						// own, so its entry gets the same durability.
						if (!string.IsNullOrEmpty(repairedGear.equipedOnChar))
						{
							Character character = AMonoSingleton<NordeRen>.Instance.User.GetMyCharacter(repairedGear.equipedOnChar);

							if (character != null)
							{
								foreach (Gear charGear in character.Gears)
								{
									if(charGear.guid == gear.guid)
									{
										charGear.durability = repairedGear.durability;
										break;
									}
								}
							}
						}
					}
					else
					{
						GameLogger.Log("Don't have any gear in response", GameLogger.LogLevel.ERROR);
					}						

					if(callback != null)
					{
						// currentDurability comes from the DURABILITY parameter, not from the gear
						// object.
						callback(success, repairedGear, currentDurability);
					}
				}
			}
		}

		/// <summary>
		/// Upgrades the gear.
		/// </summary>
		/// <param name="guid">Guid of the gear player wants to upgrade.</param>
		/// <param name="callback">Callback with (bool)success, (string)uid of upgraded gear, (int)new max durability</param>
		public void UpgradeGear(string guid, UnityAction<Gear, int> callback)
		{
			// UPGRADE uses the same SellGear operation as selling and repairing.
			VServer.Instance.OPS.SellGear(guid, (int)SellGearType.UPGRADE, (response, error) =>
				{
					OnUpgradeGearResponse(response, error, callback);
				});
		}

		/// <summary>
		/// No SUCCESS flag is checked; GEAR_GUID and MAX_DURABILITY must be present, and the
		/// callback runs even when the gear could not be read, receiving null.
		/// </summary>
		private void OnUpgradeGearResponse(OperationResponse response, bool error, UnityAction<Gear, int> callback)
		{
			if (error)
			{
				return; //There was an error during operation
			}

			byte maxDurabilityIndex = (byte)ParameterCode.MAX_DURABILITY;
			byte upgradedGearGuidIndex =  (byte)ParameterCode.GEAR_GUID;
			Gear upgradedGear = Gear.FromByteArray((byte[])response.Parameters[upgradedGearGuidIndex]);
			int maxDurability = (int)response.Parameters[maxDurabilityIndex];
			
			if (upgradedGear != null)
			{		
				// The upgrade cost comes from the rarity of the gear the server returned and,
				// unlike repair, is not scaled by the craft boost.
				Resource upgradeCost = AMonoSingleton<VConfigs>.Instance.GetUpgradeCost(upgradedGear.rarity);
				PayRes(upgradeCost);
				VAnalytics.Instance.HardCurrency(-upgradeCost.count, "upgrade_gear");
				// Removing and then adding replaces the inventory entry with the server's upgraded
				// object under the same guid.
				AMonoSingleton<NordeRen>.Instance.User.Inventory.RemoveGear(upgradedGear.guid);
				AMonoSingleton<NordeRen>.Instance.User.Inventory.AddGear(upgradedGear);

				if (!string.IsNullOrEmpty(upgradedGear.equipedOnChar))
				{
					Character character = AMonoSingleton<NordeRen>.Instance.User.GetMyCharacter(upgradedGear.equipedOnChar);
					if (character != null)
					{
						var gears = character.Gears;

						// The upgraded gear replaces the old entry on the equipped character, but
						// it is appended, so it moves to the end of the list.
						for (int i = gears.Count - 1; i >= 0; i--)
						{
							if(gears[i].guid == upgradedGear.guid)
							{
								gears.RemoveAt(i);
								gears.Add(upgradedGear);
								break;
							}
						}
					}
				}
			}
			else
			{
				GameLogger.Log("Don't have any gear in response", GameLogger.LogLevel.ERROR);
			}

			if(callback != null)
			{
				callback(upgradedGear, maxDurability);
			}
		}

		/// <summary>
		/// Initializes the user's collection
		/// </summary>
		public bool InitCollection(OperationResponse response, bool error)
		{
			if (error)
			{
				return false;
			}

			byte COLLECTION_PARAMETER_INDEX = (byte)ParameterCode.COLLECTION_LIST;

			if (response.Parameters.ContainsKey(COLLECTION_PARAMETER_INDEX))
			{
				CharactersCollection collection = CharactersCollection.FromByteArray((byte[])response.Parameters[COLLECTION_PARAMETER_INDEX]);

				if (collection != null)
				{
					_myCharacters = collection;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The character is checked locally before sending. The response handler later finds the
		/// character by the UID the server returns and keeps its existing ActiveHandID.
		/// </summary>
		public void SetActiveSpecialsForCharacter(string characterID, string specialUIDs, int smHandID)
		{
			Character character = _myCharacters.Get(characterID);

			if (character == null)
			{
				GameLogger.Log("Unable to find character with UID: " + characterID, GameLogger.LogLevel.VERBOSE);
				return;
			}

			VServer.Instance.OPS.SetActiveSpecials(characterID, specialUIDs, smHandID, OnSetActiveSpecialsResponse);
		}

		/// <summary>
		/// When the character is unknown locally, no request is sent and the callback is never
		/// invoked.
		/// </summary>
		public void SetActiveHandID(string characterID, int smHandID, UnityAction<bool> callback)
		{
			Character character = _myCharacters.Get(characterID);
			if (character == null)
			{
				GameLogger.Log("Unable to find character with UID: " + characterID, GameLogger.LogLevel.VERBOSE);
				return;
			}

			VServer.Instance.OPS.SetActiveHandID(characterID, smHandID, (response, error) =>
				{
					// The Character object is captured now, so the handler updates that object
					// even if the collection is replaced while the request is pending.
					OnSetActiveHandIDResponse(response, error, character, smHandID, callback);
				});
		}

		public Character GetMyCharacter(string charID)
		{
			return Characters.Get(charID);
		}

		/// <summary>
		/// Replaces the collection outright; a null argument is stored as is.
		/// </summary>
		public void UpdateMyCollection(CharactersCollection collection)
		{
			_myCharacters = collection;
		}

		public void UpdateMyCollection()
		{
			// The new collection arrives asynchronously in OnGetCollectionResponse, which raises
			// onGetCollectionEvent.
			VServer.Instance.OPS.GetCollection(OnGetCollectionResponse);
		}

		/// <summary>
		/// Buys the character with certain uid
		/// </summary>
		/// <param name="charID">The UID of the Character</param>
		public void BuyCharacter(string charID, string skinID, UnityAction<Character> callback)
		{
			CharInfo info = AMonoSingleton<VConfigs>.Instance.GetCharInfoByUID(charID);
			Resource cost = info.cost;

			if (cost == null)
			{
				GameLogger.Log("Can't get cost of charID = " + charID, GameLogger.LogLevel.ERROR);
				return;			
			}

			// The pay sound plays only when the local inventory covers the cost, but the purchase
			// request is sent in either case and the server decides.
			if (HasRes(cost))
			{
              	AMonoSingleton<VSound>.Instance.PlayUISound(UISFXHelper.UISounds.PAY_GOLD);
			}

			VServer.Instance.OPS.BuyCharacter(charID, skinID, false, (response, error) =>
				{
					OnBuyCharacterResponse(response, error, callback);
				});
		}

		/// <summary>
		/// Nothing changes locally until the server reports success in
		/// OnSetActiveCharacterResponse.
		/// </summary>
		public void SetActiveCharacter(string charID, string skinID, UnityAction<bool> callback)
		{
			VServer.Instance.OPS.SetActiveCharacter(charID, skinID, (response, error) =>
				{
					OnSetActiveCharacterResponse(response, error, charID, skinID, callback);
				});
		}

		/// <summary>
		/// Buys the skin of certain character
		/// </summary>
		/// <param name="charID">The UID of the Character we buy skin for</param>
		/// <param name="skinID">The UID of the SKIN</param>
		/// <param name="callback">Callback</param>
		public void BuyCharSkin(string charID, string skinID, UnityAction<bool> callback)
		{
			VServer.Instance.OPS.BuyCharacterSkin(charID, skinID, (response, error) =>
				{
					OnSkinBoughtResponse(response, error, charID, skinID, callback);
				});
		}

		/// <summary>
		/// Sets the character in char view
		/// </summary>
		/// <param name="uid">Uid</param>
		/// <param name="callback">Callback</param>
		private void OnSetActiveCharacterResponse(OperationResponse response, bool error, string uid, string skinID, UnityAction<bool> callback)
		{
			if (error)
			{
				return;
			}
				
			byte successIndex = (byte)ParameterCode.SUCCESS;

			if (response.Parameters.ContainsKey(successIndex))
			{
				bool success = (bool)response.Parameters[successIndex];

				if (success)
				{
					AMonoSingleton<NordeRen>.Instance.User.Profile.ActiveCharID = uid;
					// This must follow the ActiveCharID assignment, because ActiveCharacter
					// resolves the character from that ID.
					AMonoSingleton<NordeRen>.Instance.User.ActiveCharacter.ActiveSkinID = skinID;

					if (callback != null)
					{
						callback(success);
					}
				}
			}
		}

		/// <summary>
		/// Callback of skin buying
		/// </summary>
		/// <param name="uid">UID</param>
		/// <param name="skinID">Skin ID</param>
		/// <param name="callback">Callback</param>
		private void OnSkinBoughtResponse(OperationResponse response, bool error, string uid, string skinID, UnityAction<bool> callback)
		{
			if (error)
			{
				return;
			}
				
			byte successIndex = (byte)ParameterCode.SUCCESS;

			if (response.Parameters.ContainsKey(successIndex))
			{
				bool success = (bool)response.Parameters[successIndex];

				if (callback != null)
				{
					callback(success);
				}

				if (success)
				{
					// The character must already be in _myCharacters; the skin id is appended
					// without a duplicate check.
					_myCharacters.Get(uid).Base.skins.Add(skinID);
				}
			}
		}

		public void ChangeCharacterName(string charID, string newCharName)
		{
			// The result arrives in OnChangeCharacterNameResponse, which raises
			// onChangeCharacterNameEvent.
			VServer.Instance.OPS.ChangeCharacterName(charID, newCharName, OnChangeCharacterNameResponse);
		}

		/// <summary>
		/// Gets the S.M. level.
		/// </summary>
		/// <returns>The S.M. level.</returns>
		/// <param name="uid">Uid.</param>
		public int GetSMLevel(string uid)
		{
			return _profile.Inventory.GetSMLevel(uid);
		}

		/// <summary>
		/// Gets the current special move cards count.
		/// </summary>
		/// <returns>The current special move cards count.</returns>
		/// <param name="uid">Uid.</param>
		public int GetSMCurrentCardsCount(string uid)
		{
			return _profile.Inventory.GetSmAmount(uid);
		}

		/// <summary>
		/// Add does not reject duplicates, though loading does: adding "a" twice saves "a,a", and
		/// the next load of the list keeps a single "a".
		/// </summary>
		public void AddNewSpecial(string uid)
		{
			if (NewSpecialsList == null)
			{
				InitNewSpecialsList();
			}

			NewSpecialsList.Add(uid);

			// Every change writes the whole list back as one comma-joined string in VConfigs.
			AMonoSingleton<VConfigs>.Instance.NewSpecials = string.Join(",", NewSpecialsList.ToArray());
		}

		public void RemoveNewSpecial(string uid)
		{
			if (NewSpecialsList == null)
			{
				InitNewSpecialsList();
			}

			// List.Remove deletes only the first occurrence; the list is saved even when nothing
			// was removed.
			NewSpecialsList.Remove(uid);

			AMonoSingleton<VConfigs>.Instance.NewSpecials = string.Join(",", NewSpecialsList.ToArray());
		}

		public bool IsSpecialMoveNew(string id)
		{
			if (NewSpecialsList == null)
			{
				InitNewSpecialsList();
			}

			return NewSpecialsList.Contains(id);
		}

		/// <summary>
		/// Splits the stored string on commas and skips empty and repeated entries: "a,,b,a" loads
		/// as [a, b], and an empty string loads as an empty list.
		/// </summary>
		private void InitNewSpecialsList()
		{
			NewSpecialsList = new List<string>();

			string[] newSpecialsListToStr = AMonoSingleton<VConfigs>.Instance.NewSpecials.Split(',');

			foreach (string specialStr in newSpecialsListToStr)
			{
				if (!specialStr.IsNullOrEmpty() && !NewSpecialsList.Contains(specialStr))
				{
					NewSpecialsList.Add(specialStr);
				}
			}
		}

		public void AddNewCharacter(string charUID)
		{
            if (NewCharactersList == null)
            {
                InitNewCharactersList();
            }

            NewCharactersList.Add(charUID);

            AMonoSingleton<VConfigs>.Instance.NewCharacters = string.Join(",", NewCharactersList.ToArray());
		}

		/// <summary>
		/// Returns whether the UID was in the list; the list is saved back either way.
		/// </summary>
		public bool RemoveNewCharacter(string charUID)
		{
            if (NewCharactersList == null)
            {
                InitNewCharactersList();
            }

            bool removed = NewCharactersList.Remove(charUID);

            AMonoSingleton<VConfigs>.Instance.NewCharacters = string.Join(",", NewCharactersList.ToArray());

		    return removed;
		}

		public bool IsCharacterNew(string charUID)
		{
            if (NewCharactersList == null)
            {
                InitNewCharactersList();
            }

            return NewCharactersList.Contains(charUID);
		}

		private void InitNewCharactersList()
		{
			NewCharactersList = new List<string>();

            string[] newCharactersListToStr = AMonoSingleton<VConfigs>.Instance.NewCharacters.Split(',');

            foreach (string charStr in newCharactersListToStr)
            {
                if (!charStr.IsNullOrEmpty() && !NewCharactersList.Contains(charStr))
                {
                    NewCharactersList.Add(charStr);
                }
            }
		}

		/// <summary>
		/// Skin keys must match the icon names IsSomeNewSkinForCharacterExists builds through
		/// VAssets, or that check will not find them.
		/// </summary>
		public void AddNewSkin(string skinName)
		{
			if (NewSkinsList == null)
			{
				InitNewSkinsList();
			}

			NewSkinsList.Add(skinName);

			AMonoSingleton<VConfigs>.Instance.NewSkins = string.Join(",", NewSkinsList.ToArray());
		}

		public bool RemoveNewSkin(string skinName)
		{
            if (NewSkinsList == null)
            {
                InitNewSkinsList();
            }

            bool removed = NewSkinsList.Remove(skinName);

            AMonoSingleton<VConfigs>.Instance.NewSkins = string.Join(",", NewSkinsList.ToArray());

            return removed;
		}

		public bool IsSkinNew(string skinName)
		{
            if (NewSkinsList == null)
            {
                InitNewSkinsList();
            }

            return NewSkinsList.Contains(skinName);
		}

        /// <summary>
        /// Returns true as soon as any skin the character owns has its icon name in NewSkinsList;
        /// an unknown character returns false.
        /// </summary>
        public bool IsSomeNewSkinForCharacterExists(string charUID)
        {
            Character targetCharacter = GetMyCharacter(charUID);

            if (targetCharacter != null)
            {
                List<string> skins = targetCharacter.Base.skins;

                for (int skinIndex = 0; skinIndex < skins.Count; skinIndex++)
                {
                    bool isNew = IsSkinNew(AMonoSingleton<VAssets>.Instance.GetCharacterIconName(charUID, skins[skinIndex]));
                    if (isNew)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

		private void InitNewSkinsList()
		{
			NewSkinsList = new List<string>();

			string[] newSkinsListToStr = AMonoSingleton<VConfigs>.Instance.NewSkins.Split(',');

			foreach (string skinStr in newSkinsListToStr)
			{
				if (!skinStr.IsNullOrEmpty() && !NewSkinsList.Contains(skinStr))
				{
					NewSkinsList.Add(skinStr);
				}
			}
		}

		/// <summary>
		/// Updates my inventory.
		/// </summary>
		public void UpdateInventory(bool showResourcesAddedAnimation = true)
		{
			// The animation flag is captured by the lambda and passed on to the response handler.
			VServer.Instance.OPS.GetInventory((response, error)=>
				{
					OnGetInventoryResponse(response, error, showResourcesAddedAnimation);
				});
		}

		/// <summary>
		/// Callback of response of getting inventory
		/// </summary>
		/// <param name="response">Response.</param>
		/// <param name="error">If set to <c>true</c> error.</param>
		private void OnGetInventoryResponse(OperationResponse response, bool error, bool showResourcesAddedAnimation = false)
		{
			if (error)
			{
				return;
			}

			byte userInventoryResponseIndex = (byte)ParameterCode.USER_INVENTORY;

			if (response.Parameters.ContainsKey(userInventoryResponseIndex))
			{
				SetInventory(UserInventory.FromByteArray((byte[])response.Parameters[userInventoryResponseIndex]));
			}
		}

		/// <summary>
		/// Callback from server the calls when user does not have enough resources
		/// </summary>
		/// <param name="parameters">operation params</param>
		public void OnNotEnoughRess(Dictionary<byte, object> parameters)
		{
			byte totalCostParamIndex = (byte)ParameterCode.TOTAL_LACKING_RES_COST;
			byte lackingResParamIndex = (byte)ParameterCode.RESOURCE;

			if (parameters.ContainsKey(totalCostParamIndex) && parameters.ContainsKey(lackingResParamIndex))
			{
				var lackingRes = Resource.FromByteArray((byte[])parameters[lackingResParamIndex]);
				ResourceList totalCost = ResourceList.FromByteArray((byte[])parameters[totalCostParamIndex]);
				AMonoSingleton<VUI>.Instance.ShowNoResPanel(totalCost.ress, lackingRes, null);
			}
		}

		/// <summary>
		/// Applies a reward response in a fixed order: the collection replaces _myCharacters, each
		/// chest is applied and animated, and the REWARD entry is applied at once only when no
		/// chest came with it.
		/// </summary>
		private void ProcessMultipleRewards(Dictionary<byte, object> parameters, string reason, bool isShop = false)
		{			
			byte charactersListIndex = (byte)ParameterCode.COLLECTION_LIST;

			if (parameters.ContainsKey(charactersListIndex))
			{
				CharactersCollection charactersCollection = CharactersCollection.FromByteArray((byte[])parameters[charactersListIndex]);

				if (charactersCollection != null)
				{
					_myCharacters = charactersCollection;
				}
			}

			bool showChest = false;

			byte chestsListIndex = (byte)ParameterCode.CHEST_LIST;

            if (parameters.ContainsKey(chestsListIndex))
            {
                var chestList = ChestContentCollection.FromByteArray((byte[])parameters[chestsListIndex]);

                if (chestList != null)
                {
                    List<ChestContent> chestContent = chestList.collection;

                    foreach (ChestContent chest in chestContent)
                    {
                        // The analytics source is "shop" only for shop purchases; news and gift
                        // claims are both logged as "news".
                        VAnalytics.Instance.OpenReceivedChest(chest.type.ToString(), isShop ? "shop" : "news");
                        ProcessChestContent(chest);
                        // Any chest in the response defers the plain reward, even when no chest
                        // animation can be shown.
                        showChest = true;

						if(AMonoSingleton<MainSceneVisualCTR>.Exist)
						{
							AMonoSingleton<MainSceneVisualCTR>.Instance.ShowChestAnimation(chest);
						}
                    }
                }
            }

			byte rewardIndex = (byte)ParameterCode.REWARD;

			if (parameters.ContainsKey(rewardIndex))
			{
				var reward = Reward.FromByteArray((byte[])parameters[rewardIndex]);

				if (showChest)
				{
					// The reward waits in DelayedReward until ProcessDelayedReward is called after
					// the chest presentation.
					DelayedReward = reward;
				}
				else
				{
					// The daily-bonus panel mode is chosen only when the reason string is exactly
					// "DailyBonus".
					ProcessReward(reward, reason == "DailyBonus");
					VAnalytics.Instance.ProcessCurrencySpent (reward.ress, reason, true);
				}
			}				
		}

		/// <summary>
		/// Changes the passed reward: sms and chests are cleared before the resource panel is
		/// shown, so that panel lists neither; the special moves are then shown in a separate chest
		/// panel.
		/// </summary>
		private void ProcessReward(Reward reward, bool isDailyBonus = false)
		{
			List<StringINTPair> smsList = reward.sms;
			reward.sms = null;
			reward.chests = null;

			if (reward.ress != null)
			{
				// AddRes raises resourcesChangedEvent with animation.
				AddRes(reward.ress);
			}

			AMonoSingleton<VUI>.Instance.ShowNewResPanel(reward, null, false, isDailyBonus);

			List<string> boostedCharactersList = reward.characters;

			// Each character in this list gets a level-up popup. A reward without a list shows
			// no popup.
			if (boostedCharactersList != null)
			foreach (string charUID in boostedCharactersList)
			{
				AMonoSingleton<VUI>.Instance.ShowCharacterLevelUp(_myCharacters.Get(charUID));
			}

			// The collection notification appears once, however many characters levelled up.
			if(boostedCharactersList != null && boostedCharactersList.Count > 0)
			{
				AMonoSingleton<VUI>.Instance.ShowCollectionNotification();
			}

			if (reward.gears != null)
			{
				Inventory.AddGears(reward.gears);
			}

			if (smsList != null && smsList.Count > 0)
			{
				Inventory.AddSMS(smsList);
				// Special-move cards are presented as the contents of a COMMON chest.
				AMonoSingleton<VUI>.Instance.ShowChestOpenedPanel(ChestInfo.ChestType.COMMON, new Reward { sms = smsList });
			}

			List<StringINTPair> consumablesList = reward.consums;

			if (consumablesList != null)
			{
				foreach (StringINTPair consumablePair in consumablesList)
				{
					// The pair's weight is the quantity; entries with zero are skipped.
					if (consumablePair.weight == 0)
					{
						continue;
					}

					Consumable receivedConsumable = new Consumable(AMonoSingleton<VConfigs>.Instance.GetConsumableByID(consumablePair.uid).data, consumablePair.weight);

					if (receivedConsumable != null)
					{
						Inventory.AddConsumable(receivedConsumable);
					}
				}										
			}
		}

		/// <summary>
		/// Clears the reward after applying it, so a second call does nothing. The daily-bonus flag
		/// is always false on this path.
		/// </summary>
		public void ProcessDelayedReward()
		{
			if(DelayedReward != null)
			{
				ProcessReward(DelayedReward);
				DelayedReward = null;
			}
		}

		/// <summary>
		/// The FIRST parameter holds the expired boost id as an int. Only the first matching boost
		/// is removed, and the loop stops right after Remove, so the list is not walked after it
		/// changes.
		/// </summary>
		public void OnBoostTimerElapsed(Dictionary<byte, object> parameters)
		{
			byte boostID = (byte)ParameterCode.FIRST;

			if (parameters.ContainsKey(boostID))
			{
				int id = (int)parameters[boostID];

				TypeDefs.General.User.UserBoosts userBoosts = this.Profile.Boosts;

				if (userBoosts != null && userBoosts.boosts != null)
				{
					for (int i = 0; i < userBoosts.boosts.Count; i++)
					{
						if ((int)userBoosts.boosts[i].ID == id)
						{
							this.Profile.Boosts.boosts.Remove(userBoosts.boosts[i]);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the G or G from inventory of User Profile
		/// </summary>
		/// <param name="resourceType">Resource type. Can be only ResType.GOLD or ResType.GEMS</param>
		public int GetResCount(ResType resourceType)
		{
			return Inventory.GetResCount(resourceType);
		}

		/// <summary>
		/// Pays the resource.
		/// </summary>
		/// <param name="res">Resource</param>
		public void PayRes(Resource res)
		{
			_profile.Inventory.PayRes(res);
			resourcesChangedEvent?.Invoke(true);
		}

		/// <summary>
		/// Pays the resource list.
		/// </summary>
		/// <param name="resList">Resource list</param>
		public void PayRes(List<Resource> resList)
		{
			_profile.Inventory.PayRess(resList);
			resourcesChangedEvent?.Invoke(true);
		}

		/// <summary>
		/// Unlike AddRes, the consumable helpers raise no resourcesChangedEvent.
		/// </summary>
		public void AddConsumable(Consumable consum)
		{
			Inventory.AddConsumable(consum);
		}

		public void AddConsumables(List<Consumable> consumList)
		{
			Inventory.AddConsumables(consumList);
		}

		/// <summary>
		/// Adds the resource list.
		/// </summary>
		/// <param name="resList">Res list.</param>
		/// <param name="memorizedResources">Memorized resources.</param>
		public void AddRes(List<Resource> resList, bool showResourcesAddedAnimation = true)
		{
			Inventory.AddRess(resList);
			resourcesChangedEvent?.Invoke(showResourcesAddedAnimation);
		}

		/// <summary>
		/// Adds the resource.
		/// </summary>
		/// <param name="res">Res.</param>
		public void AddRes(Resource res, bool showResourcesAddedAnimation = true)
		{
			Inventory.AddRes(res);
			resourcesChangedEvent?.Invoke(showResourcesAddedAnimation);
		}

		/// <summary>
		/// Determines whether this instance has resources the specified resList.
		/// </summary>
		/// <returns><c>true</c> if this instance has resources the specified resList; otherwise, <c>false</c>.</returns>
		/// <param name="resList">Res list.</param>
		public bool HasRes(List<Resource> resList)
		{
			return _profile.Inventory.HasRess(resList);
		}

		/// <summary>
		/// Determines whether this instance has resources the specified res.
		/// </summary>
		/// <returns><c>true</c> if this instance has resources the specified res; otherwise, <c>false</c>.</returns>
		/// <param name="res">Res.</param>
		public bool HasRes(Resource res)
		{
			return _profile.Inventory.HasRes(res);
		}

		/// <summary>
		/// Gets the consumable with ID.
		/// </summary>
		/// <returns>The consumable with ID.</returns>
		/// <param name="id">Identifier.</param>
		public Consumable GetConsumableWithID(string id)
		{
			return Inventory.GetConsumable(id);
		}

		public Dictionary<Guid, Gear> GetGears()
		{
			return Inventory.GetAllGearsDict();
		}

		public Gear GetGearWithID(Guid guid)
		{
			return Inventory.GetGearByID(guid);
		}

		public void SetActiveConsumables(string uids)
		{
			// With the sell flag false and a count of 0, the handler skips removal and has no
			// callback to call.
			VServer.Instance.OPS.SetActiveConsumables(uids, false, 0, (response, error) =>
				{
					OnSetActiveConsumablesResponse(response, error, uids, null, 0);
				});
		}

		/// <summary>
		/// Sells the consumables
		/// </summary>
		/// <param name="uids">Uids.</param>
		/// <param name="count">Count</param>
		/// <param name="callback"></param>
		public void SellConsumables(string uids, int count, UnityAction<bool> callback)
		{
			if (count == 0)
			{
				return;
			}

			VServer.Instance.OPS.SetActiveConsumables(uids, true, count, (response, error)=>
				{
					OnSetActiveConsumablesResponse(response, error, uids, callback, count);
				});
		}

		public void SetActiveGears(string characterUID, string uids)
		{
			// uids is a comma-separated list of guid strings that OnSetActiveGears parses again
			// once the server answers.
			VServer.Instance.OPS.SetActiveGears(characterUID, uids, (response, error)=>
				{
					OnSetActiveGears(response, error, characterUID, uids);
				});
		}

		public void BuyShopEntry(string shopSKU, string storeName, string transactionID, string purchaseInfo, string signature, ShopEntry.ShopEntryType entryType,ShopEntry.SubscriptionType subscriptionType, UnityAction<bool, string> callback)
		{
			VServer.Instance.OPS.BuyShopEntry(shopSKU, storeName, transactionID, purchaseInfo, signature, entryType,subscriptionType, (response, error)=>
			{
				OnBuyShopEntryResponse(response, error, shopSKU, callback);
			});
		}

		/// <summary>
		/// Lets other code refresh resource listeners, always with animation.
		/// </summary>
		public void InvokeResourceChangeEvent()
		{
			resourcesChangedEvent?.Invoke(true);
		}

		/// <summary>
		/// Returns the coefficient of the first CRAFT_MACHINE_COST boost, or 1 when there is none,
		/// which leaves costs unscaled.
		/// </summary>
		public float GetCraftBoostCoeff()
		{
			if (this.Profile.Boosts != null)
			{
				List<BoostInfo> boosts = this.Profile.Boosts.boosts;

				if (boosts != null)
				{
					for (int i = 0; i < boosts.Count; i++)
					{
						if (boosts[i].ID == BoostID.CRAFT_MACHINE_COST)
						{
							return boosts[i].boostCoef;
						}
					}
				}
			}

			return 1f;
		}

		/// <summary>
		/// Null entries are skipped. Returns the first boost with the given ID, or null when none
		/// matches.
		/// </summary>
		public BoostInfo GetBoost(BoostID boostID)
		{
			if (this.Profile.Boosts != null)
			{
				List<BoostInfo> boosts = this.Profile.Boosts.boosts;

				if (boosts != null)
				{
					for (int i = 0; i < boosts.Count; i++)
					{
						if (boosts[i] == null)
						{
							continue;
						}

						if (boosts[i].ID == boostID)
						{
							return boosts[i];
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Response callback on SellConsumable operation
		/// </summary>
		/// <param name="response">Response.</param>
		/// <param name="error">If set to <c>true</c> error.</param>
		/// <param name="uidsString"></param>
		/// <param name="count">Count</param>
		/// <param name="callback">Closes the popup after success</param>
		private void OnSetActiveConsumablesResponse(OperationResponse response, bool error, string uidsString, UnityAction<bool> callback, int count)
		{
			if (error)
			{
				// On error the callback gets false. In the activation path it is null and nothing
				// is reported.
				if (callback != null)
				{
					callback(false);
				}

				return;
			}

			byte consumableListParamIndex = (byte)ParameterCode.CONSUMABLE_LIST;
			bool success = false;

			if (response.Parameters.ContainsKey(consumableListParamIndex))
			{
				success = true;
				byte consumablesListIndex = (byte)ParameterCode.ACTIVE_CONSUMABLE_IDS;

				if (response.Parameters.ContainsKey(consumablesListIndex))
				{
					List<string> activeConsumablesBeforeOperation = Profile.ActiveConsumables;

					if (activeConsumablesBeforeOperation != null)
					{
						foreach (string consumId in activeConsumablesBeforeOperation)
						{
							// Each previously active id goes back to the inventory as one unit
							// before the new active list replaces it.
							var originalConsumable = new Consumable(AMonoSingleton<VConfigs>.Instance.GetConsumableByID(consumId).data, 1);

							if (originalConsumable != null)
							{								
								Profile.Inventory.AddConsumable(originalConsumable);
							}
						}
					}

					string newActiveConsumables = response.Parameters[consumablesListIndex].ToString();
					Profile.SetActiveConsumables(newActiveConsumables.Split(','));
				}

				// Removal runs only in the sell path, where count is above zero.
				if (!string.IsNullOrEmpty(uidsString) && count > 0)
				{
					Inventory.RemoveConsumable(uidsString, count);
				}

				var resList = ConsumableList.FromByteArray((byte[])response.Parameters[consumableListParamIndex]);

				// Each server entry is applied after the local return and removal steps, so the
				// server's values are the last ones written.
				for (int i = 0; i < resList.items.Count; i++)
				{
					Inventory.SetConsum(resList.items[i]);
				}

				byte updatedResourcesListParamIndex = (byte)ParameterCode.RESOURCE_LIST;

				if (response.Parameters.ContainsKey(updatedResourcesListParamIndex))
				{
					ResourceList updatedResourcesList = ResourceList.FromByteArray((byte[])response.Parameters[updatedResourcesListParamIndex]);
					SetResourceList(updatedResourcesList.ress);
				}
			}
			else
			{
				GameLogger.Log("SetActiveConsumables operation error!", GameLogger.LogLevel.ERROR);
			}

			if (callback != null)
			{
				callback(success);
			}
		}

		/// <summary>
		/// Handles equipping gear on a character. Example: old gears {A, B} and uids "B,C" give
		/// newGears [B, C] and removedGears [A]. C is then taken off any other character, B and C
		/// are marked as equipped here, and A is marked as unequipped in the inventory.
		/// </summary>
		private void OnSetActiveGears(OperationResponse response, bool error, string characterUID, string uids)
		{
			if (error)
			{
				return;
			}

			byte gearsListIndex = (byte)ParameterCode.ACTIVE_GEAR_IDS;

			// The response only has to contain ACTIVE_GEAR_IDS; the new gear set is built from the
			// uids sent, not from the response.
			if (response.Parameters.ContainsKey(gearsListIndex))
			{
				List<Gear> newGears = new List<Gear>();

				if (!string.IsNullOrEmpty(uids))
				{
					string[] newGearsUids = uids.Split(',');

					foreach (string uid in newGearsUids)
					{
						// new Guid throws FormatException on a malformed uid; guids missing from
						// the inventory are skipped.
						Gear gear = GetGearWithID(new Guid(uid));

						if (gear != null)
						{
							newGears.Add(gear);
						}
					}
				}

				Character character = GetMyCharacter(characterUID);

				List<Gear> removedGears = new List<Gear>();

				foreach (Gear gear in character.Gears)
				{
					bool isSet = false;
					foreach (Gear newGear in newGears)
					{
						if (gear.guid == newGear.guid)
						{
							isSet = true;
							break;
						}
					}
					if (!isSet)
					{
						removedGears.Add(gear);
					}
				}

				character.SetGears(newGears);

				foreach (Gear gear in character.Gears)
				{
					// equipedOnChar still names the previous owner here because it is overwritten
					// only afterwards, so the previous owner can still be found.
					if (!String.IsNullOrEmpty(gear.equipedOnChar) && gear.equipedOnChar != character.UID)
					{
						Character previousCharacter = GetMyCharacter(gear.equipedOnChar);

						if (previousCharacter != null)
						{
							var oldCharGears = previousCharacter.Gears;

							if (oldCharGears != null)
							{
								// Unlike the sell path, this loop does not stop at the first
								// match; it removes every entry with that guid.
								for (int i = oldCharGears.Count - 1; i >= 0; i--)
								{
									if (oldCharGears[i].guid == gear.guid)
									{
										oldCharGears.RemoveAt(i);
									}
								}

								previousCharacter.SetGears(oldCharGears);
							}
						}
					}

					gear.equipedOnChar = character.UID;
				}

				// The inventory flags are set on the inventory's own objects by guid, so
				// equipedOnChar stays correct there and not only in the character's list.
				Dictionary<Guid, Gear> userGears = Inventory.GetAllGearsDict();

				foreach (Gear gear in removedGears)
				{
					if (userGears.ContainsKey(gear.guid))
					{
						userGears[gear.guid].equipedOnChar = null;
					}
				}

				foreach (Gear gear in newGears)
				{
					if (userGears.ContainsKey(gear.guid))
					{
						userGears[gear.guid].equipedOnChar = character.UID;
					}
				}

				this.onActiveGearsChangedEvent?.Invoke(character.UID, removedGears, newGears);
			}
		}

		/// <summary>
		/// On error no callback runs. Otherwise the callback gets the SUCCESS value (false when it
		/// is missing) and always null as the string argument.
		/// </summary>
		private void OnBuyShopEntryResponse(OperationResponse response, bool error, string shopSKU, UnityAction<bool, string> callback)
		{
			if (error)
			{
				return;
			}

			byte successIndex = (byte)ParameterCode.SUCCESS;
			bool success = false;

			if (response.Parameters.ContainsKey(successIndex))
			{
				success = (bool) response.Parameters[successIndex];

				if (success)
				{
					byte subActivationStateIndex = (byte)ParameterCode.TRIAL_STATUS;
					byte subBoostIndex = (byte)ParameterCode.BOOST;

					// The subscription step needs TRIAL_STATUS and BOOST, a SUBSCRIPTION shop
					// entry, no current subscription and a non-zero trial state; only then are the
					// boosts replaced and the purchase panel shown.
					if (response.Parameters.ContainsKey(subActivationStateIndex) && response.Parameters.ContainsKey(subBoostIndex))
					{
						int subActivationState = (int)response.Parameters[subActivationStateIndex];

						// Any non-zero TRIAL_STATUS value means the subscription can be activated.
						bool canBeActivated = subActivationState != 0;

						ShopEntry shopEntry = AMonoSingleton<VBankClerk>.Instance.GetShopEntry(shopSKU);

						if (shopEntry != null && shopEntry.type == ShopEntry.ShopEntryType.SUBSCRIPTION)
						{
							if (!AMonoSingleton<NordeRen>.Instance.User.HasSubscription() && canBeActivated)
							{
								TypeDefs.General.User.UserBoosts boosts = TypeDefs.General.User.UserBoosts.FromByteArray((byte[])response.Parameters[subBoostIndex]);
								if (boosts != null)
								{
									this.Profile.Boosts = boosts;
								}
								AMonoSingleton<VUI>.Instance.ShowSubPurchasedPanel();
								if (shopEntry.type == ShopEntry.ShopEntryType.SUBSCRIPTION)
								{
									VAnalytics.Instance.VIPActivation(shopEntry.uid, true);
								}
							}
						}
					}

					// The SKU is passed as the reason, so the daily-bonus panel mode applies only
					// if the SKU is exactly "DailyBonus".
					ProcessMultipleRewards(response.Parameters, shopSKU, true);

					byte updatedResourceListParamIndex = (byte)ParameterCode.RESOURCE_LIST;

					if (response.Parameters.ContainsKey(updatedResourceListParamIndex))
					{
						ResourceList updatedResourcesList = ResourceList.FromByteArray((byte[])response.Parameters[updatedResourceListParamIndex]);
						VAnalytics.Instance.ProcessCurrencySpent(updatedResourcesList.ress, shopSKU, false, true);
						// The server's resource list is written last and overwrites counts the
						// reward step may have added.
						SetResourceList(updatedResourcesList.ress);
					}
				}
			}

			if (callback != null)
			{
				callback(success, null);
			}
		}

		public void ClaimNews(long newsID)
		{
			VServer.Instance.OPS.ClaimNews(newsID, OnClaimNewsResponse);
		}

		/// <summary>
		/// Callback of news reward claim
		/// </summary>
		/// <param name="response">Response.</param>
		/// <param name="error">If set to <c>true</c> error.</param>
		private void OnClaimNewsResponse(OperationResponse response, bool error)
		{
			if (error)
			{
				return;
			}

			// Gift and news claims share the reward pipeline and differ only in the reason logged.
			ProcessMultipleRewards(response.Parameters, "news_reward");
		}

		public void ClaimUserGift(long giftID)
		{
			VServer.Instance.OPS.ClaimUserGift(giftID, OnClaimUserGiftResponse);
		}

		/// <summary>
		/// Callback of claiming user gift
		/// </summary>
		/// <param name="response">Response.</param>
		/// <param name="error">If set to <c>true</c> error.</param>
		private void OnClaimUserGiftResponse(OperationResponse response, bool error)
		{
			if (error)
			{
				return;
			}

			ProcessMultipleRewards(response.Parameters, "gift_reward");			
		}

		/// <summary>
		/// Callback of setting active specials
		/// </summary>
		/// <param name="op">Op.</param>
		/// <param name="error">If set to <c>true</c> error.</param>
		private void OnSetActiveSpecialsResponse(OperationResponse response, bool error)
		{
			if (error)
			{
				return;
			}

			byte specialsParamIndex = (byte)ParameterCode.SPECIAL_MOVES_IDS;
			byte uidParamIndex = (byte)ParameterCode.CHARACTER_UID;

			if (response.Parameters.ContainsKey(specialsParamIndex) && response.Parameters.ContainsKey(uidParamIndex))
			{
				string characterID = response.Parameters[uidParamIndex].ToString();
				string specialsResult = response.Parameters[specialsParamIndex].ToString();

				Character character = _myCharacters.Get(characterID);
				character.SetSpecials(specialsResult.IsNullOrEmpty() ? new List<string>() : new List<string>(specialsResult.Split(',')), character.ActiveHandID);
				
				onSetActiveSpecialsEvent?.Invoke();
			}
			else
			{
				GameLogger.Log("SetSpecials operation error!", GameLogger.LogLevel.ERROR);
			}  
		}

		/// <summary>
		/// Callback of SetActiveHandID
		/// </summary>
		/// <param name="response">Response.</param>
		/// <param name="error">If set to <c>true</c> error.</param>
		/// <param name="uid">UID</param>
		/// <param name="smHandID">New SM hand ID</param>
		private void OnSetActiveHandIDResponse(OperationResponse response, bool error, Character character, int smHandID, UnityAction<bool> callback)
		{
			if (error)
			{
				if (callback != null)
				{
					callback(false);
				}
				return;
			}

			bool success = false;

			byte successParamIndex = (byte)ParameterCode.SUCCESS;

			if (response.Parameters.ContainsKey(successParamIndex))
			{
				success = (bool)response.Parameters[successParamIndex];				
				
				if (!success)
				{
					GameLogger.Log("SetActiveHandID operation error!", GameLogger.LogLevel.ERROR);
				}
				else
				{
					character.ActiveHandID = smHandID;
				}

				if (callback != null)
				{
					callback(success);
				}
			}
			else if (callback != null)
			{
				callback(success);
			}
		}

		/// <summary>
		/// Callback of requesting user collection
		/// </summary>
		/// <param name="response">Response.</param>
		/// <param name="error">If set to <c>true</c> error.</param>
		private void OnGetCollectionResponse(OperationResponse response, bool error)
		{
			if (error)
			{
				return; //Some error occurred. Do not update
			}
			byte collectionListIndex = (byte)ParameterCode.COLLECTION_LIST;

			if (response.Parameters.ContainsKey(collectionListIndex))
			{
				_myCharacters = CharactersCollection.FromByteArray((byte[])response[collectionListIndex]);
			}

			onGetCollectionEvent?.Invoke();
		}

		/// <summary>
		/// Callback from server
		/// </summary>
		/// <param name="response">Response.</param>
		/// <param name="error">If set to <c>true</c> error.</param>
		private void OnBuyCharacterResponse(OperationResponse response, bool error, UnityAction<Character> callback)
		{
			if (error)
			{
				return;
			}

			byte newCharParamIndex = (byte)ParameterCode.SELLABLE_CHARACTER;
			byte updatedResourceListParamIndex = (byte)ParameterCode.RESOURCE_LIST;

			if (response.Parameters.ContainsKey(newCharParamIndex) && response.Parameters.ContainsKey(updatedResourceListParamIndex))
			{
				Character newCharacter = Character.FromByteArray((byte[])response.Parameters[(byte)ParameterCode.SELLABLE_CHARACTER]);
				ResourceList updatedResourcesList = ResourceList.FromByteArray((byte[])response.Parameters[(byte)ParameterCode.RESOURCE_LIST]);

				if (newCharacter != null)
				{
					_myCharacters.Add(newCharacter);
				}

				if (callback != null)
				{
					callback(newCharacter);
				}
				if (updatedResourcesList != null)
				{
					VAnalytics.Instance.ProcessCurrencySpent(updatedResourcesList.ress, "character_bought", false, true);
					SetResourceList(updatedResourcesList.ress);
				}
			}
		}

		/// <summary>
		/// Callback of changing character name operation
		/// </summary>
		/// <param name="response">Response.</param>
		/// <param name="error">If set to <c>true</c> error.</param>
		private void OnChangeCharacterNameResponse(OperationResponse response, bool error)
		{
			if (error)
			{
				return;
			}

			byte nameParamIndex = (byte)ParameterCode.CHARACTER_NAME;
			byte uidParamIndex = (byte)ParameterCode.CHARACTER_UID;
			byte updatedResourceIndexList = (byte)ParameterCode.RESOURCE_LIST;
			bool success = false;

			if (response.Parameters.ContainsKey(nameParamIndex) && response.Parameters.ContainsKey(uidParamIndex) && response.Parameters.ContainsKey(updatedResourceIndexList))
			{
				string uid = response.Parameters[uidParamIndex].ToString();
				string newName = response.Parameters[nameParamIndex].ToString();
				// The character must already be in the collection; the lookup result is used
				// without a null check.
				Characters.Get(uid).SetName(newName);
				ResourceList updatedResourcesList = ResourceList.FromByteArray((byte[])response.Parameters[updatedResourceIndexList]);

				if (updatedResourcesList != null)
				{
					SetResourceList(updatedResourcesList.ress);
				}

				success = true;
				VAnalytics.Instance.ChangeCharacterName();
			}

			if (this.onChangeCharacterNameEvent != null)
			{
				this.onChangeCharacterNameEvent(success);
			}
		}

		/// <summary>
		/// Goes through the combat events in order. League, level-up and gear-break events act at
		/// once, mission updates are collected, and any other event code is ignored.
		/// </summary>
		public void ProcessCombatEvents(List<CombatEvent> battleUprocessedEvents)
		{
			if (battleUprocessedEvents == null)
			{
				return;
			}

			List<Task> updatedMissions = new List<Task>();

			for(int eventIndex = 0; eventIndex < battleUprocessedEvents.Count; eventIndex++)
			{
                CombatEvent battleEvent = battleUprocessedEvents[eventIndex];

                switch (battleEvent.eventCode)
				{	
					case EventCode.OnLeagueUpdate:
						{							
							byte leagueParamIndex = (byte)ParameterCode.LEAGUE;
							
							if (battleEvent.parameters.ContainsKey(leagueParamIndex))
							{
								// Convert.ToInt32 accepts whatever numeric type the parameter
								// arrived as.
								int league = Convert.ToInt32(battleEvent.parameters[leagueParamIndex]);
								Profile.LeagueUID = league;	//Update profile to get it during post battle transition

								Reward reward = null;

								byte rewardKeyInEvent = (byte)EventParameterCode.Reward;

								if (battleEvent.parameters.ContainsKey(rewardKeyInEvent))
								{
									reward = Reward.FromByteArray((byte[])battleEvent.parameters[rewardKeyInEvent]);
								}

								ChestContentCollection chestsList = null;

								byte chestListKeyInEvent = (byte)EventParameterCode.ChestContent;

								if (battleEvent.parameters.ContainsKey(chestListKeyInEvent))
								{
									chestsList = ChestContentCollection.FromByteArray((byte[])battleEvent.parameters[chestListKeyInEvent]);
								}

								int unlockLeagueForClansPanel = AMonoSingleton<VConfigs>.Instance.GetSettings().clansUnlockLeague;

								// The flag moves from 0 to 1 only once. Example: threshold 5 and
								// league 6 with the flag at 0 set it to 1; a later league does
								// nothing.
								if (league >= unlockLeagueForClansPanel && AMonoSingleton<VConfigs>.Instance.IsClansAvailablePanelShown == 0)
								{
									AMonoSingleton<VConfigs>.Instance.IsClansAvailablePanelShown = 1;
								}

								// CombatRewards must already exist, so
								// UpdateUserProfileAfterCombat has to run before combat events are
								// processed.
								CombatRewards.SaveNewLeagueReward(chestsList, reward != null ? reward.chests : null);
								VAnalytics.Instance.NewLeague(league);
							}
							break;
						}

					case EventCode.CharacterLevelUp:
						{
							byte characterParamIndex = 4;

							if (battleEvent.parameters.ContainsKey(characterParamIndex))
							{
								var character = Character.FromByteArray((byte[])battleEvent.parameters[characterParamIndex]);
								AMonoSingleton<VUI>.Instance.ShowCharacterLevelUp(character);
							}
							break;
						}
					
					case EventCode.GearBreak:
						{
							byte gearBreakParamIndex = (byte)ParameterCode.GEAR;

							if (battleEvent.parameters.ContainsKey(gearBreakParamIndex))
							{
								var gear = Gear.FromByteArray((byte[])battleEvent.parameters[gearBreakParamIndex]);
								AMonoSingleton<VUI>.Instance.ShowGearBreakPanel(gear);
								VAnalytics.Instance.GearBreak(gear.rarity.ToString());
							}
						}
						break;

					case EventCode.MissionProgressUpdate:
						{
							byte missionParamIndex = (byte)EventParameterCode.Task;

							if (battleEvent.parameters.ContainsKey(missionParamIndex))
							{
								updatedMissions.Add(Task.FromByteArray((byte[])battleEvent.parameters[missionParamIndex]));
							}
						}
						break;
				}
			}

			// The popup is requested once for all collected missions, even when the list is empty.
			AMonoSingleton<VUI>.Instance.ShowMissionUpdatePopUp(updatedMissions);
		}

		/// <summary>
		/// Sets the resource list.
		/// </summary>
		/// <param name="resourceList">Resource list.</param>
		public void SetResourceList(List<Resource> resourceList, bool showResourceChangedAnimation = true)
		{
			if (resourceList != null)
			{
				for (int resIndex = 0; resIndex < resourceList.Count; resIndex++)
				{
					Inventory.SetRes(resourceList[resIndex]);
					resourcesChangedEvent?.Invoke(showResourceChangedAnimation);
				}
			}
		}

		public void UpdateUserProfileAfterCombat(UnityAction<bool> callback)
		{
			// The pre-combat league, gold, rating and chest slots are saved before the profile is
			// fetched, so they can be compared with the values after the fight.
			this.CombatRewards = new CombatRewardsList();
			this.CombatRewards.SaveReward(this.Profile.LeagueUID, this.Inventory.GetResCount(ResType.GOLD), this.Inventory.GetResCount(ResType.RATING), this.Inventory.ChestSlots);
			VServer.Instance.OPS.GetUserProfile((response, error) =>
				{
					OnUpdateUserProfileCallback(response, error, callback);
				});
		}

		/// <summary>
		/// Callback of updating user profile
		/// </summary>
		/// <param name="response">Response.</param>
		/// <param name="error">If set to <c>true</c> error.</param>
		private void OnUpdateUserProfileCallback(OperationResponse response, bool error, UnityAction<bool> callback)
		{
			if (error)
			{
				return;
			}

			bool success = false;

			byte userProfileParamIndex = (byte)ParameterCode.USER_PROFILE;

			if (response.Parameters.ContainsKey(userProfileParamIndex))
			{
				success = true;
				var newProfile = UserProfile.FromByteArray((byte[])response.Parameters[userProfileParamIndex]);
				SetProfile(newProfile);
			}

			if (callback != null)
			{
				callback(success);
			}
		}

		/// <summary>
		/// Updates the profile Shop Ads.
		/// </summary>
		/// <param name="ad">Ad data.</param>

		public void UpdateUserAds(UserAd ad)
		{
			this._profile.Ad = ad;
			GameLogger.Log(_profile.Ad.todayViews.ToString(), GameLogger.LogLevel.WARNING);
		}

		/// <summary>
		/// Determines this instance has subscription.
		/// </summary>
		/// <returns><c>true</c> if this instance has subscription; otherwise, <c>false</c>.</returns>
		public bool HasSubscription()
		{
			// Any value other than NONE counts as an active subscription.
			return Profile.Subscription != ShopEntry.SubscriptionType.NONE;

		}

		/// <summary>
		/// Checks the daily bonus.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void CheckDailyBonus(UnityAction<DailyBonusList> callback)
		{
			if (this.Profile.DailyBonus == null || this.Profile.DailyBonus.bonuses == null || this.Profile.DailyBonus.bonuses.Count == 0)
			{
				if (this.Profile.DailyBonus == null)
                {
                    GameLogger.Log("Null DailyBonus", GameLogger.LogLevel.ERROR);
                }
                else
                {
                    GameLogger.Log("No DailyBonuses List", GameLogger.LogLevel.WARNING);
                }

				VServer.Instance.OPS.GetDailyBonus((response, error) => 
	            {
	                OnGotDailyBonusResponse(response, error, callback);
	            });
			}
			else if (callback != null)
			{
				callback(Profile.DailyBonus);
			}
		}

		/// <summary>
		/// Callback of got daily bonus response
		/// </summary>
		/// <param name="response">Response.</param>
		/// <param name="error">If set to <c>true</c> error.</param>
		private void OnGotDailyBonusResponse(OperationResponse response, bool error, UnityAction<DailyBonusList> callback)
		{
			if (!error)
			{
				byte dailyBonusParamIndex = (byte)ParameterCode.DAILY_BONUSES;

				if (response.Parameters.ContainsKey(dailyBonusParamIndex))
				{
					_profile.DailyBonus =  DailyBonusList.FromByteArray((byte[])response.Parameters[dailyBonusParamIndex]);
				}
			}

			if (callback != null)
			{
				callback(_profile.DailyBonus); 
			}
		}

		/// <summary>
		/// Upgrades the special
		/// </summary>
		/// <param name="uid">Uid.</param>
		public void UpgradeSpecial(string smUID)
		{
			// A request is sent only when the config has an entry for the next level: level 3
			// needs an entry with lvl 4. Otherwise nothing is sent and nothing is reported.
			SMInfo info = AMonoSingleton<VConfigs>.Instance.GetSMInfo(smUID);
			int currentLevel = AMonoSingleton<NordeRen>.Instance.User.GetSMLevel(smUID);
			SMLevel nextLevel = info.levels.Find(x => x.lvl == (currentLevel + 1));

			if (nextLevel != null)
			{
				VServer.Instance.OPS.UpgradeSpecial(smUID, (response, error) =>
					{
						OnUpgradeSpecialResponse(response, error, smUID, currentLevel + 1);
					});
			}
		}

		/// <summary>
		/// Callback of upgrading special move
		/// </summary>
		/// <param name="response">Response.</param>
		/// <param name="error">If set to <c>true</c> error.</param>
		private void OnUpgradeSpecialResponse(OperationResponse response, bool error, string smUID, int level)
		{
			if (error)
			{
				return;
			}

			byte successIndex = (byte)ParameterCode.SUCCESS;

			if (response.Parameters.ContainsKey(successIndex)) 
			{
				bool success = (bool)response.Parameters [successIndex];

				if (success)
				{
					AMonoSingleton<VSound>.Instance.PlayUISound(UISFXHelper.UISounds.PAY_GOLD);
					VAnalytics.Instance.SMUpgrade(smUID, level);
					byte updatedSMSIndex = (byte)ParameterCode.SM_COLLECTION;

					if (response.Parameters.ContainsKey(updatedSMSIndex))
					{
						var updatedSMS = StringIntIntPair.FromByteArray((byte[])response.Parameters[updatedSMSIndex]);
						// The dictionary indexer throws KeyNotFoundException when smUID is not in
						// the collection; the existing pair is updated in place with the server's
						// two values.
						IntIntPair thisSmBelongings = Inventory.GetUserSMSCollection().CollectedSMS[smUID];
						thisSmBelongings.first = updatedSMS.first;
						thisSmBelongings.second = updatedSMS.second;
					}

					byte updatedResourceListParamIndex = (byte)ParameterCode.RESOURCE_LIST;

					if (response.Parameters.ContainsKey(updatedResourceListParamIndex))
					{
						ResourceList updatedResourcesList = ResourceList.FromByteArray((byte[])response.Parameters[updatedResourceListParamIndex]);
						VAnalytics.Instance.ProcessCurrencySpent (updatedResourcesList.ress, "sm_upgrade", false, true);
						SetResourceList(updatedResourcesList.ress);
					}

					// The completion panel and event follow the resource update, so listeners see
					// the new counts.
					AMonoSingleton<VUI>.Instance.ShowSMUpgradeCompletePanel(smUID);

					if(this.onSmUpgradedEvent != null)
					{
						this.onSmUpgradedEvent(smUID);
					}
				}
			}
		}

		/// <summary>
		/// Gets the mission reward.
		/// </summary>
		/// <param name="taskUID">Task UID.</param>
		/// <param name="level">Level.</param>
		/// <param name="callback">Callback.</param>
		public void GetMissionReward(string taskUID, int level, UnityAction<string, int> callback)
		{
			VServer.Instance.OPS.GetMissionReward(taskUID, (response, error)=>
				{
					OnGetMissionRewardResponse(response, error, taskUID, level, callback);
				});
		}

		/// <summary>
		/// Callback of getting mission reward
		/// </summary>
		/// <param name="response">Response.</param>
		/// <param name="error">If set to <c>true</c> error.</param>
		/// <param name="taskUID">Task UID.</param>
		/// <param name="maxCount">Max count.</param>
		/// <param name="callback">Callback.</param>
		private void OnGetMissionRewardResponse(OperationResponse response, bool error, string taskUID, int maxCount, UnityAction<string, int> callback)
		{
			if (error)
			{
				return;
			}

			byte rewardParamIndex = (byte)ParameterCode.RESOURCE_LIST;

			if (response.Parameters.ContainsKey(rewardParamIndex))
			{
				ResourceList reward = ResourceList.FromByteArray((byte[])response.Parameters[rewardParamIndex]);

				if (reward != null && reward.ress != null)
				{
					for (int i = 0; i < reward.ress.Count; i++)
					{
						Inventory.AddRes(reward.ress[i]);
					}

					VAnalytics.Instance.ProcessCurrencySpent(reward.ress, "mission", true);

					if (resourcesChangedEvent != null)
					{
						resourcesChangedEvent(true);
					}
				}

				if (Profile.ActiveMissions != null)
				{
					for (int i = 0; i < Profile.ActiveMissions.Count; i++)
					{
						Task item = Profile.ActiveMissions[i];

						if (item.uid == taskUID)
						{
							// The loop stops right after Remove, so the list is not walked after
							// it changes.
							Profile.ActiveMissions.Remove(item);
							break;
						}
					}
				}

				NordeRen.Instance.User.Profile.Stats.missionsChestCounter += 1;
				VAnalytics.Instance.MissionClaimReward(taskUID, maxCount);

				if (callback != null)
				{
					callback(taskUID, maxCount);
				}
			}
		}

		public void CollectMissionsChest()
		{
			// Only raises the event; no server call or local state change happens here.
			missionsChestCollectedEvent?.Invoke();
		}

		public void GetAchievementReward(string type, UnityAction<TypeDefs.Activities.Achievs.Achievement> callback)
		{
			VServer.Instance.OPS.GetAchievementReward(type, (response, error)=>
				{
					OnGetAchievementRewardResponse(response, error, callback);
				});
		}

		/// <summary>
		/// On error or a missing resource list nothing happens. Resources are added whenever the
		/// list is present, but the callback runs only if a TASK achievement is also present and
		/// readable.
		/// </summary>
		private void OnGetAchievementRewardResponse(OperationResponse response, bool error, UnityAction<TypeDefs.Activities.Achievs.Achievement> callback)
		{
			if (error)
			{
				return;
			}

			byte rewardParamIndex = (byte)ParameterCode.RESOURCE_LIST;

			if (response.Parameters.ContainsKey(rewardParamIndex))
			{
				ResourceList reward = ResourceList.FromByteArray((byte[])response.Parameters[rewardParamIndex]);

				if (reward != null)
				{
					AddRes(reward.ress);
					VAnalytics.Instance.ProcessCurrencySpent(reward.ress, "achievement", true);

					byte achievementParamIndex = (byte)ParameterCode.TASK;

					if (response.Parameters.ContainsKey(achievementParamIndex))
					{
						TypeDefs.Activities.Achievs.Achievement achievement = TypeDefs.Activities.Achievs.Achievement.FromByteArray((byte[])response.Parameters[achievementParamIndex]);

						if (achievement != null && callback != null)
						{
							callback(achievement);
						}
					}
				}
			}
		}

		public void ClaimQuestReward(UnityAction<bool> callback)
		{
			VServer.Instance.OPS.ClaimQuestReward((response, error) =>
				{
					OnClaimQuestRewardResponse(response, error, callback);
				});
		}

		/// <summary>
		/// Only GOLD and GEMS are applied locally, by adding the current count and writing the sum:
		/// with 100 gold and a reward of 50 the count becomes 150. Other resource types are left
		/// alone, and no resourcesChangedEvent is raised.
		/// </summary>
		private void OnClaimQuestRewardResponse(OperationResponse response, bool error, UnityAction<bool> callback)
		{
			if (error)
			{
				return;
			}

			bool success = false;
			byte rewardIndex = (byte)ParameterCode.REWARD;

			if (response.Parameters.ContainsKey(rewardIndex))
			{
				Reward reward = Reward.FromByteArray((byte[])response.Parameters[rewardIndex]);

				if (reward != null && reward.ress != null)
				{
					for (int i = 0; i < reward.ress.Count; i++)
					{
						Resource res = reward.ress[i];

						if (res.type == ResType.GOLD || res.type == ResType.GEMS)
						{
							res.count += Inventory.GetResCount(res.type);
							Inventory.SetRes(res);
						}
					}
					// The reward entries were changed above, so analytics receives the summed
					// totals for gold and gems.
					VAnalytics.Instance.ProcessCurrencySpent(reward.ress, "quest", true);
				}

				success = true;
				// The quest flag is cleared whenever REWARD is present, even when it held no
				// resources.
				this._profile.StoryProgress.unclaimedQuestReward = false;
			}

			if (callback != null)
			{
				callback(success);
			}
		}

		public void GetStoryChest(UnityAction<bool> callback)
		{
			// The chest request uses the GetStoryCharacter operation.
			VServer.Instance.OPS.GetStoryCharacter((response, error)=>
				{
					OnGetStoryChestResponse(response, error, callback);
				});
		}

		/// <summary>
		/// Callback from server about story medal
		/// </summary>
		/// <param name="response">Response.</param>
		/// <param name="error">If set to <c>true</c> error.</param>
		private void OnGetStoryChestResponse(OperationResponse response, bool error, UnityAction<bool> callback)
		{
			if (error)
			{
				return;
			}

			bool success = false;

			byte updatedUserStoryProgressParamIndex = (byte)ParameterCode.STORY_PROGRESS;

			if (response.Parameters.ContainsKey(updatedUserStoryProgressParamIndex))
			{
				TypeDefs.General.User.UserStoryProgress updatedUserStoryProgress = TypeDefs.General.User.UserStoryProgress.FromByteArray((byte[])response.Parameters[updatedUserStoryProgressParamIndex]);
				NordeRen.Instance.User.Profile.StoryProgress = updatedUserStoryProgress;
			}

			byte chestContentIndex = (byte)ParameterCode.CHEST_CONTENT;

			if (response.Parameters.ContainsKey(chestContentIndex))
			{
				var content = ChestContent.FromByteArray((byte[])response.Parameters[chestContentIndex]);
				VAnalytics.Instance.OpenReceivedChest(content.type.ToString(), "story");

				if (content != null)
				{
					ProcessChestContent(content);
				}

				if(AMonoSingleton<MainSceneVisualCTR>.Exist)
				{
					AMonoSingleton<MainSceneVisualCTR>.Instance.ShowChestAnimation(content);
				}

				success = true;
			}

			if (callback != null)
			{
				callback(success);
			}
		}

		/// <summary>
		/// Adds resources, consumables, gears, special-move cards and skins to local state,
		/// refreshes the whole collection when characters are included, and raises one resources
		/// event at the end. It shows no panels itself.
		/// </summary>
		public void ProcessChestContent(ChestContent content, bool showResourceChangedAnimation = true)
		{
			if(content.reward == null)
			{
				GameLogger.Log("No rewards in ChestContent!", GameLogger.LogLevel.ERROR);
				return;
			}

			#region RESOURCES

			List<Resource> resources = content.reward.ress;

			if (resources != null)
			{
				Inventory.AddRess(resources);
				VAnalytics.Instance.ProcessCurrencySpent (resources, "chest_content", true);
			}

			#endregion


			#region CONSUMABLES

			List<StringINTPair> consums = content.reward.consums;

			if (consums != null)
				foreach (StringINTPair sipair in consums)
			{
				if (sipair.weight == 0)
				{
					continue;
				}

				Consumable c = new Consumable(AMonoSingleton<VConfigs>.Instance.GetConsumableByID(sipair.uid).data, sipair.weight);

				if (c != null)
				{
					Inventory.AddConsumable(c);
				}
			}

			#endregion


			#region GEARS

			List<Gear> gears = content.reward.gears;

			if (gears != null)
			foreach (Gear gear in gears)
			{
				Inventory.AddGear(gear);
			}

			#endregion


			#region SPECIALS

			List<StringINTPair> sms = content.reward.sms;

			if (sms != null)
				foreach (StringINTPair sm in sms)
			{
				// Each special-move pair passes its weight as the amount along with a fixed third
				// argument of 1.
				Inventory.AddSM(sm.uid, sm.weight, 1);
			}

			#endregion


			#region SKINS

			List<StringPair> skins = content.reward.skins;

			if (skins != null)
				foreach (StringPair skin in skins)
			{
				// For skins, first is the character UID and second the skin id; skins for
				// characters not in the collection are dropped.
				Character c = Characters.Get(skin.first);

				if (c != null)
				{
					c.Base.skins.Add(skin.second);
				}
			}

			#endregion

			#region CHARACTERS

			List<string> characters = content.reward.characters;

			if (characters != null)
			{
				// New characters are not added locally; the collection is refetched from the
				// server.
				UpdateMyCollection();
			}
			#endregion

			resourcesChangedEvent?.Invoke(showResourceChangedAnimation);
		}

		public void ProcessChestSlotResponce(ChestSlot chestSlot, bool showResourceChangedAnimation = true)
		{
			// chestSlot.num must be a valid index into ChestSlots; the slot there is replaced.
			Inventory.ChestSlots[chestSlot.num] = chestSlot;
      		resourcesChangedEvent?.Invoke(showResourceChangedAnimation);
		}

		public void MakeAllChestsOpen()
		{
          	// Moves every slot's timers into the past: start two minutes ago, end one minute ago
          	// and remainedTime set to -1.
          	for (int i = 0; i < Inventory.ChestSlots.Count; i++)
	          {
		          ChestSlot chestSlot = Inventory.ChestSlots[i];

		          chestSlot.remainedTime = -1;
		          chestSlot.startTime = DateTime.UtcNow.AddMinutes(-2);
		          chestSlot.endTime = DateTime.UtcNow.AddMinutes(-1);
	          }

          	resourcesChangedEvent?.Invoke(true);
		}

		#endregion
	}
}
