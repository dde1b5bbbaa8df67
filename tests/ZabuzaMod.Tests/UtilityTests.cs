/*
 * Drives the utility skill through ModHost and EngineHost and reads results from buffs, damage
 * reports, the GameHost record and the last Kizuna burst signal. Each test builds a fresh stage
 * through Zabuza(), which also clears the record and the stored signal. Step() presses utility and
 * returns the single water clone. Hits() collects the damage reports produced while time advances.
 * The tests cover the cloak and speed window, the clone's cuts and burst, its behaviour with no
 * target, its early burst on death and the items it does not receive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KizunaMod;
using R2API;
using RoR2;
using UnityEngine;
using Xunit;
using ZabuzaMod.Survivors.Zabuza;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Tests
{
    public class UtilityTests
    {
        // Kizuna has no way to unsubscribe; this handler only keeps the last burst signal for these tests.
        private static Kizuna.Signal burst;

        private static void Burst(Kizuna.Signal signal) => burst = signal;

        // Zabuza after the intro and its voice line, so the Mist line is free to play.
        private static CharacterBody Zabuza()
        {
            CharacterBody zabuza = ModHost.Stage();
            EngineHost.Advance(2f);
            GameHost.Record.Clear();
            Kizuna.On("Zabuza.WaterCloneBurst", Burst);
            // Cleared after subscribing so a signal kept from an earlier test can't pass the
            // source and point checks.
            burst = null;
            return zabuza;
        }

        // The skill starts on the step after the press.
        private static CharacterBody Step()
        {
            ModHost.Press(SkillSlot.Utility);
            EngineHost.Advance(Time.fixedDeltaTime);
            // Single throws if no clone, or more than one, exists after the step.
            return CharacterBody.readOnlyInstancesList.Single(WaterClone.IsClone);
        }

        private static List<DamageReport> Hits(float seconds, Action first = null) => ModHost.Hits(() =>
        {
            // The optional action runs inside the collection window, so hits it causes are
            // included.
            first?.Invoke();
            EngineHost.Advance(seconds);
        });

        private static bool Has(DamageReport hit, DamageAPI.ModdedDamageType type) => hit.damageInfo.HasModdedDamageType(type);

        [Fact]
        public void MistStepCloaksAndSpeedsHimForTwoSecondsInHisStepMist()
        {
            CharacterBody zabuza = Zabuza();
            CharacterBody monster = ModHost.Monster(new Vector3(0f, 0f, 5f));
            ModHost.Press(SkillSlot.Utility);
            EngineHost.Advance(0.1f);
            // 0.1 s in, he is cloaked and has the vanish buff.
            Assert.True(zabuza.HasBuff(RoR2Content.Buffs.Cloak));
            Assert.True(zabuza.HasBuff(ZabuzaBuffs.vanishBuff));
            Assert.Equal(VisibilityLevel.Cloaked, zabuza.GetVisibilityLevel(monster));
            // standing in his own mist adds the passive's rush on top of the vanish
            float rush = zabuza.HasBuff(ZabuzaBuffs.mistRushBuff) ? 0.4f : 0f;
            // Vanish alone gives 1.3 times base speed, and with the mist rush it gives 1.7 times.
            Assert.Equal(zabuza.baseMoveSpeed * (1.3f + rush), zabuza.moveSpeed, 3);
            // A 10 s cooldown less the 0.1 s already elapsed.
            Assert.InRange(zabuza.skillLocator.utility.cooldownRemaining, 9.8f, 10f);
            MistZone mist = MistZone.all.Single(zone => zone && zone.Owner == zabuza.gameObject);
            Assert.Equal((12f, 8f), (mist.radius, mist.duration));
            Assert.True(mist.Contains(zabuza.footPosition));
            Assert.Contains("sound Play_Zabuza_Mist_0 ZabuzaBody", GameHost.Record);
            Assert.Contains(GameHost.Record, line => line.StartsWith("effect ZabuzaVanish"));
            Assert.Contains(GameHost.Record, line => line.StartsWith("sound Play_ZabuzaSfx_Mist"));
            // At about 2.1 s the vanish has ended, while the 8 s mist is still there, so only the
            // rush multiplier may remain.
            EngineHost.Advance(2f);
            Assert.False(zabuza.HasBuff(RoR2Content.Buffs.Cloak));
            Assert.False(zabuza.HasBuff(ZabuzaBuffs.vanishBuff));
            Assert.Equal(zabuza.baseMoveSpeed * (zabuza.HasBuff(ZabuzaBuffs.mistRushBuff) ? 1.4f : 1f), zabuza.moveSpeed, 3);
        }

        [Fact]
        public void CloneCutsTheMonsterForHisBloodIronThenBurstsAndWetsIt()
        {
            CharacterBody zabuza = Zabuza();
            CharacterBody monster = ModHost.Monster(new Vector3(0f, 0f, 5f));
            CharacterBody clone = Step();
            Assert.Equal(zabuza.footPosition, clone.footPosition);
            float damage = clone.damage;
            // 3.2 s covers all five cuts and the closing burst.
            List<DamageReport> hits = Hits(3.2f);
            DamageReport[] cuts = hits.Where(hit => Has(hit, ZabuzaDamage.cut)).ToArray();
            Assert.Equal(5, cuts.Length);
            Assert.All(cuts, hit =>
            {
                Assert.Equal((clone, monster), (hit.attackerBody, hit.victimBody));
                Assert.True(Has(hit, ZabuzaDamage.clone));
                // Each cut deals 1.5 times the damage read from the clone when it spawned, doubled
                // on a crit, with a tolerance of two decimal places.
                Assert.Equal(1.5f * damage * (hit.damageInfo.crit ? 2f : 1f), hit.damageDealt, 2);
            });
            // One iron stack on Zabuza for each of the five clone cuts.
            Assert.Equal(5, zabuza.GetBuffCount(ZabuzaBuffs.ironBuff));
            DamageReport blast = hits.Single(hit => Has(hit, ZabuzaDamage.water));
            Assert.True(Has(blast, ZabuzaDamage.clone));
            // The burst deals 2.5 times that damage, and the wet buff checked next shows it
            // landed.
            Assert.Equal(2.5f * damage * (blast.damageInfo.crit ? 2f : 1f), blast.damageDealt, 2);
            Assert.True(monster.HasBuff(ZabuzaBuffs.wetBuff));
            Assert.False(clone.healthComponent.alive);
            Assert.Equal(zabuza, burst.source);
            Assert.Equal(clone.corePosition, burst.point);
        }

        [Fact]
        public void WithNoEnemyWithinNineMetresTheCloneOnlySwingsAndBursts()
        {
            CharacterBody zabuza = Zabuza();
            // 12 m is beyond the nine-metre range.
            CharacterBody monster = ModHost.Monster(new Vector3(0f, 0f, 12f));
            // a few steps to the right turn him that way
            GameHost.SetMove(Vector3.right);
            EngineHost.Advance(0.5f);
            GameHost.SetMove(Vector3.zero);
            CharacterBody clone = Step();
            // The clone faces the way Zabuza last turned, to within one degree.
            Assert.True(Vector3.Angle(Vector3.right, clone.characterDirection.forward) < 1f);
            Assert.DoesNotContain(Hits(3.2f), hit => hit.victimBody == monster);
            // Five swings are counted by their sound, each recorded for the clone body because
            // there is no target to hit.
            Assert.Equal(5, GameHost.Record.Count(line => line.StartsWith("sound Play_ZabuzaSfx_Swing") && line.EndsWith("ZabuzaWaterCloneBody")));
            Assert.Contains(GameHost.Record, line => line.StartsWith("sound Play_ZabuzaSfx_Splash"));
            Assert.Equal(zabuza, burst.source);
        }

        [Fact]
        public void KilledCloneBurstsAtOnce()
        {
            CharacterBody zabuza = Zabuza();
            CharacterBody monster = ModHost.Monster(new Vector3(0f, 0f, 3f));
            CharacterBody clone = Step();
            EngineHost.Advance(0.1f);
            // 10000 damage kills the clone, and its water hit on the 3 m monster must arrive
            // within the same 0.1 s.
            var hits = Hits(0.1f, () => clone.healthComponent.TakeDamage(new DamageInfo { damage = 10000f, position = clone.corePosition }));
            Assert.Single(hits, hit => hit.victimBody == monster && Has(hit, ZabuzaDamage.water));
            Assert.Equal(zabuza, burst.source);
        }

        [Fact]
        public void CloneGetsNoExtraLifeNorSummonItems()
        {
            CharacterBody zabuza = Zabuza();
            ItemDef[] excluded = { RoR2Content.Items.ExtraLife, DLC1Content.Items.ExtraLifeVoid, RoR2Content.Items.BeetleGland, RoR2Content.Items.RoboBallBuddy };
            foreach (ItemDef item in excluded)
            {
                zabuza.inventory.GiveItem(item.itemIndex);
            }
            CharacterBody clone = Step();
            // Zabuza keeps his one copy of each item, and the clone gets none.
            Assert.All(excluded, item => Assert.Equal((1, 0), (zabuza.inventory.GetItemCount(item.itemIndex), clone.inventory.GetItemCount(item.itemIndex))));
        }
    }
}
