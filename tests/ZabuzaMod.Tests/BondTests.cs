/*
 * Tests Zabuza's combos and links with partner characters through Kizuna, where each partner is a
 * body known only by its body name. Each test stages a fresh Zabuza through ModHost.Stage and adds
 * monsters and partner bodies at set positions. It then sets Kizuna checks and counts on those
 * bodies, or raises and shares named signals. Engine time is advanced through EngineHost. The
 * asserts read the damage reports collected by ModHost.Hits, entity states, buffs, positions,
 * visibility, the published places and the objects left over.
 */
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using KizunaMod;
using R2API;
using RoR2;
using UnityEngine;
using Xunit;
using ZabuzaMod.Survivors.Zabuza;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Tests
{
    // Partner-mod checks and counts are set on each test's own bodies, which the next stage destroys, so none carries over.
    public class BondTests
    {
        /// <summary>
        /// Holds one cloned prefab per partner name. The !prefab test makes a new clone when the
        /// cached one no longer tests true, for example after it was destroyed.
        /// </summary>
        private static readonly Dictionary<string, GameObject> partnerPrefabs = new Dictionary<string, GameObject>();
        // Kizuna.On cannot unsubscribe; the same list's Add is registered once and only collects.
        private static readonly List<Kizuna.Signal> chilledCuts = new List<Kizuna.Signal>();

        // Partner characters come from other mods: Kizuna knows them by body name, so a plain body under that name does.
        private static CharacterBody Partner(string name, float x, float z = 0f, TeamIndex team = TeamIndex.Player)
        {
            if (!partnerPrefabs.TryGetValue(name, out GameObject prefab) || !prefab)
            {
                // The partner is a copy of CommandoBody renamed to the partner's body name; only
                // the name is what Kizuna matches on.
                partnerPrefabs[name] = prefab = PrefabAPI.InstantiateClone(BodyCatalog.FindBodyPrefab("CommandoBody"), name, false);
            }
            return GameHost.SpawnBody(prefab, team, new Vector3(x, 0f, z));
        }

        private static DamageInfo Blow(CharacterBody attacker, CharacterBody victim, float damage)
        {
            // With no attacker the blow is unattributed. The tests use it to hurt a partner or a
            // monster without crediting anyone.
            return new DamageInfo { damage = damage, position = victim.corePosition, attacker = attacker ? attacker.gameObject : null };
        }

        private static bool Has(DamageReport hit, DamageAPI.ModdedDamageType type) => hit.damageInfo.HasModdedDamageType(type);

        private static EntityState Body(CharacterBody body) => EntityStateMachine.FindByCustomName(body.gameObject, "Body").state;

        // Each hit on the monster as a letter: c cut, x cut with decapitation, w water; upper case for the long-stun last blow.
        [Theory]
        [InlineData("IceDragon", "wX")]
        [InlineData("WhirlpoolPrison", "wwwwwwW")]
        [InlineData("MistKumite", "cccX")]
        [InlineData("WaterKirin", "wX")]
        [InlineData("UnquenchedFlames", "wX")]
        [InlineData("FlashCleaver", "ccccX")]
        [InlineData("TruthCleaver", "X")]
        [InlineData("ExecutionSwap", "xxxxX")]
        public void ComboPartRunsToItsEndWithItsHitsAndCleansUp(string combo, string expected)
        {
            CharacterBody zabuza = ModHost.Stage();
            CharacterBody monster = ModHost.Monster(new Vector3(0f, 0f, 8f), 1e6f);
            CharacterBody haku = Partner("HakuBody", 3f);
            // The game's event manager is made when a proc first asks for it; made now, what is left over is the combo's.
            Assert.NotNull(GlobalEventManager.instance);
            EngineHost.Advance(1f);
            // This snapshot is taken after the 1 s settle, so every object that is still there at
            // the end and not in it was left behind by the combo.
            GameObject[] before = UnityEngine.Object.FindObjectsOfType<GameObject>();
            List<DamageReport> hits = ModHost.Hits(() =>
            {
                Assert.True(KizunaHost.StartCombo(combo, zabuza, new[] { haku }, monster));
                EngineHost.Advance(0.5f);
                // Half a second in, Zabuza's Body machine runs the state named after the combo
                // plus Zabuza, for example IceDragonZabuza, while the partner stays in its
                // ordinary main state.
                Assert.Equal(combo + "Zabuza", Body(zabuza).GetType().Name);
                Assert.Equal("GenericCharacterMain", Body(haku).GetType().Name);
                EngineHost.Advance(5f);
            });
            // Only Zabuza's hits on the monster are spelled out. Water is tested before
            // decapitation, so a hit carrying both is read as w. For IceDragon, wX means one water
            // hit and then a decapitating blow with the long stun.
            Assert.Equal(expected, string.Concat(hits.Where(hit => hit.attackerBody == zabuza && hit.victimBody == monster).Select(hit =>
            {
                char letter = Has(hit, ZabuzaDamage.water) ? 'w' : Has(hit, ZabuzaDamage.decapitation) ? 'x' : 'c';
                return KizunaMarks.Has(hit.damageInfo, KizunaMarks.longStun) ? char.ToUpper(letter) : letter;
            })));
            // After 5.5 s in all, the Body machine has left the combo's KizunaPart state.
            Assert.False(Body(zabuza) is KizunaPart);
            // The mist fades for 3.7 s after its last beat.
            EngineHost.Advance(4f);
            Assert.Equal(0, zabuza.modelLocator.modelTransform.GetComponent<CharacterModel>().invisibilityCount);
            // Leftovers are compared by object identity and reported by name, so the failure
            // message lists what the combo left behind.
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<GameObject>().Except(before).Select(left => left.name));
        }

        [Fact]
        public void PartnerModsReadHisMistsHisDragonAndLendTheirEffects()
        {
            CharacterBody zabuza = ModHost.Stage();
            CharacterBody monster = ModHost.Monster(new Vector3(0f, 0f, 8f), 1e6f);
            CharacterBody naruto = Partner("NarutoSixPathsBody", 3f);
            // Before any skill is used, no mist places are published for Zabuza.
            Assert.Empty(KizunaHost.Places("Zabuza.Mists", zabuza));
            // This stands in the partner's shared effect: a plain object is cloned under the
            // shared name and handed to Kizuna. After TruthCleaver, the record must show an effect
            // line with that name.
            GameObject orb = PrefabAPI.InstantiateClone(new GameObject("OrbBurst"), "NarutoSixPaths.OrbBurst", false);
            KizunaHost.Share("NarutoSixPaths.OrbBurst", orb);
            // The record is cleared here, so only the lines written after this point are searched.
            GameHost.Record.Clear();
            Assert.True(KizunaHost.StartCombo("IceDragon", zabuza, new[] { naruto }, monster));
            EngineHost.Advance(1.2f);
            // 1.2 s into IceDragon, a Dragon object is published on Zabuza's object. The 7 s that
            // follow let the combo end before the next one starts.
            Assert.NotNull(KizunaHost.Published(zabuza.gameObject, "Dragon"));
            EngineHost.Advance(7f);
            Assert.True(KizunaHost.StartCombo("TruthCleaver", zabuza, new[] { naruto }, monster));
            EngineHost.Advance(5f);
            Assert.Contains(GameHost.Record, line => line.StartsWith("effect NarutoSixPaths.OrbBurst"));
            ModHost.Press(SkillSlot.Utility);
            EngineHost.Advance(0.5f);
            Assert.NotEmpty(KizunaHost.Places("Zabuza.Mists", zabuza));
        }

        [Fact]
        public void HakuHidesInHisMistAndHisChillDoublesIronOnlyWithAPartner()
        {
            // The list is cleared after the handler is registered, so only the signals raised in
            // this run are counted.
            Kizuna.On("Zabuza.ChilledCut", chilledCuts.Add);
            chilledCuts.Clear();
            CharacterBody zabuza = ModHost.Stage();
            CharacterBody monster = ModHost.Monster(new Vector3(0f, 0f, 3f));
            // This is an enemy Haku, on the monster team and out of the mist. It is there to prove
            // that the hidden buff goes only to an allied Haku.
            CharacterBody foe = Partner("HakuBody", -4f, -4f, TeamIndex.Monster);
            KizunaHost.SetCheck("Haku.Chilled", monster, true);
            GameHost.AimAt(monster.corePosition);
            ModHost.Press(SkillSlot.Primary);
            EngineHost.Advance(1.5f);
            // The first cut on the chilled monster, with no allied Haku, gives 1 iron and raises
            // no ChilledCut signal.
            Assert.Equal(1, Passive.Iron(zabuza));
            Assert.Empty(chilledCuts);
            CharacterBody haku = Partner("HakuBody", 2f);
            ModHost.Press(SkillSlot.Primary);
            EngineHost.Advance(1.5f);
            // With the allied Haku present, the second cut brings the total from 1 to 3, so it
            // gave 2. A single signal names Zabuza as the source and the monster as the other
            // body.
            Assert.Equal(3, Passive.Iron(zabuza));
            Assert.Equal((zabuza, monster), (chilledCuts.Single().source, chilledCuts.Single().other));
            ModHost.Press(SkillSlot.Utility);
            EngineHost.Advance(1f);
            Assert.True(haku.HasBuff(ZabuzaBuffs.hiddenBuff));
            Assert.False(foe.HasBuff(ZabuzaBuffs.hiddenBuff));
        }

        [Fact]
        public void NarutoFlingsWetTargetsHealsWithTheBlackCleaverDragsTheMistAndFeedsTheDemon()
        {
            CharacterBody zabuza = ModHost.Stage();
            // The monster is 5 m ahead and made wet for 5 s. The KumiteHit raised by the sage must
            // throw it past 8 m within 0.3 s.
            CharacterBody wet = ModHost.Monster(new Vector3(0f, 0f, 5f), 5000f);
            CharacterBody sage = Partner("NarutoSageBody", 2f);
            CharacterBody naruto = Partner("NarutoShippudenBody", -2f);
            CharacterBody sixPaths = Partner("NarutoSixPathsBody", 3f);
            wet.AddTimedBuff(ZabuzaBuffs.wetBuff, 5f);
            KizunaHost.Raise("NarutoSage.KumiteHit", sage, wet, wet.corePosition);
            EngineHost.Advance(0.3f);
            Assert.True(wet.footPosition.z > 8f);
            CharacterBody near = ModHost.Monster(new Vector3(0f, 0f, 5f), 5000f);
            // The unattributed 60 damage leaves sixPaths hurt, so the heal from the Special can be
            // measured against hurt.
            sixPaths.healthComponent.TakeDamage(Blow(null, sixPaths, 60f));
            Passive.AddIron(zabuza, 40);
            float hurt = sixPaths.healthComponent.health;
            GameHost.AimAt(near.corePosition);
            List<DamageReport> hits = ModHost.Hits(() =>
            {
                ModHost.Press(SkillSlot.Special);
                EngineHost.Advance(2f);
            });
            // 40 iron heal him 20%, 30 of his 150; allies near him get half of it, besides 2 s of their own regeneration.
            Assert.InRange(sixPaths.healthComponent.health - hurt, 15f, 18f);
            // The hit is matched exactly: sixPaths striking near for 4 times his damage during the
            // Special.
            Assert.Contains(hits, hit => hit.attackerBody == sixPaths && hit.victimBody == near && hit.damageDealt == 4f * sixPaths.damage);
            ModHost.Press(SkillSlot.Utility);
            EngineHost.Advance(1f);
            // A wind-marked blow from the sage on near, after the Utility mist is placed, must
            // make an extra mist owned by Zabuza.
            DamageInfo wind = Blow(sage, near, 10f);
            wind.AddModdedDamageType(KizunaMarks.wind);
            near.healthComponent.TakeDamage(wind);
            EngineHost.Advance(0.5f);
            Assert.Contains(MistZone.all, mist => mist && mist.extra && mist.Owner == zabuza.gameObject);
            CharacterBody prey = ModHost.Monster(new Vector3(0f, 0f, 3f), 10f);
            // The demon skill is emptied first, so the stock seen afterwards can only come from
            // the kill. The 100-damage blow is far more than prey's 10 health.
            KijinController.SkillOf(zabuza).stock = 0;
            prey.healthComponent.TakeDamage(Blow(naruto, prey, 100f));
            // The buff is looked up by scanning the whole catalog for the name ZabuzaNarutoKunai;
            // Single fails if no buff or more than one buff has that name.
            Assert.Equal(1, zabuza.GetBuffCount(Enumerable.Range(0, BuffCatalog.buffCount)
                .Select(i => BuffCatalog.GetBuffDef((BuffIndex)i)).Single(buff => buff.name == "ZabuzaNarutoKunai")));
            // The stack is a whole stock of the demon's 60 s skill, not a second of its cooldown.
            EngineHost.Advance(0.1f);
            Assert.Equal(1, KijinController.SkillOf(zabuza).stock);
        }

        [Fact]
        public void SasukeExecutesElectrifiedAtThirtyPercentCutsTheSphereAndBlindsMarkedEnemies()
        {
            CharacterBody zabuza = ModHost.Stage();
            CharacterBody held = ModHost.Monster(new Vector3(0f, 0f, 8f), 10000f);
            CharacterBody near = ModHost.Monster(new Vector3(0f, 0f, 11f), 1e6f);
            Partner("SasukeShippudenBody", 2f);
            Partner("SasukeRinneganBody", -2f);
            KizunaHost.SetCheck("SasukeShippuden.Electrified", held, true);
            KizunaHost.SetCheck("SasukeRinnegan.ChibakuHeld", held, true);
            // The 7100 unattributed damage leaves held at 2900 of 10000, that is 29%, before the
            // combo starts.
            held.healthComponent.TakeDamage(Blow(null, held, 7100f));
            List<DamageReport> hits = ModHost.Hits(() =>
            {
                // The combo is started with no partners at all. The Sasuke bodies take part only
                // through the checks set on held.
                KizunaHost.StartCombo("IceDragon", zabuza, new CharacterBody[0], held);
                EngineHost.Advance(4.5f);
            });
            // The last blow leaves 27% of its health: below the raised threshold, not the usual 20%.
            Assert.False(held.healthComponent.alive);
            // near stands 3 m past held and is hit by a decapitation that is not also a cut.
            Assert.Contains(hits, hit => hit.victimBody == near && Has(hit, ZabuzaDamage.decapitation) && !Has(hit, ZabuzaDamage.cut));
            CharacterBody marked = ModHost.Monster(new Vector3(3f, 0f, 8f));
            CharacterBody plain = ModHost.Monster(new Vector3(-3f, 0f, 8f));
            Partner("SasukeMangekyouBody", 1f, 6f);
            KizunaHost.SetCheck("SasukeMangekyou.Marked", marked, true);
            ModHost.Press(SkillSlot.Utility);
            EngineHost.Advance(2.5f);
            // After the Utility, Zabuza is cloaked to the enemy that carries the mark and stays
            // visible to the unmarked one 6 m away from it.
            Assert.Equal(VisibilityLevel.Cloaked, zabuza.GetVisibilityLevel(marked));
            Assert.Equal(VisibilityLevel.Visible, zabuza.GetVisibilityLevel(plain));
        }

        [Fact]
        public void MinatoSealLeadsTheDecapitationAndItsSealsAddDamage()
        {
            CharacterBody zabuza = ModHost.Stage();
            // The marked monster stands 35 m ahead, beyond the 25 m that the crosshair reaches.
            CharacterBody marked = ModHost.Monster(new Vector3(0f, 0f, 35f), 5000f);
            Partner("MinatoBody", 2f);
            KizunaHost.SetCheck("Minato.Marked", marked, true);
            KizunaHost.SetCount("Minato.Seals", marked, 3);
            List<DamageReport> hits = ModHost.Hits(() =>
            {
                ModHost.Press(SkillSlot.Special);
                EngineHost.Advance(2f);
            });
            // Beyond the crosshair's 25 m only the seal leads him; 3 seals add half his damage each to 6 times it.
            Assert.True(zabuza.footPosition.z > 25f);
            // Expected damage is 6 plus 3 seals times 0.5, which is 7.5 times Zabuza's damage,
            // compared to 2 decimal places. Single also requires exactly one hit on the marked
            // monster.
            Assert.Equal(7.5f * zabuza.damage, hits.Single(hit => hit.victimBody == marked).damageDealt, 2);
        }
    }
}
