/*
 * Tests the special, a thrown slam. Its damage grows with blood iron, it heals by the iron it
 * spends, and it executes non-boss enemies left under a fifth of their health. With nothing to aim
 * at, it becomes a dash along the ground. Stage zeroes regeneration so health before and after can
 * be compared exactly, and iron is built first with primary swings.
 */
using System.Linq;
using R2API;
using RoR2;
using UnityEngine;
using Xunit;
using ZabuzaMod.Survivors.Zabuza;
using ZabuzaMod.Survivors.Zabuza.Components;
using ZabuzaMod.Survivors.Zabuza.SkillStates;

namespace ZabuzaMod.Tests
{
    public class SpecialTests
    {
        // No regeneration either, so damage and heal are exact.
        private static CharacterBody Stage()
        {
            CharacterBody zabuza = ModHost.NoCrit();
            zabuza.baseRegen = 0f;
            zabuza.levelRegen = 0f;
            // Recalculating makes the zeroed regeneration take effect at once.
            zabuza.RecalculateStats();
            return zabuza;
        }

        [Fact]
        public void SlamDealsIronBonusThenHealsByTheIronAndSpendsIt()
        {
            CharacterBody zabuza = Stage();
            // With 5000 health the monster survives the swings and the slam.
            CharacterBody monster = ModHost.Monster(new Vector3(0f, 0f, 4f), 5000f);
            for (int i = 0; i < 3; i++)
            {
                ModHost.Press(SkillSlot.Primary);
                EngineHost.Advance(1f);
            }
            int iron = Passive.Iron(zabuza);
            // The count depends on how many hits the three swings land, so the test takes whatever
            // it is and derives the expected numbers from it.
            Assert.InRange(iron, 3, 8);
            // from the primary's reach to 10 m ahead
            monster.transform.position += new Vector3(0f, 0f, 6f);
            // A 60-point blow with no attacker and no proc chance makes room for the heal.
            zabuza.healthComponent.TakeDamage(new DamageInfo { damage = 60f, position = zabuza.corePosition, procCoefficient = 0f });
            float before = zabuza.healthComponent.health;
            GameHost.AimAt(monster.corePosition);
            DamageReport slam = ModHost.Hits(() =>
            {
                ModHost.Press(SkillSlot.Special);
                EngineHost.Advance(1f);
            }).Last(report => report.victimBody == monster);
            // Each iron adds half of his damage to the base six times; with 5 iron the slam deals
            // 8.5 times his damage.
            Assert.Equal((6f + 0.5f * iron) * zabuza.damage, slam.damageDealt, 2);
            Assert.Equal(DamageSource.Special, slam.damageInfo.damageType.damageSource);
            Assert.True(DamageAPI.HasModdedDamageType(slam.damageInfo, ZabuzaDamage.decapitation));
            // Each iron spent heals 0.5% of full health, so 5 iron heal 2.5%.
            Assert.Equal(before + iron * 0.005f * zabuza.healthComponent.fullHealth, zabuza.healthComponent.health, 2);
            Assert.Equal(0, Passive.Iron(zabuza));
            Assert.Equal(7f, zabuza.skillLocator.special.cooldownRemaining, 1);
            Assert.Contains("sound Play_Zabuza_Decapitation_0 ZabuzaBody", GameHost.Record);
            Assert.Contains(GameHost.Record, line => line.StartsWith("effect ZabuzaDecapitation"));
        }

        [Fact]
        public void SlamExecutesANonBossLeftUnderTwentyPercentOnly()
        {
            CharacterBody zabuza = Stage();
            // 600% of 12 is 72: 16 of 88 left is under 20%, 28 of 100 is not.
            CharacterBody prey = ModHost.Monster(new Vector3(0f, 0f, 10f), 88f);
            // The boss has the prey's 88 health but must survive; the sturdy monster's 100 health
            // leaves it over 20% after the slam.
            CharacterBody boss = ModHost.Monster(new Vector3(1.5f, 0f, 11f), 88f);
            boss.master.isBoss = true;
            CharacterBody sturdy = ModHost.Monster(new Vector3(-1.5f, 0f, 11f), 100f);
            GameHost.AimAt(prey.corePosition);
            DamageReport death = null;
            // Keeps only the first death reported.
            void Died(DamageReport report) => death = death ?? report;
            GlobalEventManager.onCharacterDeathGlobal += Died;
            try
            {
                ModHost.Press(SkillSlot.Special);
                EngineHost.Advance(1f);
            }
            finally
            {
                GlobalEventManager.onCharacterDeathGlobal -= Died;
            }
            Assert.False(prey.healthComponent.alive);
            Assert.Equal(prey, death.victimBody);
            Assert.Equal(zabuza, death.attackerBody);
            Assert.True(boss.healthComponent.alive);
            // The boss is left below 20% of its 88 health, 17.6, yet alive, so being a boss is
            // what spared it.
            Assert.InRange(boss.healthComponent.health, 1f, 0.2f * 88f);
            Assert.True(sturdy.healthComponent.alive);
        }

        [Fact]
        public void WithNoTargetHeDashesAlongTheFlatAim()
        {
            CharacterBody zabuza = Stage();
            Vector3 start = zabuza.footPosition;
            // The 3-4-5 direction normalizes to (0.6, 0, 0.8).
            Vector3 flat = new Vector3(3f, 0f, 4f).normalized;
            // A raised aim still dashes along the ground.
            GameHost.SetAim(flat + Vector3.up * 0.6f);
            // an immunity to fall damage he had before the throw outlasts it
            zabuza.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            ModHost.Press(SkillSlot.Special);
            EngineHost.Advance(1f);
            Vector3 moved = zabuza.footPosition - start;
            // No change in height, and a direction within 1 degree of the flat aim.
            Assert.Equal(0f, moved.y, 2);
            Assert.InRange(Vector3.Angle(flat, moved), 0f, 1f);
            // the throw aims 9 m ahead; the air's drag on the reduced control takes a little off the landing
            Assert.InRange(moved.magnitude, 8f, 9.5f);
            // Once the dash is over, the body machine is back in ZabuzaMain and no LaunchFlight
            // component remains.
            Assert.IsType<ZabuzaMain>(EntityStateMachine.FindByCustomName(zabuza.gameObject, "Body").state);
            Assert.False(zabuza.GetComponent<LaunchFlight>());
            Assert.NotEqual(0, (int)(zabuza.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage));
        }
    }
}
