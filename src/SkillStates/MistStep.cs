/*
 * a short utility state: on entry it plays the seal gesture and voice line, shows a vanish effect,
 * has the authority fire a zero-damage mist projectile at his feet, and on the server grants cloak
 * and vanish buffs and summons a water clone at that same spot; after 0.35 seconds the authority
 * hands control back to the main state.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using ZabuzaMod.Modules;
using RoR2.Projectile;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Survivors.Zabuza.SkillStates {
    // utility, vanishes into the mist, turns cloaked and leaves a water clone where he stood
    public class MistStep : BaseSkillState {

        private const float duration = 0.35f;

        public override void OnEnter() {
            base.OnEnter();
            PlayAnimation("Gesture, Override", "MistSeal", "ThrowBomb.playbackRate", 0.7f);
            StormVoice.Say(gameObject, ZabuzaVoiceLines.Mist, 1f);
            // taken once up front so the mist and the clone share one point.
            Vector3 where = characterBody.footPosition;
            if (ZabuzaAssets.vanishEffect) EffectManager.SpawnEffect(ZabuzaAssets.vanishEffect, new EffectData {
                origin = characterBody.corePosition,
                scale = 1f,
            }, false);
            // the mist blooms where he vanished, the clone stands there too
            if (isAuthority && ZabuzaAssets.stepMistProjectile) ProjectileManager.instance.FireProjectile(new FireProjectileInfo {
                projectilePrefab = ZabuzaAssets.stepMistProjectile,
                position = where,
                rotation = Quaternion.identity,
                owner = gameObject,
                damage = 0f,
                crit = false,
            });
            if (NetworkServer.active) {
                characterBody.AddTimedBuff(RoR2Content.Buffs.Cloak, ZabuzaStaticValues.invisibleDuration);
                characterBody.AddTimedBuff(ZabuzaBuffs.vanishBuff, ZabuzaStaticValues.invisibleDuration);
				Vector3 facing = characterDirection ? characterDirection.forward : transform.forward;
					// flattened so the clone stands upright; a zero or straight-up facing shrinks
					// below 0.01 and falls back to world forward.
					facing.y = 0f;
					WaterClone.Summon(characterBody, where,
						Quaternion.LookRotation(facing.sqrMagnitude > 0.01f ? facing.normalized : Vector3.forward));
            }
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // only the authority ends the state, once fixedAge reaches 0.35.
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            // other states need at least PrioritySkill to interrupt it.
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }
}
