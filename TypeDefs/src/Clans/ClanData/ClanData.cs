using System;
using System.Collections.Generic;
using TypeDefs.Clans.InfoSettings;
using TypeDefs.Utils;

namespace TypeDefs.Clans.ClanData
{
    /// <summary>
    /// Everything the server keeps about one clan, as sent to its members and to viewers.
    /// </summary>
    [Serializable]
    public class ClanData : Serializable<ClanData>
    {
        public ClanBaseData baseData { get; set; }

        /// <summary>
        /// Settings of the clan's current level.
        /// </summary>
        public ClanInfo clanInfo { get; set; }
        public ClanMembers members { get; set; }

        /// <summary>
        /// User ids asking to join.
        /// </summary>
        public List<long> requests { get; set; }

        public ClanEventData currentEvent { get; set; }
        public ClanEventProgress eventProgress { get; set; }
        public ClanRewardData rewardData { get; set; }
        public ClanStats stats { get; set; }
        public ClanTowerData tower { get; set; }
        public TrapCollection trapCollection { get; set; }

        public ClanData()
        {
            members = new ClanMembers();
            requests = new List<long>();
        }
    }

    /// <summary>
    /// The part of a clan its leader edits, plus its level and experience. Also the payload of
    /// create/edit requests.
    /// </summary>
    [Serializable]
    public class ClanBaseData : Serializable<ClanBaseData>
    {
        public long uid { get; set; }
        public string name { get; set; }
        public string description { get; set; }

        /// <summary>
        /// Badge: first is the back layer, second the front.
        /// </summary>
        public StringPair icon { get; set; }
        public ClansGeneralInfo.ClanType type { get; set; }

        /// <summary>
        /// Rating a player needs to join.
        /// </summary>
        public int reqRating { get; set; }
        public int level { get; set; }
        public TypeDefs.Resources.Resource clanXP { get; set; }

        public ClanBaseData()
        {
        }
    }

    /// <summary>
    /// A clan's members by user id.
    /// </summary>
    [Serializable]
    public class ClanMembers
    {
        public Dictionary<long, ClanMember> allMembers { get; set; }

        public int MemberAmount
        {
            get { return allMembers.Count; }
        }

        public ClanMembers()
        {
            allMembers = new Dictionary<long, ClanMember>();
        }

        /// <summary>
        /// Null when the user is not a member.
        /// </summary>
        public ClanMember GetMember(long userID)
        {
            ClanMember member;
            allMembers.TryGetValue(userID, out member);
            return member;
        }

        /// <summary>
        /// Adds the member, or replaces the entry with the same user id.
        /// </summary>
        public void AddMember(ClanMember member)
        {
            allMembers[member.userID] = member;
        }

        public void RemoveMember(ClanMember member)
        {
            allMembers.Remove(member.userID);
        }
    }

    /// <summary>
    /// One member's place in a clan.
    /// </summary>
    [Serializable]
    public class ClanMember : Serializable<ClanMember>
    {
        /// <summary>
        /// Lower values rank higher: promoting subtracts 1 (Member to Officer to Leader). None (0)
        /// is no membership: a kick sets it, and a member sent with it has left. The upper-case
        /// names are the same roles under their other names.
        /// </summary>
        public enum Role
        {
            None = 0,
            NONE = None,
            GUEST = None,
            Leader = 1,
            LEADER = Leader,
            ADMIN = Leader,
            Officer = 2,
            CO_LEADER = Officer,
            Member = 3
        }

        public long userID { get; set; }
        public long clanUID { get; set; }
        public Role role { get; set; }

        /// <summary>
        /// Moves given to the clan traps since lastTrapDonate (UTC).
        /// </summary>
        public int trapDonated { get; set; }
        public DateTime lastTrapDonate { get; set; }

        /// <summary>
        /// Points the member brought in the last chest event and in the last war.
        /// </summary>
        public int lastChestResult { get; set; }
        public int lastWarResult { get; set; }

        public ClanMember()
        {
        }
    }

    /// <summary>
    /// A clan's traps: by trap uid, first is the amount given to it, second its level.
    /// </summary>
    [Serializable]
    public class TrapCollection
    {
        public Dictionary<string, IntIntPair> Traps { get; set; }

        public TrapCollection()
        {
            Traps = new Dictionary<string, IntIntPair>();
        }

        /// <summary>
        /// Null when the clan has no such trap.
        /// </summary>
        public IntIntPair GetTrap(string uid)
        {
            IntIntPair trap;
            Traps.TryGetValue(uid, out trap);
            return trap;
        }
    }

    /// <summary>
    /// Points a clan has gathered in an event.
    /// </summary>
    [Serializable]
    public class ClanEventProgress
    {
        public TypeDefs.Resources.Resource progress { get; set; }

        public ClanEventProgress()
        {
        }
    }

    /// <summary>
    /// The chest a finished event earned and the members who may still claim it.
    /// </summary>
    [Serializable]
    public class ClanRewardData
    {
        public TypeDefs.Consumables.ChestInfo.ChestType chestReward { get; set; }
        public List<long> usersToReward { get; set; }

        public ClanRewardData()
        {
            usersToReward = new List<long>();
        }

        public bool CanClaimReward(long userID)
        {
            return usersToReward != null && usersToReward.Contains(userID);
        }
    }

    /// <summary>
    /// Results of the clan's last events.
    /// </summary>
    [Serializable]
    public class ClanStats
    {
        /// <summary>
        /// The clan's score in its last war, and the enemy it met (progress is the enemy's score).
        /// </summary>
        public int lastWar { get; set; }
        public ShortClanInfo lastWarEnemyClan { get; set; }

        /// <summary>
        /// Chest level reached in the last chest event.
        /// </summary>
        public int lastChestLevel { get; set; }

        public ClanStats()
        {
        }
    }
}
