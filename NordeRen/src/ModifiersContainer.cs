/*
 * Shows a character's four combat stats (damage, health, crit and dodge) for a given level, each
 * followed by the summed bonus from the character's gear inside a tinted color tag. Base values
 * come from the character info for the chosen level, and gear bonuses come from a dictionary built
 * over all equipped gear. Each label is then written by the same formatter.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TypeDefs.Character;
using TypeDefs.Craft;


namespace NordeRen
{
	public class ModifiersContainer : MonoBehaviour
	{
		public Text damageLabel;
		public Text healthLabel;
		public Text critChanceLabel;
		public Text dodgeChanceLabel;
		public Text[] descLabels;

		private string _additionalModifiersColor = "A5EA18FF";

		public void InitModifiers(CharInfo charInfo, TypeDefs.Character.Character character, int forceLvl = -1, bool forcedGreyColor = false)
		{
			// With no character the level is 1 and gear is skipped; a forced level above 0
			// overrides the character's own level.
			int levelInUse = 1;
			if(character != null)
			{
				levelInUse = forceLvl > 0 ? forceLvl : character.Level;
			}

			if(forcedGreyColor)
			{
				// The grey stays on the field for later calls on this instance.
				_additionalModifiersColor = "96A0A7";
			}

			var modifiers = charInfo.GetMFSForLevel(character == null ? 1 : levelInUse);
			var modifiersOfGears = GetModifiersOfGears(character == null ? null : character.Gears);

			SetModifierLabel(damageLabel, Modifier.ModifierType.DMG, modifiers, modifiersOfGears);
			SetModifierLabel(healthLabel, Modifier.ModifierType.HP, modifiers, modifiersOfGears);
			SetModifierLabel(critChanceLabel, Modifier.ModifierType.CRIT, modifiers, modifiersOfGears);
			SetModifierLabel(dodgeChanceLabel, Modifier.ModifierType.DODGE, modifiers, modifiersOfGears);
		}

		public void SetModifiersColor(Color color)
		{
			// A fully transparent color or an empty label set leaves the colors unchanged.
			if(color.a == 0f || descLabels == null || descLabels.Length == 0)
			{
				return;
			}

			for(int i = 0; i < descLabels.Length; i++)
			{
				descLabels[i].color = color;
			}
		}

		private void SetModifierLabel(Text label, Modifier.ModifierType modifierType, Modifiers modifiers, Dictionary<Modifier.ModifierType, int> modifGearsDict, Modifiers modifiersNew = null)
		{
			var amount = modifiers.GetMF(modifierType).amount;
			label.text = amount.ToString();

			if(modifierType == Modifier.ModifierType.CRIT || modifierType == Modifier.ModifierType.DODGE)
			{
				label.text += "%";
			}

			string additionalModifierAmountFormat = " (+{0})";
			// A gear bonus is appended only when some gear boosts this type; for example, DMG 40
			// with +5 shows "40 (+5)", CRIT 12 with -2 shows "12% (-2%)", and a total of 0 shows "
			// (+0)".
			if(modifGearsDict.ContainsKey(modifierType))
			{
				if(modifGearsDict[modifierType] < 0)
				{
					additionalModifierAmountFormat = " ({0})";
				}

				if(modifierType == Modifier.ModifierType.CRIT || modifierType == Modifier.ModifierType.DODGE)
				{
					if(modifGearsDict[modifierType] < 0)
					{
						additionalModifierAmountFormat = " ({0}%)";
					}
					else
					{
						additionalModifierAmountFormat = " (+{0}%)";
					}
				}

				label.text += "<color=#" + _additionalModifiersColor + ">" + string.Format(additionalModifierAmountFormat, modifGearsDict[modifierType]) + "</color>";
			}

			// An optional second set of modifiers adds a green "+ diff" only when it raises the
			// value; for example, 40 against 46 appends " + 6".
			if(modifiersNew != null)
			{
				var newAmount = modifiersNew.GetMF(modifierType).amount;
				var diff = newAmount - amount;
				if(diff > 0)
				{
					label.text += "<color=green> + " + diff + "</color>";
					if(modifierType == Modifier.ModifierType.CRIT || modifierType == Modifier.ModifierType.DODGE)
					{
						label.text += "%";
					}
				}
			}
		}

		private Dictionary<Modifier.ModifierType, int> GetModifiersOfGears(List<Gear> gearsList)
		{
			var modifGearsDict = new Dictionary<Modifier.ModifierType, int>();

			if(gearsList == null)
			{
				return modifGearsDict;
			}

			foreach(var gear in gearsList)
			{
				foreach(var mf in gear.boost)
				{
					// Only the four displayed types are summed; boosts of any other type are
					// ignored.
					if(mf.type == Modifier.ModifierType.DMG || mf.type == Modifier.ModifierType.HP ||
					   mf.type == Modifier.ModifierType.CRIT || mf.type == Modifier.ModifierType.DODGE)
					{
						if(modifGearsDict.ContainsKey(mf.type))
						{
							modifGearsDict[mf.type] += mf.amount;
						}
						else
						{
							modifGearsDict.Add(mf.type, mf.amount);
						}
					}
				}
			}

			return modifGearsDict;
		}
	}
}
