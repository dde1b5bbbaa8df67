using EntityStates;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace ZabuzaMod.Modules.BaseStates
{
    // A sword swing on a hitbox group: the subclass sets the fields before base.OnEnter, then the
    // swing runs over duration (baseDuration scaled by attack speed), hits during its window, pauses
    // on a hit, and can be cut short by the next skill after the early exit point.
    public abstract class BaseMeleeAttack : BaseSkillState
    {
        public int swingIndex;

        protected string hitboxGroupName;

        protected DamageTypeCombo damageType;
        protected float damageCoefficient;
        protected float procCoefficient;
        protected float pushForce;
        protected Vector3 bonusForce;
        protected float baseDuration;

        // Fractions of the duration.
        protected float attackStartPercentTime;
        protected float attackEndPercentTime;
        protected float earlyExitPercentTime;

        protected float hitStopDuration;
        protected float attackRecoil;
        protected float hitHopVelocity;

        protected string swingSoundString;
        protected string hitSoundString;
        protected string playbackRateParam;
        protected GameObject hitEffectPrefab;
        protected NetworkSoundEventIndex impactSound;

        protected float duration;
        protected float stopwatch;
        protected bool inHitPause;

        private OverlapAttack attack;
        private Animator animator;
        private bool swung;
        private bool fired;
        private bool hopped;
        private float hitPauseTimer;
        private Vector3 pausedVelocity;
        private float pausedRate;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            animator = GetModelAnimator();
            StartAimMode(0.5f + duration, false);
            PlayAttackAnimation();

            attack = new OverlapAttack
            {
                damageType = damageType,
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                procCoefficient = procCoefficient,
                hitEffectPrefab = hitEffectPrefab,
                forceVector = bonusForce,
                pushAwayForce = pushForce,
                hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                isCrit = RollCrit(),
                impactSound = impactSound
            };
            ModifyOverlapAttack(attack);
        }

        protected virtual void ModifyOverlapAttack(OverlapAttack overlap)
        {
        }

        protected virtual void PlayAttackAnimation()
        {
        }

        protected virtual void PlaySwingEffect()
        {
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            hitPauseTimer -= Time.fixedDeltaTime;
            if (inHitPause)
            {
                if (hitPauseTimer <= 0f)
                {
                    EndHitPause();
                }
                else
                {
                    // Held in the air where the blow landed.
                    if (characterMotor)
                    {
                        characterMotor.velocity = Vector3.zero;
                    }
                    return;
                }
            }
            stopwatch += Time.fixedDeltaTime;

            if (stopwatch >= duration * attackStartPercentTime && !swung)
            {
                swung = true;
                Util.PlayAttackSpeedSound(swingSoundString, gameObject, attackSpeedStat);
                PlaySwingEffect();
                if (isAuthority)
                {
                    AddRecoil(-1f * attackRecoil, -2f * attackRecoil, -0.5f * attackRecoil, 0.5f * attackRecoil);
                }
            }
            // Fires through the window, and once anyway if a long frame stepped over all of it;
            // the overlap counts each body once however often it fires.
            if (isAuthority && swung && (stopwatch <= duration * attackEndPercentTime || !fired))
            {
                fired = true;
                if (attack.Fire(null))
                {
                    OnHitEnemyAuthority();
                }
            }
            if (isAuthority && stopwatch >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        protected virtual void OnHitEnemyAuthority()
        {
            if (!string.IsNullOrEmpty(hitSoundString))
            {
                Util.PlaySound(hitSoundString, gameObject);
            }
            // One hop a swing, only off the ground, so a run of hits keeps him aloft without
            // launching him.
            if (!hopped && hitHopVelocity > 0f && characterMotor && !characterMotor.isGrounded)
            {
                hopped = true;
                SmallHop(characterMotor, hitHopVelocity);
            }
            if (!inHitPause && hitStopDuration > 0f)
            {
                inHitPause = true;
                hitPauseTimer = hitStopDuration / attackSpeedStat;
                if (characterMotor)
                {
                    pausedVelocity = characterMotor.velocity;
                }
                // The rate was set to fit the clip to the duration, so it is put back as it was.
                if (animator)
                {
                    pausedRate = animator.GetFloat(playbackRateParam);
                    animator.SetFloat(playbackRateParam, 0f);
                }
            }
        }

        private void EndHitPause()
        {
            inHitPause = false;
            if (characterMotor)
            {
                characterMotor.velocity = pausedVelocity;
            }
            if (animator)
            {
                animator.SetFloat(playbackRateParam, pausedRate);
            }
        }

        public override void OnExit()
        {
            if (inHitPause)
            {
                EndHitPause();
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Past the early exit point the next swing or any other skill may take over.
            return stopwatch >= duration * earlyExitPercentTime ? InterruptPriority.Any : InterruptPriority.Skill;
        }

        // Remote copies choose their swing's tables from the index, so it travels with the state.
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(swingIndex);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            swingIndex = reader.ReadInt32();
        }
    }
}
