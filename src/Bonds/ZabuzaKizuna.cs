/*
 * Links Zabuza to a shared bond system so that his moves react when certain partner characters are
 * around. Init registers his body, bond entity states, mist places and checks, a hidden kunai buff
 * and a cleaver effect, and subscribes the server damage, death, stage and fixed-update hooks.
 * Each reaction first confirms a partner through Kizuna.Partners or NearestPartner, then heals,
 * knocks back, fires blasts, adds buffs or skill stock, and finally calls Kizuna.Thread on the two
 * bodies. Cooldowns live in static dictionaries stamped with Time.fixedTime, and most are cleared
 * when a server stage begins. Cut must record a victim before TakaDrinks can heal from that
 * victim.
 */
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza.Components;
using HG;
using KizunaMod;
using R2API;
using RoR2;
using RoR2.Projectile;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace ZabuzaMod.Survivors.Zabuza.Bonds
{
    /// <summary>
    /// Static, so every timer, set and map below is shared by all Zabuza bodies in the process.
    /// </summary>
    internal static class ZabuzaKizuna
    {
        /// <summary>
        /// With a 0.1 s gap and forgetEvery of 5, far enemies lose track of a hidden Haku about
        /// every 0.5 s.
        /// </summary>
        private const float hideCheckGap = 0.1f;
        private const int forgetEvery = 5;
        private static float hideTimer;
        private static int hidePasses;

        /// <summary>
        /// Distances here are compared as squares, so 30 becomes 900 against sqrMagnitude.
        /// </summary>
        private const float kunaiRange = 30f;
        /// <summary>
        /// The splash launch is 26 units/s horizontally plus 6 upward, lasts 0.7 s, passes 1.5 as
        /// damage, and repeats on one target at most once per second.
        /// </summary>
        private const float splashSpeed = 26f;
        private const float splashTime = 0.7f;
        private const float splashDamage = 1.5f;
        private const float splashGap = 1f;
        private const float windRange = 30f;
        private const float windGap = 2f;
        /// <summary>
        /// Execute threshold used against electrified victims, as a combined health fraction.
        /// </summary>
        private const float electrifiedExecute = 0.3f;
        /// <summary>
        /// A cut victim can feed a drink for 3 s after the cut, at most once per 0.3 s per drinker,
        /// for 1 percent healing.
        /// </summary>
        private const float drinkWindow = 3f;
        private const float drinkHeal = 0.01f;
        private const float drinkGap = 0.3f;
        /// <summary>
        /// The sealed search reaches 40 units and allows up to 60 degrees off the aim direction.
        /// </summary>
        private const float sealedRange = 40f;
        private const float sealedCone = 60f;
        /// <summary>
        /// Six Paths must stand within 40 of Zabuza, and allies within 15 of him share the heal.
        /// </summary>
        private const float yangRange = 40f;
        private const float yangAllyRange = 15f;
        /// <summary>
        /// The cleaver blast deals 4 times Naruto's damage in a 7 radius, 0.35 s after the effect
        /// starts.
        /// </summary>
        private const float cleaverRange = 30f;
        private const float cleaverDamage = 4f;
        private const float cleaverRadius = 7f;
        private const float cleaverFall = 0.35f;
        /// <summary>
        /// The sphere cut has a 7 radius and runs at most every 0.5 s per Zabuza.
        /// </summary>
        private const float sphereRadius = 7f;
        private const float sphereGap = 0.5f;

        /// <summary>
        /// Hidden stackable buff; each stack lasts 2 s, and KunaiRecharge turns newly added stacks
        /// into skill stock.
        /// </summary>
        public static BuffDef kunaiBuff;

        #region Channel wisps
        /// <summary>
        /// Built once in Init and reused by every Decapitated call.
        /// </summary>
        public static GameObject cleaverEffect;

        /// <summary>
        /// Registers part T under the combo name for ZabuzaBody and adds T to content as an entity
        /// state; T needs a parameterless constructor.
        /// </summary>
        private static void RegisterBondPart<T>(string combo) where T : KizunaPart, new()
        {
            Kizuna.RegisterPart<T>(combo, "ZabuzaBody");
            Content.AddEntityState(typeof(T));
        }

        /// <summary>
        /// Returns null when the vanish asset is missing, and that null is what Init passes to
        /// RegisterCharacter.
        /// </summary>
        private static GameObject CreateChargeEffect()
        {
            if (!ZabuzaAssets.vanishEffect) return null;
            // The clone follows the referenced transform but keeps its own offset and a fixed 1.3
            // scale; the 1.4 s lifetime is set only if the prefab carries a DestroyOnTimer.
            var effect = PrefabAPI.InstantiateClone(ZabuzaAssets.vanishEffect, "KizunaChargeZabuza", false);
            var ec = effect.GetComponent<EffectComponent>();
            ec.parentToReferencedTransform = true;
            ec.positionAtReferencedTransform = false;
            ec.applyScale = false;
            effect.transform.localScale = Vector3.one * 1.3f;
            var timer = effect.GetComponent<DestroyOnTimer>();
            if (timer) timer.duration = 1.4f;
            Content.CreateAndAddEffectDef(effect);
            return effect;
        }
        #endregion

        #region Team and partners
        /// <summary>
        /// A missing body or team component counts as the player team.
        /// </summary>
        private static TeamIndex TeamOf(CharacterBody body) =>
            body && body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;

        // Pick the nearest partner of a body by position, within range.
        private static CharacterBody NearestPartner(CharacterBody body, string character, Vector3 point, float range)
        {
            CharacterBody best = null;
            // Starting at range squared means a partner beyond range is never picked; with <=, a
            // later partner at the same distance replaces an earlier one; null means no partner in
            // range.
            var bestSqr = range * range;
            foreach (var partner in Kizuna.Partners(body, character))
            {
                var sqr = (partner.corePosition - point).sqrMagnitude;
                if (sqr <= bestSqr) { bestSqr = sqr; best = partner; }
            }
            return best;
        }
        #endregion

        /// <summary>
        /// Each call adds the event handlers again, so this must run only once.
        /// </summary>
        public static void Init()
        {
            Kizuna.RegisterCharacter("ZabuzaBody", null, CreateChargeEffect());

            RegisterBondPart<IceDragonZabuza>("IceDragon");
            RegisterBondPart<WhirlpoolPrisonZabuza>("WhirlpoolPrison");
            RegisterBondPart<MistKumiteZabuza>("MistKumite");

            RegisterBondPart<WaterKirinZabuza>("WaterKirin");
            RegisterBondPart<UnquenchedFlamesZabuza>("UnquenchedFlames");

            RegisterBondPart<FlashCleaverZabuza>("FlashCleaver");
            RegisterBondPart<TruthCleaverZabuza>("TruthCleaver");

            RegisterBondPart<ExecutionSwapZabuza>("ExecutionSwap");

            // Haku standing in Zabuza's mist is hidden.
            RoR2Application.onFixedUpdate += HideHaku;
            // Stops a new stage from treating bodies from the last one as already hidden.
            Stage.onServerStageBegin += (_) => { hidden.Clear(); };
            // The places for a body are the spot positions of every mist it owns that is not
            // ending.
            Kizuna.RegisterPlaces("Zabuza.Mists", (CharacterBody zabuza) =>
                MistZone.all.Where(mist => mist && !mist.Ending && mist.Owner == zabuza.gameObject)
                         .SelectMany(mist => mist.Spots())
                         .ToList());
            Kizuna.RegisterCheck("Zabuza.Misted",
                (CharacterBody body) => MistZone.AnyHolding(body.footPosition, null));
            Kizuna.RegisterCheck("Zabuza.Demon", (CharacterBody body) =>
                ZabuzaSurvivor.IsZabuza(body) && body.HasBuff(ZabuzaBuffs.kijinBuff));
            // Stackable so several kills stack up and KunaiRecharge can count the difference.
            kunaiBuff = Content.CreateAndAddBuff("ZabuzaNarutoKunai", null,
                new Color(1f, 0.6f, 0.15f), canStack: true, isDebuff: false);
            kunaiBuff.isHidden = true;
            cleaverEffect = CreateCleaverEffect();

            Kizuna.On("NarutoSage.KumiteHit", OnKumiteHit);
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            RoR2Application.onFixedUpdate += KunaiRecharge;
            // Clears the cooldown and cut maps per stage; kunaiSeen is not cleared here.
            Stage.onServerStageBegin += (_) =>
            {
                lastCrack.Clear(); lastWind.Clear(); lastSplash.Clear(); cutAt.Clear();
                lastDrink.Clear(); lastSphereCut.Clear();
            };
        }

        #region Kumite is his
        /// <summary>
        /// Keyed by health component, so the one-second splash gap is per target, not per sage.
        /// </summary>
        private static readonly Dictionary<HealthComponent, float> lastSplash = new Dictionary<HealthComponent, float>();

        /// <summary>
        /// Needs a wet target and a Zabuza partner of the sage. Example: sage at (0,0,0), target at
        /// (3,5,4) gives away (3,0,4), normalized to (0.6,0,0.8), so the launch velocity is
        /// (15.6,6,20.8).
        /// </summary>
        private static void OnKumiteHit(Kizuna.Signal signal)
        {
            var sage = signal.source;
            var target = signal.other;
            if (!sage || !target || !target.healthComponent || !target.HasBuff(ZabuzaBuffs.wetBuff)) return;
            var partners = Kizuna.Partners(sage, "ZabuzaBody");
            if (partners.Count == 0
                || (lastSplash.TryGetValue(target.healthComponent, out var last) && Time.fixedTime - last < splashGap))
                return;
            // Stamped before the launch so that any further hit in the next second is skipped.
            lastSplash[target.healthComponent] = Time.fixedTime;
            // Out from where the sage hit him, away along the water.
            var away = target.corePosition - sage.corePosition;
            // Flattened so the launch is horizontal, with the upward part added separately.
            away.y = 0f;
            // When the target is within 0.1 units horizontally of the sage, the direction is
            // undefined, so the sage's facing is used instead.
            away = away.sqrMagnitude > 0.01f ? away.normalized : sage.transform.forward;
            WetFlight.Begin(target, sage, away * splashSpeed + Vector3.up * 6f, splashTime, splashDamage);
            if (ZabuzaAssets.splashEffect) EffectManager.SpawnEffect(ZabuzaAssets.splashEffect,
                new EffectData { origin = target.corePosition, scale = 2.5f }, true);
            // Threads with the first partner only, even when the sage has several.
            Kizuna.Thread(partners[0], sage);
        }

        /// <summary>
        /// Raises the signal only on the server and only for a live body.
        /// </summary>
        public static void WaterCloneBurst(CharacterBody zabuza, Vector3 point)
        {
            if (NetworkServer.active && zabuza) Kizuna.Raise("Zabuza.WaterCloneBurst", zabuza, point);
        }
        #endregion

        #region The sphere is his
        /// <summary>
        /// Re-entry guard: the blast's own hits could reach CutTheSphere again and set off a chain.
        /// </summary>
        private static bool cuttingSphere;

        /// <summary>
        /// Skips DoT ticks and same-team hits, then sends wind-marked sage hits to WindDragsMist
        /// and primary-skill Mangekyou hits to TakaDrinks.
        /// </summary>
        private static void OnServerDamageDealt(DamageReport report)
        {
            if (!NetworkServer.active || report?.damageInfo == null || !report.victimBody ||
                !report.attackerBody) return;
            var damageInfo = report.damageInfo;
            if ((damageInfo.damageType.damageType & DamageType.DoT) != 0) return;
            if (report.attackerTeamIndex == report.victimTeamIndex) return;
            var attacker = report.attackerBody;
            if (KizunaMarks.Has(damageInfo, KizunaMarks.wind) && Kizuna.Is(attacker, "NarutoSageBody"))
                WindDragsMist(attacker, report.victimBody);
            if (Kizuna.Is(attacker, "SasukeMangekyouBody") && (damageInfo.damageType.damageSource & DamageSource.Primary) != 0)
                TakaDrinks(attacker, report.victimBody);
        }

        // A wind blow that struck near his mist drags it onto the victim, once per two seconds per sender.
        private static readonly Dictionary<CharacterBody, float> lastWind = new Dictionary<CharacterBody, float>();

        /// <summary>
        /// Looks for the first Zabuza partner that owns a live, non-extra mist with a spot within
        /// 30 of the victim, then fires a zero-damage mist projectile owned by him.
        /// </summary>
        private static void WindDragsMist(CharacterBody sage, CharacterBody victim)
        {
            if (!ZabuzaAssets.windMistProjectile || (lastWind.TryGetValue(sage, out var last) && Time.fixedTime - last < windGap)) return;
            foreach (var zabuza in Kizuna.Partners(sage, "ZabuzaBody"))
            {
                var near = false;
                foreach (var mist in MistZone.all)
                {
                    if (!mist || mist.Ending || mist.extra || mist.Owner != zabuza.gameObject) continue;
                    foreach (var spot in mist.Spots())
                    {
                        // A mist spot within the wind's reach of the victim counts as near.
                        if ((spot - victim.corePosition).sqrMagnitude <= windRange * windRange)
                            { near = true; break; }
                    }
                    if (near) break;
                }
                // The cooldown is stamped only when a projectile fires, so a sage hit far from any
                // mist starts no cooldown.
                if (!near) continue;
                lastWind[sage] = Time.fixedTime;
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = ZabuzaAssets.windMistProjectile,
                    // Thrown to the ground, not to the fight's height.
                    position = Targets.Ground(victim.footPosition, 6f), rotation = Quaternion.identity,
                    owner = zabuza.gameObject, damage = 0f, crit = false
                });
                Kizuna.Thread(sage, zabuza);
                // Only one Zabuza answers each wind hit.
                break;
            }
        }

        // A hit on a body held in the gravity sphere cuts everything around it once, without chaining.
        public static void CutTheSphere(CharacterBody zabuza, DamageReport report)
        {
            // Only a victim held by ChibakuHeld qualifies, and a Rinnegan partner is needed below.
            if (cuttingSphere || !zabuza || !report.victimBody || !Kizuna.Check("SasukeRinnegan.ChibakuHeld", report.victimBody)) return;
            var partners = Kizuna.Partners(zabuza, "SasukeRinneganBody");
            if (partners.Count == 0
                || (lastSphereCut.TryGetValue(zabuza, out var last) && Time.fixedTime - last < sphereGap))
                return;
            lastSphereCut[zabuza] = Time.fixedTime;
            // The blast copies the triggering hit's damage and crit, has no falloff, and uses proc
            // coefficient 0.5, so nearby enemies take that full hit again.
            var blast = new BlastAttack
            {
                attacker = zabuza.gameObject, inflictor = zabuza.gameObject, teamIndex = TeamOf(zabuza),
                attackerFiltering = AttackerFiltering.NeverHitSelf, position = report.victimBody.corePosition,
                radius = sphereRadius, falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = report.damageInfo.damage, baseForce = 0f, crit = report.damageInfo.crit,
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Special),
                procCoefficient = 0.5f
            };
            blast.AddModdedDamageType(ZabuzaDamage.decapitation);
            cuttingSphere = true;
            // finally resets the guard even if Fire throws, so later cuts are not blocked forever.
            try { blast.Fire(); }
            finally { cuttingSphere = false; }
            if (ZabuzaAssets.decapitationEffect) EffectManager.SpawnEffect(ZabuzaAssets.decapitationEffect,
                new EffectData { origin = report.victimBody.corePosition, rotation = zabuza.transform.rotation, scale = 7f }, true);
            Kizuna.Thread(partners[0], zabuza);
        }

        #endregion
        #region Demon levy and wisps
        // Kills by a nearby Naruto (or his clones) extend the demon, or else grant a kunai stack.
        private static void OnCharacterDeath(DamageReport report)
        {
            // Kills count when they come from Naruto or his clone, through NarutoOf.
            if (!NetworkServer.active || report == null || !report.victimBody || !report.attackerBody) return;
            var naruto = NarutoOf(report.attackerBody);
            if (!naruto) return;
            foreach (var zabuza in Kizuna.Partners(naruto, "ZabuzaBody"))
            {
                // Each Zabuza partner within 30 of the victim is handled on its own, so several
                // can gain from one kill.
                if ((zabuza.corePosition - report.victimBody.corePosition).sqrMagnitude > kunaiRange * kunaiRange) continue;
                // The kunai stack is added only when Kijin.ExtendFor returns false.
                if (!Kijin.ExtendFor(zabuza) && kunaiBuff) zabuza.AddTimedBuff(kunaiBuff, 2f);
                Kizuna.Thread(naruto, zabuza);
            }
        }

        /// <summary>
        /// Returns the attacker itself, or the body of a clone's owning master when that owner is
        /// Naruto; otherwise null.
        /// </summary>
        private static CharacterBody NarutoOf(CharacterBody attacker)
        {
            if (Kizuna.Is(attacker, "NarutoShippudenBody")) return attacker;
            if (!Kizuna.Check("NarutoShippuden.Clone", attacker)) return null;
            var ownerMaster = attacker.master && attacker.master.minionOwnership ? attacker.master.minionOwnership.ownerMaster : null;
            var owner = ownerMaster ? ownerMaster.GetBody() : null;
            return Kizuna.Is(owner, "NarutoShippudenBody") ? owner : null;
        }

        // Each new kunai stack recharges the demon's skill by as many stocks.
        private static readonly Dictionary<CharacterBody, int> kunaiSeen = new Dictionary<CharacterBody, int>();

        /// <summary>
        /// Runs each fixed update on whichever side has authority over the Zabuza body. Example:
        /// seen 1, count 3, stock 0 of max 2 gives Min(2, 0+3-1) = 2.
        /// </summary>
        private static void KunaiRecharge()
        {
            if (!kunaiBuff) return;
            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                if (!ZabuzaSurvivor.IsZabuza(body) || !body.hasEffectiveAuthority) continue;
                var count = body.GetBuffCount(kunaiBuff);
                kunaiSeen.TryGetValue(body, out var seen);
                if (count > seen)
                {
                    var skill = KijinController.SkillOf(body);
                    if (skill && skill.stock < skill.maxStock) skill.stock = Mathf.Min(skill.maxStock, skill.stock + count - seen);
                }
                // Always updated, so stacks that expire lower seen without taking stock away.
                kunaiSeen[body] = count;
            }
        }

        /// <summary>
        /// Returns the base fraction unless the victim is electrified and Zabuza has a Shippuden
        /// Sasuke partner; then it returns whichever is larger, the base or 0.3.
        /// </summary>
        public static float ExecuteFraction(CharacterBody zabuza, CharacterBody victim)
        {
            if (!victim || !Kizuna.Check("SasukeShippuden.Electrified", victim)) return ZabuzaStaticValues.executeFraction;
            var partners = Kizuna.Partners(zabuza, "SasukeShippudenBody");
            if (partners.Count == 0) return ZabuzaStaticValues.executeFraction;
            // Threads only when the victim is already below 0.3 combined health.
            if (victim.healthComponent && victim.healthComponent.combinedHealthFraction < electrifiedExecute)
                Kizuna.Thread(partners[0], zabuza);
            return Mathf.Max(ZabuzaStaticValues.executeFraction, electrifiedExecute);
        }
        #endregion

        #region Six Paths
        /// <summary>
        /// Heals Zabuza by fraction of full health and same-team living non-boss allies within 15
        /// by half that. Example: 500 full health at 0.1 heals him 50 and each ally 25.
        /// </summary>
        public static void YangHeal(CharacterBody zabuza, float fraction)
        {
            var naruto = NearestPartner(zabuza, "NarutoSixPathsBody", zabuza.corePosition, yangRange);
            // Zero or negative fractions do nothing, and neither does a missing Six Paths partner
            // within 40.
            if (!naruto || fraction <= 0f || !zabuza.healthComponent) return;
            var amount = zabuza.healthComponent.fullHealth * fraction;
            zabuza.healthComponent.Heal(amount, default, true);
            var team = TeamOf(zabuza);
            foreach (var ally in CharacterBody.readOnlyInstancesList)
            {
                if (!ally || ally == zabuza || !ally.healthComponent || !ally.healthComponent.alive
                    || TeamOf(ally) != team || ally.isBoss) continue;
                if ((ally.corePosition - zabuza.corePosition).sqrMagnitude > yangAllyRange * yangAllyRange) continue;
                ally.healthComponent.Heal(amount * 0.5f, default, true);
            }
            var orbBurst = Kizuna.Shared("NarutoSixPaths.OrbBurst");
            if (orbBurst) EffectManager.SpawnEffect(orbBurst,
                new EffectData { origin = zabuza.corePosition, scale = 3f }, true);
            Kizuna.Thread(naruto, zabuza);
        }

        // A black cleaver falls where the head fell; Naruto's blast lands with it.
        public static void Decapitated(CharacterBody zabuza, Vector3 feet)
        {
            var naruto = NearestPartner(zabuza, "NarutoSixPathsBody", feet, cleaverRange);
            if (!naruto) return;
            var ground = Targets.Ground(feet, 6f);
            // genericFloat passes the fall time to the effect, and rootObject ties it to Zabuza.
            if (cleaverEffect) EffectManager.SpawnEffect(cleaverEffect, new EffectData
            {
                origin = ground, rotation = zabuza.transform.rotation, genericFloat = cleaverFall,
                rootObject = zabuza.gameObject
            }, true);
            var orbBurst = Kizuna.Shared("NarutoSixPaths.OrbBurst");
            if (orbBurst) EffectManager.SpawnEffect(orbBurst, new EffectData
            {
                origin = naruto.corePosition - naruto.transform.forward * 0.8f + Vector3.up * 0.6f, scale = 1.2f
            }, true);
            Kizuna.Thread(zabuza, naruto);
            // The delayed closure reuses ground and orbBurst, and checks naruto again because the
            // body may be gone after 0.35 s.
            Kizuna.Later(cleaverFall, () =>
            {
                if (!naruto) return;
                new BlastAttack
                {
                    // Damage is 4 times Naruto's damage at the moment it fires, centred 1 unit
                    // above the ground point, with force 800 and Naruto's own crit roll.
                    attacker = naruto.gameObject, inflictor = naruto.gameObject, teamIndex = TeamOf(naruto),
                    attackerFiltering = AttackerFiltering.NeverHitSelf, position = ground + Vector3.up,
                    radius = cleaverRadius, falloffModel = BlastAttack.FalloffModel.None,
                    baseDamage = cleaverDamage * naruto.damage, baseForce = 800f, crit = naruto.RollCrit(),
                    damageType = DamageTypeCombo.Generic, procCoefficient = 1f
                }.Fire();
                if (orbBurst) EffectManager.SpawnEffect(orbBurst,
                    new EffectData { origin = ground + Vector3.up * 0.5f, scale = 7f }, true);
                ShakeEmitter.CreateSimpleShakeEmitter(ground,
                    new Wave { amplitude = 4f, frequency = 20f, cycleOffset = 0f }, cleaverFall, 35f, true);
            });
        }

        /// <summary>
        /// Built from an empty object; the source is destroyed after cloning, and the clone skips
        /// pooling and lives 1.4 s.
        /// </summary>
        private static GameObject CreateCleaverEffect()
        {
            var source = new GameObject("ZabuzaBlackCleaverSource");
            var effect = PrefabAPI.InstantiateClone(source, "ZabuzaBlackCleaver", false);
            UnityEngine.Object.Destroy(source);
            effect.AddComponent<EffectComponent>().applyScale = false;
            effect.AddComponent<VFXAttributes>().DoNotPool = true;
            effect.AddComponent<DestroyOnTimer>().duration = 1.4f;
            effect.AddComponent<CleaverFall>();
            Content.CreateAndAddEffectDef(effect);
            return effect;
        }
        #endregion

        #region Minato and Sasuke
        /// <summary>
        /// True when the seer carries the Mangekyou mark and Zabuza has any Mangekyou partner.
        /// </summary>
        public static bool BlindedByTaka(CharacterBody zabuza, CharacterBody seer)
        {
            return seer && zabuza && Kizuna.Check("SasukeMangekyou.Marked", seer)
                   && Kizuna.Partners(zabuza, "SasukeMangekyouBody").Count > 0;
        }

        /// <summary>
        /// Needs a Minato partner and returns null if there is none or no marked enemy is found.
        /// </summary>
        public static HurtBox SealedTarget(CharacterBody zabuza, Ray aim)
        {
            if (!zabuza || Kizuna.Partners(zabuza, "MinatoBody").Count == 0) return null;
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(TeamOf(zabuza)),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = sealedRange,
                maxAngleFilter = sealedCone
            };
            // Candidates are sorted by angle, so the target returned is the marked, living enemy
            // closest to the aim line, not the nearest one.
            search.RefreshCandidates();
            search.FilterOutGameObject(zabuza.gameObject);
            return search.GetResults().FirstOrDefault(hurtBox => hurtBox && hurtBox.healthComponent
                && hurtBox.healthComponent.alive && Kizuna.Check("Minato.Marked", hurtBox.healthComponent.body));
        }

        /// <summary>
        /// Changes damageInfo in place, so it must run before the damage is applied. Example: 3
        /// seals with Zabuza damage 12 adds 18.
        /// </summary>
        public static void SealsAsIron(CharacterBody zabuza, HealthComponent victim, DamageInfo damageInfo)
        {
            var seals = victim ? Kizuna.Count("Minato.Seals", victim.body) : 0;
            if (seals <= 0) return;
            var partners = Kizuna.Partners(zabuza, "MinatoBody");
            if (partners.Count == 0) return;
            damageInfo.damage += 0.5f * seals * zabuza.damage;
            Kizuna.Thread(partners[0], zabuza);
        }

        // Marks the victim as freshly cut; the map is pruned of dead entries once it grows large.
        public static void Cut(CharacterBody victim)
        {
            // Re-cutting the same victim refreshes its timestamp.
            if (victim && victim.healthComponent) cutAt[victim.healthComponent] = Time.fixedTime;
            // Pruning removes only dead or destroyed entries, so living ones can keep the map
            // above 256.
            if (cutAt.Count > 256)
            {
                foreach (var health in cutAt.Keys.Where(health => !health || !health.alive).ToList())
                    cutAt.Remove(health);
            }
        }

        /// <summary>
        /// Needs the victim cut within the last 3 s, a 0.3 s gap per drinker, and a Zabuza partner
        /// of the drinker; it heals 1 percent via HealFraction.
        /// </summary>
        private static void TakaDrinks(CharacterBody taka, CharacterBody victim)
        {
            if (!victim.healthComponent || !cutAt.TryGetValue(victim.healthComponent, out var at)
                || Time.fixedTime - at > drinkWindow) return;
            if ((lastDrink.TryGetValue(taka, out var last) && Time.fixedTime - last < drinkGap) || !taka.healthComponent) return;
            var partners = Kizuna.Partners(taka, "ZabuzaBody");
            if (partners.Count == 0) return;
            // Stamped only once every check has passed.
            lastDrink[taka] = Time.fixedTime;
            taka.healthComponent.HealFraction(drinkHeal, default);
            if (ZabuzaAssets.silentKillEffect) EffectManager.SpawnEffect(ZabuzaAssets.silentKillEffect,
                new EffectData { origin = victim.corePosition, scale = 0.6f }, true);
            Kizuna.Thread(partners[0], taka);
        }
        #endregion

        #region Muted and hidden
        /// <summary>
        /// True when the victim carries Haku's chill and Zabuza has any Haku partner.
        /// </summary>
        public static bool ChilledByPartner(CharacterBody zabuza, CharacterBody victim)
        {
            return victim && Kizuna.Check("Haku.Chilled", victim) && Kizuna.Partners(zabuza, "HakuBody").Count > 0;
        }

        private const float crackGap = 0.5f;           // two factories can answer one hit
        private static readonly Dictionary<CharacterBody, float> lastCrack = new Dictionary<CharacterBody, float>();

        /// <summary>
        /// The signal is raised on every call, before the cooldown check, while the shatter effect
        /// and thread are limited to once per 0.5 s per Zabuza.
        /// </summary>
        public static void ChilledCut(CharacterBody zabuza, CharacterBody victim)
        {
            Kizuna.Raise("Zabuza.ChilledCut", new Kizuna.Signal { source = zabuza, other = victim,
                point = victim ? victim.corePosition : Vector3.zero });
            if (!zabuza || !victim || (lastCrack.TryGetValue(zabuza, out var last) && Time.fixedTime - last < crackGap)) return;
            lastCrack[zabuza] = Time.fixedTime;
            if (KizunaMod.Kizuna.Shared("Haku.Shatter") is var shatter && shatter)
                EffectManager.SpawnEffect(shatter, new EffectData { origin = victim.corePosition, scale = 1.2f }, true);
            var partners = Kizuna.Partners(zabuza, "HakuBody");
            if (partners.Count > 0) Kizuna.Thread(partners[0], zabuza);
        }

        // Every Haku standing in his Zabuza's mist is hidden; every few checks the far enemies lose track of him.
        private static void HideHaku()
        {
            // Server only; the timer counts down by fixed delta and resets to the gap, so passes
            // are spaced by at least 0.1 s.
            if (!NetworkServer.active || !ZabuzaBuffs.hiddenBuff) return;
            hideTimer -= Time.fixedDeltaTime;
            if (hideTimer > 0f) return;
            hideTimer = hideCheckGap;
            var forget = ++hidePasses % forgetEvery == 0;
            // Maps each held Haku to a Zabuza whose mist holds him; if two mists hold him, the
            // later Zabuza in the list wins.
            var holders = new Dictionary<CharacterBody, CharacterBody>();
            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                if (!ZabuzaSurvivor.IsZabuza(body)) continue;
                foreach (var haku in Kizuna.Partners(body, "HakuBody"))
                {
                    if (MistZone.Holding(body.gameObject, haku.footPosition)) holders[haku] = body;
                }
            }
            foreach (var pair in holders)
            {
                var haku = pair.Key;
                if (!haku.HasBuff(ZabuzaBuffs.hiddenBuff)) haku.AddBuff(ZabuzaBuffs.hiddenBuff);
                // Threads only when Haku was not hidden on the last pass.
                if (!hidden.Contains(haku)) Kizuna.Thread(pair.Value, haku);
                if (forget) MistHider.LoseFarEnemies(haku);
            }
            foreach (var body in hidden)
            {
                // Haku hidden last pass but no longer held loses the buff.
                if (body && !holders.ContainsKey(body) && body.HasBuff(ZabuzaBuffs.hiddenBuff))
                    body.RemoveBuff(ZabuzaBuffs.hiddenBuff);
            }
            // hidden is replaced with this pass's holders, so the next pass compares against it.
            hidden.Clear();
            hidden.UnionWith(holders.Keys);
        }
        #endregion

        /// <summary>
        /// Haku bodies hidden by the most recent pass.
        /// </summary>
        private static readonly HashSet<CharacterBody> hidden = new HashSet<CharacterBody>();
        /// <summary>
        /// Time of the last cut per victim, read by TakaDrinks.
        /// </summary>
        private static readonly Dictionary<HealthComponent, float> cutAt = new Dictionary<HealthComponent, float>();
        private static readonly Dictionary<CharacterBody, float> lastDrink = new Dictionary<CharacterBody, float>();
        private static readonly Dictionary<CharacterBody, float> lastSphereCut = new Dictionary<CharacterBody, float>();
    }
}
