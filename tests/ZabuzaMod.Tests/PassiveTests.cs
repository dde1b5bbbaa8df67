/*
 * Tests the passive. It covers hiding in his mist from enemies beyond 10 m, a sure crit on each
 * enemy's first cut from a cloud, blood iron stacks gained from cuts and their ten-second life,
 * the wet mark left by water hits, and the brief freeze of a victim's animation. The helpers fire
 * his mist projectile at his feet and deal damage straight through TakeDamage with chosen modded
 * damage types, so each rule is reached without the skills around it. Handlers attached to static
 * events are removed in finally blocks, so they do not keep firing into later tests.
 */
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using UnityEngine;
using Xunit;
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Tests
{
    public class PassiveTests
    {
        /// <summary>
        /// Spawns a CommandoBody on the player team, used as a friendly body.
        /// </summary>
        private static CharacterBody Ally(Vector3 feet) => GameHost.SpawnBody("CommandoBody", TeamIndex.Player, feet);

        /// <summary>
        /// Gives the GameObject the monster's AI currently holds as its enemy.
        /// </summary>
        private static GameObject Target(CharacterBody body) => body.master.GetComponent<BaseAI>().currentEnemy.gameObject;

        // A cloud of his at his feet, fired as his skills fire it, without the step's clone and cloak.
        private static void Mist(CharacterBody zabuza)
        {
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = ZabuzaAssets.stepMistProjectile,
                position = zabuza.footPosition,
                rotation = Quaternion.identity,
                owner = zabuza.gameObject
            });
            // The step gives the fired cloud time to appear before the caller swings.
            EngineHost.Advance(0.1f);
        }

        // A hit through the game's damage path, as his attacks deal it.
        private static void Hit(CharacterBody attacker, CharacterBody victim, float damage, DamageType kind, params DamageAPI.ModdedDamageType[] types)
        {
            // Inflictor and attacker are the same body, and the source is always Primary; the
            // modded types are added after construction because they are not fields of DamageInfo.
            DamageInfo info = new DamageInfo
            {
                attacker = attacker.gameObject,
                inflictor = attacker.gameObject,
                damage = damage,
                position = victim.corePosition,
                damageType = new DamageTypeCombo(kind, DamageTypeExtended.Generic, DamageSource.Primary)
            };
            foreach (DamageAPI.ModdedDamageType type in types)
            {
                info.AddModdedDamageType(type);
            }
            victim.healthComponent.TakeDamage(info);
        }

        [Fact]
        public void UtilityHidesHimFromFarEnemiesWhoDropHim()
        {
            CharacterBody zabuza = ModHost.Stage();
            CharacterBody far = ModHost.Monster(new Vector3(0f, 0f, 15f));
            // A second lets the far monster's AI pick him as its target before he hides.
            EngineHost.Advance(1f);
            Assert.Equal(zabuza.gameObject, Target(far));
            ModHost.Press(SkillSlot.Utility);
            EngineHost.Advance(0.2f);
            Assert.True(zabuza.HasBuff(ZabuzaBuffs.mistRushBuff));
            // past the step's own 2 s cloak, only the mist hides him
            EngineHost.Advance(2.3f);
            Assert.True(zabuza.HasBuff(ZabuzaBuffs.hiddenBuff));
            Assert.False(zabuza.HasBuff(ZabuzaBuffs.mistRushBuff));
            Assert.Equal(VisibilityLevel.Cloaked, zabuza.GetVisibilityLevel(far));
            Assert.NotEqual(zabuza.gameObject, Target(far));
            // only enemies beyond 10 m lose him
            Assert.Equal(VisibilityLevel.Visible, zabuza.GetVisibilityLevel(ModHost.Monster(zabuza.footPosition + new Vector3(0f, 0f, 9.5f))));
            Assert.Equal(VisibilityLevel.Cloaked, zabuza.GetVisibilityLevel(ModHost.Monster(zabuza.footPosition + new Vector3(0f, 0f, 10.5f))));
            // An ally well past 10 m still sees him, so the team matters as well as the distance.
            Assert.Equal(VisibilityLevel.Visible, zabuza.GetVisibilityLevel(Ally(new Vector3(-15f, 0f, 0f))));
        }

        [Fact]
        public void FirstCutOnEachEnemyFromACloudIsASureCritWithThreeIron()
        {
            // NoCrit removes his own crit chance, so any crit seen comes from the cloud rule.
            CharacterBody zabuza = ModHost.NoCrit();
            CharacterBody monster = ModHost.Monster(new Vector3(0f, 0f, 4f));
            var crits = new List<bool>();
            var iron = new List<int>();
            string meter = null;
            string hud = null;
            // Records the crit flag and his iron after each hit he deals, in order.
            void Seen(DamageReport report)
            {
                if (report.attackerBody == zabuza)
                {
                    crits.Add(report.damageInfo.crit);
                    iron.Add(Passive.Iron(zabuza));
                }
            }
            void Metered(DamageReport report, string line) => meter = line;
            // Keeps only the text shown in slot 3 and ignores the other slots.
            void Shown(CharacterBody body, int slot, string text) => hud = slot == 3 ? text : hud;
            GlobalEventManager.onServerDamageDealt += Seen;
            DamageMeter.Reported += Metered;
            PipHud.Shown += Shown;
            try
            {
                Mist(zabuza);
                ModHost.Press(SkillSlot.Primary);
                EngineHost.Advance(1f);
                Assert.Contains(GameHost.Record, line => line.StartsWith("effect ZabuzaSilentKill"));
                // The meter line and the slot both report the 3 iron gained from the first cut.
                Assert.Equal("Zabuza 52.8, blood iron 3", meter);
                Assert.Equal("3", hud);
                ModHost.Press(SkillSlot.Primary);
                EngineHost.Advance(1f);
                // a new cloud ends the old one, and the victim counts again in it
                Mist(zabuza);
                ModHost.Press(SkillSlot.Primary);
                EngineHost.Advance(1f);
            }
            finally
            {
                GlobalEventManager.onServerDamageDealt -= Seen;
                DamageMeter.Reported -= Metered;
                PipHud.Shown -= Shown;
            }
            // the third swing's first hit is the one in the new cloud
            Assert.Equal(new[] { true, false, true }, crits.GetRange(0, 3));
            // The crit cut gives 3 iron, the plain one adds 1 for 4, and the first cut in the new
            // cloud gives 3 again for 7.
            Assert.Equal(new[] { 3, 4, 7 }, iron.GetRange(0, 3));
            Assert.Single(MistZone.all, zone => !zone.Ending);
        }

        [Fact]
        public void CutsGiveIronOneEachOrTwoOnWetAndEachStackLastsTenSeconds()
        {
            CharacterBody zabuza = ModHost.Stage();
            CharacterBody monster = ModHost.Monster(new Vector3(0f, 0f, 20f));
            CharacterBody minion = Ally(new Vector3(0f, 0f, -20f));
            // Owning the minion through his master is what lets its hits count for him.
            minion.master.minionOwnership.SetOwner(zabuza.master);
            string meter = null;
            void Metered(DamageReport report, string line) => meter = line;
            DamageMeter.Reported += Metered;
            try
            {
                // Traced: a cut gives 1; a water hit with no cut gives none but wets the monster;
                // a cut on the wet monster gives 2 for 3; a DoT cut gives none; the minion's cut
                // on the wet monster gives 2 for 5.
                Hit(zabuza, monster, 10f, DamageType.Generic, ZabuzaDamage.cut);
                Assert.Equal(1, Passive.Iron(zabuza));
                Hit(zabuza, monster, 10f, DamageType.Generic, ZabuzaDamage.water);
                Assert.Equal(1, Passive.Iron(zabuza));
                Hit(zabuza, monster, 10f, DamageType.Generic, ZabuzaDamage.cut);
                Assert.Equal(3, Passive.Iron(zabuza));
                Hit(zabuza, monster, 10f, DamageType.DoT, ZabuzaDamage.cut);
                Assert.Equal(3, Passive.Iron(zabuza));
                // his minion's cut counts for him, and the meter reports it as his
                Hit(minion, monster, 10f, DamageType.Generic, ZabuzaDamage.cut, ZabuzaDamage.clone);
                Assert.Equal(5, Passive.Iron(zabuza));
                Assert.Equal("Zabuza 10: Water clone, blood iron 5", meter);
            }
            finally
            {
                DamageMeter.Reported -= Metered;
            }
            // the water hit leaves a survivor wet for 5 s, and never the dead
            EngineHost.Advance(4.9f);
            // The wet mark from the hit at the start lasts 5 s: present at 4.9 s, gone at 5.1 s.
            Assert.True(monster.HasBuff(ZabuzaBuffs.wetBuff));
            EngineHost.Advance(0.2f);
            Assert.False(monster.HasBuff(ZabuzaBuffs.wetBuff));
            CharacterBody weak = ModHost.Monster(new Vector3(0f, 0f, 30f), 10f);
            Hit(zabuza, weak, 100f, DamageType.Generic, ZabuzaDamage.water);
            Assert.False(weak.healthComponent.alive);
            Assert.False(weak.HasBuff(ZabuzaBuffs.wetBuff));
            // The monster is dry again, so this cut gives only 1, for 6.
            Hit(zabuza, monster, 10f, DamageType.Generic, ZabuzaDamage.cut);
            Assert.Equal(6, Passive.Iron(zabuza));
            // The first five stacks were gained about 10.1 s ago and have expired, leaving 1; the
            // stack gained at 5.1 s expires 5.1 s later.
            EngineHost.Advance(5f);
            Assert.Equal(1, Passive.Iron(zabuza));
            EngineHost.Advance(5.1f);
            Assert.Equal(0, Passive.Iron(zabuza));
        }

        [Fact]
        public void HisCutStopsTheVictimsAnimationForAMomentAndHisClonesDoesNot()
        {
            CharacterBody zabuza = ModHost.Stage();
            CharacterBody monster = ModHost.Monster(new Vector3(0f, 0f, 20f));
            Animator animator = monster.modelLocator.modelTransform.GetComponent<Animator>();
            Hit(zabuza, monster, 10f, DamageType.Generic, ZabuzaDamage.cut);
            // The cut freezes the monster's animator at 0.05 s, and it runs again by 0.1 s.
            EngineHost.Advance(0.05f);
            Assert.Equal(0f, animator.speed);
            EngineHost.Advance(0.05f);
            Assert.Equal(1f, animator.speed);
            ModHost.Press(SkillSlot.Utility);
            // One fixed step after the utility is pressed, exactly one water clone exists; Single
            // fails otherwise.
            EngineHost.Advance(Time.fixedDeltaTime);
            CharacterBody clone = CharacterBody.readOnlyInstancesList.Single(WaterClone.IsClone);
            Hit(clone, monster, 10f, DamageType.Generic, ZabuzaDamage.cut, ZabuzaDamage.clone);
            // The clone's cut, marked with the clone type, leaves the animation running.
            Assert.Equal(1f, animator.speed);
        }
    }
}
