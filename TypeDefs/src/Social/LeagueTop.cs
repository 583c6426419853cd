/*
 * Carries two lists of UserInfo, Top and UserTop, which both start empty, so neither is null after
 * construction.
 */
using System;
using System.Collections.Generic;

using TypeDefs.General;
using TypeDefs.Utils;

namespace TypeDefs.Social
{
	[System.Serializable]
    public class LeagueTop : TypeDefs.Utils.Serializable<LeagueTop>
    {
        public List<UserInfo> Top;
        public List<UserInfo> UserTop;
        

        public LeagueTop()
        {
            this.Top = new List<UserInfo>();
            this.UserTop = new List<UserInfo>();
        }        
    }
}
