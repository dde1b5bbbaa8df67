// Stand-in for R2API's DamageAPI: reserves modded damage types and carries them from an attack to the DamageInfo
// it deals (the attack stand-ins copy them when they build each DamageInfo).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RoR2;

namespace R2API
{
    public static class DamageAPI
    {
        public enum ModdedDamageType
        {
        }

        private static int reserved;

        // Kept beside the objects rather than in them, so the game's types stay as they are and an attack's types go
        // away with it.
        private static readonly ConditionalWeakTable<object, HashSet<ModdedDamageType>> held =
            new ConditionalWeakTable<object, HashSet<ModdedDamageType>>();

        public static ModdedDamageType ReserveDamageType() => (ModdedDamageType)reserved++;

        public static void AddModdedDamageType(this DamageInfo damageInfo, ModdedDamageType type) => Add(damageInfo, type);
        public static void AddModdedDamageType(this BlastAttack attack, ModdedDamageType type) => Add(attack, type);
        public static void AddModdedDamageType(this OverlapAttack attack, ModdedDamageType type) => Add(attack, type);
        public static void AddModdedDamageType(this BulletAttack attack, ModdedDamageType type) => Add(attack, type);

        public static bool HasModdedDamageType(this DamageInfo damageInfo, ModdedDamageType type) =>
            damageInfo != null && held.TryGetValue(damageInfo, out var set) && set.Contains(type);

        private static void Add(object owner, ModdedDamageType type)
        {
            if (owner != null)
            {
                held.GetOrCreateValue(owner).Add(type);
            }
        }

        internal static void CopyModdedDamageTypes(object from, DamageInfo to)
        {
            if (from != null && to != null && held.TryGetValue(from, out var set))
            {
                held.GetOrCreateValue(to).UnionWith(set);
            }
        }
    }
}
