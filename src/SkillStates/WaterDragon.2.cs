using System.Collections.Generic;
using UnityEngine;
using RoR2;
using EntityStates;
using ZabuzaMod.Modules;
using RoR2.Projectile;
using RoR2.Orbs;
using ZabuzaMod.Survivors.Zabuza.Components;
using R2API;

namespace ZabuzaMod.Survivors.Zabuza.SkillStates {
    // secondary, a water dragon rises from a mass beside him and sweeps a line from in front of him to the aim point
    // the cutting front strikes each stretch of the line once as it passes, and each target only once
    public class WaterDragon : BaseSkillState {

        // where the mass holds beside him, where the sweep starts behind the line, and the lock-on cone
        private const float massBack = 1.2f, massAside = 1.8f, massHeight = 3.8f, sweepFrom = -3f, lockAngle = 10f;

        private bool released, swept;
        /// <summary>
        /// The swept distance starts 3 behind the line start, so the first strip also covers the
        /// ground just behind it.
        /// </summary>
        private float sweptTo = sweepFrom;
        private Vector3 start, end, mass;
        private float curveLength, headSpeed;
        private bool crit;
        private readonly HashSet<HealthComponent> hit = new HashSet<HealthComponent>();

        public override void OnEnter() {
            base.OnEnter();
            StartAimMode(1.35f, false);
            PlayAnimation("Gesture, Override", "Dragon", "ThrowBomb.playbackRate", 0.46666667f, 0f);
            Util.PlaySound(ZabuzaSounds.mist, gameObject);
            StormVoice.Say(gameObject, ZabuzaVoiceLines.Dragon, 1f);
            Aim();
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // The dragon is released at 0.35 seconds; the sweep also counts its time from there.
            if (!released && fixedAge >= 0.35f) {
                released = true;
                Util.PlaySound(ZabuzaSounds.dragon, gameObject);
            }
            if (isAuthority && !swept) Sweep();
            // The state ends at 0.95 seconds at the earliest, and never before the sweep has
            // reached the end.
            if (isAuthority && swept && fixedAge >= 0.95f) outer.SetNextStateToMain();
        }

        // front at (time - 0.35) * speed, the segment it just crossed is the strip to test
        private void Sweep() {
            Vector3 line = end - start;
            float length = line.magnitude;
            // A line shorter than 0.1 has no usable direction and counts as done at once, with no
            // strike and no mist.
            if (length < 0.1f) { swept = true; return; }
            // The front first travels the curve from the mass to the line start, so the line
            // distance is what is left after the curve.
            float reached = (fixedAge - 0.35f) * headSpeed - curveLength;
            // Each tick only tests the stretch not yet struck, so no part of the line is hit
            // twice.
            if (reached <= sweptTo) return;
            reached = Mathf.Min(reached, length);
            Vector3 dir = line / length;
            Strike(start + dir * sweptTo, dir, reached - sweptTo);
            sweptTo = reached;
            if (reached >= length) {
                swept = true;
                Mist(dir);
            }
        }

