/*
 * Runtime instance of an effect on a combat character, built from an EInfo and driven by an
 * AEffectImplementation that is set separately. Most hooks forward to the implementation only when
 * it is set, turns remain, and the owner is assigned and alive; otherwise they do nothing or
 * return null. CombatCharacter sets owner when it accepts the effect, the buff list sorts effects
 * by priority, and effects marked not alive are removed at turn end.
 */
using System;
using TypeDefs.Utils;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Combat.Effects;


namespace TypeDefs.Combat {
  [System.Serializable]
  public class Effect : Serializable<Effect>, IComparable {
    public string uid;
    public EValsBase.Impact impact;
    public int priority;
    public int remained;
    public int spawnChance;
    public bool alive;
    public string spriteName;
    public bool irremovable;
    public List<int> vals;
    [System.NonSerialized]
    public CombatCharacter owner;
    [System.NonSerialized]
    private AEffectImplementation _impl;
    public AEffectImplementation Impl {
      get {
        return _impl;
      }
    }

    /// <summary>
    /// remained, spawnChance and vals keep their defaults, so remained must be set positive before
    /// CombatCharacter.AddEffect will accept the effect.
    /// </summary>
    public Effect(EInfo info) {
      uid = info.eValsBase.eUID;
      impact = info.eValsBase.impact;
      priority = info.eValsBase.priority;
      spriteName = info.eValsBase.spriteName;
      irremovable = info.eValsBase.irremovable;
      alive = true;
    }

    /// <summary>
    /// Copies uid, impact, priority, alive and spriteName and uses the same implementation;
    /// remained, irremovable, vals and owner are not carried over.
    /// </summary>
    public Effect(Effect effect) {
      uid = effect.uid;
      impact = effect.impact;
      priority = effect.priority;
      alive = effect.alive;
      spriteName = effect.spriteName;
      _impl = effect._impl;
    }

    public void SetImplementation(AEffectImplementation implementation) {
      _impl = implementation;
    }

    public CombatCharacter.ValueMF GetDMGMF() {
      if (!CheckUseCase()) return null;
      else return _impl.GetDMGMF();
    }

    public CombatCharacter.ValueMF GetArmorMF() {
      if (!CheckUseCase()) return null;
      else return _impl.GetArmorMF();
    }

    public void OnUseSM(TypeDefs.Character.Specials.UseMove useMove) {
      if (!CheckUseCase()) return;

      _impl.OnUseSM(useMove);
    }

    public void OnTurn(TurnResult result, CombatCharacter attacker, CombatCharacter defender) {
      if (!CheckUseCase()) return;

      _impl.OnTurn(result, attacker, defender);
    }

    public void OnOffense(TurnResult result, CombatCharacter attacker, CombatCharacter defender) {
      if (!CheckUseCase()) return;

      _impl.OnOffense(result, attacker, defender);
    }

    public void OnDefense(TurnResult result, CombatCharacter attacker, CombatCharacter defender) {
      if (!CheckUseCase()) return;

      _impl.OnDefense(result, attacker, defender);
    }

    public void OnAfterDmgAndArmorCalculation(CombatCharacter cc) {
      if (!CheckUseCase()) return;

      _impl.OnAfterDmgAndArmorCalcualation(cc);
    }

    public void OnFinalResult(TurnResult result, CombatCharacter offender, CombatCharacter defender) {
      if (!CheckUseCase()) return;

      _impl.OnFinalResult(result, offender, defender);
    }

    public void OnTurnEnd(TurnResult result, CombatCharacter offender, CombatCharacter defender) {
      if (!CheckUseCase()) return;

      _impl.OnTurnEnd(result, offender, defender);
    }
    
    /// <summary>
    /// Runs whenever an implementation is set, regardless of turns left or owner state.
    /// </summary>
    public void OnRemove() {
      if (_impl != null) {
        _impl.OnRemove();
      }
    }

    public void Use(CombatCharacter cc) {
      if(!CheckUseCase()) return;

      _impl.Apply(cc, null);
    }

    public void OnCCHPChange(CombatCharacter cc, int delta) {
      if (!CheckUseCase()) return;

      _impl.OnCCHPChange(cc, delta);
    }

    /// <summary>
    /// Skips the use-case check, which would fail here: UpdateHP calls this only when HP is at or
    /// below zero, so owner.Live is false.
    /// </summary>
    public bool OnCCDead(CombatCharacter cc) {
      return _impl.OnCCDead(cc);
    }

    /// <summary>
    /// Orders by ascending priority; the buff list sort uses this.
    /// </summary>
    public int CompareTo(object obj) {
      return priority.CompareTo(((Effect)obj).priority);
    }

    private bool CheckUseCase() {
      if (_impl != null && remained > 0 && owner != null && owner.Live) {
        return true;
      }
      return false;
    }

    public override string ToString() {
      return string.Format("Effect: {0} remained turns: {1}", uid, remained);
    }
  }
}
