/*
 * Two helpers for a bond move. WetFlight runs on the server: it drives a launched body along a
 * fixed velocity for a set time and damages each enemy it touches once. CleaverFall drops a sword
 * prop from above onto a spot, holds it there, then sinks it. Begin starts a WetFlight by reusing
 * or adding the component and resetting its hit set, and FixedUpdate runs until the timer, either
 * body or the flier's health ends it. CleaverFall reads its landing point, fall time and owner
 * from its EffectComponent's EffectData in Start, and Update then moves the blade through Place.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ZabuzaMod.Survivors.Zabuza.Bonds
{
    public class WetFlight : MonoBehaviour
    {
        /// <summary>
        /// Health components already hit in this flight. Begin seeds the flier's own so it never
        /// damages itself, and each enemy is hit at most once per Begin.
        /// </summary>
        private readonly HashSet<HealthComponent> struck = new HashSet<HealthComponent>();
        private CharacterBody body;
        /// <summary>
        /// Credited attacker. Its damage stat, crit roll and team drive every hit, and losing it
        /// ends the flight.
        /// </summary>
        private CharacterBody sage;
        private Vector3 velocity;
        /// <summary>
        /// Absolute Time.fixedTime at which the flight ends, not a duration.
        /// </summary>
        private float until;
        private float damageCoefficient;

        /// <summary>
        /// Does nothing off the server or without a body. Calling it on a body already in flight
        /// reuses its component, restarts the timer with the new values and clears the hit set, so
        /// earlier victims can be hit again. Example: time 1.5 at fixedTime 10 gives until = 11.5.
        /// </summary>
        public static void Begin(CharacterBody body, CharacterBody sage, Vector3 velocity, float time, float damageCoefficient)
        {
            if (!NetworkServer.active || !body)
            {
                return;
            }
            WetFlight flight = body.GetComponent<WetFlight>() ?? body.gameObject.AddComponent<WetFlight>();
            flight.body = body;
            flight.sage = sage;
            flight.velocity = velocity;
            flight.until = Time.fixedTime + time;
            flight.damageCoefficient = damageCoefficient;
            flight.struck.Clear();
            flight.struck.Add(body.healthComponent);
        }

        private void FixedUpdate()
        {
            // Removes only this component, so the body keeps whatever velocity it last had.
            if (!body || !sage || !body.healthComponent || !body.healthComponent.alive || Time.fixedTime > until)
            {
                Destroy(this);
                return;
            }
            if (body.characterMotor)
            {
                if (body.characterMotor.isGrounded)
                {
                    // Releases a grounded motor before the velocity below is applied.
                    body.characterMotor.Motor.ForceUnground(0.1f);
                }
                // Overwritten every physics step, so the flight holds a constant velocity for its
                // whole length.
                body.characterMotor.velocity = velocity;
            }
            else if (body.rigidbody && !body.rigidbody.isKinematic)
            {
                body.rigidbody.velocity = velocity;
            }
            // Falls back to the player team when the attacker has no team component.
            TeamIndex team = sage.teamComponent ? sage.teamComponent.teamIndex : TeamIndex.Player;
            // A hit needs the centre distance to be at most body.radius + 1.5 + other.radius,
            // compared squared. Example: radii 1 and 2 give reach 2.5 and a limit of 4.5, which is
            // 20.25 squared.
            float reach = body.radius + 1.5f;
            foreach (CharacterBody other in CharacterBody.readOnlyInstancesList)
            {
                if (!other || other == body || !other.healthComponent || !other.healthComponent.alive || struck.Contains(other.healthComponent))
                {
                    continue;
                }
                if (!other.teamComponent || !TeamManager.IsTeamEnemy(team, other.teamComponent.teamIndex))
                {
                    continue;
                }
                if ((other.corePosition - body.corePosition).sqrMagnitude > (reach + other.radius) * (reach + other.radius))
                {
                    continue;
                }
                // Recorded before damage, so the target is skipped on later steps even if it
                // survives.
                struck.Add(other.healthComponent);
                // Damage uses the attacker's damage stat at the moment of contact, not a value
                // fixed at Begin. Knockback is 600 along the flight direction.
                DamageInfo info = new DamageInfo
                {
                    attacker = sage.gameObject,
                    inflictor = sage.gameObject,
                    damage = damageCoefficient * sage.damage,
                    crit = sage.RollCrit(),
                    procCoefficient = 0.5f,
                    position = other.corePosition,
                    force = velocity.normalized * 600f,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = DamageTypeCombo.Generic,
                    inflictedHurtbox = other.mainHurtBox
                };
                other.healthComponent.TakeDamage(info);
                // TakeDamage is called directly, so the on-hit and on-any-hit events are raised
                // here by hand.
                GlobalEventManager.instance.OnHitEnemy(info, other.gameObject);
                GlobalEventManager.instance.OnHitAll(info, other.gameObject);
                if (ZabuzaAssets.splashEffect)
                {
                    EffectManager.SpawnEffect(ZabuzaAssets.splashEffect, new EffectData { origin = other.corePosition, scale = 1.6f }, true);
                }
            }
        }
    }

    public class CleaverFall : MonoBehaviour
    {
        /// <summary>
        /// Height in world units above the ground at which the drop starts.
        /// </summary>
        private const float height = 14f;
        /// <summary>
        /// Seconds the blade rests after landing before it begins to sink.
        /// </summary>
        private const float stay = 0.6f;
        /// <summary>
        /// Fall duration in seconds, replaced by EffectData.genericFloat when that is positive.
        /// </summary>
        private float fall = 0.35f;
        private Transform blade;
        private Vector3 ground;
        private float age;

        private void Start()
        {
            EffectComponent effect = GetComponent<EffectComponent>();
            EffectData data = effect ? effect.effectData : null;
            // Uses the effect origin, or the object's own position when there is no effect data.
            ground = data?.origin ?? transform.position;
            if (data != null && data.genericFloat > 0f)
            {
                fall = data.genericFloat;
            }
            // Without the prop nothing is shown, and Place skips while blade is unset.
            if (!ZabuzaAssets.swordPropPrefab)
            {
                return;
            }
            GameObject prop = Instantiate(ZabuzaAssets.swordPropPrefab, transform);
            blade = prop.transform;
            blade.localScale = Vector3.one * ZabuzaStaticValues.modelScale * 1.6f;
            Renderer renderer = prop.GetComponent<Renderer>();
            Material skin = null;
            // If the effect's root object is a body whose model has a ZabuzaSword renderer, the
            // prop copies that renderer's material.
            CharacterBody body = data?.rootObject ? data.rootObject.GetComponent<CharacterBody>() : null;
            ChildLocator locator = body && body.modelLocator && body.modelLocator.modelTransform ? body.modelLocator.modelTransform.GetComponent<ChildLocator>() : null;
            Renderer own = locator ? locator.FindChildComponent<Renderer>("ZabuzaSword") : null;
            if (own && own.sharedMaterial)
            {
                skin = own.sharedMaterial;
            }
            if (renderer)
            {
                if (skin)
                {
                    renderer.sharedMaterial = skin;
                }
                // The colours are set through a property block, so the shared material asset is
                // not modified.
                MaterialPropertyBlock block = new MaterialPropertyBlock();
                block.SetColor("_Color", new Color(0.04f, 0.03f, 0.05f, 1f));
                block.SetColor("_EmColor", new Color(0.12f, 0.02f, 0.2f, 1f));
                renderer.SetPropertyBlock(block);
            }
            Place(0f);
        }

        /// <summary>
        /// Eases in, because t squared starts slow and speeds up. t = 0 gives 14, t = 0.5 gives 14
        /// - 14.6 * 0.25 = 10.35, and t = 1 gives -0.6. A fixed 1.521 lift is then added above the
        /// ground point, and the blade points straight down.
        /// </summary>
        private void Place(float t)
        {
            if (!blade)
            {
                return;
            }
            float drop = Mathf.Lerp(height, -0.6f, t * t);
            blade.rotation = Quaternion.LookRotation(Vector3.down, transform.forward);
            blade.position = ground + Vector3.up * (drop + 1.521f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // The first frame past the fall still sets the blade down on its landing spot.
            if (age - Time.deltaTime <= fall)
            {
                Place(Mathf.Min(1f, age / fall));
                return;
            }
            // After fall plus stay (0.95 s by default), the blade sinks at 3 units per second for
            // as long as the object lives.
            if (blade && age > fall + stay)
            {
                blade.position += Vector3.down * Time.deltaTime * 3f;
            }
        }
    }
}
