/*
 * Base for the bond attack states, with helpers that stage the scene: teleport puffs, one mist
 * visual, shakes, sword props, water balls, water-material copies of the model, a timed arc leap,
 * and authority-only blasts tagged with the mod's damage types. Objects made through Keep,
 * Cleaver, WaterBall or WaterClone, and every baked mesh, go into one list. OnExit destroys that
 * list, clears the mist, shows the sword again and resets the override layers. The leap fields are
 * shared: LeapTo records the start, and KeepLeaping must then be called each fixed step until it
 * returns false.
 */
using System.Collections.Generic;
using EntityStates;
using KizunaMod;
using R2API;
using RoR2;
using UnityEngine;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Survivors.Zabuza.Bonds
{
    public abstract class ZabuzaKizunaPart : KizunaPart
    {
        /// <summary>
        /// LeapTo passes leapTime / slamFrame to the Decapitation clip's playback parameter.
        /// Example: a 0.9 s leap gives 2.
        /// </summary>
        protected const float slamFrame = 0.45f;
        /// <summary>
        /// Objects and baked meshes owned by the current state. OnExit destroys every one that
        /// still exists.
        /// </summary>
        private readonly List<UnityEngine.Object> kept = new List<UnityEngine.Object>();
        private GameObject mist;
        private Transform bladeBone;
        private bool swordHidden;
        /// <summary>
        /// Negative while no leap runs, otherwise the fixedAge at which the current leap began.
        /// </summary>
        private float leapStart = -1f;
        private Vector3 leapFrom;
        private Vector3 leapTo;
        private float leapTime;
        private float leapHeight;

        /// <summary>
        /// Reads the core position, calls Appear with feet and returns its result. It puffs at the
        /// old position and 1.1 above the new one, then plays the mist sound.
        /// </summary>
        protected Vector3 Arrive(Vector3 feet)
        {
            Vector3 old = characterBody.corePosition;
            Vector3 now = Appear(feet);
            Puff(old);
            Puff(now + Vector3.up * 1.1f);
            Util.PlaySound(ZabuzaSounds.mist, gameObject);
            return now;
        }

        /// <summary>
        /// Allows one mist per state, so a call while one exists is ignored, as is a missing asset.
        /// The scale equals the radius.
        /// </summary>
        protected void RaiseMist(Vector3 at, float radius)
        {
            if (mist || !ZabuzaAssets.mistVisual)
            {
                return;
            }
            mist = Instantiate(ZabuzaAssets.mistVisual, at, Quaternion.identity);
            mist.transform.localScale = Vector3.one * radius;
            MistVisual visual = mist.GetComponent<MistVisual>();
            if (visual)
            {
                visual.Begin(radius);
            }
        }

        /// <summary>
        /// Calls FadeOut when a MistVisual is present and destroys the mist otherwise. The field is
        /// cleared either way, so a later RaiseMist can make a new one.
        /// </summary>
        protected void ClearMist()
        {
            if (!mist)
            {
                return;
            }
            MistVisual visual = mist.GetComponent<MistVisual>();
            if (visual)
            {
                visual.FadeOut();
            }
            else
            {
                Destroy(mist);
            }
            mist = null;
        }

        /// <summary>
        /// Spawned without network transmission, so each machine running the state shows its own.
        /// </summary>
        protected static void Puff(Vector3 at, float scale = 1f)
        {
            if (ZabuzaAssets.vanishEffect)
            {
                EffectManager.SpawnEffect(ZabuzaAssets.vanishEffect, new EffectData { origin = at, scale = scale }, false);
            }
        }

        protected static void Splash(Vector3 at, float scale)
        {
            if (ZabuzaAssets.splashEffect)
            {
                EffectManager.SpawnEffect(ZabuzaAssets.splashEffect, new EffectData { origin = at, scale = scale }, false);
            }
        }

        protected void Shake(Vector3 at, float amplitude, float seconds)
        {
            Wave wave = new Wave { amplitude = amplitude, frequency = 22f, cycleOffset = 0f };
            // Shake range is four times combo.radius, or 60 when there is no combo.
            ShakeEmitter.CreateSimpleShakeEmitter(at, wave, seconds, combo != null ? combo.radius * 4f : 60f, true);
        }

        /// <summary>
        /// A null argument is returned unchanged and not recorded.
        /// </summary>
        protected GameObject Keep(GameObject thing)
        {
            if (thing)
            {
                kept.Add(thing);
            }
            return thing;
        }

        /// <summary>
        /// Calls with an unchanged value are skipped. The Blade bone is found once and cached, and
        /// OwnBlade shares the cache.
        /// </summary>
        protected void HideOwnSword(bool hide)
        {
            if (hide == swordHidden)
            {
                return;
            }
            swordHidden = hide;
            if (!bladeBone)
            {
                ChildLocator locator = GetModelChildLocator();
                bladeBone = locator ? locator.FindChild("Blade") : null;
            }
            ZabuzaMod.Survivors.Zabuza.Components.HideSword.Set(GetModelTransform(), hide, bladeBone);
        }

        /// <summary>
        /// Uses the z offset of the prefab's Tip child, at least 0.5, or 1.640 when the prefab or
        /// Tip is missing.
        /// </summary>
        protected static float PropLength()
        {
            Transform tip = ZabuzaAssets.swordPropPrefab ? ZabuzaAssets.swordPropPrefab.transform.Find("Tip") : null;
            if (!tip)
            {
                return 1.640f;
            }
            return Mathf.Max(0.5f, tip.localPosition.z);
        }

        /// <summary>
        /// How far the mesh reaches behind its origin: the negated bounds minimum z, clamped at 0,
        /// or 0.6 without a mesh.
        /// </summary>
        protected static float PropBack()
        {
            MeshFilter filter = ZabuzaAssets.swordPropPrefab ? ZabuzaAssets.swordPropPrefab.GetComponent<MeshFilter>() : null;
            if (!filter || !filter.sharedMesh)
            {
                return 0.6f;
            }
            return Mathf.Max(0f, -filter.sharedMesh.bounds.min.z);
        }

        /// <summary>
        /// The Handle child's local position, or a point 0.42 behind the origin.
        /// </summary>
        protected static Vector3 PropGrip()
        {
            Transform handle = ZabuzaAssets.swordPropPrefab ? ZabuzaAssets.swordPropPrefab.transform.Find("Handle") : null;
            return handle ? handle.localPosition : new Vector3(0f, 0f, -0.42f);
        }

        /// <summary>
        /// A uniform scale puts the Tip at the requested length. Example: length 3.28 with the
        /// 1.640 fallback gives scale 2. The prop takes the model sword's material and, when black
        /// is set, the dark tint.
        /// </summary>
        protected GameObject Cleaver(float length, bool black = false)
        {
            if (!ZabuzaAssets.swordPropPrefab)
            {
                return null;
            }
            GameObject sword = Instantiate(ZabuzaAssets.swordPropPrefab);
            sword.transform.localScale = Vector3.one * (length / PropLength());
            Renderer renderer = sword.GetComponent<Renderer>();
            ChildLocator locator = GetModelChildLocator();
            Renderer own = locator ? locator.FindChildComponent<Renderer>("ZabuzaSword") : null;
            if (renderer && own && own.sharedMaterial)
            {
                renderer.sharedMaterial = own.sharedMaterial;
            }
            if (renderer && black)
            {
                MaterialPropertyBlock block = new MaterialPropertyBlock();
                block.SetColor("_Color", new Color(0.04f, 0.03f, 0.05f, 1f));
                block.SetColor("_EmColor", new Color(0.12f, 0.02f, 0.2f, 1f));
                renderer.SetPropertyBlock(block);
            }
            return Keep(sword);
        }

        /// <summary>
        /// World point 55% of the way along the blade, using lossyScale.z. Example: length 1.64 at
        /// scale 2 puts it 1.804 forward.
        /// </summary>
        protected static Vector3 CleaverMiddle(GameObject sword)
        {
            if (!sword)
            {
                return Vector3.zero;
            }
            return sword.transform.position + sword.transform.forward * (PropLength() * sword.transform.lossyScale.z * 0.55f);
        }

        /// <summary>
        /// Falls back to 0.8 above the core position when the model has no Blade bone.
        /// </summary>
        protected Vector3 OwnBlade()
        {
            if (!bladeBone)
            {
                ChildLocator locator = GetModelChildLocator();
                bladeBone = locator ? locator.FindChild("Blade") : null;
            }
            return bladeBone ? bladeBone.position : characterBody.corePosition + Vector3.up * 0.8f;
        }

        /// <summary>
        /// Copies the dragon effect's Mass child and removes its Column. It then sizes the copy
        /// from the widest non-particle renderer on x or z, assuming 2.4 when that width is 0.05 or
        /// less. Example: width 1.2 and diameter 3 give scale 2.5.
        /// </summary>
        protected GameObject WaterBall(Vector3 at, float diameter)
        {
            Transform mass = ZabuzaAssets.dragonEffect ? ZabuzaAssets.dragonEffect.transform.Find("Mass") : null;
            if (!mass)
            {
                return null;
            }
            GameObject ball = Instantiate(mass.gameObject, at, Quaternion.identity);
            ball.SetActive(true);
            Transform column = ball.transform.Find("Column");
            if (column)
            {
                Destroy(column.gameObject);
            }
            // Reset to unit scale so that the measured bounds give the scale factor directly.
            ball.transform.localScale = Vector3.one;
            float width = 0f;
            foreach (Renderer r in ball.GetComponentsInChildren<Renderer>(true))
            {
                if (!(r is ParticleSystemRenderer))
                {
                    width = Mathf.Max(width, r.bounds.size.x, r.bounds.size.z);
                }
            }
            ball.transform.localScale = Vector3.one * (diameter / (width > 0.05f ? width : 2.4f));
            return Keep(ball);
        }

        /// <summary>
        /// Freezes the model's current pose into a separate object. Skinned renderers are baked to
        /// meshes, static ones reuse their mesh, and every part gets the water material when it
        /// exists. Parts are placed in world space under a root at the model pose, and the root
        /// then moves to feet and turn, so each part keeps its offset.
        /// </summary>
        protected GameObject WaterClone(Vector3 feet, Quaternion turn)
        {
            Transform model = GetModelTransform();
            if (!model)
            {
                return null;
            }
            GameObject copy = new GameObject("ZabuzaKizunaWaterClone");
            copy.transform.SetPositionAndRotation(model.position, model.rotation);
            SkinnedMeshRenderer[] skinned = model.GetComponentsInChildren<SkinnedMeshRenderer>();
            for (int i = 0; i < skinned.Length; i++)
            {
                SkinnedMeshRenderer source = skinned[i];
                if (!source.enabled || !source.gameObject.activeInHierarchy || !source.sharedMesh)
                {
                    continue;
                }
                // A new mesh per baked renderer, kept so that OnExit destroys it with the clone.
                Mesh baked = new Mesh();
                // With useScale true the renderer's scale is baked into the vertices, so the part
                // needs no scale of its own.
                source.BakeMesh(baked, true);
                kept.Add(baked);
                GameObject part = new GameObject(source.name);
                part.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
                part.transform.SetParent(copy.transform, true);
                part.AddComponent<MeshFilter>().sharedMesh = baked;
                MeshRenderer mr = part.AddComponent<MeshRenderer>();
                // One material per submesh, with at least one.
                Material[] mats = new Material[Mathf.Max(1, baked.subMeshCount)];
                for (int p = 0; p < mats.Length; p++)
                {
                    mats[p] = ZabuzaAssets.waterMaterial ? ZabuzaAssets.waterMaterial : source.sharedMaterial;
                }
                mr.sharedMaterials = mats;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            MeshRenderer[] statics = model.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < statics.Length; i++)
            {
                MeshRenderer source = statics[i];
                MeshFilter filter = source.GetComponent<MeshFilter>();
                // Skips disabled renderers, those without a mesh and those scaled below 0.01 on x.
                if (!source.enabled || !filter || !filter.sharedMesh || source.transform.lossyScale.x < 0.01f)
                {
                    continue;
                }
                GameObject part = new GameObject(source.name);
                part.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
                part.transform.localScale = source.transform.lossyScale;
                part.transform.SetParent(copy.transform, true);
                part.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
                part.AddComponent<MeshRenderer>().sharedMaterial = ZabuzaAssets.waterMaterial ? ZabuzaAssets.waterMaterial : source.sharedMaterial;
            }
            copy.transform.SetPositionAndRotation(feet, turn);
            return Keep(copy);
        }

        /// <summary>
        /// Removed from kept before Destroy, so OnExit does not process it again.
        /// </summary>
        protected void BurstClone(GameObject clone)
        {
            if (!clone)
            {
                return;
            }
            Splash(clone.transform.position + Vector3.up * 1.1f, 2f);
            Util.PlaySound(ZabuzaSounds.splash, gameObject);
            kept.Remove(clone);
            Destroy(clone);
        }

        /// <summary>
        /// The leap lasts at least 0.1 s. Decapitation passes leapTime / slamFrame as the playback
        /// parameter and emits a sword trail 0.3 s longer than the leap. Otherwise Arrive plays
        /// with leapTime + 0.1.
        /// </summary>
        protected void LeapTo(Vector3 to, float time, float height, bool decapitation = true)
        {
            leapFrom = characterBody.footPosition;
            leapTo = to;
            leapTime = Mathf.Max(0.1f, time);
            leapHeight = height;
            leapStart = fixedAge;
            Face(to - leapFrom);
            if (decapitation)
            {
                PlayCrossfade("FullBody, Override", "Decapitation", "Roll.playbackRate", leapTime / slamFrame, 0.05f);
                Util.PlaySound(ZabuzaSounds.swing, gameObject);
                SwordTrail.Emit(gameObject, leapTime + 0.3f);
            }
            else
            {
                PlayCrossfade("FullBody, Override", "Arrive", "Roll.playbackRate", leapTime + 0.1f, 0.05f);
            }
        }

        protected bool Leaping
        {
            get { return leapStart >= 0f; }
        }

        /// <summary>
        /// k is the elapsed fraction of the leap. At k &gt;= 1 it tracks to the exact end point,
        /// calls Hover and ends the leap, otherwise it tracks the Arc point. Example: leapTime 0.5
        /// with 0.2 s elapsed gives k = 0.4.
        /// </summary>
        protected bool KeepLeaping()
        {
            if (leapStart < 0f)
            {
                return false;
            }
            float k = (fixedAge - leapStart) / leapTime;
            if (k >= 1f)
            {
                leapStart = -1f;
                Track(leapTo, 150f);
                Hover();
                return false;
            }
            Track(Arc(leapFrom, leapTo, k, leapHeight), 150f);
            return true;
        }

        /// <summary>
        /// Runs on the authority only. Fires a special-slot blast with the cut tag, plus the
        /// optional decapitation tag and a 1 s stun. Damage is damageStat times coefficient, with a
        /// base force of 300.
        /// </summary>
        protected void Cut(Vector3 at, float radius, float coefficient, bool decapitation = false, float proc = 1f, bool stun = false)
        {
            if (!isAuthority)
            {
                return;
            }
            DamageTypeCombo combo = DamageTypeCombo.GenericSpecial;
            if (stun)
            {
                combo.damageType |= DamageType.Stun1s;
            }
            BlastAttack blast = FinalBlast(combo);
            blast.position = at;
            blast.radius = radius;
            blast.baseDamage = damageStat * coefficient;
            blast.baseForce = 300f;
            blast.bonusForce = Vector3.zero;
            blast.procCoefficient = proc;
            DamageAPI.AddModdedDamageType(blast, ZabuzaDamage.cut);
            if (decapitation)
            {
                DamageAPI.AddModdedDamageType(blast, ZabuzaDamage.decapitation);
            }
            blast.Fire();
        }

        /// <summary>
        /// Like Cut, but secondary-slot damage with the water tag, a caller-set force and a default
        /// proc of 0.6.
        /// </summary>
        protected void Water(Vector3 at, float radius, float coefficient, float force = 0f, float proc = 0.6f, bool stun = false)
        {
            if (!isAuthority)
            {
                return;
            }
            DamageTypeCombo combo = DamageTypeCombo.GenericSecondary;
            if (stun)
            {
                combo.damageType |= DamageType.Stun1s;
            }
            BlastAttack blast = FinalBlast(combo);
            blast.position = at;
            blast.radius = radius;
            blast.baseDamage = damageStat * coefficient;
            blast.baseForce = force;
            blast.bonusForce = Vector3.zero;
            blast.procCoefficient = proc;
            DamageAPI.AddModdedDamageType(blast, ZabuzaDamage.water);
            blast.Fire();
        }

        /// <summary>
        /// Keeps the position, radius and damage that FinalBlast provides. It always stuns, uses
        /// force 1000 plus push, adds the long-stun mark, and tags water, or cut with decapitation.
        /// </summary>
        protected void LastBlow(Vector3 push, bool water = false)
        {
            if (!isAuthority)
            {
                return;
            }
            DamageTypeCombo combo = water ? DamageTypeCombo.GenericSecondary : DamageTypeCombo.GenericSpecial;
            combo.damageType |= DamageType.Stun1s;
            BlastAttack blast = FinalBlast(combo);
            blast.baseForce = 1000f;
            blast.bonusForce = push;
            KizunaMarks.Mark(blast, KizunaMarks.longStun);
            if (water)
            {
                DamageAPI.AddModdedDamageType(blast, ZabuzaDamage.water);
            }
            else
            {
                DamageAPI.AddModdedDamageType(blast, ZabuzaDamage.cut);
                DamageAPI.AddModdedDamageType(blast, ZabuzaDamage.decapitation);
            }
            blast.Fire();
        }

        /// <summary>
        /// Skips near-zero directions, because LookRotation needs a nonzero vector.
        /// </summary>
        protected static void Slash(Vector3 at, Vector3 way, float scale)
        {
            if (!ZabuzaAssets.slashEffect || way.sqrMagnitude < 0.0001f)
            {
                return;
            }
            EffectManager.SpawnEffect(ZabuzaAssets.slashEffect, new EffectData
            {
                origin = at,
                rotation = Quaternion.LookRotation(way.normalized),
                scale = scale
            }, false);
        }

        /// <summary>
        /// The direction passes through Kizuna.Level with the state's forward. The slam sound plays
        /// even when the effect asset is missing.
        /// </summary>
        protected void DecapitationBurst(Vector3 at, Vector3 way, float scale)
        {
            if (ZabuzaAssets.decapitationEffect)
            {
                EffectManager.SpawnEffect(ZabuzaAssets.decapitationEffect, new EffectData
                {
                    origin = at,
                    rotation = Quaternion.LookRotation(Kizuna.Level(way, forward)),
                    scale = scale
                }, false);
            }
            Util.PlaySound(ZabuzaSounds.slam, gameObject);
        }

        /// <summary>
        /// Cleans up in order: the mist fades, owned objects are destroyed, the sword is shown, the
        /// override layers blend back, and then the base exit runs.
        /// </summary>
        public override void OnExit()
        {
            ClearMist();
            foreach (UnityEngine.Object thing in kept)
            {
                if (thing)
                {
                    Destroy(thing);
                }
            }
            kept.Clear();
            HideOwnSword(false);
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.3f);
            base.OnExit();
        }
    }
}
