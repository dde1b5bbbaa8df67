/*
 * Loads the asset bundle's prefabs, materials and effects into static fields, and registers a
 * networked sound. It also builds mist projectiles. Init stores the bundle first, because every
 * loader reads it, and then runs the prefab, effect and mist steps. Each mist projectile is a
 * clone of a vanilla projectile with its damage, motion, collision and visuals removed, then given
 * a MistZone and registered as content. Loaders log missing assets and return null, so later steps
 * check each result before using it.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2;
using RoR2.Projectile;
using R2API;
using System.Linq;
using System.Reflection;
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Survivors.Zabuza
{
    public static class ZabuzaAssets
    {
        // Asset Bundle
        internal static AssetBundle bundle;

        // Prefab/Model Variables
        public static GameObject mistVisual;
        public static GameObject windMistProjectile;
        /// <summary>
        /// Radius and duration for the wind mist projectile built in CreateMists.
        /// </summary>
        public const float windMistRadius = 8f;
        public const float windMistDuration = 5f;
        public static GameObject kijinWindPrefab;
        public static GameObject kijinOniPrefab;
        public static GameObject treePrefab;
        public static GameObject swordPropPrefab;
        public static GameObject leafFallPrefab;
        public static Material waterMaterial;
        public static Material trailMaterial;

        // Effects
        public static GameObject cutEffect;
        public static GameObject slashEffect;
        public static GameObject slamEffect;
        public static GameObject decapitationEffect;
        public static GameObject dragonEffect;
        public static GameObject splashEffect;
        public static GameObject splashHitEffect;
        public static GameObject vanishEffect;
        public static GameObject silentKillEffect;
        public static GameObject demonBurstEffect;

        // Mist projectiles
        public static GameObject dragonMistProjectile;
        public static GameObject stepMistProjectile;
        public static GameObject demonMistProjectile;

        // Networked sounds
        public static NetworkSounds cutSound;

        public static void Init(AssetBundle assetBundle)
        {
            // Must be set before the Load calls below, which all read this field.
            bundle = assetBundle;

            cutSound = Content.CreateAndAddNetworkSounds(ZabuzaSounds.cut);

            waterMaterial = LoadMaterial("matZabuzaWaterClone");
            trailMaterial = LoadMaterial("matZabuzaBladeTrail");

            CreatePrefabs();
            CreateEffects();
            CreateMists();
        }

        private static void CreatePrefabs()
        {
            mistVisual = LoadPrefab("ZabuzaMist");
            // Components are added only if they are missing, and only when the prefab loaded.
            if (mistVisual && !mistVisual.GetComponent<MistVisual>())
            {
                mistVisual.AddComponent<MistVisual>();
            }
            if (mistVisual && !mistVisual.GetComponent<MistGround>())
            {
                mistVisual.AddComponent<MistGround>();
            }

            kijinWindPrefab = LoadPrefab("ZabuzaKijinWind");
            kijinOniPrefab = LoadPrefab("ZabuzaOni");

            treePrefab = LoadPrefab("ZabuzaTree");
            if (treePrefab)
            {
                // Materials are converted to the game's shader; leaves get cutout and no culling.
                foreach (Renderer renderer in treePrefab.GetComponentsInChildren<Renderer>(true))
                {
                    // A renderer without a shared material ends up with null assigned back.
                    Material mat = renderer.sharedMaterial ? Materials.ConvertDefaultShaderToHopoo(renderer.sharedMaterial) : null;
                    if (mat && mat.name.Contains("Leaves"))
                    {
                        mat.EnableKeyword("CUTOUT");
                        mat.SetFloat("_EnableCutout", 1f);
                        mat.SetFloat("_Cutoff", 0.5f);
                        mat.SetInt("_Cull", 0);
                    }
                    renderer.sharedMaterial = mat;
                }
            }

            swordPropPrefab = LoadPrefab("ZabuzaSwordProp");
            leafFallPrefab = LoadPrefab("ZabuzaLeafFall");
        }

        private static void CreateEffects()
        {
            cutEffect = LoadEffect("ZabuzaCut", 0.8f);
            if (cutEffect)
            {
                LightFade.AddTo(cutEffect, 0.2f);
            }

            // Scaled effects take their size from the spawn data. The number is the lifetime in
            // seconds.
            slashEffect = LoadScaledEffect("ZabuzaSlash", 0.5f);
            slamEffect = LoadScaledEffect("ZabuzaSlam", 1.4f);
            if (slamEffect)
            {
                LightFade.AddTo(slamEffect, 0.4f);
            }
            decapitationEffect = LoadScaledEffect("ZabuzaDecapitation", 1.6f);
            if (decapitationEffect)
            {
                LightFade.AddTo(decapitationEffect, 0.5f);
            }
            splashEffect = LoadScaledEffect("ZabuzaSplash", 1.4f);
            splashHitEffect = LoadEffect("ZabuzaSplashHit", 1f);
            vanishEffect = LoadEffect("ZabuzaVanish", 1.4f);
            silentKillEffect = LoadEffect("ZabuzaSilentKill", 0.9f);
            if (silentKillEffect)
            {
                LightFade.AddTo(silentKillEffect, 0.3f);
            }
            demonBurstEffect = LoadScaledEffect("ZabuzaDemonBurst", 2f);

            dragonEffect = LoadEffect("ZabuzaDragon", 3f);
            if (dragonEffect)
            {
                // Adds DragonFlight to the dragon effect prefab.
                dragonEffect.AddComponent<DragonFlight>();
            }
        }

        private static void CreateMists()
        {
            // The dragon mist is set up as a line zone using the dragon's length, minimum length
            // and behind offset.
            dragonMistProjectile = MistProjectile("ZabuzaDragonMist", ZabuzaStaticValues.dragonMistRadius, ZabuzaStaticValues.dragonMistDuration, false);
            MistZone dragonMist = dragonMistProjectile ? dragonMistProjectile.GetComponent<MistZone>() : null;
            if (dragonMist)
            {
                dragonMist.line = true;
                dragonMist.lineLength = ZabuzaStaticValues.dragonLength;
                dragonMist.lineMinLength = ZabuzaStaticValues.dragonMinLength;
                dragonMist.lineBehind = ZabuzaStaticValues.dragonMistBehind;
            }

            stepMistProjectile = MistProjectile("ZabuzaStepMist", ZabuzaStaticValues.mistStepRadius, ZabuzaStaticValues.mistStepMistDuration, false);
            // The demon mist is the only one here that follows (follow true), and it lasts 26
            // seconds.
            demonMistProjectile = MistProjectile("ZabuzaDemonMist", ZabuzaStaticValues.kijinMistRadius, 26f, true);

            windMistProjectile = MistProjectile("ZabuzaWindMist", windMistRadius, windMistDuration, false);
            MistZone windMist = windMistProjectile ? windMistProjectile.GetComponent<MistZone>() : null;
            if (windMist)
            {
                // Only the wind mist sets the extra flag.
                windMist.extra = true;
            }
        }

        private static GameObject MistProjectile(string name, float radius, float duration, bool follow)
        {
            // Returns null when the source projectile fails to load. Callers check for this before
            // reading MistZone.
            GameObject prefab = StandingProjectile(name);
            if (!prefab)
            {
                return null;
            }
            MistZone zone = prefab.AddComponent<MistZone>();
            zone.radius = radius;
            zone.duration = duration;
            zone.follow = follow;

            // Registration makes the prefab spawnable as a projectile.
            Content.AddProjectilePrefab(prefab);

            return prefab;
        }

        // A copy of the bandit's shiv stripped into a harmless mist controller.
        private static GameObject StandingProjectile(string name)
        {
            // Clones the vanilla Bandit shiv projectile. It then strips its impact, explosion,
            // sticking, damage zone, motion, steering and targeting components, and its colliders,
            // so it does no damage and does not move.
            GameObject source = LoadVanillaAsset<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Bandit2.Bandit2ShivProjectile_prefab);
            if (!source)
            {
                return null;
            }

            GameObject prefab = source.InstantiateClone(name, true);
            // Resets the scale so the clone is not sized by the source prefab's scale.
            prefab.transform.localScale = Vector3.one;

            DestroyAll<ProjectileSingleTargetImpact>(prefab);
            DestroyAll<ProjectileImpactExplosion>(prefab);
            DestroyAll<ProjectileStickOnImpact>(prefab);
            DestroyAll<ProjectileDotZone>(prefab);
            DestroyAll<ProjectileSimple>(prefab);
            DestroyAll<ProjectileSteerTowardTarget>(prefab);
            DestroyAll<ProjectileDirectionalTargetFinder>(prefab);
            DestroyAll<Collider>(prefab);

            // ToArray takes a snapshot of the children, because destroying them while iterating
            // the live transform would change the sequence mid-loop.
            foreach (Transform child in prefab.transform.Cast<Transform>().ToArray())
            {
                GameObject.DestroyImmediate(child.gameObject, true);
            }
            // Once the children are gone, this clears any particles, renderers or lights left on
            // the root.
            DestroyAll<ParticleSystem>(prefab);
            DestroyAll<Renderer>(prefab);
            DestroyAll<Light>(prefab);

            Rigidbody rigidbody = prefab.GetComponent<Rigidbody>();
            if (rigidbody)
            {
                // Kinematic with no gravity keeps the projectile standing where it spawns.
                rigidbody.isKinematic = true;
                rigidbody.useGravity = false;
            }

            ProjectileNetworkTransform networkTransform = prefab.GetComponent<ProjectileNetworkTransform>();
            if (networkTransform)
            {
                networkTransform.allowClientsideCollision = true;
            }

            ProjectileController controller = prefab.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.ghostPrefab = null;
                // Reflection tries the field ghostPrefabAddress first, then ghostPrefabReference.
                // Whichever exists is set to an empty asset reference. If neither exists, the step
                // is skipped.
                FieldInfo ghost = typeof(ProjectileController).GetField("ghostPrefabAddress") ?? typeof(ProjectileController).GetField("ghostPrefabReference");
                if (ghost != null)
                {
                    ghost.SetValue(controller, new AssetReferenceT<GameObject>(string.Empty));
                }
                // A zero proc coefficient, no start sound and no flight loop keep the projectile
                // silent and without proc effects.
                controller.procCoefficient = 0f;
                controller.startSound = "";
                controller.flightSoundLoop = null;
                controller.allowPrediction = false;
            }

            return prefab;
        }

        /// <summary>
        /// Passing true to GetComponentsInChildren includes inactive children. Passing true to
        /// DestroyImmediate allows removal from prefab objects that are not in a scene.
        /// </summary>
        private static void DestroyAll<T>(GameObject prefab) where T : Component
        {
            foreach (T component in prefab.GetComponentsInChildren<T>(true))
            {
                GameObject.DestroyImmediate(component, true);
            }
        }

        internal static GameObject LoadPrefab(string name)
        {
            // A missing asset is logged with the bundle name, and null is returned.
            GameObject prefab = bundle.LoadAsset<GameObject>(name);
            if (!prefab)
            {
                Log.ErrorAssetBundle(name, bundle.name);
            }
            return prefab;
        }

        internal static Material LoadMaterial(string name)
        {
            Material mat = bundle.LoadAsset<Material>(name);
            if (!mat)
            {
                Log.ErrorAssetBundle(name, bundle.name);
            }
            return mat;
        }

        internal static GameObject LoadEffect(string name, float lifetime, bool parentToTransform = false, string sound = "")
        {
            GameObject effect = Modules.Asset.LoadEffect(bundle, name, sound, parentToTransform);
            if (effect)
            {
                // The loaded effect must carry DestroyOnTimer and VFXAttributes, because both
                // results are used without a check. The lifetime is the number of seconds until
                // the effect is destroyed, and pooling is turned off.
                effect.GetComponent<DestroyOnTimer>().duration = lifetime;
                effect.GetComponent<VFXAttributes>().DoNotPool = true;
            }
            return effect;
        }

        // Loads an effect that applies the scale given in its spawn data.
        internal static GameObject LoadScaledEffect(string name, float lifetime, string sound = "")
        {
            GameObject effect = LoadEffect(name, lifetime, false, sound);
            if (effect)
            {
                effect.GetComponent<EffectComponent>().applyScale = true;
            }
            return effect;
        }

        // Loads an asset from the game's addressables.
        public static T LoadVanillaAsset<T>(string guid) where T : UnityEngine.Object
        {
            // WaitForCompletion blocks until the addressable load finishes. If nothing loads, the
            // error is logged and null is returned.
            T asset = Addressables.LoadAssetAsync<T>(guid).WaitForCompletion();
            if (!asset)
            {
                Log.Error("Could not load vanilla asset " + guid + " as " + typeof(T).Name);
            }
            return asset;
        }
    }
}
