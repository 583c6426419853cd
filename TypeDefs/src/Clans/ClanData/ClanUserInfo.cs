using System;
using System.Collections.Generic;
using TypeDefs.General;
using TypeDefs.Utils;

namespace TypeDefs.Clans.ClanData
{
    /// <summary>
    /// A player's summary together with their place in the clan.
    /// </summary>
    [Serializable]
    public class ClanUserInfo : UserInfo
    {
        public ClanMember clanMemberInfo;

        public ClanUserInfo()
        {
        }
    }

    /// <summary>
    /// Clan members' infos by user id.
    /// </summary>
    [Serializable]
    public class ClanUserInfoCollection : Serializable<ClanUserInfoCollection>
    {
        public Dictionary<long, ClanUserInfo> collection;

        public ClanUserInfoCollection()
        {
            collection = new Dictionary<long, ClanUserInfo>();
        }
    }
}
