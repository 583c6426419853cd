/*
 * Checks rules of the TypeDefs library directly, with no engine involved. The rules covered are
 * byte round trips of profiles and combat state, resource and consumable accounting, chest
 * unboxing, DynamicChance, and how a CombatCharacter combines HP, damage and armor from effects.
 * ValueEffect returns fixed modifiers and can revive a fighter a set number of times. MakeEffect
 * wraps it in an Effect with a priority, impact and remaining count, and MakeFighter builds a
 * fighter from DMG and HP modifiers plus an HP boost. Each test builds its own objects, so nothing
 * is shared between tests.
 */
using System.Collections.Generic;
using System.Linq;
using TypeDefs.Character;
using TypeDefs.Combat;
using TypeDefs.Combat.Effects;
using TypeDefs.Consumables;
using TypeDefs.Craft;
using TypeDefs.General;
using TypeDefs.Resources;
using TypeDefs.Utils;
using Xunit;

namespace NordeRen.Tests
{
    /// <summary>
    /// Rules of the shared data library that the client's jobs and the server stand-in rely on.
    /// </summary>
    public class TypeDefsRulesTests
    {
        /// <summary>
        /// Returns whatever modifiers its fields hold. On a death it uses up one save, heals 10 and
        /// returns true; with no saves left it returns false.
        /// </summary>
        class ValueEffect : AEffectImplementation
        {
            public CombatCharacter.ValueMF dmg, armor;
            public int saves;
            public override CombatCharacter.ValueMF GetDMGMF() { return dmg; }
            public override CombatCharacter.ValueMF GetArmorMF() { return armor; }
            public override bool OnCCDead(CombatCharacter cc)
            {
                if (saves == 0) return false;
                saves--;
                cc.UpdateHP(10);
                return true;
            }
        }

        /// <summary>
        /// The eUID is built from the priority, so priority 2 gives "E2". remained defaults to 3,
        /// so the effect is not spent unless a test asks for that.
        /// </summary>
        static Effect MakeEffect(int priority, ValueEffect impl, EValsBase.Impact impact = EValsBase.Impact.POSITIVE, int remained = 3)
        {
            var effect = new Effect(new EInfo { eValsBase = new EValsBase { eUID = "E" + priority, impact = impact, priority = priority } });
            effect.remained = remained;
            effect.SetImplementation(impl);
            return effect;
        }

        /// <summary>
        /// With hp 100 and hpBoost 20 the fighter starts at 120 HP. The boost is passed apart from
        /// the base character, which carries no specials or consumables.
        /// </summary>
        static CombatCharacter MakeFighter(int id, int dmg, int hp, int hpBoost = 0)
        {
            var mfs = new Modifiers(new List<Modifier> { new Modifier(Modifier.ModifierType.DMG, dmg), new Modifier(Modifier.ModifierType.HP, hp) });
            var ch = new Character("C" + id, "Name", 1, mfs, new List<SMInfo.SMType>());
            var boost = new Modifiers(new List<Modifier> { new Modifier(Modifier.ModifierType.HP, hpBoost) });
            return new CombatCharacter(id, 1, ch.Base, new List<SMBase>(), new List<Consumable>(), boost, new List<string>());
        }

        static Consumable Potion(int amount)
        {
            return new Consumable(new ConsumableData { uid = "POTION" }, amount);
        }

        [Fact]
        public void UserProfile_RoundTripsThroughBytes_WithStartingResources()
        {
            // A new profile is expected to start at league -1 with 500 gold and 150 gems, and
            // these must survive the byte round trip.
            var profile = new UserProfile("imei-1") { ID = 42, Name = "Player7" };
            profile.Inventory.AddConsumable(Potion(2));

            UserProfile copy = Serializable<UserProfile>.FromByteArray(profile.ToByteArray());

            Assert.Equal(42, copy.ID);
            Assert.Equal("imei-1", copy.IMEI);
            Assert.Equal(-1, copy.LeagueUID);
            Assert.Equal(500, copy.Inventory.GetResCount(ResType.GOLD));
            Assert.Equal(150, copy.Inventory.GetResCount(ResType.GEMS));
            Assert.Equal(2, copy.Inventory.GetConsumable("POTION").amount);
            Assert.True(copy.IsFreeNameChange());
        }