        // faces the flat aim, the path ends at the crosshair point or a target in the lock cone, cut short by walls
        private void Aim() {
            if (!isAuthority) return;
            Ray aim = GetAimRay();
            Vector3 forward = aim.direction;
            forward.y = 0f;
            // Looking straight up or down leaves no flat direction, so he keeps his current facing
            // or world forward.
            forward = forward.sqrMagnitude > 0.001f ? forward.normalized : characterDirection ? characterDirection.forward : Vector3.forward;
            if (characterDirection) characterDirection.forward = forward;

            start = characterBody.corePosition + forward * 3f + Vector3.up * 1.4f;
            Vector3 point = Targets.AimPoint(gameObject, aim, 38f) + Vector3.up * 0.8f;
            HurtBox lockOn = Targets.UnderCrosshair(gameObject, GetTeam(), aim, 38f, lockAngle, true);
            if (lockOn && lockOn.healthComponent && lockOn.healthComponent.body) point = lockOn.healthComponent.body.corePosition;

            // a point too close gives no usable direction, fall back on the aim
            Vector3 toward = point - start;
            // A point within 2 units (4 squared) of the start is treated as too close.
            if (toward.sqrMagnitude < 4f) toward = aim.direction;
            toward = toward.normalized;
            float length = 33f;
            // A wall shortens the path, but never below 6, so a wall at 2 still gives a 6 long
            // sweep.
            if (Physics.Raycast(start, toward, out RaycastHit wallHit, length, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) length = Mathf.Max(6f, wallHit.distance);
            end = start + toward * length;

            mass = characterBody.footPosition - forward * massBack + Vector3.Cross(Vector3.up, forward) * massAside + Vector3.up * massHeight;
            curveLength = DragonFlight.CurveLength(mass, start, toward);
            // Speed is set so the whole curve and line take 0.6 seconds; for example 10 of curve
            // plus 33 of line gives about 71.7 per second.
            headSpeed = (curveLength + length) / Mathf.Max(0.1f, 0.6f);
            // Crit is rolled once, so every strike of one sweep shares it.
            crit = RollCrit();
            if (ZabuzaAssets.dragonEffect) EffectManager.SpawnEffect(ZabuzaAssets.dragonEffect, new EffectData {
                origin = mass,
                start = start,
                rotation = Quaternion.LookRotation(toward),
                scale = length,
                genericFloat = 0.6f
            }, true);
        }

        // one thick bullet down the segment the front just crossed
        private void Strike(Vector3 from, Vector3 direction, float distance) {
            if (distance < 0.01f) return;
            BulletAttack slash = new BulletAttack {
                owner = gameObject,
                weapon = gameObject,
                origin = from,
                aimVector = direction,
                minSpread = 0f, maxSpread = 0f,
                bulletCount = 1,
                damage = damageStat * 9f,
                procCoefficient = 1f,
                force = 1600f,
                falloffModel = BulletAttack.FalloffModel.None,
                maxDistance = distance,
                radius = 2f,
                smartCollision = false,
                stopperMask = new LayerMask(),
                isCrit = crit,
                hitEffectPrefab = ZabuzaAssets.splashHitEffect,
                tracerEffectPrefab = null,
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary),
                filterCallback = Filter,
                hitCallback = Strike
            };
            slash.AddModdedDamageType(ZabuzaDamage.water);
            slash.Fire();
        }

        // skips targets the dragon already struck
        private bool Filter(BulletAttack attack, ref BulletAttack.BulletHit hitInfo) {
            HealthComponent health = hitInfo.hitHurtBox ? hitInfo.hitHurtBox.healthComponent : null;
            // Health already in the set is filtered out, so overlapping strips never strike a
            // target twice.
            return BulletAttack.defaultFilterCallback(attack, ref hitInfo) && (!health || !hit.Contains(health));
        }

        private bool Strike(BulletAttack attack, ref BulletAttack.BulletHit hitInfo) {
            HealthComponent health = hitInfo.hitHurtBox ? hitInfo.hitHurtBox.healthComponent : null;
            // Add returns false for a repeat, so the splash plays once per target.
            if (health && health.alive && hit.Add(health) && FriendlyFireManager.ShouldDirectHitProceed(health, GetTeam())) {
                if (ZabuzaAssets.splashEffect) EffectManager.SpawnEffect(ZabuzaAssets.splashEffect, new EffectData {
                    origin = hitInfo.point,
                    scale = 2.2f,
                }, true);
                Util.PlaySound(ZabuzaSounds.splash, health.gameObject);
            }
            return BulletAttack.defaultHitCallback(attack, ref hitInfo);
        }

        // mist left where the dragon set out, once the sweep is done
        private void Mist(Vector3 direction) {
            if (!ZabuzaAssets.dragonMistProjectile) return;
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo {
                projectilePrefab = ZabuzaAssets.dragonMistProjectile,
                position = start,
                rotation = Quaternion.LookRotation(direction),
                owner = gameObject,
                damage = 0f,
                crit = false,
            });
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }
}
