/*
 * Character is a player's character instance owned by ownerID. It is split into a base part (uid,
 * name, level, modifiers and experience), an inventory (skill hands, consumables and gear) and a
 * tower-specific part. Most properties and methods read or write straight through to these parts,
 * so the full constructor, which creates all three, must have run before they are used; the
 * parameterless constructor leaves them unset. The class also tracks the active skill hand and
 * skin, and the hand index is brought back into range whenever the specials are read.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Activities;
using TypeDefs.Combat;
using TypeDefs.Craft;
using TypeDefs.General;
using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    [Serializable]
    public class Character : Serializable<Character>
    {
        public long ownerID;

        CharacterBase _baseInfo;
        CharacterInventory _inventory;
        CharacterTowerSpecific _towerSpecific;

        public CharacterBase Base { get { return _baseInfo; }}
        public CharacterTowerSpecific TowerSpecific { get { return _towerSpecific; } }

        public int Level { get { return _baseInfo.level; } }
        public string UID { get { return _baseInfo.uid; } }
        public string Name { get { return _baseInfo.name; } }
        public Modifiers MFS { get { return _baseInfo.mfs; } }
        public Resource EXP { get { return _baseInfo.experience; } }

        public List<List<string>> SpecialHands { get { return _inventory.smHands; } }
        public int ActiveHandID
        {
            get { return _activeHand; }
            // Values at or beyond the hand count are ignored; negative values are stored and later
            // reset to 0 by ActiveSpecials.
            set { if (value < _inventory.smHands.Count) _activeHand = value; }
        }
        public string ActiveSkinID
        {
            get { return _activeSkin; }
            set { _activeSkin = value;}
        }
        public List<string> ActiveSpecials 
        {
            get 
            { 
                // The getter repairs an out-of-range index before reading: with two hands and an
                // index of 5, it resets the index to 0 and returns hand 0.
                if (_activeHand < 0 || _activeHand >= _inventory.smHands.Count)
                    _activeHand = 0;
                return _inventory.smHands[_activeHand]; 
            } 
        }
        public List<string> Consumables {get{ return _inventory.consumables;} }
        public List<Gear> Gears { get { return _inventory.gears; } }

        int _activeHand = 0;
        string _activeSkin = "default";

        public Character() { }

        public Character(string uid, string name, int currentLevel, Modifiers mfs, List<SMInfo.SMType> sms, Resource experience = null, int activeHandID = 0, string activeSkinID = "default", List<string> skins = null)
        {
            // The modifiers are copied so that later edits to the caller's object do not reach the
            // character; a missing experience is replaced by a new EXP resource.
            _baseInfo = new CharacterBase(uid, name, currentLevel, new Modifiers(mfs), sms, experience == null ? new Resource(ResType.EXP, 0, -1) : experience, skins);
            _inventory = new CharacterInventory();

            // The hand index is not range-checked here because ActiveSpecials corrects it when it
            // is read.
            _activeHand = activeHandID;
            _activeSkin = activeSkinID;
            _towerSpecific = new CharacterTowerSpecific();
        }

        public void SetMFS(Modifiers mfs)
        {
            // Stores a copy, as the constructor does, so the caller keeps no handle on the
            // character's modifiers.
            _baseInfo.mfs = new Modifiers(mfs);
        }

        public void SetSpecials(List<string> specials, int handIndex = 0)
        {
            // An out-of-range hand index is silently ignored; the list itself is stored, not
            // copied.
            if (handIndex < 0 || handIndex >= _inventory.smHands.Count) return;
            _inventory.smHands[handIndex] = specials;
        }
        public void SetConsumables(List<string> consumables)
        {
            _inventory.consumables = consumables;
        }
        public void SetGears(List<Gear> gears)
        {
            // A null list leaves the current gear untouched.
            if(gears != null)
            {
                _inventory.gears = gears;
            }
        }
        public bool RemoveGear(Guid guid)
        {
            if (_inventory != null && _inventory.gears != null)
            {
                foreach (Gear g in _inventory.gears)
                {
                    if (g.guid == guid)
                    {
                        // Returning right after Remove matters, because continuing the foreach
                        // over a list that was just changed would throw InvalidOperationException.
                        // Only the first gear with that guid is removed.
                        _inventory.gears.Remove(g);
                        return true;
                    }
                }
            }
            return false;
        }
        public bool UpdateGear(Gear gear)
        {
            if (_inventory != null && _inventory.gears != null)
            {
                for (int i = 0; i < _inventory.gears.Count; i++)
                {
                    if (_inventory.gears[i].guid == gear.guid)
                    {
                        _inventory.gears[i] = gear;
                        // A gear whose durability count or maxCount has dropped to zero or below
                        // is removed right after it is stored, and the method still returns true.
                        if (gear.durability.count <= 0 || gear.durability.maxCount <= 0)
                            RemoveGear(gear.guid);
                        return true;
                    }
                }
            }
            return false;
        }

        public void LvlUp(int newLevel, Resource expToNext)
        {
            // Both values are replaced as passed; the experience resource is stored by reference.
            _baseInfo.level = newLevel;
            _baseInfo.experience = expToNext;
        }

        public Modifiers GetBaseMFs()
        {
            // Returns the live modifiers object, so changes made through it alter the character.
            return _baseInfo.mfs;
        }

        public int GetBaseMFValue(Modifier.ModifierType type)
        {
            // A type with no entry yields 0, because GetMF returns a fresh zero-amount modifier.
            return _baseInfo.mfs.GetMF(type).amount;
        }

        public Modifiers GetBoostMFs()
        {
            return _inventory.GetBoostMFS();
        }

        public void SetName(string name)
        {
            _baseInfo.name = name;
        }

        public override string ToString()
        {
            string result = "";
            foreach (Modifier mf in _baseInfo.mfs.data.Values)
            {
                result += mf.ToString() + "\n";
            }
            return string.Format("Character: {0} + \n + {1}", _baseInfo.uid, result);
        }
    }
}
