using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using ZabuzaMod.Modules;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
    // Kijin: the demon Zabuza pulls over himself. It lasts as long as the buff,
    // raises attack speed, feeds on the hits he lands and is extended by kills.
    public class Kijin : MonoBehaviour
    {
        public const float furyMax = 0.5f;

        private CharacterBody body;

        // The demon's run, set when it is summoned. Extensions never carry it
        // past startedAt plus twice the base hold.
        private float startedAt;
        private float endsAt;

        public static void Init()
        {
            RecalculateStatsAPI.GetStatCoefficients += GetStatCoefficients;

            // Every kill made while the demon rides gives it time back.
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        // Raised by Kijin's cast: starts a run on this body, or restarts the one it has.
        public static void Begin(CharacterBody body)
        {
            // The buff, the timing fields and the projectile are set only on the server. Clients
            // see the run through the synced buff.
            if (!NetworkServer.active || !body)
                return;

            Kijin kijin = body.GetComponent<Kijin>();
            if (!kijin)
                kijin = body.gameObject.AddComponent<Kijin>();

            // Summoning again restarts the run, so both the 12s hold and the 24s cap count from
            // the new summon.
            kijin.startedAt = Time.fixedTime;
            kijin.endsAt = Time.fixedTime + ZabuzaStaticValues.kijinDuration;
            body.AddTimedBuff(ZabuzaBuffs.kijinBuff, ZabuzaStaticValues.kijinDuration);

            // A harmless mist at his feet where he summons the demon.
            if (ZabuzaAssets.demonMistProjectile)
            {
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = ZabuzaAssets.demonMistProjectile,
                    position = body.footPosition,
                    rotation = Quaternion.identity,
                    owner = body.gameObject,
                    damage = 0f,
                    crit = false,
                });
            }
        }

        // A kill during the run extends only the attacker's own run.
        private static void OnCharacterDeath(DamageReport report)
        {
            if (!NetworkServer.active || report == null)
                return;

            CharacterBody owner = Components.Passive.Owner(report.attackerBody);
            // The credit goes to the body Passive.Owner resolves from the attacker. A kill where
            // that owner is the victim gives no time.
            if (!owner || owner == report.victimBody || !owner.HasBuff(ZabuzaBuffs.kijinBuff))
                return;

            Kijin kijin = owner.GetComponent<Kijin>();
            if (kijin)
                kijin.Extend();
        }

        // True when the body had a running Kijin to extend.
        public static bool ExtendFor(CharacterBody body)
        {
            Kijin kijin = body ? body.GetComponent<Kijin>() : null;
            if (!kijin || !body.HasBuff(ZabuzaBuffs.kijinBuff))
                return false;
            kijin.Extend();
            return true;
        }

        // One more second per extension, never past 24 seconds from the summon.
        private void Extend()
        {
            // Extend is reached only from static callers, but the buff is checked here too so that
            // a lapsed run is never lengthened.
            if (!body.HasBuff(ZabuzaBuffs.kijinBuff))
                return;

            // Worked numbers: summoned at 0s, endsAt is 12. A kill at 5s moves it to 13, so the
            // buff is re-added for 8s. Repeated kills stop adding time once endsAt reaches 24.
            endsAt = Mathf.Min(endsAt + ZabuzaStaticValues.kijinKillExtension, startedAt + ZabuzaStaticValues.kijinMaxDuration);
            float remaining = endsAt - Time.fixedTime;
            // Once the run's end has passed, the buff is left alone rather than given a zero or
            // negative duration.
            if (remaining > 0f)
                body.AddTimedBuff(ZabuzaBuffs.kijinBuff, remaining);
        }

        private static void GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (!ZabuzaSurvivor.IsZabuza(sender))
                return;

            if (sender.HasBuff(ZabuzaBuffs.kijinBuff))
                args.attackSpeedMultAdd += ZabuzaStaticValues.kijinAttackSpeed;

            if (sender.HasBuff(ZabuzaBuffs.vanishBuff))
                args.moveSpeedMultAdd += ZabuzaStaticValues.invisibleSpeedBonus;

            if (sender.HasBuff(ZabuzaBuffs.mistRushBuff))
                args.moveSpeedMultAdd += ZabuzaStaticValues.mistRushSpeed;
        }

        // The closer to death Zabuza's body is, the keener the hunger his demon
        // brings, growing linearly from none at full health to the cap at a
        // quarter. Read off the combined total of health and barrier.
        public static float FuryBonus(CharacterBody body)
        {
            if (!body || !body.healthComponent || !body.HasBuff(ZabuzaBuffs.kijinBuff))
                return 0f;

            // InverseLerp clamps, so the bonus is 0 at full health and 1 at or below a quarter.
            // Example: a fraction of 0.625 gives 0.5, a fury of 0.25 and damage multiplied by
            // 1.25.
            float closeness = Mathf.InverseLerp(1f, ZabuzaStaticValues.kijinLowHealthFrom, body.healthComponent.combinedHealthFraction);
            return furyMax * closeness;
        }

        // The fury bonus, rolled into the hit before the game resolves it.
        public static void BeforeHitDealt(CharacterBody attacker, DamageInfo damageInfo)
        {
            float fury = FuryBonus(attacker);
            if (fury > 0f)
                damageInfo.damage *= 1f + fury;
        }

        public static void BeforeHitTaken(CharacterBody self, DamageInfo damageInfo)
        {
            if (!self.HasBuff(ZabuzaBuffs.kijinBuff))
                return;

            // No knockback while the demon rides, and stuns, goo and roots don't stick.
            damageInfo.force = Vector3.zero;
            // Only these three flag bits are cleared. All other damage type flags on the hit are
            // kept.
            damageInfo.damageType.damageType &= ~(DamageType.Stun1s | DamageType.ClayGoo | DamageType.LunarSecondaryRootOnHit);
        }

        // The lifesteal end of things: heal a share of what the Kijin hit dealt,
        // through the server heal path so it shows and stops at max like any heal.
        public static void AfterHitDealt(CharacterBody owner, DamageReport report)
        {
            if (!owner.HasBuff(ZabuzaBuffs.kijinBuff) || report.damageDealt <= 0f || !owner.healthComponent)
                return;

            // 15% of the damage actually dealt, so a 200 damage hit heals 30. The hit's proc chain
            // mask is passed along with the heal.
            owner.healthComponent.Heal(report.damageDealt * ZabuzaStaticValues.kijinLifesteal, report.damageInfo.procChainMask, true);
        }
    }

    // The demon's look while the buff runs: a wind around the model and a demon
    // figure that rises in, settles, dims near the camera and sinks out when the
    // buff ends.
    public class KijinVisual : MonoBehaviour
    {
        private RoR2.CharacterBody body;
        private GameObject wind;
        private GameObject oni;
        private Transform oniModel;
        private Vector3 oniModelRest;
        private Renderer[] oniRenderers;
        private Light oniLight;
        private float oniLightRest;
        private ParticleSystem oniEmbers;
        private float oniEmbersRest;
        private MaterialPropertyBlock block;
        private float age;
        private float sinking = -1f;
        private float sinkFrom;

        // While the player attacks, the demon shrinks and shifts so the hands
        // and the blade stay in view.
        public Vector3 attackShift = Vector3.zero;
        public float attackScale = 0.55f;
        public float attackHold = 0.7f;
        public float shiftRate = 4f;
        private float lastAttack = -99f;
        private bool shown;
        private bool centered;
        private Vector3 oniRestScale;
        private float shiftNow;
        private InputBankTest bank;

        private static readonly int intensityId = Shader.PropertyToID("_Intensity");
        private static readonly int centerFadeId = Shader.PropertyToID("_CenterFade");
        private static readonly int centerNearId = Shader.PropertyToID("_CenterNear");
        private static readonly int centerFarId = Shader.PropertyToID("_CenterFar");

        // Where the demon's center sits, local to its scaled transform.
        private static readonly Vector3 oniCenter = new Vector3(0f, 3.5f, -1.5f);

        private const float fadeTime = 1.5f;
        private const float riseTime = 0.45f;
        private const float riseDepth = 1.6f;
        private const float holdTime = 0.7f;
        private const float settleTime = 0.6f;
        private const float sinkTime = 0.6f;
        private const float ownPresence = 0.85f;
        private const float ownPresenceFury = 1f;
        private const float othersPresence = 0.9f;
        private const float centerFadeMost = 0.7f;
        private const float centerNear = 0.05f;
        private const float centerFar = 0.2f;
        private const float cameraNear = 2.5f;
        private const float cameraFar = 6f;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        private void Update()
        {
            bool active = body && body.HasBuff(ZabuzaBuffs.kijinBuff) && body.healthComponent && body.healthComponent.alive;
            if (active != shown)
            {
                shown = active;
                if (active)
                    Show();
                else
                    Hide();
            }
            Demon();
        }

        private void Show()
        {
            Transform model = body.modelLocator ? body.modelLocator.modelTransform : null;
            if (!model)
                return;

            if (ZabuzaAssets.kijinWindPrefab)
            {
                wind = Instantiate(ZabuzaAssets.kijinWindPrefab, model);
                wind.transform.localPosition = Vector3.zero;
                wind.transform.localRotation = Quaternion.identity;
            }

            // If the buff returns while the old demon is still sinking, that demon is dropped at
            // once and a fresh one rises.
            if (oni)
                Destroy(oni);
            oni = null;

            if (ZabuzaAssets.kijinOniPrefab)
            {
                oni = Instantiate(ZabuzaAssets.kijinOniPrefab, model);
                oni.transform.localPosition = Vector3.zero;
                oni.transform.localRotation = Quaternion.identity;
                oniRestScale = oni.transform.localScale;
                oniModel = oni.transform.Find("Model");
                oniModelRest = oniModel ? oniModel.localPosition : Vector3.zero;
                oniRenderers = oni.GetComponentsInChildren<Renderer>(true);
                oniLight = oni.GetComponentInChildren<Light>();
                oniLightRest = oniLight ? oniLight.intensity : 0f;
                Transform embers = oni.transform.Find("Embers");
                oniEmbers = embers ? embers.GetComponent<ParticleSystem>() : null;
                oniEmbersRest = oniEmbers ? oniEmbers.emission.rateOverTimeMultiplier : 0f;
                block = block ?? new MaterialPropertyBlock();
                age = 0f;
                sinking = -1f;
                centered = false;
            }
        }

        private void Hide()
        {
            if (wind)
            {
                foreach (ParticleSystem particles in wind.GetComponentsInChildren<ParticleSystem>())
                    particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                // Particles stop emitting, and the wind lives on for fadeTime so the particles
                // already out can die away.
                Destroy(wind, fadeTime);
            }
            wind = null;

            // The guard keeps a repeated Hide from restarting the sink. sinkFrom keeps the fade
            // starting from the strength shown at that moment.
            if (oni && sinking < 0f)
            {
                sinking = 0f;
                sinkFrom = Strength();
                if (oniEmbers)
                    oniEmbers.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }

        // Full strength through the rise and a moment after, then settling to the
        // resting presence: stronger in the owner's own view as fury builds.
        private float Strength()
        {
            float rise = Mathf.Clamp01(age / riseTime);
            // For the first 1.15s (rise plus hold), strength only follows the rise.
            if (age < riseTime + holdTime)
                return rise;

            float rest = OwnView() ? Mathf.Lerp(ownPresence, ownPresenceFury, Fury()) : othersPresence;
            float settle = Mathf.Clamp01((age - riseTime - holdTime) / settleTime);
            // Smoothstep ease from full strength to the resting presence over settleTime.
            return Mathf.Lerp(1f, rest, settle * settle * (3f - 2f * settle));
        }

        private float Fury()
        {
            return Mathf.Clamp01(Kijin.FuryBonus(body) / Kijin.furyMax);
        }

        private bool OwnView()
        {
            foreach (CameraRigController rig in CameraRigController.readOnlyInstancesList)
            {
                if (rig && rig.target == body.gameObject && rig.isActiveAndEnabled)
                    return true;
            }
            return false;
        }

        private void Demon()
        {
            if (!oni)
                return;

            age += Time.deltaTime;

            float strength;
            float depth;
            if (sinking >= 0f)
            {
                sinking += Time.deltaTime;
                float s = Mathf.Clamp01(sinking / sinkTime);
                strength = sinkFrom * (1f - s);
                // While sinking, the demon drops to 60% of riseDepth, eased in quadratically, as
                // its strength falls linearly to zero.
                depth = riseDepth * 0.6f * s * s;
                if (s >= 1f)
                {
                    Destroy(oni);
                    oni = null;
                    return;
                }
            }
            else
            {
                strength = Strength();
                float t = Mathf.Clamp01(age / riseTime);
                // The rise starts riseDepth below and eases out to rest over riseTime.
                depth = riseDepth * (1f - t) * (1f - t);
            }

            bool own = OwnView();
            if (!bank)
                bank = body.inputBank;
            if (own && bank)
            {
                if (bank.skill1.down || bank.skill2.down || bank.skill4.down)
                    lastAttack = Time.time;
            }

            // Shrinking happens only in the owner's own view, for attackHold seconds after
            // primary, secondary or special is held, and never while sinking.
            float target = own && Time.time - lastAttack < attackHold && sinking < 0f ? 1f : 0f;
            // At a rate of 4, a full shift in either direction takes 0.25s. The smoothstep is
            // applied afterwards.
            shiftNow = Mathf.MoveTowards(shiftNow, target, shiftRate * Time.deltaTime);
            float shift = shiftNow * shiftNow * (3f - 2f * shiftNow);

            if (oniModel)
            {
                // Centering runs once, after age passes centerNear, and measures the bounds at
                // that moment.
                if (!centered && age > centerNear)
                    Center();

                float scale = Mathf.Lerp(1f, attackScale, shift);
                oni.transform.localScale = oniRestScale * scale;
                // As the scale drops, this offset keeps the scaled oniCenter point where it sits
                // at rest. At a scale of 0.55 the offset is 0.45 of the scaled center.
                oni.transform.localPosition = Vector3.Scale(oniCenter, oniRestScale) * (1f - scale) + attackShift * shift;
                float height = Mathf.Max(0.01f, oni.transform.lossyScale.y);
                // The model's local offset is divided by the world height scale so that depth
                // stays in world units. The 0.01 floor avoids dividing by zero.
                oniModel.localPosition = oniModelRest + Vector3.down * depth / height;
            }

            // Fade the demon out as the camera gets close to its center.
            Camera cam = Camera.main;
            if (cam && oniModel)
            {
                // oniCenter's height, scaled to world height.
                Vector3 center = oni.transform.position + Vector3.up * oni.transform.lossyScale.y * oniCenter.y;
                // Inside 2.5 units the demon is fully hidden. Beyond 6 units it is unaffected. The
                // change between them is smoothed.
                strength *= Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(cameraNear, cameraFar, Vector3.Distance(cam.transform.position, center)));
            }

            // The center fade applies only in the owner's view. It grows in over the settle period
            // and reaches centerFadeMost.
            float fade = own ? centerFadeMost * Mathf.Clamp01((age - riseTime - holdTime) / settleTime) : 0f;

            foreach (Renderer renderer in oniRenderers)
            {
                // Particle renderers are skipped here. The embers are driven through their
                // emission rate instead.
                if (renderer && !(renderer is ParticleSystemRenderer))
                {
                    renderer.GetPropertyBlock(block);
                    block.SetFloat(intensityId, strength);
                    block.SetFloat(centerFadeId, fade);
                    block.SetFloat(centerNearId, centerNear);
                    block.SetFloat(centerFarId, centerFar);
                    renderer.SetPropertyBlock(block);
                }
            }

            if (oniLight)
                oniLight.intensity = oniLightRest * strength;

            // Emission is not written while sinking, because Hide has already stopped the embers
            // emitting.
            if (oniEmbers && sinking < 0f)
            {
                ParticleSystem.EmissionModule emission = oniEmbers.emission;
                emission.rateOverTimeMultiplier = oniEmbersRest * strength;
            }
        }

        // Moves the model so the center of its rendered bounds lands on oniCenter.
        private void Center()
        {
            centered = true;

            Bounds bounds = default(Bounds);
            bool any = false;
            foreach (Renderer renderer in oniRenderers)
            {
                if (renderer && !(renderer is ParticleSystemRenderer) && renderer.enabled)
                {
                    if (any)
                        bounds.Encapsulate(renderer.bounds);
                    else
                        bounds = renderer.bounds;
                    any = true;
                }
            }
            if (!any)
                return;

            // The current rise offset is removed first so that only the model's true placement is
            // folded into the rest position.
            Vector3 local = oni.transform.InverseTransformPoint(bounds.center) - (oniModel.localPosition - oniModelRest);
            oniModelRest += oniCenter - local;
        }

        private void OnDestroy()
        {
            if (wind)
                Destroy(wind);
            if (oni)
                Destroy(oni);
        }
    }

    // His mastery over the run, kept per CharacterMaster: it grows with the
    // damage he deals and is shown on his body as a hidden buff count.
    public class KijinMastery : MonoBehaviour
    {
        public const int maxLevel = 40;
        public const float damageShare = 0.05f;

        // Experience for each level grows evenly from levelBase.
        public const float levelBase = 125f;   // experience for the first level
        public const float levelStep = 75f;    // each level 75 tougher than the last

        // Extra damage per mastery level.
        public const float damagePerLevel = 0.04f;

        // How much faster the demon answers per level, capped at maxRechargeBonus.
        public const float rechargePerLevel = 0.0125f;
        public const float maxRechargeBonus = 0.5f;

        public static BuffDef levelBuff;

        public float experience;
        public int level;
        private CharacterMaster master;

        public static void Init()
        {
            levelBuff = Modules.Content.CreateAndAddBuff("ZabuzaMastery", null,
                Color.white, true, false);
            levelBuff.isHidden = true;

            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
        }

        private static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (ZabuzaSurvivor.IsZabuza(sender))
                args.damageMultAdd += Level(sender) * damagePerLevel;
        }

        public static int Level(CharacterBody body)
            => body && levelBuff ? body.GetBuffCount(levelBuff) : 0;

        public static float DamageScale(CharacterBody body)
            => 1f + Level(body) * damagePerLevel;

        /// <summary>
        /// 0.0125 per level reaches the 0.5 cap exactly at level 40, so the Min only matters if the
        /// constants change.
        /// </summary>
        public static float RechargeScale(CharacterBody body)
            => 1f + Mathf.Min(maxRechargeBonus, Level(body) * rechargePerLevel);

        // What a level costs: levelBase, plus levelStep more for each level already won.
        public static float Needed(int level)
            => levelBase + levelStep * level;

        public static KijinMastery Of(CharacterBody body)
        {
            CharacterMaster owner = body ? body.master : null;
            if (!owner || !NetworkServer.active)
                return null;

            KijinMastery mastery = owner.GetComponent<KijinMastery>();
            if (!mastery)
            {
                // Mastery lives on the master, not the body, so it survives death and respawn for
                // the rest of the run.
                mastery = owner.gameObject.AddComponent<KijinMastery>();
                mastery.master = owner;
            }
            return mastery;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            if (!NetworkServer.active || report == null || report.damageDealt <= 0f || !report.victim)
                return;

            CharacterBody owner = Components.Passive.Owner(report.attackerBody);
            // Self damage gives nothing, checked both against the resolved owner and against the
            // raw attacker.
            if (!owner || owner == report.victimBody || report.attackerBody == report.victimBody)
                return;

            KijinMastery mastery = Of(owner);
            if (mastery)
                mastery.Gain(Mathf.Min(report.damageDealt, report.victim.fullCombinedHealth) * damageShare);
        }

        private void Gain(float amount)
        {
            if (level >= maxLevel)
                return;

            experience += amount;
            // Several levels can be won from one gain. At level 0, gaining 400 pays 125 and then
            // 200, leaving level 2 with 75. At maxLevel the loop stops and any leftover experience
            // stays.
            while (level < maxLevel && experience >= Needed(level))
            {
                experience -= Needed(level);
                level++;
            }
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active)
                return;

            // Without a body nothing is set; the count catches up once he is back.
            if (!master) master = GetComponent<CharacterMaster>();
            CharacterBody body = master ? master.GetBody() : null;
            if (!ZabuzaSurvivor.IsZabuza(body))
                return;

            // The buff count is the only place Level reads from, so clients, the HUD and the
            // tooltip all see the level through it. It is written only when it differs.
            if (body.GetBuffCount(levelBuff) != level)
                body.SetBuffCount(levelBuff.buffIndex, level);
        }

        public static string HudSuffix(CharacterBody body)
        {
            int level = Level(body);
            return level > 0 ? "  Lv" + level : "";
        }

        // The ability's description with the current mastery's numbers appended.
        public static string Tooltip(CharacterBody body)
        {
            int level = Level(body);
            // Any language name starting with "es" gets the Spanish line. Every other language
            // gets the English line.
            bool spanish = RoR2.Language.currentLanguageName != null && RoR2.Language.currentLanguageName.StartsWith("es");

            string desc = RoR2.Language.GetString("QUANENIA_ZABUZA_KIJIN_DESCRIPTION");
            // DamageScale minus 1 gives the percent shown, so level 10 shows +40%.
            int damage = Mathf.RoundToInt(100f * (DamageScale(body) - 1f));
            int recharge = Mathf.RoundToInt(100f * (RechargeScale(body) - 1f));
            string progress = spanish
                ? string.Format("<style=cIsUtility>Maestría {0}/{1}</style>: <style=cIsDamage>+{2}% de daño</style> en todo tu kit y el demonio se recarga un {3}% más rápido. Sube con el daño que haces en la partida.",
                    level, maxLevel, damage, recharge)
                : string.Format("<style=cIsUtility>Mastery {0}/{1}</style>: <style=cIsDamage>+{2}% damage</style> in your whole kit and the demon recharges {3}% faster. It grows with the damage you deal this run.",
                    level, maxLevel, damage, recharge);
            return desc + "\n\n" + progress;
        }
    }

    public static class Visibility
    {
        public static readonly VisibilityLevel Visible = (VisibilityLevel)System.Enum.Parse(
            typeof(VisibilityLevel),
            nameof(VisibilityLevel.Visible)
        );
    }

    // Shrinks the object away over its duration, then destroys it.
    public class ShrinkOut : MonoBehaviour
    {
        public float duration = 0.5f;
        private Vector3 start;
        private float age;

        private void Start()
        {
            start = transform.localScale;
        }

        private void Update()
        {
            age += Time.deltaTime;
            float t = Mathf.Clamp01(age / duration);
            // The shrink eases in: at half the duration the scale is still 0.75.
            transform.localScale = start * (1f - t * t);

            if (t >= 1f)
                Destroy(gameObject);
        }
    }

}
