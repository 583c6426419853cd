/*
 * Holds a combat character's changing HP, mana and base armor next to the CharacterBase it was
 * built from, and exposes that character's identity and base modifiers read-only. HP starts at
 * MaxHP, mana and armor start at zero, and each Update method applies a delta with its own clamp.
 */
using TypeDefs.Character;
using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Combat
{
    [System.Serializable]
	public class CombatCharacterBase : Serializable<CombatCharacterBase>
	{
		private CharacterBase _baseInfo;
		private int _hp;
		private int _mana;
		private int _armor;
		private int _hpMF; // hpMF - Modifier boost, not final one

		public string UID { get { return _baseInfo.uid; } }
		public string Name { get { return _baseInfo.name; } }
		public int Level { get { return _baseInfo.level; } }
		public Resource EXP { get { return _baseInfo.experience; } }

		public int HP { get { return _hp; } }
		public int Mana { get { return _mana; } }
        /// <summary>
        /// Zero or negative amounts always pass.
        /// </summary>
        public bool HasMana(int amount)
        {
            return amount <= _mana;
        }
		public int Armor { get { return _armor; } }
		public int GetBaseMFValue(Modifier.ModifierType type) { return _baseInfo.mfs.GetMF(type).amount; }
		public int MaxHP { get { return _baseInfo.mfs.GetMF(Modifier.ModifierType.HP).amount + _hpMF; } }

		public bool Live { get { return _hp > 0; } }
        /// <summary>
        /// _hpMF is assigned before _hp because MaxHP reads it.
        /// </summary>
        public CombatCharacterBase(CharacterBase characterBase, int hpMF)
		{
			_baseInfo = characterBase;
            _hpMF = hpMF;
			_hp = MaxHP;
			_mana = _armor = 0;
		}

		/// <summary>
		/// Caps HP at MaxHP but sets no floor, so HP may go below zero.
		/// </summary>
		public void UpdateHP(int deltaValue)
		{
			_hp += deltaValue;
			if (_hp > MaxHP) {
				_hp = MaxHP;
			}
		}

		/// <summary>
		/// Mana and armor are floored at zero with no cap: mana 3 after UpdateMana(-5) becomes 0.
		/// </summary>
		public void UpdateMana(int val)
		{
			_mana += val;
			if (_mana < 0)
			{
				_mana = 0;
			}
		}

		public void UpdateArmor(int val)
		{
			_armor += val;
			if (_armor < 0)
			{
				_armor = 0;
			}
		}
	}
}
