/*
 * Holds the contents of one reward as separate lists of resources, pair lists, gear, character
 * uids, chest types and skin pairs. The parameterless constructor starts every list empty. The
 * copy constructor builds a separate set of lists from another reward. Multiply scales resource
 * counts in place, and UpdateChests swaps the chest list for a copy of a given one.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Combat;
using TypeDefs.Consumables;
using TypeDefs.Craft;
using TypeDefs.Resources;
using TypeDefs.Utils;
using ChestType = TypeDefs.Consumables.ChestInfo.ChestType;


namespace TypeDefs.General
{
    /// <summary>
    /// Класс описывает награду полученную пользователем за выполнение тех или иных действий
    /// </summary>
    [Serializable]
    public class Reward : Serializable<Reward>
    {
        public List<Resource> ress { get; set; }

        public List<StringINTPair> sms { get; set; }

        public List<StringINTPair> consums { get; set; }

        public List<Gear> gears { get; set; }

        public List<string> characters { get; set; }

        public List<ChestType> chests { get; set; }

        public List<StringPair> skins { get; set; } // Pair(charUid, skinUid)

        public Reward()
        {
            this.ress = new List<Resource>();
            this.sms = new List<StringINTPair>();
            this.consums = new List<StringINTPair>();
            this.gears = new List<Gear>();
            this.characters = new List<string>();
            this.chests = new List<ChestType>();
            this.skins = new List<StringPair>();
        }

        /// <summary>
        /// Each list from other is rebuilt as a new list. Resources, the pairs in sms and consums,
        /// and gears go through their copy constructors, while characters, chests and skins entries
        /// are added directly. A list that is null in other, or every list when other is null,
        /// stays null here, because this constructor does not run the parameterless one.
        /// </summary>
        public Reward(Reward other)
        {
            if (this == other) return;

            if (other != null)
            {
                if (other.ress != null)
                {
                    this.ress = new List<Resource>();
                    foreach (var res in other.ress)
                    {
                        this.ress.Add(new Resource(res));
                    }
                }
                if (other.sms != null)
                {
                    this.sms = new List<StringINTPair>();
                    foreach (var sm in other.sms)
                    {
                        this.sms.Add(new StringINTPair(sm));
                    }
                }
                if (other.consums != null)
                {
                    this.consums = new List<StringINTPair>();
                    foreach (var consum in other.consums)
                    {
                        this.consums.Add(new StringINTPair(consum));
                    }
                }
                if (other.gears != null)
                {
                    this.gears = new List<Gear>();
                    foreach (var gear in other.gears)
                    {
                        this.gears.Add(new Gear(gear));
                    }
                }
                if (other.characters != null)
                {
                    this.characters = new List<string>();
                    foreach (var ch in other.characters)
                    {
                        this.characters.Add(ch);
                    }
                }
                if (other.chests != null)
                {
                    this.chests = new List<ChestType>();
                    foreach (var chest in other.chests)
                    {
                        this.chests.Add(chest);
                    }
                }
                if (other.skins != null)
                {
                    this.skins = new List<StringPair>();
                    foreach (var skin in other.skins)
                    {
                        this.skins.Add(skin);
                    }
                }

            }
        }

        /// <summary>
        /// Scales each resource count by coef in place and leaves every other list unchanged; a
        /// null ress makes this do nothing.
        /// </summary>
        public void Multiply(float coef)
        {
            if (ress != null)
            {
                foreach (Resource res in ress)
                {
                    // Clan points, clan experience and challenge points keep their count whatever
                    // the coefficient.
                    if (res.type == ResType.CLAN_POINTS || res.type == ResType.CLAN_XP ||
                        res.type == ResType.CHALLENGE_PTS)
                        continue;
                    // Halves round away from zero: 15 × 1.5 = 22.5 is stored as 23, and 5 × 0.5 =
                    // 2.5 is stored as 3.
                    res.count = (int)Math.Round(res.count * coef, MidpointRounding.AwayFromZero);
                }
            }
        }

        /// <summary>
        /// The chest list is a copy, so later changes to newChestTypes do not reach this reward. A
        /// null argument makes the List constructor throw.
        /// </summary>
        public void UpdateChests(List<ChestType> newChestTypes)
        {
            this.chests = new List<ChestType>(newChestTypes);
        }
    }
}
