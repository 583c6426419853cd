using System.Collections.Generic;
using TypeDefs.Consumables;

namespace NordeRenUI
{
    /// <summary>
    /// What the player had before a fight (league, gold, ELO, chest slots) and the chests a new
    /// league gave, kept so the menus can show what the fight changed.
    /// </summary>
    public class CombatRewardsList
    {
        public int oldLeague;
        public int oldGold;
        public int oldElo;

        /// <summary>
        /// Chest type in each slot before the fight, by slot number.
        /// </summary>
        public List<ChestInfo.ChestType> inventoryChests;

        /// <summary>
        /// Chests of the new league's reward; null when no league was reached.
        /// </summary>
        public List<ChestInfo.ChestType> leagueChestsList;
        public ChestContentCollection leagueChestsContent;

        public void SaveReward(int league, int gold, int elo, List<ChestSlot> chestSlots)
        {
            oldLeague = league;
            oldGold = gold;
            oldElo = elo;

            inventoryChests = new List<ChestInfo.ChestType>();
            foreach (ChestSlot slot in chestSlots)
            {
                inventoryChests.Add(slot.cType);
            }
        }

        public void SaveNewLeagueReward(ChestContentCollection chestsContent, List<ChestInfo.ChestType> chests)
        {
            leagueChestsContent = chestsContent;
            leagueChestsList = chests;
        }
    }
}
