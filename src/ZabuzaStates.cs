using RoR2;
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza.Components;
using ZabuzaMod.Survivors.Zabuza.SkillStates;

namespace ZabuzaMod.Survivors.Zabuza
{
    // Every entity state the survivor uses, registered once when the mod starts, the water
    // clone's lifetime and burst states included.
    public static class ZabuzaStates
    {
        /// <summary>
        /// Every state the survivor can enter has to be registered here before it is used, the
        /// clone's states included; call this once.
        /// </summary>
        public static void Init()
        {
            Content.AddEntityState(typeof(ZabuzaMain));

            Content.AddEntityState(typeof(ZabuzaIntro));

            Content.AddEntityState(typeof(ZabuzaPrimary));

            Content.AddEntityState(typeof(Slash));

            Content.AddEntityState(typeof(AirSlash));

            Content.AddEntityState(typeof(DiveCut));

            Content.AddEntityState(typeof(WaterDragon));

            Content.AddEntityState(typeof(MistStep));

            Content.AddEntityState(typeof(Decapitation));

            Content.AddEntityState(typeof(KijinAwaken));

            Content.AddEntityState(typeof(WaterCloneLife));

            Content.AddEntityState(typeof(WaterCloneBurst));
        }
    }
}
