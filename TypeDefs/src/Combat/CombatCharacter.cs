/*
 * Wraps a character for one fight. A CombatCharacterBase tracks HP, mana and base armor, and a
 * CombatCharacterBuffs holds the deck, hand, consumables and active effects. Damage and armor are
 * cached in the dmg and armor fields and rebuilt by CalculateDmgAndArmor whenever this class adds
 * or removes an effect. Specials move from a shuffled queue into the hand through RefreshHand, and
 * specials removed from the hand return to the end of that queue. Changes are reported through the
 * events when listeners are attached.
 */
using System;
using TypeDefs.Character;
using TypeDefs.Resources;
using System.Collections.Generic;
using TypeDefs.Utils;
using System.Linq;
using TypeDefs.Consumables;
using TypeDefs.Combat.Effects;

namespace TypeDefs.Combat
{

    [System.Serializable]
    public class CombatCharacter : Serializable<CombatCharacter>
	{

		//id inside combat
		public int id;
		public int teamId;

		//builtin
		public int currentEnemyID;
		public Phase phase;
		public int remainedTurnTime;
		public int waitTurns;
		/// <summary>
		/// Cached outputs of CalculateDamage and CalculateArmor; they stay stale until the next
		/// CalculateDmgAndArmor call.
		/// </summary>
		public int dmg;
		public int armor;

		private CombatCharacterBase _baseInfo;
		private CombatCharacterBuffs _buffs;

		public bool canUseSpecials;
		public bool visible;
		public bool blind;
		public bool stuned;
		public bool taunt;
		public bool ignoreNegativeEffects;
		public bool ignorePositiveEffects;

		/// <summary>
		/// Draw queue for RefreshHand. It is filled once in shuffled deck order and topped up by
		/// specials removed from the hand.
		/// </summary>
		[NonSerialized]
		private Queue<SMBase> _smsSnake;

		[NonSerialized]
		private static System.Random rnd = new System.Random();

		[NonSerialized]
		public Dictionary<Modifier.ModifierType, DynamicChance> dynamicMFs;

		#region EVENTS
		//event
		[field: NonSerialized]
		public event CombatEvents.OnAddEffect onAddEffect;
		[field: NonSerialized]
		public event CombatEvents.OnEffectAffect onEffectAffect;
		[field: NonSerialized]
		public event CombatEvents.OnRemoveEffect onRemoveEffect;
		[field: NonSerialized]
		public event CombatEvents.OnAddSpecials onAddSpecials;
		[field: NonSerialized]
		public event CombatEvents.OnAddSpecials onRemoveSpecials;
		[field: NonSerialized]
		public event CombatEvents.OnCCDead onDead;
		[field: NonSerialized]
		public event CombatEvents.OnManaChange onManaChange;
		#endregion

		#region CC_HANDLE
		public int ID { get { return id; } }
		public string UID { get { return _baseInfo.UID; } }
		public string Name { get { return _baseInfo.Name; } }
		public int Level { get { return _baseInfo.Level; } }
		public Resource EXP { get { return _baseInfo.EXP; } }
		/// <summary>
		/// Divides the summed levels by the full deck count, so null entries still count in the
		/// denominator: levels 2 and 4 plus a null give 6 / 3 = 2. An empty deck gives 0/0 in
		/// float, which is NaN.
		/// </summary>
		public float AverageSmLevel
		{
			get
			{
				int lvl = 0;
				foreach (SMBase sm in _buffs.specialsDeck)
				{
					if (sm != null && sm.lvl != null)
					{
						lvl += sm.lvl.lvl;
					}
				}
				return (float)lvl / _buffs.specialsDeck.Count;
			}
		}
		#endregion

		#region DAMAGE_ARMOR
		//time optimized recalcualtion of dmg and armor

		public void CalculateDmgAndArmor()
		{
			// Both values are set before any effect hook runs, so OnAfterDmgAndArmorCalculation
			// sees both new values.
			CalculateDamage();
			CalculateArmor();

			foreach (Effect effect in Effects)
			{
				effect.OnAfterDmgAndArmorCalculation(this);
			}
		}


		//dmg
		private void CalculateDamage()
		{

			// Starts from boost plus base DMG, then applies each effect's modifier in list order,
			// which is ascending priority. Truncation after each step makes order matter: 10 with
			// ADD 5 then MULT 1.5 gives 22, while MULT 1.5 then ADD 5 gives 20. FIELD entries are
			// ignored here.
			int value = GetMFValue(Modifier.ModifierType.DMG);

			foreach (Effect effect in Effects)
			{
				var mf = effect.GetDMGMF();
				if (mf != null)
				{
					switch (mf.type)
					{
						case ValueMF.MFType.ADD:
							value += (int)mf.value;
							break;

						case ValueMF.MFType.MULT:
							value = (int)(value * mf.value);
							break;
					}
				}
			}


			dmg = value;
		}

