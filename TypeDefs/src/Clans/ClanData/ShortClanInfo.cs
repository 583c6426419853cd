using System;
using System.Collections.Generic;
using TypeDefs.Clans.InfoSettings;
using TypeDefs.Utils;

namespace TypeDefs.Clans.ClanData
{
    /// <summary>
    /// A clan as shown in lists and war results.
    /// </summary>
    [Serializable]
    public class ShortClanInfo
    {
        public long uid { get; set; }
        public string name { get; set; }
        public StringPair icon { get; set; }
        public ClansGeneralInfo.ClanType type { get; set; }
        public int level { get; set; }
        public TypeDefs.Resources.Resource clanXP { get; set; }

        /// <summary>
        /// Number of members.
        /// </summary>
        public int members { get; set; }

        /// <summary>
        /// The clan's score where one is shown (war results).
        /// </summary>
        public int progress { get; set; }

        public ShortClanInfo()
        {
        }
    }

    [Serializable]
    public class ShortClanInfoCollection : Serializable<ShortClanInfoCollection>
    {
        public List<ShortClanInfo> collection;

        public ShortClanInfoCollection()
        {
            collection = new List<ShortClanInfo>();
        }
    }

    /// <summary>
    /// A clan's place in the clan top.
    /// </summary>
    [Serializable]
    public class ClanTop
    {
        public ShortClanInfo data { get; set; }
        public int position { get; set; }

        public ClanTop()
        {
        }
    }

    [Serializable]
    public class ClanTopCollection : Serializable<ClanTopCollection>
    {
        public List<ClanTop> collection;

        public ClanTopCollection()
        {
            collection = new List<ClanTop>();
        }
    }
}
