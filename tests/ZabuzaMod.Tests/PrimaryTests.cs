using System;
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2;
using UnityEngine;
using Xunit;
using ZabuzaMod.Survivors.Zabuza;
using ZabuzaMod.Survivors.Zabuza.SkillStates;

namespace ZabuzaMod.Tests
{
    // Damage is 12 a point at level 1: Blood Iron only feeds Decapitation and the mastery needs thousands of damage,
    // so a swing deals its coefficient times 12. Crit is set to nothing so no hit doubles.
    public class PrimaryTests
    {
        // The hits dealt while the action runs, with the time each came and the attacker's height then.
        private static List<(DamageReport report, float time, float height)> Hits(Action action)
        {
            var hits = new List<(DamageReport, float, float)>();
            void Seen(DamageReport report) => hits.Add((report, Time.fixedTime, report.attackerBody ? report.attackerBody.footPosition.y : 0f));
            GlobalEventManager.onServerDamageDealt += Seen;
            try
            {
                action();
            }
            finally
            {
                GlobalEventManager.onServerDamageDealt -= Seen;
            }
            return hits;
        }

        private static float[] Damage(List<(DamageReport report, float time, float height)> hits, CharacterBody victim) =>
            hits.Where(h => h.report.victimBody == victim).Select(h => (float)Math.Round(h.report.damageDealt, 2)).ToArray();

        // No gravity: a body stays where it is put, or keeps going as it goes.
        private static void Hover(CharacterBody body) => body.characterMotor.gravityParameters.environmentalAntiGravityGranterCount = 1;

        private static CharacterBody Hovering(Vector3 feet)
        {
            CharacterBody monster = ModHost.Monster(feet);
            Hover(monster);
            return monster;
        }

        private static void Jump(float seconds)
        {
            GameHost.SetJump(true);
            EngineHost.Advance(Time.fixedDeltaTime);
            GameHost.SetJump(false);
            EngineHost.Advance(seconds);
        }

        private static void AimDown(float degrees) =>
            GameHost.SetAim(new Vector3(0f, -Mathf.Sin(degrees * Mathf.Deg2Rad), Mathf.Cos(degrees * Mathf.Deg2Rad)));

        private static string Body(CharacterBody zabuza) => EntityStateMachine.FindByCustomName(zabuza.gameObject, "Body").state.GetType().Name;

        [Fact]
        public void ThreeSwingsHitBothMonstersThenAPauseStartsOver()
        {
            ModHost.NoCrit();
            CharacterBody near = ModHost.Monster(new Vector3(0f, 0f, 3f));
            CharacterBody far = ModHost.Monster(new Vector3(1f, 0f, 4f));
            var hits = Hits(() =>
            {
                // each swing is over before the next press, which comes well inside the 0.6 s grace
                ModHost.Press(SkillSlot.Primary);
                EngineHost.Advance(1.2f);
                ModHost.Press(SkillSlot.Primary);
                EngineHost.Advance(1.3f);
                ModHost.Press(SkillSlot.Primary);
                EngineHost.Advance(2.5f);
                // after a full round the step wraps anyway; only the second start shows the grace at work
                ModHost.Press(SkillSlot.Primary);
                EngineHost.Advance(2f);
                ModHost.Press(SkillSlot.Primary);
                EngineHost.Advance(1.2f);
            });
            foreach (CharacterBody monster in new[] { near, far })
            {
                Assert.Equal(new[] { 26.4f, 31.2f, 24f, 24f, 26.4f, 26.4f }, Damage(hits, monster));
            }
            Assert.All(hits, h =>
            {
                Assert.True(DamageAPI.HasModdedDamageType(h.report.damageInfo, ZabuzaDamage.cut));
                Assert.Equal(DamageSource.Primary, h.report.damageInfo.damageType.damageSource);
            });
            Assert.Contains(GameHost.Record, line => line.StartsWith("sound Play_ZabuzaSfx_Swing_") && line.EndsWith(" ZabuzaBody"));
        }

        [Fact]
        public void AttackSpeedShortensTheWindowAndTheEarlyExit()
        {
            CharacterBody zabuza = ModHost.NoCrit();
            zabuza.baseAttackSpeed = 2f;
            zabuza.RecalculateStats();
            CharacterBody monster = ModHost.Monster(new Vector3(0f, 0f, 3f));
            float start = Time.fixedTime;
            var hits = Hits(() =>
            {
                // held: the second swing takes over at the early exit, 0.6 of a 0.5 s swing
                GameHost.SetSkill(SkillSlot.Primary, true);
                EngineHost.Advance(0.3f);
                Assert.DoesNotContain(GameHost.Record, line => line.EndsWith(" Slash2 0.55s"));
                EngineHost.Advance(0.15f);
                GameHost.SetSkill(SkillSlot.Primary, false);
            });
            Assert.Contains(GameHost.Record, line => line.EndsWith(" Slash2 0.55s"));
            Assert.InRange(hits.Single(h => h.report.victimBody == monster).time - start, 0.1f, 0.28f);
        }