        [Fact]
        public void AddRes_StoresACopyOfANewTypeAndStacksAnExistingOne()
        {
            var inv = new UserInventory();
            var gold = new Resource(ResType.GOLD, 10);
            inv.AddRes(gold);
            // Changing the first object after adding it has no effect on the total, which stays at
            // 15 instead of 1005, so the inventory stored a copy.
            gold.count = 1000;
            inv.AddRes(new Resource(ResType.GOLD, 5));

            Assert.Equal(15, inv.GetResCount(ResType.GOLD));
            Assert.Equal(0, inv.GetResCount(ResType.GEMS));
        }

        [Fact]
        public void NotEnoughResource_FailsHasRes_AndPayingClampsToZeroButReportsTheFullPrice()
        {
            var inv = new UserInventory();
            inv.AddRes(new Resource(ResType.GEMS, 30));
            int reported = 0;
            // The handler records the amount with a sign: positive when added, negative when taken
            // away.
            inv.onRessChange += (added, res) => reported = added ? res.count : -res.count;

            Assert.False(inv.HasRes(new Resource(ResType.GEMS, 50)));
            Assert.True(inv.HasRes(new Resource(ResType.GEMS, 30)));
            // Paying 50 while holding 30 clamps the balance to 0, yet the event still reports the
            // full -50.
            inv.PayRes(new Resource(ResType.GEMS, 50));

            Assert.Equal(0, inv.GetResCount(ResType.GEMS));
            Assert.Equal(-50, reported);
        }

        [Fact]
        public void Consumables_StackAndAreRemovedOnlyWhenEnoughAreHeld()
        {
            var inv = new UserInventory();
            inv.AddConsumable(Potion(1));
            inv.AddConsumable(Potion(1));
            int removed = 0;
            inv.onConsumChange += (added, cs) => { if (!added) removed = cs.amount; };

            // Asking for 3 when only 2 are held fails and leaves all 2 in place.
            Assert.False(inv.RemoveConsumable("POTION", 3));
            Assert.Equal(2, inv.GetConsumable("POTION").amount);

            Assert.True(inv.RemoveConsumable("POTION", 2));
            Assert.Equal(2, removed);
            Assert.False(inv.HasConsumable("POTION"));
            Assert.Equal(0, inv.ConsumableAmount);

            // A loadout asking for more than is held takes nothing, not the units before the shortfall.
            var profile = new UserProfile("imei-1");
            profile.Inventory.AddConsumable(Potion(1));
            // Two potions are asked for but one is held, so the call fails, the potion stays at 1
            // and no active consumable is set.
            Assert.False(profile.SetActiveConsumables(new[] { "POTION", "POTION" }));
            Assert.Equal(1, profile.Inventory.GetConsumable("POTION").amount);
            Assert.Empty(profile.ActiveConsumables);
        }

        [Fact]
        public void MissingResInfo_ListsOnlyTheShortfall()
        {
            var profile = new UserProfile("imei-2");
            // 620 gold against 500 held leaves a shortfall of 120. The 150 gems cover the 100
            // asked, so gems are not listed.
            ResourceList missing = profile.GetMissingResInfo(new List<Resource> { new Resource(ResType.GOLD, 620), new Resource(ResType.GEMS, 100) });

            Resource gold = Assert.Single(missing.ress);
            Assert.Equal(ResType.GOLD, gold.type);
            Assert.Equal(120, gold.count);
            // maxCount comes out as 500, the same as the gold held.
            Assert.Equal(500, gold.maxCount);
        }

