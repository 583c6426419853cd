// Plain stand-in for the game's server (not a rebuild: no game rules but the prices of Prices.cs): the character collection, names, special-move decks, gear and consumable loadouts.
using System;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Codes;
using TypeDefs.Consumables;
using TypeDefs.Craft;
using TypeDefs.General;
using TypeDefs.Resources;
using TypeDefs.Utils;
using TypeDefs.Utils.Config;

namespace GameServer
{
    public partial class StandInServer
    {
        partial void AddCharacterHandlers()
        {
            Handlers[OperationCode.GetCharacterCollection] = GetCharacterCollection;
            Handlers[OperationCode.SetActiveCharacter] = SetActiveCharacter;
            Handlers[OperationCode.BuyCharacter] = BuyCharacter;
            Handlers[OperationCode.BuyCharacterSkin] = BuyCharacterSkin;
            Handlers[OperationCode.ChangeName] = ChangeName;
            Handlers[OperationCode.ChangeCharacterName] = ChangeCharacterName;
            Handlers[OperationCode.SetSpecials] = SetSpecials;
            Handlers[OperationCode.SetActiveHandID] = SetActiveHandID;
            Handlers[OperationCode.UpgradeSpecial] = UpgradeSpecial;
            Handlers[OperationCode.SetActiveGears] = SetActiveGears;
            Handlers[OperationCode.SetActiveConsumables] = SetActiveConsumables;
        }

        /// <summary>The player's character named by CHARACTER_ID (null if none).</summary>
        Character OwnCharacter(Dictionary<byte, object> request)
        {
            object id;
            request.TryGetValue((byte)ParameterCode.CHARACTER_ID, out id);
            return id == null ? null : World.Characters.Get(id.ToString());
        }

        static string[] Csv(object value)
        {
            return value == null || value.ToString().Length == 0 ? new string[0] : value.ToString().Split(',');
        }

        Dictionary<byte, object> GetCharacterCollection(Dictionary<byte, object> request)
        {
            return new Dictionary<byte, object> { { (byte)ParameterCode.COLLECTION_LIST, World.Characters.ToByteArray() } };
        }

        Dictionary<byte, object> SetActiveCharacter(Dictionary<byte, object> request)
        {
            Character character = OwnCharacter(request);
            if (character == null) return Error("Unknown character");
            World.Profile.ActiveCharID = character.UID;
            character.ActiveSkinID = request[(byte)ParameterCode.SKIN_ID].ToString();
            return new Dictionary<byte, object> { { (byte)ParameterCode.SUCCESS, true } };
        }

        /// <summary>The new character starts at level 1 of its config entry, in the requested skin.</summary>
        Dictionary<byte, object> BuyCharacter(Dictionary<byte, object> request)
        {
            string id = request[(byte)ParameterCode.CHARACTER_ID].ToString();
            CharInfo info;
            World.Config<CharactersInfo>(ConfigNames.CHARS_INFO).characters.TryGetValue(id, out info);
            if (info == null || World.Characters.Contains(id)) return Error("Unknown character");
            if (Pay(request, info.cost) is Dictionary<byte, object> unpaid) return unpaid;
            Character character = new Character(id, Constants.DefaultCharacterNames.GetDefaultForCharacterUID(id), 1, info.levels[0].mfs, info.sms);
            character.ownerID = World.Profile.ID;
            character.ActiveSkinID = request[(byte)ParameterCode.SKIN_ID].ToString();
            World.Characters.Add(character);
            return new Dictionary<byte, object>
            {
                { (byte)ParameterCode.SELLABLE_CHARACTER, character.ToByteArray() },
                { (byte)ParameterCode.RESOURCE_LIST, Resources() },
            };
        }

        Dictionary<byte, object> BuyCharacterSkin(Dictionary<byte, object> request)
        {
            Character character = OwnCharacter(request);
            if (character == null) return Error("Unknown character");
            if (Pay(request, World.Config<CharactersInfo>(ConfigNames.CHARS_INFO).characters[character.UID].skinCost) is Dictionary<byte, object> unpaid) return unpaid;
            character.Base.skins.Add(request[(byte)ParameterCode.SKIN_ID].ToString());
            return new Dictionary<byte, object> { { (byte)ParameterCode.SUCCESS, true } };
        }

        /// <summary>The first rename of a default "Player" name is free (UserProfile.IsFreeNameChange).</summary>
        Dictionary<byte, object> ChangeName(Dictionary<byte, object> request)
        {
            Resource price = World.Profile.IsFreeNameChange() ? null : World.Config<GeneralSettingsInfo>(ConfigNames.GENERAL_SETTINGS).userNameChangeCost;
            if (Pay(request, price) is Dictionary<byte, object> unpaid) return unpaid;
            World.Profile.Name = request[(byte)ParameterCode.NICK_NAME].ToString();
            return new Dictionary<byte, object>
            {
                { (byte)ParameterCode.SUCCESS, true },
                { (byte)ParameterCode.USER_NAME, World.Profile.Name },
                { (byte)ParameterCode.RESOURCE_LIST, Resources() },
            };
        }

