/*
 * Keeps the per-fight collections of a combat character: boost modifiers, consumables, the special
 * deck and hand, gear effect ids and active effects. The constructor stores the passed lists
 * themselves and creates an empty hand and an empty effect list. Lookups and removals match uids
 * with ordinal comparison and act on the first match only, returning null or false when nothing
 * matches.
 */
using TypeDefs.Character;
using TypeDefs.Consumables;
using System.Collections.Generic;
using TypeDefs.Utils;


namespace TypeDefs.Combat {
  [System.Serializable]
  public class CombatCharacterBuffs : Serializable<CombatCharacterBuffs> {
    public Modifiers mfBoost;
    public List<Consumable> consumables;
    public List<SMBase> specialsDeck;
    public List<string> gearsEffects;
    public List<SMBase> specialsHand;
    public List<Effect> effects;

    [System.NonSerialized]
    private static System.Random rnd = new System.Random();

    public CombatCharacterBuffs(Modifiers mfBoost, List<Consumable> cons, List<SMBase> specDeck, List<string> gearsEffects) {
      this.mfBoost = mfBoost;
      this.consumables = cons;
      this.specialsDeck = specDeck;
      this.gearsEffects = gearsEffects;

      specialsHand = new List<SMBase>();
      effects = new List<Effect>();
    }

    public int GetBoostMF(Modifier.ModifierType type) {
      return mfBoost.GetMF(type).amount;
    }

    public SMBase RemoveRandomSpecial() {
      int count = specialsHand.Count;

      if (count > 0) {
        // Picks a uniform index from 0 to count - 1; an empty hand returns null.
        int ind = rnd.Next(0, count);
        SMBase matchingSM = specialsHand[ind];

        specialsHand.RemoveAt(ind);

        return matchingSM;
      }
      else return null;
    }

    public SMBase RemoveSpecial(string uid) {
      for (int i = 0; i < specialsHand.Count; i++) {
        if(specialsHand[i].uid.Equals(uid, System.StringComparison.Ordinal)) {
          SMBase matchingSM = specialsHand[i];

          specialsHand.RemoveAt(i);

          return matchingSM;
        }
      }

      return null;
    }

    public SMBase AddSpecial(SMBase sm) {
      specialsHand.Add(sm);

      return sm;
    }

    public SMBase GetDeckMoveByUID(string uid) {
      // Null or empty uids return null without searching.
      if (string.IsNullOrEmpty(uid)) return null;

      for (int i = 0; i < specialsDeck.Count; i++) {
        if (specialsDeck[i].uid.Equals(uid, System.StringComparison.Ordinal)) {
          return specialsDeck[i];
        }
      }

      return null;
    }

    public SMBase GetHandMoveByUID(string uid) {
      if (string.IsNullOrEmpty(uid)) return null;

      for (int i = 0; i < specialsHand.Count; i++) {
        if (specialsHand[i].uid.Equals(uid, System.StringComparison.Ordinal)) {
          return specialsHand[i];
        }
      }

      return null;
    }

    /// <summary>
    /// Removes only the first consumable whose uid matches.
    /// </summary>
    public bool RemoveConsumable(string uid) {
      for (int i = 0; i < consumables.Count; i++) {
        if (consumables[i].data.uid.Equals(uid, System.StringComparison.Ordinal)) {
          consumables.RemoveAt(i);
          return true;
        }
      }

      return false;
    }
    
    public bool HasEffect(string uid) {
      for (int i = 0; i < effects.Count; i++) {
        if(effects[i].uid.Equals(uid, System.StringComparison.Ordinal)) return true;
      }

      return false;
    }

    /// <summary>
    /// Marks the effect alive and re-sorts the list by ascending priority through Effect.CompareTo.
    /// List.Sort is not stable, so effects with equal priority may change order. Always returns
    /// true.
    /// </summary>
    public bool AddEffect(Effect effect) {
      effects.Add(effect);
      effect.alive = true;
      effects.Sort();

      return true;
    }

    private bool RemoveEffect(Effect effect) {
      if (effects.Contains(effect)) {
        effects.Remove(effect);

        return true;
      }
      else return false;
    }
  }
}