        [Fact]
        public void Unbox_RollsResourcesInRange_DropsZeroRolls_AndSplitsConsumableTotal()
        {
            // The fixed ranges make every roll predictable. Gold is always 10, gems always 0 and
            // so dropped, and the consumables are exactly 2 kinds totalling 7.
            var chest = new ChestInfo
            {
                type = ChestInfo.ChestType.B,
                ress = new List<Resource> { new Resource(ResType.GOLD, 10, 10), new Resource(ResType.GEMS, 0, 0) },
                consums = new RandomContainer
                {
                    min = 2, max = 2, totalMin = 7, totalMax = 7,
                    chooseFrom = new List<StringINTPair> { new StringINTPair("a", 1), new StringINTPair("b", 3) },
                },
                characters = new List<string> { "C1" },
            };

            ChestContent content = chest.Unbox();

            Assert.Equal(ChestInfo.ChestType.B, content.type);
            Resource gold = Assert.Single(content.reward.ress);
            Assert.Equal(10, gold.count);
            Assert.Null(content.reward.sms);
            Assert.Equal(new[] { "a", "b" }, content.reward.consums.Select(p => p.uid).OrderBy(u => u));
            // The split amounts are compared in the order Unbox produced them, not sorted, and
            // they add up to the total of 7.
            Assert.Equal(new[] { 4, 3 }, content.reward.consums.Select(p => p.weight));
            Assert.Equal(new[] { "C1" }, content.reward.characters);
            // The reward gets a new list holding the same character ids as the chest.
            Assert.NotSame(chest.characters, content.reward.characters);
        }

        [Fact]
        public void DynamicChance_GivesExactlyOneSuccessInAWindowOfTwoAtHalfChance()
        {
            // Each run is random, so 200 runs are checked. At chance 50 with a window of 2, every
            // pair of calls must give exactly one success.
            for (int run = 0; run < 200; run++)
            {
                var chance = new DynamicChance(50, 2, 1);
                int successes = (chance.Chance() ? 1 : 0) + (chance.Chance() ? 1 : 0);
                Assert.Equal(1, successes);
            }
        }

        [Fact]
        public void DynamicChance_AlwaysFailsWhenAntiChanceReachesTheBase()
        {
            var chance = new DynamicChance(100, 1, 1);
            // An anti-chance of 100, equal to the base, makes this call fail, and the plain call
            // after it succeeds.
            Assert.False(chance.Chance(100));
            Assert.True(chance.Chance());
        }

        [Fact]
        public void Fighter_StartsAtBaseHpPlusBoost_AndHealingIsCapped()
        {
            CombatCharacter cc = MakeFighter(1, 10, 100, hpBoost: 20);
            Assert.Equal(120, cc.MaxHP);
            Assert.Equal(120, cc.HP);

            cc.OnDamage(50);
            // 120 minus 50 leaves 70, and healing 100 is capped at the 120 maximum.
            cc.UpdateHP(100);
            Assert.Equal(120, cc.HP);
        }

        [Fact]
        public void DamageEffects_ApplyInPriorityOrder_WhateverTheOrderAdded()
        {
            CombatCharacter cc = MakeFighter(1, 10, 100);
            cc.AddEffect(MakeEffect(2, new ValueEffect { dmg = new CombatCharacter.ValueMF(CombatCharacter.ValueMF.MFType.MULT, 2) }));
            // The priority-1 ADD applies before the priority-2 MULT even though it was added
            // second: (10 + 5) × 2 = 30.
            cc.AddEffect(MakeEffect(1, new ValueEffect { dmg = new CombatCharacter.ValueMF(CombatCharacter.ValueMF.MFType.ADD, 5) }));

            Assert.Equal(30, cc.dmg);
        }

        [Fact]
        public void ArmorField_IsAddedAfterMultipliers()
        {
            CombatCharacter cc = MakeFighter(1, 10, 100);
            cc.UpdateArmor(10);
            cc.AddEffect(MakeEffect(2, new ValueEffect { armor = new CombatCharacter.ValueMF(CombatCharacter.ValueMF.MFType.FIELD, 3) }));
            cc.AddEffect(MakeEffect(1, new ValueEffect { armor = new CombatCharacter.ValueMF(CombatCharacter.ValueMF.MFType.MULT, 2) }));

            // Armor 10 doubled by MULT gives 20, and the FIELD 3 is added after that to give 23.
            // PowerField reports that 3.
            Assert.Equal(23, cc.armor);
            Assert.Equal(3, cc.PowerField());
        }

