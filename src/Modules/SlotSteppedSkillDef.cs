using RoR2;
using RoR2.Skills;

namespace ZabuzaMod.Modules
{
    // A combo whose grace is timed on its slot's state machine rather than on the activation
    // state: the primary's activation state hands over to the swing at once, so the grace only
    // starts once the slot's machine is idle again, and a long swing never loses its place.
    public class SlotSteppedSkillDef : SteppedSkillDef
    {
        public class SlotData : InstanceData
        {
            public float idle;
        }

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => new SlotData();

        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            // The swing may only reach the machine on its next step, so the idle time is cleared
            // here rather than left to the busy check below.
            if (skillSlot.skillInstanceData is SlotData data)
            {
                data.idle = 0f;
            }
        }

        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            base.OnFixedUpdate(skillSlot, deltaTime);
            if (!(skillSlot.skillInstanceData is SlotData data))
            {
                return;
            }
            EntityStateMachine machine = skillSlot.stateMachine;
            if (machine && !machine.IsInMainState())
            {
                data.idle = 0f;
                return;
            }
            data.idle += deltaTime;
            if (data.idle > stepGraceDuration)
            {
                data.step = 0;
            }
        }
    }
}