		//armor
		private void CalculateArmor()
		{

			// Starts from the base armor in CombatCharacterBase, so changes made through
			// UpdateArmor show up here.
			int value = _baseInfo.Armor;
			// FIELD amounts are added after all ADD and MULT steps, so multipliers never scale
			// them: base 10 with MULT 2 and FIELD 5 gives 20 + 5 = 25.
			int field = 0;

			foreach (Effect effect in Effects)
			{
				var mf = effect.GetArmorMF();
				if (mf != null)
				{
					switch (mf.type)
					{
						case ValueMF.MFType.ADD:
							value += (int)mf.value;
							break;

						case ValueMF.MFType.MULT:
							value = (int)(value * mf.value);
							break;
						case ValueMF.MFType.FIELD:

							field += (int)mf.value;
							break;

					}
				}
			}


			armor = value + field;
		}


		#endregion

		#region HP
		public int HP { get { return _baseInfo.HP; } }
		/// <summary>
		/// Sums only FIELD armor modifiers. An E_SWAP_DMG_ARMOR effect anywhere in the list makes
		/// the result 0, even if fields before it were already summed.
		/// </summary>
		public int PowerField()
		{
			int field = 0;
			foreach (Effect effect in Effects)
			{
				//don't apply or calculate power field with track effect
				if (effect.uid.Equals("E_SWAP_DMG_ARMOR", StringComparison.Ordinal))
				{
					return 0;
				}
				var mf = effect.GetArmorMF();
				if (mf != null)
				{
					switch (mf.type)
					{
						case ValueMF.MFType.FIELD:

                            field += (int)mf.value;
							break;

					}
				}
			}
			return field;
		}
		public bool Live { get { return HP > 0; } }
		public int MaxHP { get { return _baseInfo.MaxHP; } }

		#endregion

		#region MANA
		public int Mana { get { return _baseInfo.Mana; } }
		#endregion

		#region LIST
		public List<string> GearEffects { get { return _buffs.gearsEffects; } }
		public List<SMBase> Deck { get { return _buffs.specialsDeck; } }
		public List<SMBase> Hand { get { return _buffs.specialsHand; } }
		public List<Consumable> Consumables { get { return _buffs.consumables; } }
		public List<Effect> Effects { get { return _buffs.effects; } }
		#endregion

		public enum Phase {
			NONE, OFFENSE, DEFENSE, SELECT_OPP, WAIT,
			NOT_YET, ON_TURN, SELECT, NPCTurn, InitiativeDrivenTargetSelection
		}

		/// <summary>
		/// intelligence - 智能，0-1 小于0.5意味着他通常赢，反之亦然
		/// dispersion - 离散度，0-1 离散度意味着值相近时造成的随机性
		/// </summary>
		public CombatCharacter(
			int id,
			int teamID,
			CharacterBase characterBase,
			List<SMBase> activeDeck,
			List<Consumable> availableConsumables,
			Modifiers boostMFs,
			List<string> gearsEffects,
			float i = 0.5f,
			float d = 0.5f
			)
		{
			//id
			this.id = id;
			this.teamId = teamID;

			//fetch hpMF boost
			int hpBoost = 0;
			// The boost is the amount stored under key 3 of boostMFs.data if present, else 0. It
			// raises MaxHP, and HP starts full at that value.
			int hpKey = 3;
            
			if (boostMFs.data.ContainsKey(hpKey)) {
				hpBoost = boostMFs.data[hpKey].amount;
			}
			_baseInfo = new CombatCharacterBase(characterBase, hpBoost);

			_buffs = new CombatCharacterBuffs(boostMFs, availableConsumables, activeDeck, gearsEffects);


			//calculate dmg and armor
			CalculateDmgAndArmor();

			visible = true;
			canUseSpecials = true;
			stuned = false;

			//deck snake
			_smsSnake = new Queue<SMBase>();
			//random sequence
			var shuffledSmsDeck = _buffs.specialsDeck.OrderBy(item => rnd.Next()).ToList();
			// Sorting on a fresh random key per item shuffles the deck; the queue holds the deck's
			// own special objects.
			foreach (var sm in shuffledSmsDeck)
			{
				_smsSnake.Enqueue(sm);
			}

			//validate intelligence and dispersion
			if (i <= 0)
			{
				i = 0.5f;
			}

			if (d <= 0)
			{
				d = 0.5f;
			}

			// i and d become DynamicChance's length and k arguments, after non-positive values
			// were replaced by 0.5.
			dynamicMFs = new Dictionary<Modifier.ModifierType, DynamicChance>();
			dynamicMFs.Add(Modifier.ModifierType.CRIT, new DynamicChance(GetMFValue(Modifier.ModifierType.CRIT), i, d));
			dynamicMFs.Add(Modifier.ModifierType.DODGE, new DynamicChance(GetMFValue(Modifier.ModifierType.DODGE), i, d));
		}

