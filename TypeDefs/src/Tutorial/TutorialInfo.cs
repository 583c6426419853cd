/*
 * Holds the tutorial setup: available characters, user specials, scripted combats, chest content,
 * hints and an end prize. Each scripted combat has an opponent, an arena uid and an ordered list
 * of turns that pair an AI move with a player move. Lookups by combat UID use ordinal comparison.
 * GetByUID falls back to the first combat, while the two move-list methods return null when no
 * combat matches.
 */
using System.Collections.Generic;

using TypeDefs.Combat;
using TypeDefs.Consumables;
using TypeDefs.Character;
using TypeDefs.General;
using System;
using TypeDefs.Utils;

namespace TypeDefs.Tutorial
{

    
	[System.Serializable]
	public class TutorialInfo : TypeDefs.Utils.Serializable<TutorialInfo> 
	{
		public List<string> availableCharacters{ get; set; }
		public List<string> userSpecials{ get; set; }

        public List<TutorialCombatData> combatsData { get; set; }

        public ChestContent chestContent { get; set; }

        public List<string> upgradeAndDrag { get; set; }

        public List<string> hints { get; set; }

        public Reward tutEndPrize { get; set; }

        /// <summary>
        /// Example: with combats A and B, GetByUID("C") returns A; only a null or empty combat list
        /// gives null.
        /// </summary>
        public TutorialCombatData GetByUID(string uid)
        {
            for (int i = 0; combatsData != null && i < combatsData.Count; i++)
			{
                if (combatsData[i].UID.Equals(uid, StringComparison.Ordinal))
                {
                    return combatsData[i];
                }
			}

            if (combatsData != null && combatsData.Count > 0)
                return combatsData[0];
            else
                return null;
        }

        /// <summary>
        /// Requires combatsData and the matched combat's tutorialTurns to be non-null, because both
        /// are enumerated directly. The result holds one aiMove per turn in turn order, and a turn
        /// without a move still adds a null.
        /// </summary>
        public List<string> GetBotUseMoveList(string combatDataUID)
        {
            TutorialCombatData combatData = null;
            foreach (TutorialCombatData curCombatData in combatsData)
            {
                if (curCombatData.UID.Equals(combatDataUID, StringComparison.Ordinal))
                {
                    combatData = curCombatData;
                    break;
                }
            }

            if (combatData == null)
                return null;

            List<string> listToReturn = new List<string>();

            foreach (TutorialTurn tutorialTurn in combatData.tutorialTurns)
            {
                listToReturn.Add(tutorialTurn.aiMove);
            }

            return listToReturn;
        }

        /// <summary>
        /// Mirrors GetBotUseMoveList but collects playerMove, so index i of both lists refers to
        /// the same turn.
        /// </summary>
        public List<string> GetPlayerMoves(string combatDataUID)
        {
            TutorialCombatData combatData = null;
            foreach (TutorialCombatData curCombatData in combatsData)
            {
                if (curCombatData.UID.Equals(combatDataUID, StringComparison.Ordinal))
                {
                    combatData = curCombatData;
                    break;
                }
            }

            if (combatData == null)
                return null;

            List<string> listToReturn = new List<string>();

            foreach (TutorialTurn tutorialTurn in combatData.tutorialTurns)
            {
                listToReturn.Add(tutorialTurn.playerMove);
            }

            return listToReturn;
        }

	}

    [System.Serializable]
    public class TutorialCombatData : TypeDefs.Utils.Serializable<TutorialCombatData>
    {
        public string UID { get; set; }

        public NPCCharacter opponent { get; set; }

        public string arenaUID { get; set; }

        public List<TutorialTurn> tutorialTurns { get; set; }
    }

    /// <summary>
    /// One scripted turn; TutorialInfo's move-list methods read its aiMove and playerMove.
    /// </summary>
    [System.Serializable]
    public class TutorialTurn : TypeDefs.Utils.Serializable<TutorialTurn>
    {
        public string aiMove { get; set; }

        public string playerMove { get; set; }

        public TurnResult turnResult { get; set; }

        public List<string> refreshSM { get; set; }
    }


}
