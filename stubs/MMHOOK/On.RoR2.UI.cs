// Stand-in for MMHOOK's On.RoR2.UI.HUD hook: HUD.Awake runs its chain of subscribed handlers (the last subscribed
// outermost, as MonoMod does), ending in the stand-in's own Awake.
using System.Collections.Generic;

namespace On.RoR2.UI
{
    public static class HUD
    {
        public delegate void orig_Awake(global::RoR2.UI.HUD self);

        public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.HUD self);

        private static readonly List<hook_Awake> awake = new List<hook_Awake>();

        public static event hook_Awake Awake
        {
            add => awake.Add(value);
            remove => awake.Remove(value);
        }

        internal static void CallAwake(orig_Awake own, global::RoR2.UI.HUD self)
        {
            orig_Awake chain = own;
            foreach (hook_Awake hook in awake)
            {
                orig_Awake inner = chain;
                chain = s => hook(inner, s);
            }
            chain(self);
        }
    }
}