		/// <summary>
		/// Removes a random hand card and requeues it. onRemoveSpecials fires even when the hand
		/// was empty, passing null.
		/// </summary>
		public void RemoveRandomSpecial()
		{
			SMBase matchingSM = _buffs.RemoveRandomSpecial();
			// returning SM to the end of the snake queue
			if (matchingSM != null)
			{
				_smsSnake.Enqueue(matchingSM);
			}

			if (onRemoveSpecials != null)
			{
				onRemoveSpecials(this, matchingSM);
			}
		}

		/// <summary>
		/// Matches the first hand card by ordinal uid; with no match the event still fires with
		/// null.
		/// </summary>
		public void RemoveSpecial(string uid)
		{
			SMBase matchingSM = _buffs.RemoveSpecial(uid);
			// returning SM to the end of the snake queue
			if (matchingSM != null)
			{
				_smsSnake.Enqueue(matchingSM);
			}

			if (onRemoveSpecials != null)
			{
				onRemoveSpecials(this, matchingSM);
			}
		}

		/// <summary>
		/// Null specials raise no event. Adding a special does not take it out of the draw queue.
		/// </summary>
		public void AddSpecial(SMBase special)
		{
			if (special != null)
			{
				SMBase sm = _buffs.AddSpecial(special);
				if (onAddSpecials != null)
				{
					onAddSpecials(this, sm);
				}
			}
		}

		/// <summary>
		/// Every effect is told of the delta after base HP changes.
		/// </summary>
		public void UpdateHP(int delta)
		{
			//base hp
			_baseInfo.UpdateHP(delta);

			foreach (var effect in Effects)
			{
				effect.OnCCHPChange(this, delta);
			}

            // Effects get OnCCDead in list order until one returns true. HP is then checked again,
            // so an effect that heals the character stops onDead from firing.
            if (HP <= 0) {
                foreach (Effect effect in Effects) {
                    if (effect.OnCCDead(this)) {
                        break;
                    }
                }

                if (HP <= 0) {
                    if (onDead != null) {
                        onDead(this);
                    }
                }
            }
			
		}

		/// <summary>
		/// Changes base armor only; the armor field picks up the change at the next
		/// CalculateDmgAndArmor.
		/// </summary>
		public void UpdateArmor(int val)
		{
			_baseInfo.UpdateArmor(val);
		}

		public bool RemoveConsumable(string uid)
		{
			return _buffs.RemoveConsumable(uid);
		}

        #region EFFECTS


        /// <summary>
        /// HP change and death handling run before onEffectAffect reports the change with this
        /// character as aim.
        /// </summary>
        public void ApplyEffectAffect(int owner, int deltaHP)
		{
			UpdateHP(deltaHP);
			if (onEffectAffect != null)
			{
				onEffectAffect(new EffectAffect
				{
					deltaHP = deltaHP,
					aim = ID
				});
			}
		}

		//dissipate dead effects
		public void OnTurnEndEffects(TypeDefs.Combat.TurnResult result)
		{
			// Dead effects are gathered first so that removals do not disturb the scan of Effects.
			List<Effect> dead = new List<Effect>();

			for (int i = 0; i < Effects.Count; i++)
			{
                if (!Effects[i].alive) {
                    dead.Add(Effects[i]);
                }
			}

			for (int i = 0; i < dead.Count; i++)
			{
                dead[i].OnRemove();
				Effects.Remove(dead[i]);
				CalculateDmgAndArmor();
				if (onRemoveEffect != null)
				{
					onRemoveEffect(this, dead[i]);
				}
			}
		}

		public bool HasEffect(string uid)
		{
			return _buffs.HasEffect(uid);
		}

		public bool AddEffect(Effect effect)
		{
            if (Live) {
                //filter effects

                bool shouldApply = true;

                // An ignore flag blocks effects of its impact unless they are irremovable; any
                // other impact passes the filter.
                switch (effect.impact) {
                    case EValsBase.Impact.NEGATIVE:
                        shouldApply &= !this.ignoreNegativeEffects || effect.irremovable;
                        break;
                    case EValsBase.Impact.POSITIVE:
                        shouldApply &= !this.ignorePositiveEffects || effect.irremovable;
                        break;
                }

                if (!shouldApply) {
                    return false;
                }

                if (effect.remained > 0) {
                    _buffs.AddEffect(effect);

                    // owner is set before recalculating because Effect yields modifiers only when
                    // it has a live owner.
                    effect.owner = this;

                    CalculateDmgAndArmor();

                    if (onAddEffect != null) {
                        onAddEffect(this, effect);
                    }

                    return true;
                }
            }

            return false;
		}

