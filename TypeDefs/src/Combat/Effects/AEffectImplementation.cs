using TypeDefs.Character.Specials;

namespace TypeDefs.Combat.Effects
{
    /// <summary>
    /// What one kind of effect does. Effect calls these hooks while the effect is live; each does
    /// nothing by default, so an implementation overrides only the hooks it needs.
    /// </summary>
    public abstract class AEffectImplementation
    {
        public virtual void Apply(CombatCharacter cc, CombatCharacter owner)
        {
        }

        /// <summary>
        /// Null when the effect does not change damage.
        /// </summary>
        public virtual CombatCharacter.ValueMF GetDMGMF()
        {
            return null;
        }

        /// <summary>
        /// Null when the effect does not change armor.
        /// </summary>
        public virtual CombatCharacter.ValueMF GetArmorMF()
        {
            return null;
        }

        public virtual void OnUseSM(UseMove useMove)
        {
        }

        public virtual void OnTurn(TurnResult result, CombatCharacter attacker, CombatCharacter defender)
        {
        }

        public virtual void OnOffense(TurnResult result, CombatCharacter attacker, CombatCharacter defender)
        {
        }

        public virtual void OnDefense(TurnResult result, CombatCharacter attacker, CombatCharacter defender)
        {
        }

        public virtual void OnAfterDmgAndArmorCalcualation(CombatCharacter cc)
        {
        }

        public virtual void OnFinalResult(TurnResult result, CombatCharacter offender, CombatCharacter defender)
        {
        }

        public virtual void OnTurnEnd(TurnResult result, CombatCharacter offender, CombatCharacter defender)
        {
        }

        public virtual void OnRemove()
        {
        }

        public virtual void OnCCHPChange(CombatCharacter cc, int delta)
        {
        }

        /// <summary>
        /// True stops the death: the other effects are not asked, and the fighter dies only if HP
        /// is still at zero or below.
        /// </summary>
        public virtual bool OnCCDead(CombatCharacter cc)
        {
            return false;
        }
    }
}
