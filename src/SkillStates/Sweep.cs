using R2API;
using RoR2;
using RoR2.Audio;
using RoR2.Skills;
using UnityEngine;
using ZabuzaMod.Modules;
using ZabuzaMod.Modules.BaseStates;
using ZabuzaMod.Modules.ScriptedAnimation;
using ZabuzaMod.Survivors.Zabuza.Bonds;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Survivors.Zabuza.SkillStates
{
    // A sword cut made of one or more windows. Each window gets its own flash, tilted
    // with the swing, shown when the window starts. The first window rides the stock
    // hitbox; the rest are extra overlaps of the same hitbox group at their own strength.
    public abstract class Sweep : BaseMeleeAttack
    {
        protected string animationState;
        protected float[] windowStarts = new float[0];
        protected float[] windowEnds = new float[0];
        protected float[] windowDamage = new float[0];
        protected float[] windowRoll = new float[0];

        private OverlapAttack[] extra;
        private bool[] entered, fired, shown;

        public override void OnEnter()
        {
            if (windowStarts.Length > 0)
            {
                // The first window feeds the stock melee attack's timing and damage; the base
                // class handles it.
                attackStartPercentTime = windowStarts[0];
                attackEndPercentTime = windowEnds[0];
                damageCoefficient = windowDamage[0];
            }
            damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Primary);
            swingSoundString = ZabuzaSounds.swing;
            hitSoundString = "";
            impactSound = ZabuzaAssets.cutSound
                ? ZabuzaAssets.cutSound.index
                : NetworkSoundEventIndex.Invalid;
            hitEffectPrefab = ZabuzaAssets.cutEffect;
            playbackRateParam = "Roll.playbackRate";
            base.OnEnter();

            // Windows after the first get their own overlap; a cut with one window has none.
            var later = Mathf.Max(0, windowStarts.Length - 1);
            extra = new OverlapAttack[later];
            entered = new bool[later];
            fired = new bool[later];
            shown = new bool[windowStarts.Length];
            // Only the authority builds the extra overlaps, so on other copies these slots stay
            // null and are skipped below.
            if (isAuthority)
            {
                for (int i = 0; i < later; i++)
                {
                    var cut = new OverlapAttack
                    {
                        damageType = damageType,
                        attacker = gameObject,
                        inflictor = gameObject,
                        teamIndex = GetTeam(),
                        damage = windowDamage[i + 1] * damageStat,
                        procCoefficient = procCoefficient,
                        hitEffectPrefab = hitEffectPrefab,
                        forceVector = bonusForce,
                        pushAwayForce = pushForce,
                        hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                        isCrit = RollCrit(),
                        impactSound = impactSound
                    };
                    DamageAPI.AddModdedDamageType(cut, ZabuzaDamage.cut);
                    extra[i] = cut;
                }
            }
            // The trail lasts until the last window ends, plus a short fade.
            var reach = windowEnds.Length > 0 ? windowEnds[windowEnds.Length - 1] : 0.6f;
            // The duration is already scaled by attack speed, so the trail tracks the faster
            // swing.
            SwordTrail.Emit(gameObject, duration * reach + 0.1f);
            StormVoice.Say(gameObject, ZabuzaVoiceLines.Attack, 0.2f, false);
        }

        protected override void ModifyOverlapAttack(OverlapAttack overlap)
        {
            base.ModifyOverlapAttack(overlap);
            DamageAPI.AddModdedDamageType(overlap, ZabuzaDamage.cut);
        }

        protected override void PlayAttackAnimation()
        {
            PlayCrossfade("FullBody, Override", animationState, "Roll.playbackRate", duration, 0.05f);
        }

        // The flashes are spawned per window in ShowCut instead.
        protected override void PlaySwingEffect()
        {
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Paused during hit stop, so the window timing does not advance while frozen.
            if (inHitPause) return;
            // Each window's flash, plus the swing sound and own overlap for the windows
            // that start later.
            for (int i = 0; i < windowStarts.Length; i++)
            {
                if (!shown[i] && stopwatch >= duration * windowStarts[i])
                {
                    shown[i] = true;
                    ShowCut(i < windowRoll.Length ? windowRoll[i] : 0f);
                }
            }
            for (int i = 0; i < extra.Length; i++)
            {
                // Index i+1 because the extra overlaps start from the second window.
                if (stopwatch < duration * windowStarts[i + 1]) continue;
                if (!entered[i])
                {
                    entered[i] = true;
                    Util.PlayAttackSpeedSound(swingSoundString, gameObject, attackSpeedStat);
                }
                if (extra[i] == null) continue;
                // Fire(null) keeps each window to what it has not already counted.
                if (stopwatch <= duration * windowEnds[i + 1] || !fired[i])
                {
                    fired[i] = true;
                    if (extra[i].Fire(null)) OnHitEnemyAuthority();
                }
            }
        }

        // The flash follows the facing, erupting about the core with the horizontal arc
        // tilted into the strike at the swing's roll.
        private void ShowCut(float roll)
        {
            if (!ZabuzaAssets.slashEffect || !characterBody) return;
            var facing = characterDirection ? characterDirection.forward : transform.forward;
            facing.y = 0f;
            if (facing.sqrMagnitude < 0.01f) facing = transform.forward;
            // The roll tilts the horizontal flash around the facing to fit the swing's angle.
            var rotation = Quaternion.LookRotation(facing.normalized) * Quaternion.Euler(0f, 0f, roll);
            EffectManager.SpawnEffect(ZabuzaAssets.slashEffect, new EffectData
            {
                origin = characterBody.corePosition + Vector3.up * 0.10f,
                rotation = rotation,
                scale = 5f
            }, false);
        }
    }
}