        [Fact]
        public void AddEffect_RefusesSpentAndIgnoredEffects_ButNotIrremovableOnes()
        {
            CombatCharacter cc = MakeFighter(1, 10, 100);
            cc.ignoreNegativeEffects = true;

            // A spent effect is refused, and so is a negative one while negatives are ignored. A
            // negative effect marked irremovable is accepted and takes the fighter as owner.
            Assert.False(cc.AddEffect(MakeEffect(1, new ValueEffect(), remained: 0)));
            Assert.False(cc.AddEffect(MakeEffect(2, new ValueEffect(), EValsBase.Impact.NEGATIVE)));
            Effect irremovable = MakeEffect(3, new ValueEffect(), EValsBase.Impact.NEGATIVE);
            irremovable.irremovable = true;
            Assert.True(cc.AddEffect(irremovable));
            Assert.Same(cc, irremovable.owner);
        }

        [Fact]
        public void AnEffectThatHealsOnDeath_KeepsTheFighterAlive()
        {
            CombatCharacter cc = MakeFighter(1, 10, 100);
            cc.AddEffect(MakeEffect(1, new ValueEffect { saves = 1 }));
            int deaths = 0;
            cc.onDead += c => deaths++;

            // The first lethal hit uses up the one save: the fighter heals 10, stays alive, and
            // onDead is not raised. The second hit kills it and raises onDead once.
            cc.OnDamage(100);
            Assert.True(cc.Live);
            Assert.Equal(0, deaths);

            cc.OnDamage(100);
            Assert.False(cc.Live);
            Assert.Equal(1, deaths);
        }

        [Fact]
        public void CombatState_RoundTripsThroughBytes_AndFindsFightersAndTheOffender()
        {
            CombatCharacter a = MakeFighter(1, 10, 100), b = MakeFighter(2, 10, 100);
            // b is in OFFENSE, so after the round trip it must be the one GetOffender returns.
            b.phase = CombatCharacter.Phase.OFFENSE;
            var state = new CombatStateInfo
            {
                teams = new Dictionary<int, Dictionary<int, CombatCharacter>>
                {
                    { 1, new Dictionary<int, CombatCharacter> { { 1, a } } },
                    { 2, new Dictionary<int, CombatCharacter> { { 2, b } } },
                },
            };

            CombatStateInfo copy = Serializable<CombatStateInfo>.FromByteArray(state.ToByteArray());

            Assert.Equal(2, copy.GetOffender().ID);
            Assert.Equal(100, copy.GetCharacterByID(1).HP);
            Assert.Null(copy.GetCharacterByID(3));
        }

        [Fact]
        public void Character_HasThreeHands_AndOutOfRangeHandsAreIgnored()
        {
            var ch = new Character("C1", "Name", 1, new Modifiers(), new List<SMInfo.SMType>());
            ch.SetSpecials(new List<string> { "SM1" }, 2);
            ch.SetSpecials(new List<string> { "SM2" }, 3);
            ch.ActiveHandID = 2;
            ch.ActiveHandID = 3;

            // Hand 3 is out of range, so both its specials and the attempt to select it are
            // ignored, and hand 2 stays active.
            Assert.Equal(2, ch.ActiveHandID);
            Assert.Equal(new[] { "SM1" }, ch.ActiveSpecials);
        }

        [Fact]
        public void GearBoosts_AreSummedByType()
        {
            var ch = new Character("C1", "Name", 1, new Modifiers(), new List<SMInfo.SMType>());
            ch.SetGears(new List<Gear>
            {
                new Gear { boost = new List<Modifier> { new Modifier(Modifier.ModifierType.DMG, 5), new Modifier(Modifier.ModifierType.HP, 7) } },
                new Gear { boost = new List<Modifier> { new Modifier(Modifier.ModifierType.DMG, 3) } },
            });

            Modifiers boost = ch.GetBoostMFs();
            // Boosts from all gears are summed per type: DMG 5 + 3 = 8, and HP is 7 from the first
            // gear alone.
            Assert.Equal(8, boost.GetMF(Modifier.ModifierType.DMG).amount);
            Assert.Equal(7, boost.GetMF(Modifier.ModifierType.HP).amount);
        }
    }
}
