/*
 * Reserves four modded damage types through R2API at startup. Helpers test a DamageInfo for a type
 * and turn the marked types into a label.
 */
using R2API;
using RoR2;

namespace ZabuzaMod.Survivors.Zabuza
{
    public static class ZabuzaDamage
    {
        public static DamageAPI.ModdedDamageType cut;
        public static DamageAPI.ModdedDamageType water;
        public static DamageAPI.ModdedDamageType decapitation;
        public static DamageAPI.ModdedDamageType clone;

        public static void Init()
        {
            cut = DamageAPI.ReserveDamageType();
            water = DamageAPI.ReserveDamageType();
            decapitation = DamageAPI.ReserveDamageType();
            clone = DamageAPI.ReserveDamageType();
        }

        public static bool Is(DamageInfo damageInfo, DamageAPI.ModdedDamageType type)
        {
            // Returns false for a null DamageInfo instead of throwing.
            return damageInfo != null && damageInfo.HasModdedDamageType(type);
        }

        /// <summary>
        /// Decapitation is checked first, so a hit carrying both the decapitation and clone types
        /// returns "Decapitation". A hit with neither type returns null.
        /// </summary>
        public static string Tag(DamageInfo damageInfo)
        {
            if (Is(damageInfo, decapitation))
            {
                return "Decapitation";
            }
            if (Is(damageInfo, clone))
            {
                return "Water clone";
            }
            return null;
        }
    }
}
