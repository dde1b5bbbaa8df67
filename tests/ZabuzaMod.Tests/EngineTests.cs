using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;
using ZabuzaMod.Survivors.Zabuza;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Tests
{
    public class EngineTests
    {
        private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.001f, expected + " != " + actual);

        [Fact]
        public void BodyPrefabHoldsTheScaledModelWithHitBoxesAtWorldSize()
        {
            ModHost.Start();
            Transform model = BodyCatalog.FindBodyPrefab("ZabuzaBody").GetComponent<ModelLocator>().modelTransform;
            Near(Vector3.one * 1.17f, model.localScale);
            HitBoxGroup[] groups = model.GetComponents<HitBoxGroup>();
            Assert.Equal(new[] { "SlashGroup", "AirSlashGroup" }, groups.Select(g => g.groupName));
            // world size and centre, whatever the model's scale
            Transform slash = groups[0].hitBoxes.Single().transform;
            Near(new Vector3(7.5f, 3.4f, 5f), slash.lossyScale);
            Near(new Vector3(0f, 1.2f, 2.5f), slash.position - model.position);
            Transform air = groups[1].hitBoxes.Single().transform;
            Near(new Vector3(6.5f, 5f, 5f), air.lossyScale);
            Near(new Vector3(0f, 0.6f, 2f), air.position - model.position);
        }

        [Fact]
        public void MistProjectilesAreTheStrippedProjectileWithTheirZones()
        {
            ModHost.Start();
            var mists = new (GameObject prefab, float radius, float duration, bool follow)[]
            {
                (ZabuzaAssets.dragonMistProjectile, 5f, 5f, false),
                (ZabuzaAssets.stepMistProjectile, 12f, 8f, false),
                (ZabuzaAssets.demonMistProjectile, 10f, 26f, true),
                (ZabuzaAssets.windMistProjectile, ZabuzaAssets.windMistRadius, ZabuzaAssets.windMistDuration, false),
            };
            foreach (var mist in mists)
            {
                GameObject prefab = mist.prefab;
                MistZone zone = prefab.GetComponent<MistZone>();
                Assert.Equal((mist.radius, mist.duration, mist.follow), (zone.radius, zone.duration, zone.follow));
                ProjectileController controller = prefab.GetComponent<ProjectileController>();
                Assert.Null(controller.ghostPrefab);
                Assert.Equal(0f, controller.procCoefficient);
                Assert.True(prefab.GetComponent<Rigidbody>().isKinematic);
                Assert.Equal(0, prefab.transform.childCount);
                Assert.Empty(prefab.GetComponents<Collider>());
                Assert.Null(prefab.GetComponent<ProjectileSimple>());
                Assert.Null(prefab.GetComponent<ProjectileSingleTargetImpact>());
                Assert.Null(prefab.GetComponent<ProjectileStickOnImpact>());
            }
            Assert.Equal(4, mists.Select(m => m.prefab).Distinct().Count());
        }

        [Fact]
        public void SpawnedBodyIsIndependentOfItsPrefab()
        {
            CharacterBody zabuza = ModHost.Stage();
            GameObject prefab = BodyCatalog.FindBodyPrefab("ZabuzaBody");
            Transform model = zabuza.modelLocator.modelTransform;
            Assert.NotSame(prefab.GetComponent<ModelLocator>().modelTransform, model);
            // references inside the copy point into the copy
            foreach (HitBoxGroup group in model.GetComponents<HitBoxGroup>())
            {
                Assert.All(group.hitBoxes, box => Assert.Same(zabuza.transform, box.transform.root));
            }
            Assert.Same(zabuza.gameObject, zabuza.GetComponent<CharacterDeathBehavior>().deathStateMachine.gameObject);
            model.localScale = Vector3.one;
            Near(Vector3.one * 1.17f, prefab.GetComponent<ModelLocator>().modelTransform.localScale);
        }

        [Fact]
        public void ComponentAddedToALiveObjectStartsThenTicksEachFixedStep()
        {
            ModHost.Stage();
            GameObject cloud = new GameObject("Cloud");
            MistZone zone = cloud.AddComponent<MistZone>();
            zone.duration = 0.5f;
            Assert.DoesNotContain(zone, MistZone.all);
            EngineHost.Advance(Time.fixedDeltaTime);
            Assert.Contains(zone, MistZone.all);
            Assert.Contains(GameHost.Record, line => line.StartsWith("sound Play_ZabuzaSfx_Mist") && line.EndsWith(" Cloud"));
            // the zone ages by its fixed steps and ends at its duration
            EngineHost.Advance(0.45f);
            Assert.True(cloud);
            EngineHost.Advance(0.1f);
            Assert.False(cloud);
            Assert.DoesNotContain(zone, MistZone.all);
        }
    }
}
