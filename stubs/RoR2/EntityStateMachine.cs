// Stand-in for the game's EntityStateMachine: runs one EntityState at a time (OnEnter, FixedUpdate, Update, OnExit),
// takes a queued next state at the start of its next fixed step, and writes each change to GameHost's record as
// "state <body> <machine> <state>". Also SetStateOnHurt (a Stun1s hit stuns for 1 s, a Freeze2s hit freezes for 2 s).
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;

        private EntityState nextState;

        public EntityState state { get; private set; }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (!gameObject)
            {
                return null;
            }
            foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>())
            {
                if (machine.customName == customName)
                {
                    return machine;
                }
            }
            return null;
        }

        private void Start()
        {
            if (state == null)
            {
                SetState(nextState ?? initialStateType.Instantiate() ?? mainStateType.Instantiate() ?? new Idle());
            }
        }

        private void FixedUpdate()
        {
            if (nextState != null)
            {
                SetState(nextState);
            }
            state?.FixedUpdate();
        }

        private void Update()
        {
            state?.Update();
        }

        private void OnDestroy()
        {
            EntityState last = state;
            state = null;
            last?.OnExit();
        }

        public void SetState(EntityState newState)
        {
            if (newState == null)
            {
                return;
            }
            nextState = null;
            newState.outer = this;
            EntityState old = state;
            state = newState;
            old?.OnExit();
            GameHost.Note("state " + Util.GetBestBodyName(gameObject) + " " + customName + " " + newState.GetType().Name);
            // An exit that queued or set yet another state wins over this one.
            if (state == newState)
            {
                newState.OnEnter();
            }
        }

        public void SetNextState(EntityState newNextState)
        {
            if (newNextState != null)
            {
                newNextState.outer = this;
            }
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState(mainStateType.Instantiate() ?? new Idle());

        public bool CanInterruptState(InterruptPriority interruptPriority) =>
            state == null || (nextState ?? state).GetMinimumInterruptPriority() <= interruptPriority;

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority))
            {
                return false;
            }
            SetNextState(newNextState);
            return true;
        }

        public bool HasPendingState() => nextState != null;

        public bool IsInMainState() => state != null && mainStateType.stateType != null && state.GetType() == mainStateType.stateType;
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        /// <summary>
        /// No canBeStunned, canBeFrozen or hit-stun threshold is checked in this stub, unlike the
        /// game's SetStateOnHurt, so any live victim hit by Freeze2s or Stun1s is interrupted if
        /// its machine allows it.
        /// </summary>
        internal void OnTakeDamageServer(DamageReport report)
        {
            DamageType type = report.damageInfo.damageType.damageType;
            if (!report.victim || !report.victim.alive)
            {
                return;
            }
            if ((type & DamageType.Freeze2s) != 0)
            {
                Set(new FrozenState { duration = 2f }, InterruptPriority.Frozen);
            }
            else if ((type & DamageType.Stun1s) != 0)
            {
                Set(new StunState { duration = 1f }, InterruptPriority.Stun);
            }
        }

        // The other machines go idle, so no skill keeps running through it.
        private void Set(EntityState state, InterruptPriority priority)
        {
            EntityStateMachine machine = targetStateMachine ? targetStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (!machine || !machine.SetInterruptState(state, priority))
            {
                return;
            }
            foreach (EntityStateMachine idle in idleStateMachine)
            {
                if (idle)
                {
                    idle.SetInterruptState(new Idle(), priority);
                }
            }
        }
    }
}
