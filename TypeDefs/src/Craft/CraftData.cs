/*
 * Declares per-league crafting configuration and the gear it produces. CraftInfo lists weighted
 * modifier options and costs for a league. CraftPreset and GearSpriteNameInfo describe fixed
 * scenarios and naming. Gear is an item with modifiers, durability, rarity and effects, stored
 * either in a list or in a dictionary keyed by name.
 */
using System;
using System.Collections.Generic;

using TypeDefs.Character;
using TypeDefs.Craft.Upgrade;
using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Craft
{
	[Serializable]
	public class CraftInfo : Serializable<CraftInfo>
	{
		public int leagueUID { get; set; }
		public double x2coef { get; set; }
		public double x3coef { get; set; }
		public Resource durability { get; set; }
		public List<CraftMFInfo> info { get; set; }
		public List<Resource> craftCost { get; set; }

		public CraftAdditionalEffectInfo addEffects { get; set; }
	}

	[Serializable]
	public class CraftMFInfo : Serializable<CraftMFInfo>
	{
		public Modifier.ModifierType type { get; set; }
		public int val { get; set; }
		public int weight { get; set; }

		public override string ToString()
		{
			return string.Format("CraftMFInfo: Type: {0} Val: {1} Weight: {2}", type, val, weight);
		}
	}

	public class CraftPreset
	{
		public List<Modifier> mfs { get; set; }
		public string effect { get; set; }

		public CraftPreset(){}

		/// <summary>
		/// Builds a new Modifier from each source modifier, so the copy's list is separate from the
		/// source's; other.mfs must not be null.
		/// </summary>
		public CraftPreset(CraftPreset other)
		{
			mfs = new List<Modifier>();
			foreach (Modifier mf in other.mfs)
			{
				mfs.Add(new Modifier(mf));
			}
			effect = other.effect;
		}
	}

	public class GearSpriteNameInfo
	{
		public string name {get;set;}
		public string spriteName {get;set;}
		public List<Modifier.ModifierType> types {get;set;}
	}

	[Serializable]
	public class GearCollection : Serializable<GearCollection>
	{
		public List<Gear> collection { get; set; }

		public GearCollection()
		{
			this.collection = new List<Gear>();

		}

		public GearCollection(List<Gear> items)
		{
			this.collection = items;
		}
	}

	[System.Serializable]
	public class GearDictionary : Serializable<GearDictionary>
	{
		private Dictionary<string, Gear> gears;

		public GearDictionary() { }

		/// <summary>
		/// Creates the dictionary on first use and keys gears by name; a second gear with the same
		/// name is rejected with false.
		/// </summary>
		public bool Add(Gear gear)
		{
			if (gears == null)
				gears = new Dictionary<string, Gear>();
			if (gears.ContainsKey(gear.name))
				return false;
			else
				gears.Add(gear.name, gear); return true;
		}

		public Gear Get(string id)
		{
			if (gears == null || !gears.ContainsKey(id))
				return null;
			return this.gears[id];
		}

	}

	[Serializable]
	public class Gear : Serializable<Gear>
	{
		/// <summary>
		/// Left out of both binary and XML serialization.
		/// </summary>
		[System.NonSerialized][System.Xml.Serialization.XmlIgnore]
		public long charID;

		

		/// <summary>
		/// Skipped only by the XML serializer.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public Guid guid { get; set; }

		public string sprite { get; set; }
		public string name { get; set; } //uid
		
		public List<Modifier> boost { get; set; }
		public Resource durability { get; set; }
		
		public Rarity rarity { get; set; }

		public List<string> effects { get; set; }
		public string effectIcon { get; set; }

		public string equipedOnChar { get; set; }

		public int group {get;set;}

		public enum Rarity
		{
			COMMON,
			RARE,
			EPIC,
			LEGENDARY
		}

		public Gear() { }

		/// <summary>
		/// Copies a gear under a new Guid, building new Resource and Modifier objects;
		/// equipedOnChar, group and charID are not copied. The source's boost and effects must be
		/// non-null.
		/// </summary>
		public Gear(Gear gear)
		{
			this.guid = Guid.NewGuid();
			this.sprite = gear.sprite;
			this.name = gear.name;
			this.durability = new Resource(gear.durability);
			this.rarity = gear.rarity;
			this.boost = new List<Modifier>();
			foreach (Modifier mf in gear.boost)
			{
				this.boost.Add(new Modifier(mf));
			}
			this.effects = new List<string>(gear.effects);
			this.effectIcon = gear.effectIcon;
		}

		/// <summary>
		/// Stores mfs and dur as passed, not copied; effects is copied into a new list, or an empty
		/// list when null.
		/// </summary>
		public Gear(Guid guid, List<Modifier> mfs, Resource dur, Rarity rarity, string name, string spriteName, List<string> effects, string effectIcon, string equipedOn)
		{   
			this.guid = guid;
			this.boost = mfs;
			this.durability = dur;
			this.rarity = rarity;
			this.sprite = spriteName;
			this.name = name;
			if (effects != null)
			{
				this.effects = new List<string>(effects);
			}
			else
			{
				this.effects = new List<string>();
			}
			this.effectIcon = effectIcon;
			this.equipedOnChar = equipedOn;
		}

		/// <summary>
		/// durability must be set, since its counts go into the text.
		/// </summary>
		public override string ToString()
		{
			string mfs = "";
			if (boost != null)
			{
				for (int i = 0; i < boost.Count; i++)
				{
					mfs += boost[i].ToString() + "\t";
				}
			}
			return string.Format("Gear: {0} {1} {2} MF BOOST: {3} Equiped {4}", name, sprite, durability.count + " / " + durability.maxCount, mfs, equipedOnChar);
		}
	}
}
