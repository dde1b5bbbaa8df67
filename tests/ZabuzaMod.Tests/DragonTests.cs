/*
 * Checks the secondary skill's water dragon: which bodies it hits, how hard and with what damage
 * type and source, and the wet buff, mist, effect and sound it leaves behind. It also covers
 * locking on past walls, following a target that moves, the reuse delay, and a partner's reaction
 * through KizunaHost. Each case starts from ModHost.NoCrit so that damage is exact, places
 * monsters with ModHost.Monster, and gathers hits through Cast, which presses Secondary once
 * inside ModHost.Hits.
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
    // Zabuza's damage is 12 at level 1 and his crit is set to nothing, so the dragon deals 108 a body. He stands at
    // the origin looking along +z; the course starts at (0, 2.3, 3), over his head.
    public class DragonTests
    {
        /// <summary>
        /// The optional action runs after the press and before the clock advances, so its own time
        /// adds to the total, and any hits it causes are still recorded.
        /// </summary>
        private static List<DamageReport> Cast(float seconds, Action during = null) => ModHost.Hits(() =>
        {
            ModHost.Press(SkillSlot.Secondary);
            during?.Invoke();
            EngineHost.Advance(seconds);
        });

        /// <summary>
        /// Values are rounded to 2 decimals so float noise cannot break equality. They come back in
        /// the order they were dealt, and the result is empty for a body that was not hit.
        /// </summary>
        private static float[] Damage(List<DamageReport> hits, CharacterBody victim) =>
            hits.Where(h => h.victimBody == victim).Select(h => (float)Math.Round(h.damageDealt, 2)).ToArray();

        private static void Wall(Vector3 center, Vector3 size)
        {
            GameObject wall = new GameObject("Wall") { layer = LayerIndex.world.intVal };
            wall.transform.position = center;
            wall.AddComponent<BoxCollider>().size = size;
        }

        [Fact]
        public void StrikesTheRowOnceEachWetAndLeavesMist()
        {
            CharacterBody zabuza = ModHost.NoCrit();
            // The row sits on the course line at z 10, 16 and 22; the body at 334 sits 8 m off to
            // the side.
            CharacterBody[] row = { ModHost.Monster(new Vector3(0f, 0f, 10f)), ModHost.Monster(new Vector3(0f, 0f, 16f)), ModHost.Monster(new Vector3(0f, 0f, 22f)) };
            CharacterBody aside = ModHost.Monster(new Vector3(8f, 0f, 14f));
            List<DamageReport> hits = Cast(1.5f);
            foreach (CharacterBody monster in row)
            {
                Assert.Equal(new[] { 108f }, Damage(hits, monster));
                Assert.True(monster.HasBuff(ZabuzaBuffs.wetBuff));
            }
            Assert.Empty(Damage(hits, aside));
            // no partner mod answers the frost, so nothing freezes
            Assert.All(hits, h => Assert.True(h.damageInfo.damageType.damageType == DamageType.Generic
                && h.damageInfo.damageType.damageSource == DamageSource.Secondary && DamageAPI.HasModdedDamageType(h.damageInfo, ZabuzaDamage.water)));
            // z 15 lies between the first and second monster of the row.
            Assert.True(MistZone.AnyHolding(new Vector3(0f, 0f, 15f), zabuza.gameObject));
            Assert.Contains(GameHost.Record, line => line.StartsWith("effect ZabuzaDragon "));
            Assert.Contains("sound Play_Zabuza_Dragon_0 ZabuzaBody", GameHost.Record);
        }

        [Fact]
        public void LockedRunReachesItsTargetPastAWallAndFollowsIt()
        {
            // Hidden behind a wall there is no lock, and the run stops at the wall.
            ModHost.NoCrit();
            // The wall covers y 0 to 5 across 6 m at z 10, blocking both the course line at 2.3 m
            // and the sight line to the monster at z 14.
            Wall(new Vector3(0f, 2.5f, 10f), new Vector3(6f, 5f, 0.4f));
            CharacterBody hidden = ModHost.Monster(new Vector3(0f, 0f, 14f));
            Assert.Empty(Damage(Cast(1.5f), hidden));

            // A ledge the run's straight way would meet at about 7 m, while the crosshair sees under it: locked on,
            // the run keeps going to the body.
            ModHost.NoCrit();
            // This wall spans y 1.5 to 4.5, so the course at 2.3 m meets it, while the aim line to
            // the core passes under it.
            Wall(new Vector3(0f, 3f, 10f), new Vector3(6f, 3f, 0.4f));
            CharacterBody seen = ModHost.Monster(new Vector3(0f, 0f, 20f));
            GameHost.AimAt(seen.corePosition);
            Assert.Equal(new[] { 108f }, Damage(Cast(1.5f), seen));

            // A locked body that steps aside before the head comes is followed.
            ModHost.NoCrit();
            CharacterBody runner = ModHost.Monster(new Vector3(0f, 0f, 20f));
            void StepAside()
            {
                EngineHost.Advance(0.1f);
                // Runs 0.1 s after the press and moves the target 6 m sideways, before the
                // remaining 1.5 s.
                TeleportHelper.TeleportBody(runner, new Vector3(6f, 0f, 20f));
            }
            Assert.Equal(new[] { 108f }, Damage(Cast(1.5f, StepAside), runner));
        }

        [Fact]
        public void ASecondPressWithinEightSecondsDoesNothing()
        {
            ModHost.NoCrit();
            CharacterBody monster = ModHost.Monster(new Vector3(0f, 0f, 10f));
            Assert.Single(Damage(Cast(1.5f), monster));
            Assert.Empty(Damage(Cast(5f), monster));
            EngineHost.Advance(1.6f);
            // The second press comes about 1.52 s after the first. The third comes about 8.13 s
            // after the first, just past 8 s, so it hits again.
            Assert.Single(Damage(Cast(1.5f), monster));
        }

        [Fact]
        public void FrostFromAPartnerMakesTheRestFreezingAndEndsInShards()
        {
            ModHost.NoCrit();
            CharacterBody first = ModHost.Monster(new Vector3(0f, 0f, 10f));
            CharacterBody last = ModHost.Monster(new Vector3(0f, 0f, 20f));
            // A player-team body placed by the course, between the two monsters.
            CharacterBody partner = GameHost.SpawnBody("CommandoBody", TeamIndex.Player, new Vector3(1.5f, 0f, 13f));
            KizunaHost.React("Zabuza.Dragon", partner, 1f);
            try
            {
                List<DamageReport> hits = Cast(1.5f);
                Assert.Equal(new[] { 108f }, Damage(hits, first));
                // The last monster takes 162, which is 1.5 times 108, and then a second hit of 48,
                // which is 4 times 12.
                Assert.Equal(new[] { 162f, 48f }, Damage(hits, last));
                Assert.All(hits.Where(h => h.victimBody == last), h => Assert.Equal(DamageType.Freeze2s, h.damageInfo.damageType.damageType));
                Assert.Empty(Damage(hits, partner));
            }
            finally
            {
                // Set back to 0 in finally, even when an assertion fails.
                KizunaHost.React("Zabuza.Dragon", partner, 0f);
            }
        }
    }
}
