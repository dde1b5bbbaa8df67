// Stand-in for MMHOOK's On.RoR2 hooks on CharacterBody and HealthComponent: each hooked method runs its chain of
// subscribed handlers (the last subscribed outermost, as MonoMod does), ending in the stand-in's own body.
using System.Collections.Generic;

namespace On.RoR2
{
    public static class CharacterBody
    {
        public delegate global::RoR2.VisibilityLevel orig_GetVisibilityLevel_CharacterBody(global::RoR2.CharacterBody self,
            global::RoR2.CharacterBody observer);

        public delegate global::RoR2.VisibilityLevel hook_GetVisibilityLevel_CharacterBody(
            orig_GetVisibilityLevel_CharacterBody orig, global::RoR2.CharacterBody self, global::RoR2.CharacterBody observer);

        private static readonly List<hook_GetVisibilityLevel_CharacterBody> visibility =
            new List<hook_GetVisibilityLevel_CharacterBody>();

        /// <summary>
        /// Subscribing only adds the handler to a list, and it runs only when
        /// CallGetVisibilityLevel builds the chain; MMHOOK instead detours the game's method
        /// itself, so any call to it runs the handlers.
        /// </summary>
        public static event hook_GetVisibilityLevel_CharacterBody GetVisibilityLevel_CharacterBody
        {
            add => visibility.Add(value);
            remove => visibility.Remove(value);
        }

        internal static global::RoR2.VisibilityLevel CallGetVisibilityLevel(orig_GetVisibilityLevel_CharacterBody own,
            global::RoR2.CharacterBody self, global::RoR2.CharacterBody observer)
        {
            orig_GetVisibilityLevel_CharacterBody chain = own;
            foreach (var hook in visibility)
            {
                var inner = chain;
                chain = (s, o) => hook(inner, s, o);
            }
            return chain(self, observer);
        }
    }

    public static class HealthComponent
    {
        public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self,
            global::RoR2.DamageInfo damageInfo);

        private static readonly List<hook_TakeDamageProcess> takeDamage = new List<hook_TakeDamageProcess>();

        /// <summary>
        /// Likewise, these handlers run only through CallTakeDamageProcess.
        /// </summary>
        public static event hook_TakeDamageProcess TakeDamageProcess
        {
            add => takeDamage.Add(value);
            remove => takeDamage.Remove(value);
        }

        internal static void CallTakeDamageProcess(orig_TakeDamageProcess own, global::RoR2.HealthComponent self,
            global::RoR2.DamageInfo damageInfo)
        {
            orig_TakeDamageProcess chain = own;
            foreach (var hook in takeDamage)
            {
                var inner = chain;
                chain = (s, d) => hook(inner, s, d);
            }
            chain(self, damageInfo);
        }
    }
}
