using System;

namespace TypeDefs.Clans
{
    /// <summary>
    /// Short record of a character placed in or donated to a clan tower: enough to draw its icon
    /// and to ask the server for the full character.
    /// </summary>
    [Serializable]
    public class CharacterShortData
    {
        public string characterUID { get; set; }
        public string charName { get; set; }
        public string skinID { get; set; }
        public int level { get; set; }

        /// <summary>
        /// Player who owns the character; -1 for a tower drone that belongs to no player.
        /// </summary>
        public long ownerID { get; set; }

        public CharacterShortData()
        {
        }
    }
}
