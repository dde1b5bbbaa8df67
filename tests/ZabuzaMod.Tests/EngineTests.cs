/*
 * Loads the mod and checks the body prefab's model. The model must be scaled to 1.17 and carry the
 * SlashGroup and AirSlashGroup hitbox groups, in that order. Each group must hold a single box
 * with a fixed world size and a fixed offset from the model.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace ZabuzaMod.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// The tolerance of 0.001 applies to the distance between the vectors, because world values
        /// come from products of scales and carry float error.
        /// </summary>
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
    }
}