        [Fact]
        public void AirSlashesAlternateAndAHitHopsUp()
        {
            CharacterBody zabuza = ModHost.NoCrit();
            // pressed on the way down, so the hop turns the fall around
            Jump(0.6f);
            CharacterBody monster = Hovering(zabuza.footPosition + new Vector3(0f, 0f, 3f));
            var hits = Hits(() =>
            {
                ModHost.Press(SkillSlot.Primary);
                EngineHost.Advance(0.3f);
            });
            Assert.Equal(new[] { 21.6f }, Damage(hits, monster));
            Assert.True(DamageAPI.HasModdedDamageType(hits[0].report.damageInfo, ZabuzaDamage.cut));
            Assert.True(zabuza.characterMotor.velocity.y > 0f);
            Hover(zabuza);
            EngineHost.Advance(0.4f);
            ModHost.Press(SkillSlot.Primary);
            EngineHost.Advance(0.1f);
            string[] swings = GameHost.Record.Where(line => line.StartsWith("anim ZabuzaBody FullBody, Override AirSlash")).ToArray();
            Assert.Equal(2, swings.Length);
            Assert.EndsWith("AirSlash1 0.55s", swings[0]);
            Assert.EndsWith("AirSlash2 0.55s", swings[1]);
        }

        [Fact]
        public void DiveLandsOnTheGroundAlongItsFixedLineAndSlamsWithoutFallDamage()
        {
            CharacterBody zabuza = ModHost.NoCrit();
            // beside the landing point, more than 2 m from the path, so the dive reaches the ground at full speed
            CharacterBody monster = ModHost.Monster(new Vector3(3f, 0f, 3.5f));
            Jump(0.5f);
            Jump(0.4f);
            AimDown(60f);
            var hits = Hits(() =>
            {
                ModHost.Press(SkillSlot.Primary);
                EngineHost.Advance(0.3f);
                Assert.Equal(nameof(DiveCut), Body(zabuza));
                // leaning 0.45 along the facing, whatever the aim's pitch
                Vector3 line = (Vector3.forward * 0.45f + Vector3.down).normalized * 40f;
                Assert.True((zabuza.characterMotor.velocity - line).magnitude < 0.01f);
                EngineHost.Advance(1f);
            });
            var slam = Assert.Single(hits);
            Assert.Equal(monster, slam.report.victimBody);
            Assert.Equal(54f, slam.report.damageDealt, 2);
            Assert.True(DamageAPI.HasModdedDamageType(slam.report.damageInfo, ZabuzaDamage.cut));
            Assert.Equal(DamageSource.Primary, slam.report.damageInfo.damageType.damageSource);
            Assert.True(slam.height < 0.01f);
            // a landing at his speed would hurt him without the launch's mark
            Assert.Equal(zabuza.healthComponent.fullHealth, zabuza.healthComponent.health);
            Assert.Equal(0, (int)(zabuza.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage));
            Assert.Contains(GameHost.Record, line => line.StartsWith("sound Play_ZabuzaSfx_Slam_"));
            Assert.Contains(GameHost.Record, line => line.StartsWith("sound Play_Zabuza_Attack_"));
        }

        [Fact]
        public void DiveNeedsASteepAimLandsOnAnEnemyInItsWayAndComesOncePerAirtime()
        {
            CharacterBody zabuza = ModHost.NoCrit();
            Jump(0.1f);
            AimDown(30f);
            ModHost.Press(SkillSlot.Primary);
            EngineHost.Advance(0.3f);
            Jump(0.3f);
            Assert.DoesNotContain(GameHost.Record, line => line.StartsWith("state ZabuzaBody Body DiveCut"));
            CharacterBody monster = Hovering(zabuza.footPosition + new Vector3(0f, -2.5f, 1.2f));
            AimDown(60f);
            var hits = Hits(() =>
            {
                ModHost.Press(SkillSlot.Primary);
                EngineHost.Advance(0.4f);
            });
            Assert.Equal(new[] { 54f }, Damage(hits, monster));
            Assert.True(hits[0].height > 3f);
            // held up there, so the next press comes after the slam's recovery in the same airtime
            Hover(zabuza);
            EngineHost.Advance(0.5f);
            ModHost.Press(SkillSlot.Primary);
            EngineHost.Advance(0.1f);
            Assert.False(zabuza.characterMotor.isGrounded);
            Assert.Single(GameHost.Record, line => line.StartsWith("state ZabuzaBody Body DiveCut"));
            Assert.Equal(2, GameHost.Record.Count(line => line.StartsWith("state ZabuzaBody Weapon AirSlash")));
        }
    }
}
