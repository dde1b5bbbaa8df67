// Stand-in for KizunaMod's skill list: the extra skills a character has outside its four slots, kept for KizunaMod's
// UI to show. The list is asked for lazily because its key text can be rebound.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KizunaMod
{
    // Only the name and the key text are read back here; no UI shows the icon, description or colour.
    public struct KizunaSkillKey
    {
        public string nameToken;
        public string keyText;
    }

    public static class KizunaSkillList
    {
        internal static readonly Dictionary<string, Func<KizunaSkillKey[]>> lists = new Dictionary<string, Func<KizunaSkillKey[]>>();

        public static void Register(string bodyName, Func<KizunaSkillKey[]> skills)
        {
            lists[bodyName] = skills;
        }

        public static KizunaSkillKey Key(Sprite icon, string nameToken, string descriptionToken, Color color, string keyText)
        {
            return new KizunaSkillKey { nameToken = nameToken, keyText = keyText };
        }
    }
}
