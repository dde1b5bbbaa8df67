// Stand-in for the game's entity states: EntityState and the base states the mod derives from (BaseState,
// BaseCharacterMain, GenericCharacterMain, BaseSkillState, GenericCharacterDeath), run by RoR2.EntityStateMachine.
// Animation calls are not played; they are written to GameHost's record as "anim <body> <layer> <state>".
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Stun,
        Frozen,
        Death
    }

    public struct SerializableEntityStateType
    {
        public Type stateType;

        public SerializableEntityStateType(Type stateType)
        {
            this.stateType = stateType;
        }

        internal EntityState Instantiate() =>
            stateType != null && typeof(EntityState).IsAssignableFrom(stateType) ? (EntityState)Activator.CreateInstance(stateType) : null;
    }

    public class EntityState
    {
        public EntityStateMachine outer;

        protected float age { get; set; }
        protected float fixedAge { get; set; }

        protected GameObject gameObject => outer.gameObject;
        protected Transform transform => outer.transform;
        // One machine is server and owner of every object here (single player).
        protected bool isAuthority => true;
        protected CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        protected CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => outer.GetComponent<CharacterDirection>();
        protected InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        protected HealthComponent healthComponent => outer.GetComponent<HealthComponent>();
        protected SkillLocator skillLocator => outer.GetComponent<SkillLocator>();
        protected ModelLocator modelLocator => outer.GetComponent<ModelLocator>();

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
        }

        public virtual void Update()
        {
            age += Time.deltaTime;
        }

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        public virtual void OnSerialize(NetworkWriter writer)
        {
        }

        public virtual void OnDeserialize(NetworkReader reader)
        {
        }

        protected T GetComponent<T>() where T : Component => outer.GetComponent<T>();

        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;

        protected Animator GetModelAnimator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<Animator>() : null;
        }

        protected ChildLocator GetModelChildLocator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<ChildLocator>() : null;
        }

        protected AimAnimator GetAimAnimator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<AimAnimator>() : null;
        }

        protected void PlayAnimation(string layerName, string animationStateName) => Animate(layerName, animationStateName, 0f);

        /// <summary>
        /// The playback-rate parameter and transition are ignored here; the game sets that animator
        /// parameter from the duration, while this stub only puts the duration in the record.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration,
            float transition = 0f) => Animate(layerName, animationStateName, duration);

        protected void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration) =>
            Animate(layerName, animationStateName, 0f);

        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration,
            float crossfadeDuration) => Animate(layerName, animationStateName, duration);

        private void Animate(string layerName, string animationStateName, float duration)
        {
            GameHost.Note("anim " + Util.GetBestBodyName(gameObject) + " " + layerName + " " + animationStateName +
                          (duration > 0f ? " " + duration.ToString("0.##") + "s" : ""));
        }

        protected static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);
    }

    public class BaseState : EntityState
    {
        public float attackSpeedStat = 1f;
        public float damageStat;
        public float moveSpeedStat;

        protected bool isGrounded => characterMotor && characterMotor.isGrounded;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody body = characterBody;
            if (body)
            {
                attackSpeedStat = body.attackSpeed;
                damageStat = body.damage;
                moveSpeedStat = body.moveSpeed;
            }
        }

        protected Ray GetAimRay()
        {
            InputBankTest bank = inputBank;
            return bank ? bank.GetAimRay() : new Ray(transform.position, transform.forward);
        }

        protected TeamIndex GetTeam() => TeamComponent.GetObjectTeam(gameObject);

        protected bool RollCrit()
        {
            CharacterBody body = characterBody;
            return body && body.RollCrit();
        }

        // Aiming turns the body to the aim for a while (the main state keeps it facing the aim while shouldAim holds).
        protected void StartAimMode(float duration = 2f, bool snap = false)
        {
            CharacterBody body = characterBody;
            if (body)
            {
                body.SetAimTimer(duration);
            }
            CharacterDirection direction = characterDirection;
            InputBankTest bank = inputBank;
            if (direction && bank)
            {
                Vector3 aim = bank.aimDirection;
                aim.y = 0f;
                if (aim.sqrMagnitude > 0.0001f)
                {
                    direction.moveVector = aim;
                    if (snap)
                    {
                        direction.forward = aim;
                    }
                }
            }
        }

        // The camera's kick on the player's aim; no camera aims here, so it changes nothing.
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax)
        {
        }

        protected void SmallHop(CharacterMotor characterMotor, float verticalVelocity)
        {
            if (characterMotor)
            {
                characterMotor.Motor.ForceUnground();
                characterMotor.velocity = new Vector3(characterMotor.velocity.x, Mathf.Max(characterMotor.velocity.y, verticalVelocity),
                    characterMotor.velocity.z);
            }
        }

        protected HitBoxGroup FindHitBoxGroup(string groupName)
        {
            Transform model = GetModelTransform();
            if (!model)
            {
                return null;
            }
            foreach (HitBoxGroup group in model.GetComponentsInChildren<HitBoxGroup>(true))
            {
                if (group.groupName == groupName)
                {
                    return group;
                }
            }
            return null;
        }
    }

    public class BaseSkillState : BaseState
    {
    }

    public class BaseCharacterMain : BaseState
    {
        private Vector3 lastPosition;

        protected Animator modelAnimator { get; private set; }
        protected Vector3 estimatedVelocity { get; private set; }
        protected bool hasCharacterMotor => characterMotor;
        protected bool hasCharacterDirection => characterDirection;
        protected bool hasInputBank => inputBank;

        public override void OnEnter()
        {
            base.OnEnter();
            modelAnimator = GetModelAnimator();
            lastPosition = transform.position;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Vector3 position = transform.position;
            estimatedVelocity = (position - lastPosition) / Time.fixedDeltaTime;
            lastPosition = position;
        }
    }

    public class GenericCharacterMain : BaseCharacterMain
    {
        protected Vector3 moveVector { get; set; }
        protected Vector3 aimDirection { get; set; }
        protected bool jumpInputReceived { get; set; }
        protected bool sprintInputReceived { get; set; }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            GatherInputs();
            HandleMovements();
            PerformInputs();
        }

        public virtual void GatherInputs()
        {
            InputBankTest bank = inputBank;
            if (!bank)
            {
                return;
            }
            moveVector = bank.moveVector;
            aimDirection = bank.aimDirection;
            jumpInputReceived = bank.jump.justPressed;
            sprintInputReceived = bank.sprint.down;
        }

        protected virtual void HandleMovements()
        {
            CharacterBody body = characterBody;
            CharacterMotor motor = characterMotor;
            CharacterDirection direction = characterDirection;
            if (motor)
            {
                motor.moveDirection = moveVector;
            }
            if (direction)
            {
                Vector3 aim = aimDirection;
                aim.y = 0f;
                direction.moveVector = body && body.shouldAim && aim.sqrMagnitude > 0.0001f ? aim : moveVector;
            }
            if (body)
            {
                body.isSprinting = sprintInputReceived && moveVector.sqrMagnitude > 0.01f;
            }
        }

        // A held button fires its skill whenever the skill can go; a must-key-press skill needs a fresh press once one
        // press has been claimed.
        protected virtual void PerformInputs()
        {
            SkillLocator skills = skillLocator;
            InputBankTest bank = inputBank;
            if (skills && bank)
            {
                HandleSkill(skills.primary, ref bank.skill1);
                HandleSkill(skills.secondary, ref bank.skill2);
                HandleSkill(skills.utility, ref bank.skill3);
                HandleSkill(skills.special, ref bank.skill4);
            }
            ProcessJump();
            jumpInputReceived = false;
        }

        private static void HandleSkill(GenericSkill skill, ref InputBankTest.ButtonState button)
        {
            if (!skill || !button.down || (skill.mustKeyPress && button.hasPressBeenClaimed))
            {
                return;
            }
            if (skill.ExecuteIfReady())
            {
                button.hasPressBeenClaimed = true;
            }
        }

        public virtual void ProcessJump()
        {
            CharacterMotor motor = characterMotor;
            CharacterBody body = characterBody;
            if (!jumpInputReceived || !motor || !body || motor.jumpCount >= body.maxJumpCount)
            {
                return;
            }
            Vector3 velocity = motor.velocity;
            if (!motor.isGrounded)
            {
                // An air jump takes the stick's direction at once.
                velocity.x = moveVector.x * body.moveSpeed;
                velocity.z = moveVector.z * body.moveSpeed;
            }
            velocity.y = body.jumpPower;
            motor.velocity = velocity;
            motor.Motor.ForceUnground();
            motor.jumpCount++;
            jumpInputReceived = false;
            PlayCrossfade("Body", motor.jumpCount > 1 ? "BonusJump" : "Jump", 0.1f);
        }
    }

    public class GenericCharacterDeath : BaseState
    {
        private const float destroyDelay = 2f;

        private bool destroyed;

        public virtual bool shouldAutoDestroy => true;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayDeathAnimation();
            CharacterMotor motor = characterMotor;
            if (motor)
            {
                motor.moveDirection = Vector3.zero;
            }
        }

        public virtual void PlayDeathAnimation(float crossfadeDuration = 0.1f)
        {
            PlayCrossfade("Body", "Death", crossfadeDuration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (shouldAutoDestroy && !destroyed && NetworkServer.active && fixedAge >= destroyDelay)
            {
                destroyed = true;
                Destroy(gameObject);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public class Idle : EntityState
    {
    }

    // Held in place until the time is up, then back to the main state.
    public class StunState : BaseState
    {
        public float duration = 1f;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation("Body", GetType().Name);
            CharacterMotor motor = characterMotor;
            if (motor)
            {
                motor.moveDirection = Vector3.zero;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Stun;
    }

    public class FrozenState : StunState
    {
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }

    // The body stands hidden for a moment where it spawned, then takes its main state.
    public class SpawnTeleporterState : BaseState
    {
        private const float duration = 1f;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation("Body", "SpawnTeleporter");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}

namespace EntityStates.Commando
{
    public class DeathState : GenericCharacterDeath
    {
        // The body falls limp: a model with a ragdoll lets its limbs go, moving as the body did.
        public override void OnEnter()
        {
            base.OnEnter();
            Transform model = GetModelTransform();
            RagdollController ragdoll = model ? model.GetComponent<RagdollController>() : null;
            if (ragdoll)
            {
                ragdoll.BeginRagdoll(characterMotor ? characterMotor.velocity : Vector3.zero);
            }
        }
    }
}
