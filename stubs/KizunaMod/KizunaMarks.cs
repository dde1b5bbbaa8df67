// Stand-in for KizunaMod's marks: modded damage types a hit carries so bond code can tell who or what dealt it.
using R2API;
using RoR2;

namespace KizunaMod
{
    public static class KizunaMarks
    {
        public static readonly DamageAPI.ModdedDamageType wind = DamageAPI.ReserveDamageType();
        public static readonly DamageAPI.ModdedDamageType longStun = DamageAPI.ReserveDamageType();

        public static bool Has(DamageInfo damageInfo, DamageAPI.ModdedDamageType mark)
        {
            return damageInfo != null && damageInfo.HasModdedDamageType(mark);
        }

        public static void Mark(BlastAttack blast, DamageAPI.ModdedDamageType mark)
        {
            blast.AddModdedDamageType(mark);
        }
    }
}
