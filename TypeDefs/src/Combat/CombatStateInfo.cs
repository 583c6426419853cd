using System;
using System.Collections.Generic;
using TypeDefs.Combat.Logic;
using TypeDefs.Utils;

namespace TypeDefs.Combat
{
    /// <summary>
    /// The whole state of a battle: every fighter by team, and the pending opponent choice.
    /// </summary>
    [Serializable]
    public class CombatStateInfo : Serializable<CombatStateInfo>
    {
        /// <summary>
        /// Keyed by team id, then by the fighter's in-combat id.
        /// </summary>
        public Dictionary<int, Dictionary<int, CombatCharacter>> teams;
        /// <summary>
        /// Null unless an offender has to pick an opponent.
        /// </summary>
        public SelectOpponentInfo selectInfo;

        /// <summary>
        /// Null when no team holds the id.
        /// </summary>
        public CombatCharacter GetCharacterByID(int id)
        {
            foreach (Dictionary<int, CombatCharacter> team in teams.Values)
            {
                CombatCharacter cc;
                if (team.TryGetValue(id, out cc))
                    return cc;
            }
            return null;
        }

        /// <summary>
        /// The first fighter whose turn it is (attacking or picking an opponent), or null.
        /// </summary>
        public CombatCharacter GetOffender()
        {
            foreach (Dictionary<int, CombatCharacter> team in teams.Values)
            {
                foreach (CombatCharacter cc in team.Values)
                {
                    if (cc.phase == CombatCharacter.Phase.OFFENSE || cc.phase == CombatCharacter.Phase.SELECT_OPP)
                        return cc;
                }
            }
            return null;
        }
    }
}