		/// <summary>
		/// Returns false with no side effects when the effect is not present.
		/// </summary>
		public bool RemoveEffect(Effect effect)
		{
			if (Effects.Contains(effect))
			{
				effect.OnRemove();

				Effects.Remove(effect);
				CalculateDmgAndArmor();
				if (onRemoveEffect != null)
				{
					onRemoveEffect(this, effect);
				}
				return true;
			}
			else return false;
		}

		/// <summary>
		/// Like RemoveEffect, this runs OnRemove and recalculates damage and armor for each removed effect.
		/// </summary>
		public void RemoveAllEffects()
		{
            // Effects are collected first because removing them inside the foreach would break its
            // enumerator; irremovable effects stay in place.
            List<Effect> removableEffects = new List<Effect>();
            
			foreach (Effect effect in Effects)
			{
				if (!effect.irremovable)
				{
                    removableEffects.Add(effect);
				}
            }
            
            foreach(Effect effect in removableEffects)
            {
                effect.OnRemove();
                Effects.Remove(effect);
                CalculateDmgAndArmor();
                if (onRemoveEffect != null)
                {
                    onRemoveEffect(this, effect);
                }
            }

            removableEffects.Clear();
		}

		#endregion

		/// <summary>
		/// Without exactSM, dequeues until the hand holds handCardNum cards or the queue empties;
		/// null entries are used up without filling a slot. With exactSM, each uid found in the
		/// deck is added regardless of hand size.
		/// </summary>
		public void RefreshHand(int handCardNum, List<string> exactSM = null)
		{
            //character deck snake drills sms according to remained time (sms cooldown)
            if (exactSM == null) {
                if (Hand.Count < handCardNum) {
                    while (Hand.Count < handCardNum && _smsSnake.Count > 0) {
                        SMBase sm = _smsSnake.Dequeue();

                        if (sm != null) {
                            AddSpecial(sm);
                        }
                    }
                }
            }
            else {
                foreach (string uid in exactSM) {
                    SMBase sm = _buffs.GetDeckMoveByUID(uid);

                    if (sm != null) {
                        AddSpecial(sm);
                    }
                }
            }
		}

		public SMBase GetHandMoveByUID(string uid)
		{
			return _buffs.GetHandMoveByUID(uid);
		}

		public void OnDamage(int damage)
		{
			UpdateHP(-damage);
		}

		/// <summary>
		/// Boost plus base value: a boost of 5 and a base of 20 give 25.
		/// </summary>
		public int GetMFValue(Modifier.ModifierType type)
		{
			int value = _buffs.GetBoostMF(type);
			return value + _baseInfo.GetBaseMFValue(type);
		}

		/// <summary>
		/// Drains mana to zero and then adds value, so a negative value ends at 0. The event gets
		/// value minus the old mana: mana 7 set to 3 reports -4.
		/// </summary>
		public void SetMana(int value)
		{
			int dif = value - _baseInfo.Mana;
			_baseInfo.UpdateMana(-_baseInfo.Mana);
			_baseInfo.UpdateMana(value);
			if (onManaChange != null)
			{
				onManaChange(this, dif);
			}
		}

		/// <summary>
		/// The event reports mana as passed in, even if UpdateMana clamps the result at zero.
		/// </summary>
		public void AddMana(int mana)
		{
			_baseInfo.UpdateMana(mana);
			if (onManaChange != null)
			{
				onManaChange(this, mana);
			}
		}

		public bool HasMana(int mana)
		{
			return _baseInfo.HasMana(mana);
		}

		/// <summary>
		/// Deducts only when HasMana allows it; otherwise nothing changes and no event fires.
		/// </summary>
		public bool PayMana(int mana)
		{
			if (HasMana(mana))
			{
				_baseInfo.UpdateMana(-mana);
				if (onManaChange != null)
				{
					onManaChange(this, mana);
				}
				return true;
			}
			else return false;

		}

		public override string ToString()
		{
			return string.Format("Combat Character: {0} Phase: {1} Enemy: {2}", _baseInfo.UID, phase, currentEnemyID);
		}

        #region EFFECTS VALUE MF

        #region EFFECTS VALUE MF CLASS
        /// <summary>
        /// Effect modifier: ADD adds to the running total and MULT scales it. FIELD is summed and
        /// added to armor last, and is ignored for damage.
        /// </summary>
        public class ValueMF
        {
            public enum MFType {
                ADD,
                MULT,
                FIELD
            }

            public MFType type;
            public float value;
            public ValueMF(MFType type, float value)
            {
                this.type = type;
                this.value = value;
            }
        }
        #endregion

        #endregion
    }
}
