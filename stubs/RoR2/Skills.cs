// Stand-in for the game's skills: SkillLocator and GenericSkill (stocks, recharge scaled by cooldownScale, execution
// onto the def's named state machine), SkillDef, SkillFamily and SteppedSkillDef.
using System;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;

        public GenericSkill GetSkill(SkillSlot slot)
        {
            switch (slot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }
    }

    // Holds the family's default variant. Stocks refill in FixedUpdate through the def; a skill goes when its def says
    // it can (enough stock, and its machine's state yields to the def's interrupt priority).
    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public SkillFamily _skillFamily;
        public bool hideInCharacterSelect;
        public float cooldownScale = 1f;
        public float flatCooldownReduction;

        public SkillFamily skillFamily => _skillFamily;
        public SkillDef skillDef { get; private set; }
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; set; }
        public int stock { get; set; }
        public float rechargeStopwatch { get; private set; }

        /// <summary>
        /// Only the def's count is used here; the game also adds the extra stocks that the body's
        /// items give to the slot, so item bonus stocks never show up in this stub.
        /// </summary>
        public int maxStock => skillDef ? skillDef.GetMaxStock(this) : 0;
        public bool mustKeyPress => skillDef && skillDef.mustKeyPress;
        public float baseRechargeInterval => skillDef ? skillDef.GetRechargeInterval(this) : 0f;
        public float cooldownRemaining => stock >= maxStock ? 0f : Mathf.Max(0f, CalculateFinalRechargeInterval() - rechargeStopwatch);
        public CharacterBody characterBody => GetComponent<CharacterBody>();

        public EntityStateMachine stateMachine =>
            skillDef ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;

        private void Awake()
        {
            AssignDefault();
        }

        // A family handed over after Awake still gets its default here.
        private void Start()
        {
            if (!skillDef)
            {
                AssignDefault();
            }
        }

        private void AssignDefault()
        {
            SkillDef baseSkill = _skillFamily ? _skillFamily.defaultSkillDef : null;
            if (!baseSkill)
            {
                return;
            }
            skillDef = baseSkill;
            skillInstanceData = skillDef.OnAssigned(this);
            rechargeStopwatch = 0f;
            stock = skillDef.fullRestockOnAssign ? maxStock : 0;
        }

        private void FixedUpdate()
        {
            if (skillDef)
            {
                skillDef.OnFixedUpdate(this, Time.fixedDeltaTime);
            }
        }

        public float CalculateFinalRechargeInterval()
        {
            float interval = baseRechargeInterval;
            return Mathf.Min(interval, Mathf.Max(0.5f, interval * cooldownScale - flatCooldownReduction));
        }

        // Adds seconds to the recharge; each full interval gives the def's recharge stock, up to the maximum.
        public void RunRecharge(float dt)
        {
            int max = maxStock;
            if (!skillDef || stock >= max)
            {
                return;
            }
            rechargeStopwatch += dt;
            float interval = CalculateFinalRechargeInterval();
            int gain = skillDef.rechargeStock;
            while (stock < max && rechargeStopwatch >= interval && gain > 0)
            {
                stock = Mathf.Min(max, stock + gain);
                rechargeStopwatch -= interval;
            }
            if (stock >= max)
            {
                rechargeStopwatch = 0f;
            }
        }

        public bool IsReady() => skillDef && skillDef.IsReady(this);

        public bool CanExecute() => skillDef && skillDef.CanExecute(this);

        public bool ExecuteIfReady()
        {
            if (!CanExecute())
            {
                return false;
            }
            skillDef.OnExecute(this);
            return true;
        }

        public void DeductStock(int count)
        {
            stock = Mathf.Max(0, stock - count);
        }
    }
}

namespace RoR2.Skills
{
    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
        }

        public Variant[] variants = new Variant[0];

        /// <summary>
        /// Always the first variant in this stub; the game's SkillFamily reads its
        /// defaultVariantIndex field to pick the default.
        /// </summary>
        public SkillDef defaultSkillDef => variants.Length > 0 ? variants[0].skillDef : null;
    }

    public class SkillDef : ScriptableObject
    {
        public class BaseSkillInstanceData
        {
        }

        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite icon;
        public string activationStateMachineName;
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool fullRestockOnAssign = true;
        public bool isCombatSkill = true;
        public bool mustKeyPress;
        public bool cancelSprintingOnActivation = true;
        public bool canceledFromSprinting;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;

        public virtual int GetMaxStock(GenericSkill skillSlot) => baseMaxStock;

        public virtual float GetRechargeInterval(GenericSkill skillSlot) => baseRechargeInterval;

        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            EntityStateMachine machine = skillSlot.stateMachine;
            return IsReady(skillSlot) && machine && !machine.HasPendingState() && machine.CanInterruptState(interruptPriority);
        }

        public virtual void OnExecute(GenericSkill skillSlot)
        {
            EntityState state = InstantiateNextState(skillSlot);
            if (state != null)
            {
                skillSlot.stateMachine.SetInterruptState(state, interruptPriority);
            }
            skillSlot.DeductStock(stockToConsume);
            CharacterBody body = skillSlot.characterBody;
            if (body)
            {
                if (cancelSprintingOnActivation)
                {
                    body.isSprinting = false;
                }
                body.OnSkillActivated(skillSlot);
            }
        }

        protected virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            return activationState.Instantiate();
        }

        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            skillSlot.RunRecharge(deltaTime);
        }
    }

    // A combo: each execution hands the state its step, then moves to the next; the step goes back to 0 once the
    // machine has been out of the activation state longer than stepGraceDuration.
    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter
        {
            void SetStep(int i);
        }

        public class InstanceData : BaseSkillInstanceData
        {
            public int step;
            public float stepResetTimer;
        }

        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => new InstanceData();

        protected override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter setter && skillSlot.skillInstanceData is InstanceData data)
            {
                setter.SetStep(data.step);
            }
            return state;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            if (skillSlot.skillInstanceData is InstanceData data)
            {
                data.step = stepCount > 0 ? (data.step + 1) % stepCount : 0;
                data.stepResetTimer = 0f;
            }
        }

        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            base.OnFixedUpdate(skillSlot, deltaTime);
            if (!(skillSlot.skillInstanceData is InstanceData data))
            {
                return;
            }
            EntityStateMachine machine = skillSlot.stateMachine;
            if (machine && machine.state != null && machine.state.GetType() == activationState.stateType)
            {
                data.stepResetTimer = 0f;
                return;
            }
            data.stepResetTimer += deltaTime;
            if (data.stepResetTimer > stepGraceDuration)
            {
                data.step = 0;
            }
        }
    }
}
