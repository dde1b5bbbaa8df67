// Stand-in for the game's damage values: DamageInfo, DamageReport, DamageType/DamageTypeExtended/DamageSource and
// their DamageTypeCombo, DamageColorIndex and ProcChainMask. R2API's modded types ride beside a DamageInfo (DamageAPI).
using System;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        BypassArmor = 1,
        BypassBlock = 2,
        Stun1s = 4,
        Freeze2s = 8,
        ClayGoo = 16,
        DoT = 32,
        LunarSecondaryRootOnHit = 64
    }

    [Flags]
    public enum DamageTypeExtended : ulong
    {
        Generic = 0
    }

    [Flags]
    public enum DamageSource : byte
    {
        NoneSpecified = 0,
        Primary = 1,
        Secondary = 2,
        Utility = 4,
        Special = 8,
        Skill = Primary | Secondary | Utility | Special
    }

    public enum DamageColorIndex : byte
    {
        Default
    }

    public struct DamageTypeCombo
    {
        /// <summary>
        /// Unlike the game's DamageTypeCombo, which also keeps a damageTypeExtended field, this
        /// stub has only these two fields, so an extended type passed to the constructor is
        /// dropped.
        /// </summary>
        public DamageType damageType;
        public DamageSource damageSource;

        // No extended type acts here, so only the plain type and the source are kept.
        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageSource = damageSource;
        }

        public static DamageTypeCombo Generic => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary);
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Special);

        public override string ToString() => damageType + "/" + damageSource;
    }

    // Which procs a chain of hits has already set off; nothing here sets off procs, so it only travels along.
    public struct ProcChainMask
    {
    }

    public class DamageInfo
    {
        public float damage;
        public bool crit;
        public GameObject attacker;
        public GameObject inflictor;
        public Vector3 position;
        public Vector3 force;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public HurtBox inflictedHurtbox;
        public ProcChainMask procChainMask;
        public bool rejected;
    }

    public class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly HealthComponent victim;
        public readonly CharacterBody victimBody;
        public readonly CharacterMaster victimMaster;
        public readonly TeamIndex victimTeamIndex;
        public readonly GameObject attacker;
        public readonly CharacterBody attackerBody;
        public readonly TeamIndex attackerTeamIndex;
        public readonly float damageDealt;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            victimBody = victim ? victim.body : null;
            victimMaster = victimBody ? victimBody.master : null;
            victimTeamIndex = victim ? TeamComponent.GetObjectTeam(victim.gameObject) : TeamIndex.None;
            attacker = damageInfo.attacker;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            attackerTeamIndex = attacker ? TeamComponent.GetObjectTeam(attacker) : TeamIndex.None;
        }
    }
}
