using EntityStates;
using R2API;
using RoR2;
using RoR2.Audio;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza.Bonds;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Survivors.Zabuza.SkillStates
{
    // Decapitation throws Zabuza in an arc at the target under the crosshair and ends in a
    // heavy slam; stored iron adds damage, heals, and is spent on landing.
    public class Decapitation : BaseSkillState
    {
        private const float slamFrame = ZabuzaStaticValues.decapitationLeapTime;
        private const float maxSpeed = 75f;

        private bool landed;
        private float landAge;
        private float clipDuration;
        // The enemy stays the destination while it flies, so the throw keeps tracking it;
        // the last point is where Zabuza goes if it slips away mid-air.
        private CharacterBody chased;
        private Vector3 lastTo;
        private bool targetAirborne;

        public override void OnEnter()
        {
            base.OnEnter();
            // Clip duration, not the dash's, so playbackRate 1 holds.
            clipDuration = 1.0f;
            PlayCrossfade("FullBody, Override", "Decapitation", "Roll.playbackRate", clipDuration, 0.05f);
            StormVoice.Say(gameObject, ZabuzaVoiceLines.Decapitation, 1f, true);
            Util.PlaySound(ZabuzaSounds.swing, gameObject);
            SwordTrail.Emit(gameObject, 0.75f);
            if (!isAuthority) return;

            SkillCancel.CancelCombo(gameObject);

            // A narrow crosshair cone first, then a wide one, then a sealed target.
            var ray = GetAimRay();
            // The cone widens from 30 to 90 degrees; only when both cones find nothing does a
            // sealed target serve as the fallback.
            var target = Targets.UnderCrosshair(gameObject, GetTeam(), ray, ZabuzaStaticValues.decapitationRange, ZabuzaStaticValues.decapitationCone, sight: true)
                      ?? Targets.UnderCrosshair(gameObject, GetTeam(), ray, ZabuzaStaticValues.decapitationRange, ZabuzaStaticValues.decapitationWideCone, sight: true)
                      ?? ZabuzaKizuna.SealedTarget(characterBody, ray);
            var from = characterBody.footPosition;
            if (target && target.healthComponent && target.healthComponent.body)
            {
                chased = target.healthComponent.body;
                lastTo = Destination(chased, from);
            }
            else
            {
                // No target: a short dash along the aim for the payoff.
                var aim = ray.direction;
                aim.y = 0f;
                // A 9 m dash along the flattened aim, snapped to the ground; a straight up or down
                // aim falls back to the transform's facing.
                lastTo = Targets.Ground(from + (aim.sqrMagnitude > 0.001f ? aim.normalized : transform.forward) * ZabuzaStaticValues.decapitationBlindLeap, 10f);
            }
            // An aerial target is aimed at its core, well above the feet; against one the
            // slam fires at the slam frame instead of waiting for the ground.
            targetAirborne = chased && IsAirborne(chased);
            // Forces the body off the ground, or the character motor would keep it grounded and
            // cancel the upward part of the throw.
            if (characterMotor) characterMotor.Motor.ForceUnground();
            Throw(slamFrame);
            LaunchFlight.Begin(characterBody, keepControl: false);
        }

        // An airborne enemy is aimed at its core, a grounded one at the ground below its
        // feet, both offset a little toward Zabuza.
        private Vector3 Destination(CharacterBody enemy, Vector3 from)
        {
            var core = enemy.corePosition;
            var toward = from - core;
            toward.y = 0f;
            // Stops 1.2 m short on Zabuza's side, so he lands beside the enemy and not inside it;
            // when the two are directly stacked there is no offset.
            var ahead = toward.sqrMagnitude > 0.01f ? toward.normalized * 1.2f : Vector3.zero;
            if (IsAirborne(enemy))
                return core + ahead - Vector3.up * 0.9f;
            return Targets.Ground(enemy.footPosition + ahead, 6f);
        }

        private static bool IsAirborne(CharacterBody enemy)
        {
            var core = enemy.corePosition;
            // Counts as airborne when the core is more than 3 m above the ground found below it.
            return core.y - Targets.Ground(core, 25f).y > ZabuzaStaticValues.decapitationAirHeight;
        }

        private void Throw(float remaining)
        {
            // The 0.05 s floor stops a near-zero time from blowing the velocity up.
            remaining = Mathf.Max(0.05f, remaining);
            var pos = characterBody.footPosition;
            // Ballistic launch: the horizontal gap divided by the time, plus the upward speed that
            // gravity cancels by the end. With gravity at 30 and 0.45 s left, that adds 6.75 up.
            var velocity = (lastTo - pos) / remaining + Vector3.up * (0.5f * -Physics.gravity.y * remaining);
            // An enemy a long way off asks for more speed than allowed, so it is capped.
            if (velocity.magnitude > maxSpeed) velocity = velocity.normalized * maxSpeed;
            if (characterMotor) characterMotor.velocity = velocity;
            if (characterDirection)
            {
                var toward = lastTo - pos;
                toward.y = 0f;
                if (toward.sqrMagnitude > 0.01f) characterDirection.forward = toward.normalized;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (landed)
            {
                landAge += Time.fixedDeltaTime;
                if (isAuthority && landAge >= ZabuzaStaticValues.decapitationRecover) outer.SetNextStateToMain();
                return;
            }
            if (!isAuthority)
            {
                // Remote copies land at the slam frame when grounded, or 0.1 s later regardless.
                if (fixedAge >= slamFrame && (isGrounded || fixedAge >= slamFrame + 0.1f)) Landed();
                return;
            }

            // Until the slam frame, the throw is redrawn toward a living target.
            if (fixedAge < slamFrame && chased && chased.healthComponent && chased.healthComponent.alive)
            {
                lastTo = Destination(chased, characterBody.footPosition);
                // The throw is solved again each tick with the time left, so the arc follows a
                // moving target.
                Throw(slamFrame - fixedAge);
            }
            // Against an enemy, an early touchdown only counts near the destination; an
            // aerial target is slammed at the slam frame, and the throw ends regardless.
            var landedEarly = fixedAge >= 0.27f && isGrounded
                && (!chased || Vector3.Distance(characterBody.footPosition, lastTo) < 3f);
            // The cap just under 0.8 s is when the slam fires, whatever the state of the throw.
            if (landedEarly || (targetAirborne && fixedAge >= slamFrame) || fixedAge >= 0.79999995f) Slam();
        }

        private void Slam()
        {
            var pos = characterBody.footPosition;
            if (characterMotor) characterMotor.velocity = Vector3.zero;
            var iron = Passive.Iron(characterBody);
            var aim = characterDirection ? characterDirection.forward : transform.forward;
            var slam = new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = pos + aim * 1.2f,
                radius = ZabuzaStaticValues.decapitationRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = (ZabuzaStaticValues.decapitationDamageCoefficient + ZabuzaStaticValues.decapitationIronDamage * iron) * damageStat,
                baseForce = 500f,
                bonusForce = Vector3.up * 200f,
                crit = RollCrit(),
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Special),
                procCoefficient = 1f
            };
            DamageAPI.AddModdedDamageType(slam, ZabuzaDamage.decapitation);
            slam.Fire();

            if (ZabuzaAssets.decapitationEffect)
                EffectManager.SpawnEffect(ZabuzaAssets.decapitationEffect, new EffectData
                {
                    origin = pos + aim * 1.2f,
                    rotation = Quaternion.LookRotation(aim),
                    scale = 7f
                }, true);
            ShakeEmitter.CreateSimpleShakeEmitter(pos, new Wave { amplitude = 4f, frequency = 22f, cycleOffset = 0f }, 0.35f, 30f, true);

            Landed();
        }

        private void Landed()
        {
            if (landed) return;
            landed = true;
            Util.PlaySound(ZabuzaSounds.slam, gameObject);
            if (NetworkServer.active)
            {
                // Each stack of iron heals a fraction of health, then the stacks are spent.
                var iron = Passive.Iron(characterBody);
                if (iron > 0 && healthComponent)
                {
                    // Heals 0.5% of max health per stack; 20 stacks heal 10%.
                    healthComponent.HealFraction(iron * ZabuzaStaticValues.decapitationIronHeal, default);
                    ZabuzaKizuna.YangHeal(characterBody, iron * ZabuzaStaticValues.decapitationIronHeal);
                }
                // Spent after the heal, and whether or not any stacks were stored.
                Passive.SpendIron(characterBody);
                ZabuzaKizuna.Decapitated(characterBody, characterBody.footPosition);
            }
        }

        public override void OnExit()
        {
            if (!landed) PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Still resists ordinary skills after landing, so the recovery is not cut short by
            // another attack.
            return landed ? InterruptPriority.Skill : InterruptPriority.PrioritySkill;
        }
    }

    // Awakens the demon: plays the burst and starts the kijin state on the server.
    public class KijinAwaken : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("FullBody, Override", "Awaken", "Roll.playbackRate", 1.2800001f, 0.08f);
            Util.PlaySound(ZabuzaSounds.demon, gameObject);
            StormVoice.Say(gameObject, ZabuzaVoiceLines.Demon, 1f, true);
            if (ZabuzaAssets.demonBurstEffect)
                EffectManager.SpawnEffect(ZabuzaAssets.demonBurstEffect, new EffectData
                {
                    origin = characterBody.footPosition,
                    scale = 10f
                }, false);
            // The demon state is started only on the server; the visuals and sound play on every
            // copy.
            if (NetworkServer.active) Kijin.Begin(characterBody);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= ZabuzaStaticValues.kijinAwakenDuration) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.25f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
