/*
 * Picks and runs Zabuza's primary attack. On the authority, ZabuzaPrimary reads grounding and aim:
 * on the ground it hands off to Slash, cycling through three swings by step; in the air it hands
 * off to AirSlash, alternating two swings, unless the aim points down and the air chain is
 * unspent, in which case DiveCut is pushed onto the Body machine as an interrupt. Slash and
 * AirSlash only fill in per-swing tables before Sweep's OnEnter runs. DiveCut rises briefly,
 * plunges along a fixed direction, then fires a blast and waits out a short recovery.
 */
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza.Bonds;
using ZabuzaMod.Survivors.Zabuza.Components;
using EntityStates;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using KinematicCharacterController;
using RoR2.Skills;

namespace ZabuzaMod.Survivors.Zabuza.SkillStates
{
    // The primary picks the swing: on the ground a three-step slash combo, in the air a
    // mirrored pair of air slashes, and once per airtime a downward aim turns the swing
    // into a diving cut straight into the ground.
    public class ZabuzaPrimary : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// Set by the stepped skill def through SetStep and serialized; it is reduced by modulo
        /// only when the swing is chosen.
        /// </summary>
        public int step;

        public void SetStep(int i)
        {
            step = i;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // The choice depends on local aim and grounding, so only the authority makes it.
            if (!isAuthority) return;

            if (isGrounded)
            {
                // Step 4, for example, gives swingIndex 1, the second ground swing.
                outer.SetNextState(new Slash { swingIndex = step % 3 });
                return;
            }

            var chain = AirChain.Get(gameObject);
            var bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            // The dive needs the Body machine because it drives movement; chain.spent is set
            // before the switch, so while it stays set a second downward swing falls through to
            // AirSlash.
            if (!chain.spent && bodyMachine && AirChain.LookingDown(GetAimRay().direction, ZabuzaStaticValues.diveAimAngle))
            {
                chain.spent = true;
                bodyMachine.SetInterruptState(new DiveCut(), InterruptPriority.Skill);
                // This machine returns to main so it is not left holding the primary while the
                // Body machine runs the dive.
                outer.SetNextStateToMain();
                return;
            }
            // Even steps give the first air swing, odd steps the second.
            outer.SetNextState(new AirSlash { swingIndex = step % 2 });
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        /// <summary>
        /// Only step is written, and OnDeserialize reads it back in the same order.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(step);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            step = reader.ReadInt32();
        }
    }

    public class Slash : Sweep
    {
        /// <summary>
        /// Per-swing tables indexed by step, one entry per window, as fractions of the swing's
        /// duration. The third swing has two windows, 0.18–0.36 and 0.48–0.70, with flashes tilted
        /// -60 and 80 degrees.
        /// </summary>
        private static readonly float[][] starts = new float[][] { new float[] { 0.20f }, new float[] { 0.44f }, new float[] { 0.18f, 0.48f } };
        private static readonly float[][] ends = new float[][] { new float[] { 0.47f }, new float[] { 0.68f }, new float[] { 0.36f, 0.70f } };
        private static readonly float[][] rolls = new float[][] { new float[] { 0f }, new float[] { 35f }, new float[] { -60f, 80f } };
        private static readonly float[] earlyExits = new float[] { 0.60f, 0.75f, 0.82f };

        /// <summary>
        /// Clamped so an out-of-range swingIndex reuses the first or last swing instead of indexing
        /// past the tables.
        /// </summary>
        private int step => Mathf.Clamp(swingIndex, 0, 2);

        public override void OnEnter()
        {
            hitboxGroupName = "SlashGroup";
            animationState = ZabuzaAnimator.SlashStates[step];
            windowStarts = starts[step];
            windowEnds = ends[step];
            windowRoll = rolls[step];
            var hit = ZabuzaStaticValues.slashDamage[step];
            // Sized to the window count so Sweep can index it alongside windowStarts; every window
            // of a swing gets the same coefficient.
            windowDamage = new float[windowStarts.Length];
            for (int i = 0; i < windowDamage.Length; i++) windowDamage[i] = hit;
            procCoefficient = 1f;
            pushForce = 0f;
            bonusForce = Vector3.zero;
            baseDuration = ZabuzaStaticValues.slashDurations[step];
            earlyExitPercentTime = earlyExits[step];
            hitStopDuration = 0.05f;
            attackRecoil = 0.6f;
            hitHopVelocity = 0f;
            // Everything is set before base.OnEnter because Sweep reads these fields there to
            // configure the first window and build the extra overlaps.
            base.OnEnter();
        }
    }

    public class AirSlash : Sweep
    {
        private static readonly float[][] starts = new float[][] { new float[] { 0.30f }, new float[] { 0.10f } };
        private static readonly float[][] ends = new float[][] { new float[] { 0.56f }, new float[] { 0.45f } };
        private static readonly float[][] rolls = new float[][] { new float[] { 85f }, new float[] { -40f } };

        /// <summary>
        /// Same clamping as Slash, over the two air swings.
        /// </summary>
        private int step => Mathf.Clamp(swingIndex, 0, 1);

        public override void OnEnter()
        {
            hitboxGroupName = "AirSlashGroup";
            animationState = ZabuzaAnimator.AirSlashStates[step];
            windowStarts = starts[step];
            windowEnds = ends[step];
            windowRoll = rolls[step];
            windowDamage = new float[] { ZabuzaStaticValues.airSlashDamage };
            procCoefficient = 1f;
            pushForce = 0f;
            bonusForce = Vector3.zero;
            baseDuration = ZabuzaStaticValues.airSlashDuration;
            earlyExitPercentTime = 0.65f;
            hitStopDuration = 0.05f;
            attackRecoil = 0.5f;
            hitHopVelocity = 6f;
            base.OnEnter();
        }
    }

    // The downward cut in mid-air becomes a full diving cut: a high-speed straight plunge
    // down and slightly along the facing, then a heavy slam. Touching an enemy lands the
    // dive early on them.
    public class DiveCut : EntityStates.BaseSkillState
    {
        /// <summary>
        /// In seconds: the wind-up before the plunge, the full recovery after landing, and the
        /// earliest point a cancel may end that recovery.
        /// </summary>
        private const float startDuration = 0.22f;
        private const float landDuration = 0.50f;
        private const float minimumRecover = 0.15f;
        private const float contactRadius = 2f;

        /// <summary>
        /// Computed once on the authority and serialized, so other peers hold the same plunge
        /// direction.
        /// </summary>
        private Vector3 direction;
        private bool diving;
        /// <summary>
        /// Once set, FixedUpdate only counts recovery and the interrupt priority drops to Any.
        /// </summary>
        private bool landed;
        private float landAge;

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
            {
                var aim = characterDirection ? characterDirection.forward : transform.forward;
                aim.y = 0f;
                // Flattened facing scaled to 0.45 plus straight down: facing along x gives (0.45,
                // -1, 0), normalized to about (0.41, -0.91, 0). With no horizontal facing, the
                // flattened vector normalizes to zero and the dive goes straight down.
                direction = (aim.normalized * 0.45f + Vector3.down).normalized;
                SkillCancel.CancelCombo(gameObject);
            }
            PlayCrossfade("FullBody, Override", "DiveStart", "Roll.playbackRate", startDuration, 0.05f);
            Util.PlaySound(ZabuzaSounds.swing, gameObject);
            StormVoice.Say(gameObject, ZabuzaVoiceLines.Attack, 1f, true);

            LaunchFlight.Begin(characterBody, true);
            SwordTrail.Emit(gameObject, 2.5f);
            StartAimMode(1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (landed)
            {
                landAge += Time.fixedDeltaTime;
                // Recovery ends at landDuration, or from minimumRecover onward when
                // SkillCancel.Requested reports a cancel; only the authority moves the machine on.
                if (isAuthority && (landAge >= landDuration || (landAge >= minimumRecover && SkillCancel.Requested(skillLocator, inputBank, true))))
                    outer.SetNextStateToMain();
                return;
            }

            // The fall animation starts on every peer at the same age, regardless of authority.
            if (!diving && fixedAge >= startDuration)
            {
                diving = true;
                PlayCrossfade("FullBody, Override", "DiveFall", 0.05f);
            }

            var grounded = characterMotor && characterMotor.isGrounded;
            if (!isAuthority)
            {
                // Non-authority peers never fire the blast; they only switch to the landing
                // animation and recovery when the motor reports ground.
                if (diving && grounded) LandVisuals();
                return;
            }
            if (!characterMotor) return;

            if (!diving)
            {
                // A brief checked rise before the plunge.
                characterMotor.velocity = Vector3.up * 1.5f;
                return;
            }

            // Velocity is overwritten every tick, so the plunge holds a constant speed instead of
            // accelerating.
            characterMotor.velocity = direction * ZabuzaStaticValues.diveSpeed;

            // && binds before ||: ground counts only after 0.27 s, while an enemy within
            // contactRadius of the feet or passing diveMaxDuration ends the dive at any time.
            if (grounded && fixedAge > 0.27f || Targets.EnemyNear(gameObject, GetTeam(), characterBody.footPosition, contactRadius) || fixedAge > ZabuzaStaticValues.diveMaxDuration)
                Land();
        }

        private void Land()
        {
            var pos = characterBody.footPosition;
            characterMotor.velocity = Vector3.zero;

            // Damage is diveDamageCoefficient times damageStat, with no falloff across diveRadius,
            // centred on the feet.
            var slam = new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = pos,
                radius = ZabuzaStaticValues.diveRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = ZabuzaStaticValues.diveDamageCoefficient * damageStat,
                baseForce = 600f,
                bonusForce = Vector3.up * 300f,
                crit = RollCrit(),
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Primary),
                procCoefficient = 1f
            };
            DamageAPI.AddModdedDamageType(slam, ZabuzaDamage.cut);
            slam.Fire();

            if (ZabuzaAssets.slamEffect)
                EffectManager.SpawnEffect(ZabuzaAssets.slamEffect, new EffectData { origin = pos, scale = 6f }, true);
            ShakeEmitter.CreateSimpleShakeEmitter(pos, new Wave { amplitude = 3f, frequency = 25f, cycleOffset = 0f }, 0.3f, 25f, true);

            LandVisuals();
        }

        private void LandVisuals()
        {
            // Both Land and the non-authority ground check reach this, so the flag keeps the sound
            // and animation to one play.
            if (landed) return;
            landed = true;
            Util.PlaySound(ZabuzaSounds.slam, gameObject);
            PlayCrossfade("FullBody, Override", "DiveLand", "Roll.playbackRate", 0.8f, 0.04f);
        }

        public override void OnExit()
        {
            // After a landing the DiveLand clip is left to finish; a dive that ends before landing
            // clears the layer instead.
            if (!landed) PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            SwordTrail.Stop(gameObject);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Mid-dive only a PrioritySkill interrupt can break in; after landing any state can.
            return landed ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Only direction is synced; the phase flags are rebuilt on each peer from fixedAge and
            // the motor.
            writer.Write(direction);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            direction = reader.ReadVector3();
        }
    }
}
