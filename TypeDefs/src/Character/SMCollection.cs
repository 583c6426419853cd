/*
 * SMCollection holds every SMInfo definition keyed by a string and turns definitions into SMBase
 * instances at a given level. Single lookups fetch one definition or build one instance.
 * GetSMSForCharacter and GetSMForUI filter or partition the whole set by skill type and, when a
 * UserSMSCollection is passed, by what the user has collected and at which level. GetSMForLeague
 * lists uids by league. Results follow the dictionary's enumeration order.
 */
using System.Collections.Generic;
using TypeDefs.General;
using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    [System.Serializable]
    public class SMCollection : Serializable<SMCollection>
    {
        /// <summary>
        /// Result of GetSMForUI: three disjoint lists of built skills.
        /// </summary>
        public class SMSForUI
        {
            public List<SMBase> charSMs;
            public List<SMBase> otherSMs;
            public List<SMBase> unavailableSMs;
        }

        public Dictionary<string, SMInfo> collection;

        public SMCollection()
        {
            this.collection = new Dictionary<string, SMInfo>();
        }

        public SMBase GetSM(string uid, int level)
        {
            // Returns null for an unknown uid; otherwise the SMBase constructor clamps the level
            // into range.
            SMInfo smInfo = Get(uid);
            if( smInfo != null)
            {
                return new SMBase(smInfo, level);
            }
            return null;
        }

        public SMInfo Get(string id)
        {
            if (collection.ContainsKey(id))
                return collection[id];
            else
                return null;
        }

        public bool Add(string key, SMInfo value)
        {
            // Existing keys are never overwritten; a duplicate key returns false.
            if (!collection.ContainsKey(key))
            {
                collection.Add(key, value);
                return true;
            }
            return false;
        }

        public bool Contains(string uid)
        {
            return collection.ContainsKey(uid);
        }
        
        public List<SMBase> GetSMSForCharacter(List<SMInfo.SMType> types, UserSMSCollection collectedSM = null)
		{
            List<SMBase> result = new List<SMBase>();
            // A null or empty types list yields no candidates, so the result is an empty list.
            List<SMInfo> SMS = GetSMSByTypes(types);

            if (SMS != null && SMS.Count > 0)
            {
                for (int i = 0; i < SMS.Count; i++)
                {
                    SMInfo info = SMS[i];
                    if (info != null)
                    {
                        int lvl = 1;
                        // Without a user collection, every matching skill is included at level 1.
                        // With one, uncollected skills are skipped and collected skills use the
                        // user's level.
                        if (collectedSM != null)
                        {
                            lvl = collectedSM.GetSMLevel(info.uid);
                            if (!collectedSM.Contains(info.uid))
                            {
                                continue;
                            }
                        }
                        SMBase sm = new SMBase(info, lvl);
                        result.Add(sm);
                    }
                }
            }
            return result;
        }

        public SMSForUI GetSMForUI(List<SMInfo.SMType> types, UserSMSCollection collectedSM = null)
        {
            List<SMBase> charSMs = new List<SMBase>();
            List<SMBase> otherSMs = new List<SMBase>();
            List<SMBase> unavailbleSMs = new List<SMBase>();
            List<SMBase> allSMS = new List<SMBase>();

            if (collection != null && collection.Count > 0)
            {
                foreach (SMInfo info in collection.Values)
                {
                    if (info != null)
                    {
                        // Unlike GetSMSForCharacter, this builds every definition, uncollected
                        // ones included, so they can be shown as unavailable.
                        int lvl = collectedSM == null ? 1 : collectedSM.GetSMLevel(info.uid);
                        SMBase sm = new SMBase(info, lvl);
                        allSMS.Add(sm);
                    }
                }
            }

            for (int i = 0; i < allSMS.Count; i++)
            {
                SMBase sm = allSMS[i];
                if (sm != null)
                {
                    // With no user collection, every skill counts as collected. A collected skill
                    // whose type is in types goes to charSMs, any other collected skill goes to
                    // otherSMs, and an uncollected skill goes to unavailableSMs. A null types list
                    // therefore sends every collected skill to otherSMs.
                    bool collected = collectedSM == null || collectedSM.Contains(sm.uid);
                    if (types != null && types.Contains(sm.type) && collected)
                        charSMs.Add(sm);
                    else if (collected)
                        otherSMs.Add(sm);
                    else
                        unavailbleSMs.Add(sm);
                }
            }

            SMSForUI res = new SMSForUI();
            res.charSMs = charSMs;
            res.otherSMs = otherSMs;
            res.unavailableSMs = unavailbleSMs;

            return res;
        }

        /// <summary>
        /// Returns uids rather than instances. With skills in leagues 1, 2 and 3 and leaguNum 2,
        /// allWayUp true gives those in leagues 1 and 2, and false gives only league 2.
        /// </summary>
        public List<string> GetSMForLeague(int leaguNum, bool allWayUp = false, List<SMInfo.SMType> types = null)
		{
            List<string> smList = new List<string>();
            if (collection == null)
                return smList;

            foreach (SMInfo info in collection.Values)
            {
                if (IncludeInList(info, leaguNum, allWayUp, types))
                {
                    smList.Add(info.uid);
                }
            }

            return smList;
        }

        private bool IncludeInList(SMInfo info, int leaguNum, bool allWayUp = false, List<SMInfo.SMType> types = null)
		{
            if(info != null)
            {
                // A null types list applies no type filter.
                if (types == null || (types != null && types.Contains(info.type)))
                {
                    if (allWayUp)
                        return info.league <= leaguNum;
                    else
                        return info.league == leaguNum;
                }
            }
            return false;
        }

        private List<SMInfo> GetSMSByTypes(List<SMInfo.SMType> types)
		{
            List<SMInfo> SMS = new List<SMInfo>();
            // Unlike IncludeInList, a null or empty types list here matches nothing rather than
            // everything.
            if (types != null && types.Count != 0)
            {
                if (collection != null)
                {
                    foreach (SMInfo sm in collection.Values)
                    {
                        if (types.Contains(sm.type))
                        {
                            SMS.Add(sm);
                        }
                    }
                }
            }
            return SMS;
        }
    }
}