        Dictionary<byte, object> ChangeCharacterName(Dictionary<byte, object> request)
        {
            Character character = OwnCharacter(request);
            if (character == null) return Error("Unknown character");
            if (Pay(request, World.Config<GeneralSettingsInfo>(ConfigNames.GENERAL_SETTINGS).charNameChangeCost) is Dictionary<byte, object> unpaid) return unpaid;
            character.SetName(request[(byte)ParameterCode.CHARACTER_NAME].ToString());
            return new Dictionary<byte, object>
            {
                { (byte)ParameterCode.CHARACTER_NAME, character.Name },
                { (byte)ParameterCode.CHARACTER_UID, character.UID },
                { (byte)ParameterCode.RESOURCE_LIST, Resources() },
            };
        }

        /// <summary>The special-move UIDs come under GENDER, the hand under SLOT_ID.</summary>
        Dictionary<byte, object> SetSpecials(Dictionary<byte, object> request)
        {
            Character character = OwnCharacter(request);
            if (character == null) return Error("Unknown character");
            string[] specials = Csv(request[(byte)ParameterCode.GENDER]);
            character.SetSpecials(new List<string>(specials), Convert.ToInt32(request[(byte)ParameterCode.SLOT_ID]));
            return new Dictionary<byte, object>
            {
                { (byte)ParameterCode.SPECIAL_MOVES_IDS, string.Join(",", specials) },
                { (byte)ParameterCode.CHARACTER_UID, character.UID },
            };
        }

        Dictionary<byte, object> SetActiveHandID(Dictionary<byte, object> request)
        {
            Character character = OwnCharacter(request);
            if (character == null) return Error("Unknown character");
            character.ActiveHandID = Convert.ToInt32(request[(byte)ParameterCode.SLOT_ID]);
            return new Dictionary<byte, object> { { (byte)ParameterCode.SUCCESS, true } };
        }

        /// <summary>The special (its UID under GENDER) goes one level up for the cards its level's nextLevel names.</summary>
        Dictionary<byte, object> UpgradeSpecial(Dictionary<byte, object> request)
        {
            string uid = request[(byte)ParameterCode.GENDER].ToString();
            Dictionary<string, IntIntPair> sms = World.Profile.Inventory.GetUserSMSCollection().CollectedSMS;
            if (sms == null || !sms.ContainsKey(uid)) return Error("Unknown special move");
            int cards = World.Config<SMCollection>(ConfigNames.SPECS_INFO).Get(uid).levels[sms[uid].second - 1].nextLevel;
            if (World.Profile.Inventory.UpgradeSM(uid, cards) < 0) return Error("Not enough cards");
            return new Dictionary<byte, object>
            {
                { (byte)ParameterCode.SUCCESS, true },
                { (byte)ParameterCode.SM_COLLECTION, new StringIntIntPair(uid, sms[uid].first, sms[uid].second).ToByteArray() },
                { (byte)ParameterCode.RESOURCE_LIST, Resources() },
            };
        }

        /// <summary>The character wears the inventory's gear named in GEAR_ID, taken off any other character.</summary>
        Dictionary<byte, object> SetActiveGears(Dictionary<byte, object> request)
        {
            Character character = OwnCharacter(request);
            if (character == null) return Error("Unknown character");
            List<Gear> gears = new List<Gear>();
            foreach (string guid in Csv(request[(byte)ParameterCode.GEAR_ID]))
            {
                Gear gear = World.Profile.Inventory.GetGearByID(new Guid(guid));
                if (gear != null) gears.Add(gear);
            }
            foreach (Gear gear in World.Profile.Inventory.GetAllGearsList())
            {
                if (gear.equipedOnChar == character.UID) gear.equipedOnChar = null;
            }
            foreach (Gear gear in gears)
            {
                if (gear.equipedOnChar != null) World.Characters.Get(gear.equipedOnChar)?.RemoveGear(gear.guid);
                gear.equipedOnChar = character.UID;
            }
            character.SetGears(gears);
            return new Dictionary<byte, object> { { (byte)ParameterCode.ACTIVE_GEAR_IDS, request[(byte)ParameterCode.GEAR_ID].ToString() } };
        }

        /// <summary>
        /// UIDs under SPECIAL_UIDS, the sale flag under MOD, the count under SLOT_ID. A sale takes the count off the
        /// stack (and pays nothing); otherwise the active set goes back to the inventory and the new one is taken from it.
        /// </summary>
        Dictionary<byte, object> SetActiveConsumables(Dictionary<byte, object> request)
        {
            object uids = request[(byte)ParameterCode.SPECIAL_UIDS];
            if ((bool)request[(byte)ParameterCode.MOD])
            {
                if (!World.Profile.Inventory.RemoveConsumable(uids.ToString(), Convert.ToInt32(request[(byte)ParameterCode.SLOT_ID])))
                {
                    return Error("Not enough consumables");
                }
            }
            else
            {
                ConsumablesCollection configs = World.Config<ConsumablesCollection>(ConfigNames.CONSUM_INFO);
                foreach (string id in World.Profile.ActiveConsumables)
                {
                    World.Profile.Inventory.AddConsumable(new Consumable(configs.Get(id).data, 1));
                }
                if (!World.Profile.SetActiveConsumables(Csv(uids))) return Error("Not enough consumables");
            }
            return new Dictionary<byte, object>
            {
                { (byte)ParameterCode.CONSUMABLE_LIST, new ConsumableList { items = World.Profile.Inventory.GetAllConsumables() }.ToByteArray() },
                { (byte)ParameterCode.ACTIVE_CONSUMABLE_IDS, string.Join(",", World.Profile.ActiveConsumables) },
                { (byte)ParameterCode.RESOURCE_LIST, Resources() },
            };
        }
    }
}
