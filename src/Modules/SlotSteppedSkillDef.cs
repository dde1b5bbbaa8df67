using RoR2;
using RoR2.Skills;

namespace ZabuzaMod.Modules
{
    // A combo whose grace is timed on its slot's state machine rather than on the activation
    // state: the primary's activation state hands over to the swing at once, so the grace only
    // starts once the slot's machine is idle again, and a long swing never loses its place.
    public class SlotSteppedSkillDef : SteppedSkillDef
    {
        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            EntityStateMachine machine = skillSlot.stateMachine;
            if (machine && !machine.IsInMainState() && skillSlot.skillInstanceData is InstanceData data)
            {
                // The base counts this step on top, so the timer is held one step short of zero.
                data.stepResetTimer = -deltaTime;
            }
            base.OnFixedUpdate(skillSlot, deltaTime);
        }
    }
}
