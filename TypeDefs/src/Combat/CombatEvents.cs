/*
 * Delegate signatures for combat notifications, gathered in one class. CombatCharacter raises
 * events of the OnAddEffect, OnEffectAffect, OnRemoveEffect, OnAddSpecials, OnCCDead and
 * OnManaChange types, and the removal of specials reuses OnAddSpecials. The other types carry
 * combat-wide data such as turn results, used moves and the winning team id.
 */
using System;
using TypeDefs.Character;
using TypeDefs.Character.Specials;
using TypeDefs.Combat.Effects;
using TypeDefs.Combat.Logic;

namespace TypeDefs.Combat
{
	public class CombatEvents
	{
		public delegate void OnAddEffect(CombatCharacter cc, Effect effect);
		public delegate void OnAddSpecials(CombatCharacter cc, SMBase special);
		public delegate void OnCCDead(CombatCharacter cc);
		public delegate void OnCCHPChange(CombatCharacter cc, int damage);
		public delegate void OnCombatEnd(int winTeamID);
		public delegate void OnCombatStart(CombatStateInfo combatState);
		public delegate void OnDisconnect(CombatStateInfo combatState);
		public delegate void OnEffectAffect(EffectAffect effectAffect);
		public delegate void OnManaChange(CombatCharacter cc, int amount);
		public delegate void OnNextTurn();
		public delegate void OnRemoveEffect(CombatCharacter cc, Effect effect);
		public delegate void OnSelectOpponent(SelectOpponentInfo info);
		public delegate void OnTurnResult(TurnResult turnResult, Guid peerID);
		public delegate void OnUseSM(UseMove useMove, Guid peerID);
	}
}
