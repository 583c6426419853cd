using System;
using System.Collections.Generic;
using TypeDefs.Utils;

namespace TypeDefs.Clans
{
    /// <summary>
    /// A clan's tower: the characters donated to it and its levels, each a row of points.
    /// </summary>
    [Serializable]
    public class ClanTowerData : Serializable<ClanTowerData>
    {
        public List<CharacterShortData> donatedCharacters { get; set; }
        public List<TowerLevelData> levels { get; set; }

        public ClanTowerData()
        {
            donatedCharacters = new List<CharacterShortData>();
            levels = new List<TowerLevelData>();
        }
    }

    /// <summary>
    /// One tower level: its active trap (uid and level) and its points.
    /// </summary>
    [Serializable]
    public class TowerLevelData
    {
        /// <summary>
        /// uid is the trap's move uid, weight its level; null when no trap is set.
        /// </summary>
        public StringINTPair activeTrap { get; set; }
        public List<TowerPointData> levelPoints { get; set; }

        public TowerLevelData()
        {
            levelPoints = new List<TowerPointData>();
        }
    }

    /// <summary>
    /// One point (slot) of a tower level and the character holding it, if any.
    /// </summary>
    [Serializable]
    public class TowerPointData
    {
        public CharacterShortData characterShort { get; set; }

        /// <summary>
        /// The point has been captured by the enemy.
        /// </summary>
        public bool fall { get; set; }

        /// <summary>
        /// The point is being attacked right now.
        /// </summary>
        public bool inCombat { get; set; }

        public TowerPointData()
        {
        }
    }
}
