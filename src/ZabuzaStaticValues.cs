using RoR2;
using System.Linq;
using UnityEngine;
using ZabuzaMod.Modules;

namespace ZabuzaMod.Survivors.Zabuza
{
    // This file contains various static variables like skill damage values. This is not required, and you can change this file to rename to your survivor's specific values if you want.
    public static class ZabuzaStaticValues
    {
        // The model's scale and the wall climb.
        public const float modelScale = 1.17f;

        /// <summary>
        /// The values below are read elsewhere and also written into the skill texts by
        /// ZabuzaTokens, so a change here shows up in both places.
        /// </summary>
        public const float climbSpeedCoefficient = 1.25f;

        public const float climbWallDistance = 0.6f;

        public const float climbLedgeBoost = 9f;

        // Inside his mist, enemies farther than this lose him.
        public const float hiddenRange = 10f;

        // Blood Iron from a silent kill, and how long each stack lasts.
        public const int silentKillIron = 2;

        public const float ironLifetime = 10f;

        // What every cut of the Kubikiribocho feeds him: double on a wet enemy.
        public const int ironPerCut = 1;

        public const int ironPerWetCut = 2;

        /// <summary>
        /// Counted in stacks of Blood Iron; ironPerCut and ironPerWetCut are added per cut.
        /// </summary>
        public const int ironFullRed = 30;

        // How long a cut keeps an enemy wet.
        public const float wetDuration = 5f;

        public const float mistRushSpeed = 0.4f;

        public const float mistRushDuration = 1.5f;

        public const float slashReach = 5f;

        // The air slash and the dive.
        public const float airSlashDamage = 1.8f;

        public const float airSlashDuration = 0.55f;

        public const float diveAimAngle = 35f;

        public const float diveDamageCoefficient = 4.5f;

        public const float diveRadius = 6f;

        public const float diveSpeed = 40f;

        public const float diveMaxDuration = 2.5f;

        // The water dragon.
        public const float dragonCooldown = 8f;

        public const float dragonDamageCoefficient = 9f;

        public const float dragonLength = 33f;

        public const float dragonMinLength = 6f;

        public const float dragonRadius = 2f;

        public const float dragonSealTime = 0.35f;

        public const float dragonFlightTime = 0.6f;

        public const float dragonDuration = 0.95f;

        // The mist the dragon leaves.
        public const float dragonMistRadius = 5f;

        public const float dragonMistBehind = 3f;

        public const float dragonMistDuration = 5f;

        // The escape: mist, invisibility and a water clone left behind.
        public const float mistStepCooldown = 10f;

        public const float mistStepRadius = 12f;

        public const float mistStepMistDuration = 8f;

        public const float invisibleDuration = 2f;

        public const float invisibleSpeedBonus = 0.3f;

        public const float cloneLifetime = 3f;

        public const float cloneHealthFraction = 0.5f;

        // The clone's sweeps, and the gap between them.
        public const float cloneSlashDamage = 1.5f;

        public const float cloneSlashGap = 0.6f;

        public const float cloneSlashRadius = 4f;

        public const float cloneSearchRadius = 9f;

        // The burst when the clone breaks or runs out.
        public const float cloneBurstDamage = 2.5f;

        public const float cloneBurstRadius = 5f;

        // The decapitation.
        public const float decapitationCooldown = 8f;

        public const float decapitationRange = 25f;

        public const float decapitationCone = 30f;

        public const float decapitationWideCone = 90f;

        public const float decapitationBlindLeap = 9f;

        public const float decapitationAirHeight = 3f;

        public const float decapitationDamageCoefficient = 6f;

        // The extra damage per Blood Iron, all of it spent on the strike.
        public const float decapitationIronDamage = 0.5f;

        public const float decapitationRadius = 7f;

        /// <summary>
        /// A fraction per Blood Iron: 0.005 is shown in the text as 0.5%, so 40 Iron heal 20%.
        /// </summary>
        public const float decapitationIronHeal = 0.005f;

        // Non-boss enemies left under this fraction of their health die.
        public const float executeFraction = 0.2f;

        public const float decapitationLeapTime = 0.45f;

        public const float decapitationRecover = 0.4f;

        // The ult: the demon's duration, its extension per kill and its cap.
        public const float kijinCooldown = 60f;

        public const float kijinDuration = 12f;

        public const float kijinKillExtension = 1f;

        /// <summary>
        /// Twice kijinDuration, so kills can add at most 12 seconds.
        /// </summary>
        public const float kijinMaxDuration = 24f;

        public const float kijinAttackSpeed = 0.3f;

        public const float kijinLifesteal = 0.15f;

        // More damage the lower his health, up to this bonus.
        public const float kijinLowHealthBonus = 0.5f;

        public const float kijinLowHealthFrom = 0.25f;

        // The mist that goes with him during the ult.
        public const float kijinMistRadius = 10f;

        public const float kijinSilentKillRefresh = 3f;

        public const float kijinAwakenDuration = 0.8f;

        // The damage coefficients of the three sweeps of his primary.
        public static readonly float[] slashDamage = { 2.2f, 2.6f, 2f };

        // One duration per sweep.
        public static readonly float[] slashDurations = { 1f, 1.1f, 1.45f };
    }
}
