/*
 * Lookup table of CharInfo entries keyed by character uid, with a query for the characters that
 * belong to one league.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Combat;
using TypeDefs.General;
using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    [Serializable]
    public class CharactersInfo : Serializable<CharactersInfo>
    {
        public Dictionary<string, CharInfo> characters;

        public CharactersInfo()
        {
        }

        /// <summary>
        /// Returns null for a uid that has no entry.
        /// </summary>
        public CharInfo GetCharInfoByUID(string uid)
        {
            if (characters.ContainsKey(uid))
                return characters[uid];
            else
                return null;
        }

        /// <summary>
        /// Matches reqLeague exactly and skips null entries. Returns a new list, empty when no
        /// character fits, in the dictionary's enumeration order.
        /// </summary>
        public List<CharInfo> GetCharsByLeague(int leagueID)
        {
            List<CharInfo> result = new List<CharInfo>();
            foreach (CharInfo info in characters.Values)
            {
                if (info != null)
                {
                    if(info.reqLeague == leagueID)
                    {
                        result.Add(info);
                    }
                }
            }
            return result;
        }
    }
}
