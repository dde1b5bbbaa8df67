/*
 * Hooks the game's damage and visibility code so that a body recognised as Zabuza, and minions
 * owned by one, gain effects from their hits, and keeps an iron count as stacks of a timed buff.
 * Init must run once to install two On-hooks and the server damage event. TakeDamageProcess runs
 * before damage is applied and may force a crit, add iron or alter the DamageInfo through the bond
 * and Kijin calls. OnServerDamageDealt runs after the damage lands and adds iron, the wet buff and
 * executions. SwordTrail reads the iron count each frame to redden a blade trail that other code
 * starts and stops by body object.
 */
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza.Bonds;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
    public static class Passive
    {
        /// <summary>
        /// Call this only once: each call subscribes every handler again, so a second call would
        /// make every effect run twice per hit.
        /// </summary>
        public static void Init()
        {
            On.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess;
            On.RoR2.CharacterBody.GetVisibilityLevel_CharacterBody += GetVisibilityLevel;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        /// <summary>
        /// Resolves who gets credit for a hit. A Zabuza attacker credits itself, and any other
        /// attacker credits its owner master's body only when that body is Zabuza. Returns null for
        /// a null attacker, an attacker with no owner, or a non-Zabuza owner.
        /// </summary>
        public static CharacterBody Owner(CharacterBody attacker)
        {
            if (!attacker) return null;
            if (ZabuzaSurvivor.IsZabuza(attacker)) return attacker;
            CharacterMaster master = attacker.master;
            CharacterMaster owner = master && master.minionOwnership ? master.minionOwnership.ownerMaster : null;
            CharacterBody ownerBody = owner ? owner.GetBody() : null;
            return ZabuzaSurvivor.IsZabuza(ownerBody) ? ownerBody : null;
        }

        private static VisibilityLevel GetVisibilityLevel(On.RoR2.CharacterBody.orig_GetVisibilityLevel_CharacterBody orig,
                                                          CharacterBody self, CharacterBody observer)
        {
            VisibilityLevel level = orig(self, observer);
            // The engine's result is kept unless it is Visible, the observer exists, the hidden
            // buff is loaded and the target carries it; only then can the result drop to Cloaked.
            if (level != VisibilityLevel.Visible || !observer || !ZabuzaBuffs.hiddenBuff || !self.HasBuff(ZabuzaBuffs.hiddenBuff))
            {
                return level;
            }
            // Teammates, and any pair where either body lacks a team component, keep seeing a
            // hidden body.
            if (!observer.teamComponent || !self.teamComponent || observer.teamComponent.teamIndex == self.teamComponent.teamIndex)
            {
                return level;
            }
            // Cloaked applies when the observer is more than 10 units away (squared distance above
            // 100), or for a Zabuza target when BlindedByTaka holds. For example, an enemy 8 units
            // away still sees the body unless that check is true, while one 11 units away does
            // not.
            if (!((observer.corePosition - self.corePosition).sqrMagnitude > 100f) &&
                !(ZabuzaSurvivor.IsZabuza(self) && ZabuzaKizuna.BlindedByTaka(self, observer)))
            {
                return level;
            }
            return VisibilityLevel.Cloaked;
        }

        /// <summary>
        /// DoT ticks never count; any other hit counts if its damage source includes Skill or it
        /// carries the cut or water modded type.
        /// </summary>
        private static bool SkillHit(DamageInfo damageInfo)
        {
            if ((damageInfo.damageType.damageType & DamageType.DoT) != 0) return false;
            return (damageInfo.damageType.damageSource & DamageSource.Skill) != 0
                || ZabuzaDamage.Is(damageInfo, ZabuzaDamage.cut) || ZabuzaDamage.Is(damageInfo, ZabuzaDamage.water);
        }

        private static void TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig,
                                              HealthComponent self, DamageInfo damageInfo)
        {
            // An exception in the pre-hit logic is logged and swallowed, so the original damage
            // still goes through.
            try
            {
                // Only the server alters damage, and a missing attacker or a missing or dead
                // victim skips everything.
                if (NetworkServer.active && damageInfo != null && damageInfo.attacker && self && self.alive)
                {
                    CharacterBody attacker = damageInfo.attacker.GetComponent<CharacterBody>();
                    // Only a Zabuza attacker itself gets these pre-hit changes, and self-damage is
                    // excluded; minions are credited later in OnServerDamageDealt through Owner.
                    if (ZabuzaSurvivor.IsZabuza(attacker) && attacker != self.body && SkillHit(damageInfo))
                    {
                        BeforeHit(attacker, self, damageInfo);
                    }
                    if (ZabuzaSurvivor.IsZabuza(self.body))
                    {
                        // Damage taken by a Zabuza passes through Kijin before it is applied,
                        // whoever dealt it.
                        Kijin.BeforeHitTaken(self.body, damageInfo);
                    }
                }
            }
            catch (System.Exception exception)
            {
                Log.Error("Zabuza TakeDamageProcess: " + exception);
            }
            // orig runs last, so the changes made to damageInfo above apply to this same hit.
            orig(self, damageInfo);
        }

        /// <summary>
        /// Edits the DamageInfo in a fixed order: the silent-kill crit is set first, so
        /// Kijin.BeforeHitDealt already sees it, and SealsAsIron runs last for decapitation hits.
        /// </summary>
        private static void BeforeHit(CharacterBody attacker, HealthComponent victim, DamageInfo damageInfo)
        {
            if (attacker.HasBuff(ZabuzaBuffs.hiddenBuff))
            {
                MistHider mist = attacker.GetComponent<MistHider>();
                // When hiding and SilentKill accepts this victim, the hit is forced critical,
                // awards silentKillIron stacks and spawns the effect, which is transmitted to
                // clients.
                if (mist && mist.SilentKill(victim))
                {
                    damageInfo.crit = true;
                    AddIron(attacker, ZabuzaStaticValues.silentKillIron);
                    if (ZabuzaAssets.silentKillEffect)
                    {
                        EffectManager.SpawnEffect(ZabuzaAssets.silentKillEffect,
                                                  new EffectData { origin = damageInfo.position, scale = 1f }, true);
                    }
                }
            }
            Kijin.BeforeHitDealt(attacker, damageInfo);
            if (ZabuzaDamage.Is(damageInfo, ZabuzaDamage.decapitation))
            {
                ZabuzaKizuna.SealsAsIron(attacker, victim, damageInfo);
            }
        }

        /// <summary>
        /// Runs after damage has landed and credits Owner(attacker), so hits from a Zabuza's
        /// minions also build iron, apply wet and can execute.
        /// </summary>
        private static void OnServerDamageDealt(DamageReport report)
        {
            if (!NetworkServer.active || report == null || report.damageInfo == null || !report.victimBody) return;
            DamageInfo damageInfo = report.damageInfo;
            CharacterBody attacker = Owner(report.attackerBody);
            if (!attacker || attacker == report.victimBody) return;
            // Damage-over-time ticks never grant iron or apply statuses here.
            if ((damageInfo.damageType.damageType & DamageType.DoT) != 0) return;
            // Wet is read before this hit's water tag can add it, so a hit that is both water and
            // cut gets the wet bonus only if the victim was already wet.
            bool wet = report.victimBody.HasBuff(ZabuzaBuffs.wetBuff);
            if (ZabuzaDamage.Is(damageInfo, ZabuzaDamage.cut))
            {
                bool chilled = ZabuzaKizuna.ChilledByPartner(attacker, report.victimBody);
                // A cut on a wet or partner-chilled victim grants ironPerWetCut stacks instead of
                // ironPerCut.
                AddIron(attacker, wet || chilled ? ZabuzaStaticValues.ironPerWetCut : ZabuzaStaticValues.ironPerCut);
                if (chilled) ZabuzaKizuna.ChilledCut(attacker, report.victimBody);
                ZabuzaKizuna.Cut(report.victimBody);
            }
            // A victim killed by this hit gets no wet buff.
            if (ZabuzaDamage.Is(damageInfo, ZabuzaDamage.water) && report.victim && report.victim.alive)
            {
                report.victimBody.AddTimedBuff(ZabuzaBuffs.wetBuff, ZabuzaStaticValues.wetDuration);
            }
            if (ZabuzaDamage.Is(damageInfo, ZabuzaDamage.decapitation))
            {
                // Executes a living non-boss victim whose combined health fraction is below
                // ExecuteFraction, crediting the owner. With a threshold of 0.2, a victim left at
                // 15% dies and one at 25% survives. CutTheSphere runs whether or not the victim is
                // executed.
                if (report.victim && report.victim.alive && !report.victimBody.isBoss &&
                    report.victim.combinedHealthFraction < ZabuzaKizuna.ExecuteFraction(attacker, report.victimBody))
                {
                    report.victim.Suicide(attacker.gameObject, attacker.gameObject, DamageTypeCombo.GenericSpecial);
                }
                ZabuzaKizuna.CutTheSphere(attacker, report);
            }
            Kijin.AfterHitDealt(attacker, report);
        }

        /// <summary>
        /// Adds count stacks with one AddTimedBuff call each, so a zero or negative count adds
        /// nothing. This only works on the server with the buff loaded.
        /// </summary>
        public static void AddIron(CharacterBody body, int count)
        {
            if (!NetworkServer.active || !body || !ZabuzaBuffs.ironBuff) return;
            for (int i = 0; i < count; i++)
            {
                body.AddTimedBuff(ZabuzaBuffs.ironBuff, ZabuzaStaticValues.ironLifetime);
            }
        }

        /// <summary>
        /// Shows or hides the named children under every MistVisual found. names is comma-separated
        /// and each entry is trimmed. The count adds up matches across all mists, so "a, b" over
        /// two mists that both have a and b reports 4 parts.
        /// </summary>
        public static string ShowMist(string names, bool on)
        {
            int count = 0;
            foreach (MistVisual mist in Object.FindObjectsOfType<MistVisual>())
            {
                foreach (string name in names.Split(','))
                {
                    Transform t = mist.transform.Find(name.Trim());
                    if (t) { t.gameObject.SetActive(on); count++; }
                }
            }
            return count + " parts " + (on ? "shown" : "hidden");
        }

        public static int Iron(CharacterBody body)
        {
            // Iron is the ironBuff stack count, or 0 when the body or buff is missing.
            return body && ZabuzaBuffs.ironBuff ? body.GetBuffCount(ZabuzaBuffs.ironBuff) : 0;
        }

        public static void SpendIron(CharacterBody body)
        {
            // Clears every timed iron stack at once, on the server only.
            if (NetworkServer.active && body && ZabuzaBuffs.ironBuff) body.ClearTimedBuffs(ZabuzaBuffs.ironBuff);
        }
    }

    /// <summary>
    /// Lives on the character model object. Emit and Stop set an end time, and Update switches
    /// emission to match and tints the trail by iron.
    /// </summary>
    public class SwordTrail : MonoBehaviour
    {
        private const float trailTime = 0.16f;

        private TrailRenderer trail;
        private CharacterModel model;
        private float until;

        public static void Emit(GameObject body, float seconds)
        {
            SwordTrail t = Of(body);
            // Keeps the later end time, so a short Emit cannot cut off a longer one already
            // running.
            if (t) t.until = Mathf.Max(t.until, Time.time + seconds);
        }

        public static void Stop(GameObject body)
        {
            SwordTrail t = Of(body);
            if (t) t.until = 0f;
        }

        private static SwordTrail Of(GameObject body)
        {
            CharacterBody cb = body ? body.GetComponent<CharacterBody>() : null;
            Transform model = cb && cb.modelLocator ? cb.modelLocator.modelTransform : null;
            // The component is looked up on the model transform, so it must sit on the same object
            // as CharacterModel and ChildLocator.
            return model ? model.GetComponent<SwordTrail>() : null;
        }

        private void Start()
        {
            model = GetComponent<CharacterModel>();
            ChildLocator cl = GetComponent<ChildLocator>();
            Transform tip = cl ? cl.FindChild("BladeTip") : null;
            Transform middle = cl ? cl.FindChild("BladeMiddle") : null;
            // Without both blade children or the trail material, no TrailRenderer is created and
            // Update does nothing.
            if (!tip || !middle || !ZabuzaAssets.trailMaterial) return;
            GameObject go = new GameObject("ZabuzaSwordTrail");
            // Parented to the tip but placed midway between tip and middle, with a width equal to
            // their distance, so the ribbon spans that blade section and narrows to 20% at its
            // tail.
            go.transform.SetParent(tip, false);
            go.transform.position = (tip.position + middle.position) * 0.5f;
            trail = go.AddComponent<TrailRenderer>();
            trail.sharedMaterial = ZabuzaAssets.trailMaterial;
            trail.time = trailTime;
            trail.minVertexDistance = 0.04f;
            trail.widthMultiplier = Vector3.Distance(tip.position, middle.position);
            trail.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.2f));
            trail.alignment = LineAlignment.View;
            trail.textureMode = LineTextureMode.Stretch;
            trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            trail.receiveShadows = false;
            trail.emitting = false;
        }

        private void Update()
        {
            if (!trail) return;
            bool emit = Time.time < until;
            // emitting is written only when its value changes.
            if (emit != trail.emitting) trail.emitting = emit;
            if (!emit) return;
            CharacterBody body = model ? model.body : null;
            // Redness is iron divided by ironFullRed, clamped to 0..1. With ironFullRed 10 and 5
            // stacks, both colors sit halfway between the pale blue and red pairs, and the tail
            // alpha stays 0.
            float redness = body ? Mathf.Clamp01(Passive.Iron(body) / (float)ZabuzaStaticValues.ironFullRed) : 0f;
            Color start = Color.Lerp(new Color(0.85f, 0.92f, 1f, 0.75f), new Color(1f, 0.25f, 0.2f, 0.8f), redness);
            Color end = Color.Lerp(new Color(0.6f, 0.75f, 0.9f, 0.0f), new Color(0.6f, 0.05f, 0.05f, 0f), redness);
            trail.startColor = start;
            trail.endColor = end;
        }
    }
}
