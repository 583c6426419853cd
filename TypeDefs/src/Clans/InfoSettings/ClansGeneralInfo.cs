using System;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Consumables;
using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Clans.InfoSettings
{
    /// <summary>
    /// The clans config (ClansInfo): levels, creation cost, badges, events, traps and tower drones.
    /// </summary>
    [Serializable]
    public class ClansGeneralInfo : Serializable<ClansGeneralInfo>
    {
        /// <summary>
        /// Who may join. The values are shown in this order when a clan is made.
        /// </summary>
        public enum ClanType
        {
            OPEN,
            CLOSED,
            BY_REQUEST,
            INVITATIONAL
        }

        /// <summary>
        /// Settings of each clan level; level n is clanLevels[n - 1].
        /// </summary>
        public List<ClanInfo> clanLevels { get; set; }
        public ClanCreateRequirements createRequirements { get; set; }

        /// <summary>
        /// Badge part names a clan may choose from.
        /// </summary>
        public List<string> availableIcons { get; set; }
        public ClanChestEventInfo chestEventInfo { get; set; }
        public ClanEventInfo warEventInfo { get; set; }
        public ClanTrapSettings trapSettings { get; set; }

        /// <summary>
        /// Characters that guard empty tower points, one per level.
        /// </summary>
        public List<NPCCharacter> towerDrons { get; set; }

        public ClansGeneralInfo()
        {
            clanLevels = new List<ClanInfo>();
            availableIcons = new List<string>();
            towerDrons = new List<NPCCharacter>();
        }
    }

    /// <summary>
    /// Settings of one clan level.
    /// </summary>
    [Serializable]
    public class ClanInfo
    {
        public int maxMembers { get; set; }

        /// <summary>
        /// Clan experience needed for the next level.
        /// </summary>
        public int nextLvl { get; set; }

        public ClanInfo()
        {
        }
    }

    [Serializable]
    public class ClanCreateRequirements
    {
        public Resource cost { get; set; }

        public ClanCreateRequirements()
        {
        }
    }

    /// <summary>
    /// A scheduled clan event: runs start at start (UTC) and then every period, each lasting
    /// duration; a period of zero means one run only.
    /// </summary>
    [Serializable]
    public class ClanEventInfo
    {
        public TypeDefs.Clans.ClanData.ClanEventData.EventType type { get; set; }
        public DateTime start { get; set; }
        public TimeSpan duration { get; set; }
        public TimeSpan period { get; set; }

        public ClanEventInfo()
        {
        }
    }

    [Serializable]
    public class ClanChestEventInfo
    {
        public ClanChestRewardInfo rewardInfo { get; set; }

        public ClanChestEventInfo()
        {
        }
    }

    /// <summary>
    /// The chest a chest event gives: its type, and the points needed for each chest level.
    /// </summary>
    [Serializable]
    public class ClanChestRewardInfo
    {
        public ChestInfo.ChestType chestType { get; set; }
        public List<Resource> chestLVLs { get; set; }

        public ClanChestRewardInfo()
        {
            chestLVLs = new List<Resource>();
        }
    }

    /// <summary>
    /// Traps a clan may set, and how many moves a member may give to them every donateTimeout
    /// hours.
    /// </summary>
    [Serializable]
    public class ClanTrapSettings
    {
        public List<SMInfo> avaialbleTraps { get; set; }
        public int maxSmDonate { get; set; }
        public int donateTimeout { get; set; }

        public ClanTrapSettings()
        {
            avaialbleTraps = new List<SMInfo>();
        }
    }
}
