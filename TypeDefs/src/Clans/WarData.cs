using System;
using System.Collections.Generic;
using TypeDefs.Clans.ClanData;
using TypeDefs.Utils;

namespace TypeDefs.Clans
{
    /// <summary>
    /// State of a clan war: the war event and the two clans at war, in a fixed order.
    /// </summary>
    [Serializable]
    public class WarData : Serializable<WarData>
    {
        public ClanEventData eventData { get; set; }
        public List<WarClanData> clans { get; set; }

        public WarData()
        {
            clans = new List<WarClanData>();
        }
    }

    /// <summary>
    /// One side of a clan war.
    /// </summary>
    [Serializable]
    public class WarClanData
    {
        public ClanBaseData clanBase { get; set; }
        public ClanEventProgress eventProgress { get; set; }
        public ClanTowerData tower { get; set; }

        public WarClanData()
        {
        }
    }
}
