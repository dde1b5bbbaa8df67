/*
 * Builds and runs a stationary water clone of Zabuza. Init copies the given Zabuza body prefab
 * into a separately registered body with a listed set of components removed, a water skin,
 * WaterCloneLife as its state and WaterCloneBurst as its death. It also makes a blank master with
 * no AI skill drivers. Summon spawns that master on the server as the owner's minion, copying most
 * of the owner's items. The clone stands still and slashes the nearest enemy on a timer until its
 * lifetime ends, then bursts in a water blast; the file also holds the in-game and lobby voice
 * components.
 */
using System.Collections.Generic;
using System.Linq;
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza.Bonds;
using ZabuzaMod.Survivors.Zabuza.SkillStates;
using EntityStates;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
    public static class WaterClone
    {
        /// <summary>
        /// Both prefabs stay null until Init runs, and Summon returns null while masterPrefab is
        /// missing.
        /// </summary>
        public static GameObject bodyPrefab;
        public static GameObject masterPrefab;
        /// <summary>
        /// Set only once the game finishes loading; until then IsClone is false for every body.
        /// </summary>
        private static BodyIndex cloneBodyIndex = BodyIndex.None;
        /// <summary>
        /// Item indices withheld from a clone's copied inventory, filled at load.
        /// </summary>
        private static readonly HashSet<ItemIndex> notCopied = new HashSet<ItemIndex>();

        public static void Init(GameObject zabuzaBodyPrefab)
        {
            bodyPrefab = PrefabAPI.InstantiateClone(zabuzaBodyPrefab, "ZabuzaWaterCloneBody", true);
            // These components are destroyed on the copied prefab with allowDestroyingAssets set,
            // because the copy is a prefab rather than a live scene object.
            System.Type[] strip = { typeof(MistHider), typeof(KijinVisual), typeof(KijinController), typeof(ZabuzaVoice),
                                    typeof(Kijin) };
            foreach (System.Type type in strip)
            {
                foreach (Component c in bodyPrefab.GetComponents(type))
                {
                    Object.DestroyImmediate(c, true);
                }
            }
            bodyPrefab.AddComponent<WaterSkin>();
            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = "QUANENIA_ZABUZA_CLONE_NAME";
            body.preferredInitialStateType = new EntityStates.SerializableEntityStateType(typeof(WaterCloneLife));
            SkillLocator skills = bodyPrefab.GetComponent<SkillLocator>();
            if (skills) skills.passiveSkill.enabled = false;
            EntityStateMachine main = EntityStateMachine.FindByCustomName(bodyPrefab, "Body");
            // The Body machine both starts in and returns to WaterCloneLife, so the clone never
            // enters a regular movement or skill state.
            main.initialStateType = new EntityStates.SerializableEntityStateType(typeof(WaterCloneLife));
            main.mainStateType = new EntityStates.SerializableEntityStateType(typeof(WaterCloneLife));
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathState = new EntityStates.SerializableEntityStateType(typeof(WaterCloneBurst));
            Content.AddCharacterBodyPrefab(bodyPrefab);

            masterPrefab = Prefabs.CreateBlankMasterPrefab(bodyPrefab, "ZabuzaWaterCloneMaster");
            // The master is destroyed along with the body, so a dead clone leaves no master
            // behind.
            masterPrefab.GetComponent<CharacterMaster>().destroyOnBodyDeath = true;
            // With every AISkillDriver removed, the AI issues no actions and all behaviour comes
            // from WaterCloneLife.
            foreach (AISkillDriver driver in masterPrefab.GetComponents<AISkillDriver>())
            {
                Object.DestroyImmediate(driver, true);
            }

            // Catalog indices exist only after load, so the body lookup and item list wait for
            // onLoad.
            RoR2Application.onLoad += () =>
            {
                cloneBodyIndex = BodyCatalog.FindBodyIndex(bodyPrefab);
                // These extra-life and ally-spawning items are kept off clones; a missing item or
                // one with index None is skipped.
                foreach (ItemDef item in new[] { RoR2Content.Items.ExtraLife, DLC1Content.Items.ExtraLifeVoid,
                                                 RoR2Content.Items.BeetleGland, RoR2Content.Items.RoboBallBuddy })
                {
                    if (item && item.itemIndex != ItemIndex.None) notCopied.Add(item.itemIndex);
                }
            };
        }

        public static bool IsClone(CharacterBody body)
        {
            // The None check stops a body whose index is None from matching before load has set
            // cloneBodyIndex.
            return body && body.bodyIndex != BodyIndex.None && body.bodyIndex == cloneBodyIndex;
        }

        public static CharacterBody Summon(CharacterBody owner, Vector3 position, Quaternion rotation)
        {
            // Server only; returns null without an owner master or before Init has built
            // masterPrefab.
            if (!NetworkServer.active || !owner || !owner.master || !masterPrefab) return null;
            // The clone ignores the team member limit and copies the owner's inventory through the
            // default filter minus notCopied, so an owner's ExtraLife never reaches a clone.
            MasterSummon summon = new MasterSummon
            {
                masterPrefab = masterPrefab,
                position = position,
                rotation = rotation,
                summonerBodyObject = owner.gameObject,
                ignoreTeamMemberLimit = true,
                inventoryToCopy = owner.inventory,
                inventoryItemCopyFilter = item => Inventory.defaultItemCopyFilterDelegate(item) && !notCopied.Contains(item)
            };
            CharacterMaster master = summon.Perform();
            return master ? master.GetBody() : null;
        }
    }

    public class WaterSkin : MonoBehaviour
    {
        private void Start()
        {
            // Swaps the default material of every base renderer for the water material and turns
            // off their shadows; nothing changes without a CharacterModel or the material.
            CharacterBody body = GetComponent<CharacterBody>();
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            CharacterModel characterModel = model ? model.GetComponent<CharacterModel>() : null;
            if (!characterModel || !ZabuzaAssets.waterMaterial) return;
            for (int i = 0; i < characterModel.baseRendererInfos.Length; i++)
            {
                characterModel.baseRendererInfos[i].defaultMaterial = ZabuzaAssets.waterMaterial;
                characterModel.baseRendererInfos[i].defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }
    }

    public class WaterCloneLife : BaseState
    {
        /// <summary>
        /// The first slash comes 0.25 s after entering; later slashes wait cloneSlashGap.
        /// </summary>
        private float slashTimer = 0.25f;
        /// <summary>
        /// Indexes the slash animations and wraps with modulo, so with three states the fourth
        /// slash replays the first.
        /// </summary>
        private int slashes;

        public override void OnEnter()
        {
            base.OnEnter();
            if (ZabuzaAssets.splashEffect && NetworkServer.active)
            {
                EffectManager.SpawnEffect(ZabuzaAssets.splashEffect,
                                          new EffectData { origin = base.characterBody.corePosition, scale = 1.2f }, true);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Authority pins the clone in place with no steering, no horizontal speed and no
            // upward speed, so it can only fall.
            if (characterMotor && base.isAuthority)
            {
                characterMotor.moveDirection = Vector3.zero;
                characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);
            }
            // The timer runs on every peer, so each one plays the animation and swing sound, but
            // only the server fires damage.
            slashTimer -= Time.fixedDeltaTime;
            if (slashTimer <= 0f)
            {
                slashTimer = ZabuzaStaticValues.cloneSlashGap;
                Slash();
            }
            // At cloneLifetime the server kills the clone, which sends it into WaterCloneBurst.
            if (NetworkServer.active && base.fixedAge >= ZabuzaStaticValues.cloneLifetime && healthComponent && healthComponent.alive)
            {
                base.healthComponent.Suicide();
            }
        }

        private void Slash()
        {
            HurtBox target = Targets.Nearest(GetTeam(), base.characterBody.corePosition, ZabuzaStaticValues.cloneSearchRadius);
            if (target && characterDirection)
            {
                Vector3 to = target.transform.position - transform.position;
                to.y = 0f;
                // The 0.01 guard skips turning when the target is nearly straight above or below,
                // where the flattened vector is almost zero.
                if (to.sqrMagnitude > 0.01f) characterDirection.forward = to.normalized;
            }
            base.PlayCrossfade("FullBody, Override", ZabuzaAnimator.SlashStates[slashes % ZabuzaAnimator.SlashStates.Length],
                               "Roll.playbackRate", 0.6f, 0.05f);
            slashes++;
            Util.PlaySound(ZabuzaSounds.swing, base.gameObject);
            // The swing plays even with no target, but damage needs both the server and a target.
            if (!NetworkServer.active || !target) return;
            Vector3 dir = characterDirection ? characterDirection.forward : transform.forward;
            // Centred 2.4 units ahead of and 0.5 above the core, with no falloff, and scaled by
            // the clone's own damage stat.
            BlastAttack blast = new BlastAttack
            {
                attacker = base.gameObject,
                inflictor = base.gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = base.characterBody.corePosition + dir * 2.4f + Vector3.up * 0.5f,
                radius = ZabuzaStaticValues.cloneSlashRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = ZabuzaStaticValues.cloneSlashDamage * damageStat,
                baseForce = 200f,
                crit = base.RollCrit(),
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Utility),
                procCoefficient = 0.7f
            };
            // The cut tag makes Passive.OnServerDamageDealt treat the hit as a cut credited
            // through Owner to the summoning Zabuza.
            DamageAPI.AddModdedDamageType(blast, ZabuzaDamage.cut);
            DamageAPI.AddModdedDamageType(blast, ZabuzaDamage.clone);
            if (blast.Fire().hitCount > 0)
            {
                Util.PlaySound(ZabuzaSounds.cut, base.gameObject);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only death can interrupt this state.
            return InterruptPriority.Death;
        }
    }

    public class WaterCloneBurst : GenericCharacterDeath
    {
        public override void OnEnter()
        {
            base.OnEnter();
            Vector3 position = characterBody ? characterBody.corePosition : transform.position;
            Transform model = GetModelTransform();
            CharacterModel characterModel = model ? model.GetComponent<CharacterModel>() : null;
            // Raising invisibilityCount hides the model at once, since PlayDeathAnimation is
            // empty.
            if (characterModel) characterModel.invisibilityCount++;
            Util.PlaySound(ZabuzaSounds.splash, base.gameObject);
            // The sound plays on every peer, while the effect, blast and bond call happen only on
            // the server.
            if (!NetworkServer.active) return;
            if (ZabuzaAssets.splashEffect)
            {
                EffectManager.SpawnEffect(ZabuzaAssets.splashEffect, new EffectData { origin = position, scale = 3f }, true);
            }
            BlastAttack blast = new BlastAttack
            {
                attacker = base.gameObject,
                inflictor = base.gameObject,
                teamIndex = characterBody ? characterBody.teamComponent.teamIndex : TeamIndex.Player,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = position,
                radius = ZabuzaStaticValues.cloneBurstRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = ZabuzaStaticValues.cloneBurstDamage * (characterBody ? characterBody.damage : 12f),
                baseForce = 600f,
                crit = characterBody && characterBody.RollCrit(),
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Utility),
                procCoefficient = 1f
            };
            // The water tag makes Passive apply wet to victims who survive the blast.
            DamageAPI.AddModdedDamageType(blast, ZabuzaDamage.water);
            DamageAPI.AddModdedDamageType(blast, ZabuzaDamage.clone);
            blast.Fire();
            // Owner returns null when the summoner is gone or is not Zabuza, and that null is
            // passed on unchanged.
            ZabuzaKizuna.WaterCloneBurst(Passive.Owner(characterBody), position);
        }

        public override bool shouldAutoDestroy
        {
            get { return true; }
        }

        public override void PlayDeathAnimation(float crossfadeDuration = 0.1f)
        {
        }
    }

    public class ZabuzaVoice : MonoBehaviour
    {
        /// <summary>
        /// A hurt line needs a loss of at least 15% of full combined health between two frames, for
        /// example 150 out of 1000.
        /// </summary>
        private const float heavyHit = 0.15f;
        private const float hurtCooldown = 4f;
        private const float readyCooldown = 30f;
        private const float settleTime = 5f;

        private CharacterBody body;
        private HealthComponent health;
        private float born;
        private float lastHealth;
        /// <summary>
        /// These start at -99 so the cooldowns do not hold back the first lines.
        /// </summary>
        private float lastHurt = -99f;
        private float lastReady = -99f;
        private bool wasAlive = true;
        private bool wasReady;

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            health = GetComponent<HealthComponent>();
            born = Time.time;
            if (health) lastHealth = health.combinedHealth;
        }

        private void Update()
        {
            if (!body || !health || !wasAlive)
            {
                return;
            }
            if (!health.alive)
            {
                // Clearing wasAlive makes the death line play once, after which Update returns
                // early.
                wasAlive = false;
                StormVoice.Say(gameObject, ZabuzaVoiceLines.Death, 1f, true);
                return;
            }

            float now = Time.time;
            float hp = health.combinedHealth;
            if (lastHealth - hp >= heavyHit * health.fullCombinedHealth && now - lastHurt > hurtCooldown)
            {
                lastHurt = now;
                StormVoice.Say(gameObject, ZabuzaVoiceLines.Hurt, 1f, false);
            }
            // Tracking every frame means healing raises the baseline, so only sudden drops count.
            lastHealth = hp;

            if (!body.hasEffectiveAuthority) return;
            bool ready = KijinController.CanCast(body);
            // The ready line needs authority and plays only on the frame KijinController.CanCast
            // becomes true. It also requires 5 s since spawn and 30 s since the last ready line.
            if (now - born > settleTime && ready && !wasReady && now - lastReady > readyCooldown)
            {
                lastReady = now;
                StormVoice.Say(gameObject, ZabuzaVoiceLines.DemonReady, 1f, false);
            }
            wasReady = ready;
        }
    }

    public class ZabuzaLobbyVoice : MonoBehaviour
    {
        private const float delay = 0.25f;

        private float shownAt;
        private bool said;

        private void OnEnable()
        {
            // Each enable restarts the delay and allows the line to play again.
            shownAt = Time.unscaledTime;
            said = false;
        }

        private void OnDisable()
        {
            VoiceBox.Hush(gameObject);
        }

        private void Update()
        {
            // Unscaled time keeps the delay running even when the game's time scale is changed.
            if (said || Time.unscaledTime - shownAt < delay) return;
            said = true;
            RoR2.SurvivorMannequins.SurvivorMannequinSlotController slot = GetComponentInParent<RoR2.SurvivorMannequins.SurvivorMannequinSlotController>();
            // Another player's mannequin stays silent, while a slot with no network user still
            // speaks.
            if (slot && slot.networkUser && !slot.networkUser.isLocalPlayer) return;
            StormVoice.Say(gameObject, ZabuzaVoiceLines.Lobby, 1f, true);
        }
    }
}
