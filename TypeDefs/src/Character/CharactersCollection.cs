/*
 * Stores a player's characters in a dictionary keyed by Character.UID, which is created only on
 * the first Add. Entries are never removed and Add inserts right after creating the dictionary, so
 * it is either null or holds at least one character. That is why First can call Enumerable.First
 * without an empty check. Reads handle the null state by returning null, zero, an empty string or
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    [Serializable]
    public class CharactersCollection : Serializable<CharactersCollection>
    {
        private Dictionary<string, Character> collection = null;

        public CharactersCollection()
        {
        }

        public IEnumerable<Character> Values
        {
            get
            {
                if (collection == null)
                    return null;
                return collection.Values;
            }
        }

        public int Count
        {
            get
            {
                if (collection == null)
                    return 0;
                return collection.Count;
            }
        }

        public string First
        {
            get
            {
                if (collection == null)
                    return "";
                // Returns the key that the dictionary enumerates first.
                return collection.First().Key;
            }
        }

        public bool Contains(string uid)
        {
            if (collection == null)
                return false;
            return collection.ContainsKey(uid);
        }

        public Character Get(string id)
        {
            if (collection == null || string.IsNullOrEmpty(id))
                return null;
            else if (collection.ContainsKey(id))
                return collection[id];
            else
                return null;
        }

        public bool Add(Character value)
        {
            if (collection == null)
                collection = new Dictionary<string, Character>();
            // A character whose UID is already present is rejected with false; UpdateCharacter is
            // the way to replace one.
            if (!collection.ContainsKey(value.UID))
            {
                collection.Add(value.UID, value);
                return true;
            }
            return false;
        }

        public bool UpdateCharacter(Character value)
        {
            if (collection == null)
                return false;
            // Only existing UIDs are replaced; an unknown UID returns false instead of being
            // added.
            if (!collection.ContainsKey(value.UID))
            {
                return false;
            }
            collection[value.UID] = value;
            return true;
        }
    }
}
