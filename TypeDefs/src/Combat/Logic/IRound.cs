/*
 * Declares a combat round contract: start combat, per-turn callbacks, opponent selection, random
 * opponent choice, and events for next turn and selection.
 */
using TypeDefs.Combat;

namespace TypeDefs.Combat.Logic
{
    public interface IRound
    {
        event CombatEvents.OnNextTurn onNextTurn;
        event CombatEvents.OnSelectOpponent onSelectOpponent;

        CombatStateInfo CombatInfo { get; }

        void StartCombat();

        void OnTurn();
        void OnTurnEnd();

        void SelectOpponent(SelectOpponentInfo info);

        CombatCharacter GetRandomOpponent(CombatCharacter offender);

    }
}
