/*
 * Runs the water dragon as an entity state. On entry the authority lays a course from a point
 * ahead of the body toward a locked target, the crosshair point or the first wall, and spawns a
 * networked effect that shares a reaction tag. After the seal time, each fixed tick Sweep moves a
 * head down the curve from the overhead mass and then along the course. It fires wide bullet
 * strikes over each stretch newly covered. A segment that touches the frost reaction makes later
 * strikes freeze and hit harder. When the run ends it lays mist and, if frozen, bursts shards.
 */
using EntityStates;
using KizunaMod;
using R2API;
using RoR2;
using RoR2.Projectile;
using System.Collections.Generic;
using UnityEngine;
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Survivors.Zabuza.SkillStates
{
    /// <summary>The water dragon (suiryudan) — locked on, a living mass of rain runs out on a
    /// level sight, lifts over the head, and falls to crosshair height on the target (or the limit
    /// of sight). A target caught by the frost freezes, and the ice splinters where the run ends.</summary>
    public class WaterDragon : BaseSkillState
    {
        /// <summary>
        /// Seconds the head takes, once the seal time has passed, to cover the curve down from the
        /// mass plus the whole line; headSpeed is derived from it.
        /// </summary>
        private const float runDuration = 0.45f;
        /// <summary>Back, aside, and overhead.</summary>
        private const float massBack = 1.2f;
        private const float massAside = 1.8f;
        private const float massHeight = 3.8f;
        //the arena is swept from a little behind the start of the line
        private const float sweptFrom = -3f;
        /// <summary>
        /// Cone angle in degrees handed to Targets.UnderCrosshair for the lock-on.
        /// </summary>
        private const float lockAngle = 18f;

        #region Course
        /// <summary>
        /// Set once the seal time passes, so the dragon sound plays a single time.
        /// </summary>
        private bool released;
        /// <summary>
        /// Goes true when the course is over, or at once when no course was laid; it stops Sweep
        /// and lets the state end.
        /// </summary>
        private bool swept;
        /// <summary>
        /// Distance along the line already struck; negative values lie behind start.
        /// </summary>
        private float sweptTo = sweptFrom;
        private Vector3 start;
        private Vector3 lineDirection;
        private DragonCourse course;
        /// <summary>
        /// Index of the next course segment to strike; segments below it have been fired.
        /// </summary>
        private int struck;
        private Vector3 mass;
        private float curveLength;
        /// <summary>
        /// Metres per second; with curveLength 6 and reach 30 it is 36 / 0.45 = 80, so travelled
        /// reaches 30 exactly runDuration after the seal time.
        /// </summary>
        private float headSpeed;
        private bool crit;
        /// <summary>
        /// Tag from KizunaReactions.NewTag, shared by the spawned effect and every Touch check of
        /// this cast.
        /// </summary>
        private uint tag;
        /// <summary>
        /// Health components already hit this cast; Filter rejects them, so a body lying across
        /// several segments takes one hit.
        /// </summary>
        private readonly HashSet<HealthComponent> caught = new HashSet<HealthComponent>();
        #endregion

        #region Frozen
        /// <summary>
        /// Turns true the first time a segment touches the frost reaction; from then on strikes
        /// deal frozenDamage times more and freeze, and the end bursts shards.
        /// </summary>
        private bool frozen;
        private const float frozenDamage = 1.5f;
        private const float shardRadius = 8f;
        private const float shardDamage = 4f;
        #endregion

        public override void OnEnter()
        {
            base.OnEnter();
            // Keeps the body facing its aim for the run plus 0.75 s of slack.
            base.StartAimMode(runDuration + 0.75f, false);
            PlayAnimation("Gesture, Override", "Dragon", "ThrowBomb.playbackRate", 0.46666667f);
            Util.PlaySound(ZabuzaSounds.mist, gameObject);
            StormVoice.SayInTurn(gameObject, ZabuzaVoiceLines.Dragon, "m2", true);
            Aim();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!released && fixedAge >= ZabuzaStaticValues.dragonSealTime)
            {
                released = true;
                Util.PlaySound(ZabuzaSounds.dragon, gameObject);
            }
            // Sweep and the exit run only on the authority; elsewhere course stays null because
            // Aim returns early.
            if (base.isAuthority && !swept)
            {
                Sweep();
            }
            // Exits only once the sweep has finished and the full seal-plus-run time has passed,
            // whichever comes later.
            if (base.isAuthority && swept && fixedAge >= runDuration + ZabuzaStaticValues.dragonSealTime)
            {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>The arena follows the mass along the same course it was drawn by, and cuts
        /// through everybody standing on it as the rain catches them.</summary>
        private void Sweep()
        {
            if (course == null)
            {
                swept = true;
                return;
            }
            // Head distance past start: the head first spends curveLength metres coming down from
            // the mass, so travelled stays negative until it reaches start. At 0.2 s past the seal
            // time, with headSpeed 80 and curveLength 6, travelled is 10.
            float travelled = (fixedAge - ZabuzaStaticValues.dragonSealTime) * headSpeed - curveLength;
            // Nothing new to strike this tick; this also holds until travelled passes sweptFrom.
            if (travelled <= sweptTo)
            {
                return;
            }
            //the stretch behind the start of the line
            if (sweptTo < 0f)
            {
                // Clips the behind-start stretch at start, since the course segments cover
                // everything past it. From sweptTo -3 and travelled -1 this strikes 2 m; a later
                // tick with travelled 10 strikes the remaining 1 m.
                float front = Mathf.Min(travelled, 0f);
                Strike(start + lineDirection * sweptTo, lineDirection, front - sweptTo);
            }
            sweptTo = travelled;
            // RunTo extends course.points; the loop then strikes every segment not yet struck, so
            // each one is fired once even when several appear in one tick.
            course.RunTo(travelled);
            while (struck < course.points.Count - 1)
            {
                Vector3 from = course.points[struck];
                Vector3 to = course.points[struck + 1];
                // Touch tests each segment start within 2 m under this cast's tag; once frozen, it
                // is no longer asked.
                if (!frozen && KizunaReactions.Touch("Zabuza.Dragon", base.characterBody, from, 2f, tag, 0f))
                {
                    frozen = true;
                }
                Vector3 segment = to - from;
                // Skips near-zero segments, which have no direction to normalize.
                if (segment.sqrMagnitude > 0.0001f)
                {
                    Strike(from, segment.normalized, segment.magnitude);
                }
                struck++;
            }
            if (course.over)
            {
                swept = true;
                // The mist line runs from start toward the last point; when the two are under 0.1
                // m apart it falls back to the line direction.
                Vector3 to = course.Last - start;
                Mist(to.sqrMagnitude > 0.01f ? to.normalized : lineDirection);
                if (frozen)
                {
                    Shards(course.Last);
                }
            }
        }

        /// <summary>
        /// Ice burst at the run's end: flat shardDamage times damage over shardRadius with no
        /// falloff, freezing for two seconds, using the cast's crit roll.
        /// </summary>
        private void Shards(Vector3 at)
        {
            new BlastAttack
            {
                attacker = base.gameObject,
                inflictor = base.gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = at,
                radius = shardRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = shardDamage * damageStat,
                crit = crit,
                procCoefficient = 1f,
                baseForce = 600f,
                damageType = new DamageTypeCombo(DamageType.Freeze2s, 0, DamageSource.Secondary)
            }.Fire();
        }

        /// <summary>Locks on and lays the course.</summary>
        private void Aim()
        {
            if (!base.isAuthority)
            {
                return;
            }
            // Flattens the aim onto the horizontal plane; a near-vertical aim falls back to the
            // current facing, or to world forward when there is no facing.
            Ray ray = base.GetAimRay();
            Vector3 level = ray.direction;
            level.y = 0f;
            level = level.sqrMagnitude > 0.001f ? level.normalized : base.characterDirection ? base.characterDirection.forward : Vector3.forward;
            if (base.characterDirection)
            {
                base.characterDirection.forward = level;
            }
            // start sits 3 m ahead of the core along the level facing and 1.4 m up.
            start = base.characterBody.corePosition + level * (massBack + 1.8f) + Vector3.up * 1.4f;

            Vector3 aim = Targets.AimPoint(base.gameObject, ray, 38f) + Vector3.up * 0.8f;
            HurtBox target = Targets.UnderCrosshair(base.gameObject, GetTeam(), ray, 38f, lockAngle, true);
            // A locked target replaces the crosshair point with its core position.
            CharacterBody lockedTarget = target && target.healthComponent ? target.healthComponent.body : null;
            if (lockedTarget)
            {
                aim = lockedTarget.corePosition;
            }
            Vector3 toward = aim - start;
            // A target point closer than 2 m to start gives no usable direction, so the raw aim
            // direction is used instead.
            if (toward.sqrMagnitude < 4f)
            {
                toward = ray.direction;
            }
            Vector3 direction = toward.normalized;
            float reach = ZabuzaStaticValues.dragonLength;
            // Only an unlocked cast is cut short by world geometry, and never below
            // dragonMinLength; a locked cast always uses dragonLength.
            if (!lockedTarget && Physics.Raycast(start, direction, out RaycastHit hit, reach, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                reach = Mathf.Max(ZabuzaStaticValues.dragonMinLength, hit.distance);
            }
            lineDirection = direction;
            course = new DragonCourse(start, direction, reach, lockedTarget);
            // The mass hangs massBack behind the feet, massAside to the right (up crossed with the
            // facing) and massHeight above them.
            mass = base.characterBody.footPosition - level * massBack + Vector3.Cross(Vector3.up, level) * massAside + Vector3.up * massHeight;
            curveLength = DragonFlight.CurveLength(mass, start, direction);
            headSpeed = (curveLength + reach) / runDuration;
            // One crit roll serves every strike and the shard burst.
            crit = base.RollCrit();
            tag = KizunaReactions.NewTag();

            // The effect carries the mass, start, direction, reach, duration and tag, so every
            // client can draw the same run; a locked target is sent as a networked reference.
            if (ZabuzaAssets.dragonEffect)
            {
                EffectData effect = new EffectData
                {
                    origin = mass,
                    start = start,
                    rotation = Quaternion.LookRotation(direction),
                    scale = reach,
                    genericFloat = runDuration,
                    genericUInt = tag
                };
                if (lockedTarget)
                {
                    effect.SetNetworkedObjectReference(lockedTarget.gameObject);
                }
                EffectManager.SpawnEffect(ZabuzaAssets.dragonEffect, effect, true);
            }
        }

        /// <summary>A stretch the mass runs through the sword's reach, on any line.</summary>
        private void Strike(Vector3 from, Vector3 direction, float distance)
        {
            // Drops zero-length stretches, such as the behind-start clip when it adds nothing.
            if (distance < 0.01f)
            {
                return;
            }
            BulletAttack attack = new BulletAttack
            {
                owner = base.gameObject,
                weapon = base.gameObject,
                origin = from,
                aimVector = direction,
                minSpread = 0f,
                maxSpread = 0f,
                bulletCount = 1u
            };
            // Each strike deals dragonDamageCoefficient times damage, times 1.5 once frozen.
            attack.damage = ZabuzaStaticValues.dragonDamageCoefficient * this.damageStat * (frozen ? frozenDamage : 1f);
            attack.procCoefficient = 1f;
            attack.force = 1600f;
            attack.falloffModel = BulletAttack.FalloffModel.None;
            attack.maxDistance = distance;
            attack.radius = ZabuzaStaticValues.dragonRadius;
            attack.smartCollision = false;
            // With an empty stopper mask no layer ends the bullet, so it covers the whole stretch,
            // while caught keeps repeat hits away.
            attack.stopperMask = default(LayerMask);
            attack.isCrit = crit;
            attack.hitEffectPrefab = ZabuzaAssets.splashHitEffect;
            attack.tracerEffectPrefab = null;
            attack.damageType = new DamageTypeCombo(frozen ? DamageType.Freeze2s : DamageType.Generic, 0, DamageSource.Secondary);
            attack.filterCallback = Filter;
            attack.hitCallback = Hit;
            DamageAPI.AddModdedDamageType(attack, ZabuzaDamage.water);
            attack.Fire();
        }

        /// <summary>Leaves the mist once the run ends, laid as a line from the start of the course
        /// toward its end.</summary>
        private void Mist(Vector3 direction)
        {
            if (!ZabuzaAssets.dragonMistProjectile)
            {
                return;
            }
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = ZabuzaAssets.dragonMistProjectile,
                position = start,
                rotation = Quaternion.LookRotation(direction),
                owner = base.gameObject,
                damage = 0f,
                crit = false
            });
        }

        /// <summary>Each body is caught once, the moment it first meets the mass.</summary>
        private bool Filter(BulletAttack attack, ref BulletAttack.BulletHit hitInfo)
        {
            HealthComponent victim = hitInfo.hitHurtBox ? hitInfo.hitHurtBox.healthComponent : null;
            // A hit with no health component passes on the default filter alone.
            return BulletAttack.defaultFilterCallback.Invoke(attack, ref hitInfo) && (!victim || !caught.Contains(victim));
        }

        /// <summary>Marks what the mass cut through: the splash, nothing else.</summary>
        private bool Hit(BulletAttack attack, ref BulletAttack.BulletHit hitInfo)
        {
            HealthComponent victim = hitInfo.hitHurtBox ? hitInfo.hitHurtBox.healthComponent : null;
            // caught.Add runs before the friendly fire check, so a body the run passes through is
            // recorded once either way; the default callback below still handles every hit
            if (victim && victim.alive && caught.Add(victim) && FriendlyFireManager.ShouldDirectHitProceed(victim, GetTeam()))
            {
                if (ZabuzaAssets.splashEffect)
                {
                    EffectManager.SpawnEffect(ZabuzaAssets.splashEffect, new EffectData
                    {
                        origin = hitInfo.point,
                        scale = 2.2f
                    }, true);
                }
                Util.PlaySound(ZabuzaSounds.splash, victim.gameObject);
            }
            // The damage itself comes from the default hit callback.
            return BulletAttack.defaultHitCallback.Invoke(attack, ref hitInfo);
        }

        /// <summary>
        /// PrioritySkill keeps lower-priority states from interrupting the cast.
        /// </summary>
        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
