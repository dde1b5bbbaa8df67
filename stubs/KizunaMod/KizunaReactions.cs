// Stand-in for KizunaMod's reactions: a move touches the world and learns whether something a partner left there
// reacts to it. The reacting things are set by KizunaHost.React, standing in for the partner mods.
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace KizunaMod
{
    public static class KizunaReactions
    {
        internal static readonly Dictionary<string, List<(CharacterBody body, float radius)>> reacting = new Dictionary<string, List<(CharacterBody, float)>>();
        private static uint lastTag;

        // Zero is never handed out, so a zero tag can mean "none".
        public static uint NewTag()
        {
            if (++lastTag == 0)
            {
                lastTag = 1;
            }
            return lastTag;
        }

        // The tag and the last number are the caller's to tell its runs apart; a touch here only asks whether it reached a reacting body.
        public static bool Touch(string key, CharacterBody source, Vector3 point, float radius, uint tag, float extra)
        {
            if (!reacting.TryGetValue(key, out var list))
            {
                return false;
            }
            foreach (var (body, reach) in list)
            {
                if (body && body != source && body.healthComponent && body.healthComponent.alive
                    && (body.corePosition - point).sqrMagnitude <= (radius + reach) * (radius + reach))
                {
                    GameHost.Note("kizuna reaction " + key + " on " + Kizuna.NameOf(body));
                    return true;
                }
            }
            return false;
        }
    }
}
