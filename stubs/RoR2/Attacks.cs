// Stand-in for the game's attacks and what they hit: HurtBox (a collider on the entityPrecise layer that belongs to a
// HealthComponent above it), HitBox/HitBoxGroup (unit boxes scaled by their transforms), OverlapAttack, BlastAttack,
// BulletAttack and BullseyeSearch, and LayerIndex. Each attack builds the DamageInfo, carries R2API's modded damage
// types over, and deals it through HealthComponent.TakeDamage.
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2.Audio;
using UnityEngine;

namespace RoR2
{
    public struct LayerIndex
    {
        public int intVal;

        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 22 };

        public LayerMask mask => 1 << intVal;
    }

    public enum AttackerFiltering
    {
        Default,
        NeverHitSelf
    }

    public class HurtBox : MonoBehaviour
    {
        public bool isBullseye;
        public HurtBoxGroup hurtBoxGroup;
        public short indexInGroup = -1;

        private HealthComponent owner;

        // The health component above it unless one was set.
        public HealthComponent healthComponent
        {
            // In the game, healthComponent is a plain field that stays null unless it is assigned;
            // this stub instead looks up the nearest HealthComponent on the hurt box or its
            // parents the first time it is read, and keeps that result.
            get
            {
                if (!owner)
                {
                    owner = GetComponentInParent<HealthComponent>();
                }
                return owner;
            }
            set => owner = value;
        }

        // Attacks look for hurt boxes on this layer only.
        private void Awake()
        {
            gameObject.layer = LayerIndex.entityPrecise.intVal;
        }

        internal static HurtBox Of(Collider collider) => collider ? collider.GetComponent<HurtBox>() : null;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
    }

    public class HitBox : MonoBehaviour
    {
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }

    internal static class Strike
    {
        internal static void Deal(object attack, DamageInfo damageInfo, HealthComponent victim)
        {
            DamageAPI.CopyModdedDamageTypes(attack, damageInfo);
            victim.TakeDamage(damageInfo);
            GlobalEventManager.instance.OnHitEnemy(damageInfo, victim.gameObject);
            GlobalEventManager.instance.OnHitAll(damageInfo, victim.gameObject);
        }
    }

    // A melee swing: every box of the group, each target once for the life of the attack (later Fire calls skip what
    // was already hit).
    public class OverlapAttack
    {
        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public float damage = 1f;
        public DamageTypeCombo damageType;
        public Vector3 forceVector;
        public float pushAwayForce;
        public HitBoxGroup hitBoxGroup;
        public GameObject hitEffectPrefab;
        public NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;
        public bool isCrit;
        public float procCoefficient = 1f;

        private readonly List<HealthComponent> ignored = new List<HealthComponent>();

        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup)
            {
                return false;
            }
            HealthComponent own = attacker ? attacker.GetComponent<HealthComponent>() : null;
            var found = new List<HurtBox>();
            foreach (HitBox box in hitBoxGroup.hitBoxes)
            {
                if (!box || !box.gameObject.activeInHierarchy)
                {
                    continue;
                }
                Transform t = box.transform;
                foreach (Collider collider in Physics.OverlapBox(t.position, t.lossyScale * 0.5f, t.rotation,
                             LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
                {
                    HurtBox hurtBox = HurtBox.Of(collider);
                    HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
                    if (!victim || victim == own || ignored.Contains(victim) || !victim.alive ||
                        !FriendlyFireManager.ShouldDirectHitProceed(victim, teamIndex))
                    {
                        continue;
                    }
                    ignored.Add(victim);
                    found.Add(hurtBox);
                }
            }
            foreach (HurtBox hurtBox in found)
            {
                Vector3 position = hurtBox.transform.position;
                Vector3 away = attacker ? position - attacker.transform.position : Vector3.zero;
                if (hitEffectPrefab)
                {
                    EffectManager.SpawnEffect(hitEffectPrefab, new EffectData { origin = position }, true);
                }
                if (impactSound != NetworkSoundEventIndex.Invalid)
                {
                    EffectManager.SimpleSoundEffect(impactSound, position, true);
                }
                Strike.Deal(this, new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = damage,
                    crit = isCrit,
                    damageType = damageType,
                    position = position,
                    force = forceVector + away.normalized * pushAwayForce,
                    procCoefficient = procCoefficient,
                    inflictedHurtbox = hurtBox
                }, hurtBox.healthComponent);
            }
            hitResults?.AddRange(found);
            return found.Count > 0;
        }
    }

    // A sphere of damage: each health component once, at the distance of its nearest hurt box.
    public class BlastAttack
    {
        public enum FalloffModel
        {
            None,
            Linear
        }

        public struct Result
        {
            public int hitCount;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public DamageTypeCombo damageType;
        public float procCoefficient = 1f;

        public Result Fire()
        {
            HealthComponent own = attacker ? attacker.GetComponent<HealthComponent>() : null;
            var nearest = new Dictionary<HealthComponent, (HurtBox box, float distance)>();
            foreach (Collider collider in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask,
                         QueryTriggerInteraction.Collide))
            {
                HurtBox hurtBox = HurtBox.Of(collider);
                HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
                if (!victim || !victim.alive)
                {
                    continue;
                }
                bool self = victim == own;
                if (self ? attackerFiltering == AttackerFiltering.NeverHitSelf ||
                           attackerFiltering == AttackerFiltering.Default && !FriendlyFireManager.ShouldSplashHitProceed(victim, teamIndex)
                         : !FriendlyFireManager.ShouldSplashHitProceed(victim, teamIndex))
                {
                    continue;
                }
                float distance = Vector3.Distance(position, collider.ClosestPoint(position));
                if (!nearest.TryGetValue(victim, out var best) || distance < best.distance)
                {
                    nearest[victim] = (hurtBox, distance);
                }
            }
            foreach (var pair in nearest)
            {
                float falloff = Falloff(pair.Value.distance);
                Vector3 at = pair.Value.box.transform.position;
                Vector3 away = (at - position).normalized;
                Strike.Deal(this, new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * falloff,
                    crit = crit,
                    damageType = damageType,
                    position = at,
                    force = away * baseForce * falloff + bonusForce,
                    procCoefficient = procCoefficient,
                    inflictedHurtbox = pair.Value.box
                }, pair.Key);
            }
            return new Result { hitCount = nearest.Count };
        }

        private float Falloff(float distance) =>
            falloffModel == FalloffModel.Linear ? 1f - (radius > 0f ? Mathf.Clamp01(distance / radius) : 0f) : 1f;
    }

    // A thick ray: each bullet sweeps a sphere of its radius along the aim, offers every hurt box it meets (nearest
    // first, one per health component) to the filter and then the hit callback, up to what stops it.
    public class BulletAttack
    {
        public enum FalloffModel
        {
            None,
            DefaultBullet
        }

        public struct BulletHit
        {
            public Vector3 direction;
            public Vector3 point;
            public Vector3 surfaceNormal;
            public float distance;
            public HurtBox hitHurtBox;
            public GameObject entityObject;
        }

        public delegate bool FilterCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);
        public delegate bool HitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);

        public static readonly FilterCallback defaultFilterCallback = DefaultFilter;
        public static readonly HitCallback defaultHitCallback = DefaultHit;

        public GameObject owner;
        public GameObject weapon;
        public Vector3 origin;
        public Vector3 aimVector;
        public float minSpread;
        public float maxSpread;
        public uint bulletCount = 1;
        public float damage = 1f;
        public DamageTypeCombo damageType;
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public float force;
        public bool isCrit;
        public float maxDistance = 200f;
        public float procCoefficient = 1f;
        public float radius;
        public bool smartCollision;
        public LayerMask stopperMask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
        public GameObject hitEffectPrefab;
        public GameObject tracerEffectPrefab;
        public FilterCallback filterCallback = defaultFilterCallback;
        public HitCallback hitCallback = defaultHitCallback;

        public void Fire()
        {
            for (uint i = 0; i < bulletCount; i++)
            {
                FireSingle(Spread(aimVector.normalized));
            }
        }

        private Vector3 Spread(Vector3 direction)
        {
            if (maxSpread <= 0f)
            {
                return direction;
            }
            Vector3 side = Vector3.Cross(direction, Mathf.Abs(direction.y) > 0.99f ? Vector3.right : Vector3.up).normalized;
            Quaternion tilt = Quaternion.AngleAxis(UnityEngine.Random.Range(minSpread, maxSpread), side);
            Quaternion roll = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), direction);
            return roll * (tilt * direction);
        }

        private void FireSingle(Vector3 direction)
        {
            // World geometry stops the bullet where its centre line meets it, so a thick bullet grazing the floor flies
            // on; a body stops it when the hit on it is let through and its layer is in the stopper mask.
            float stopAt = maxDistance;
            bool walled = Physics.Raycast(origin, direction, out RaycastHit wall, maxDistance,
                stopperMask & ~LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore);
            if (walled)
            {
                stopAt = wall.distance;
            }
            LayerMask hitMask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
            RaycastHit[] hits = radius > 0f
                ? Physics.SphereCastAll(origin, radius, direction, stopAt, hitMask, QueryTriggerInteraction.Ignore)
                : Physics.RaycastAll(origin, direction, stopAt, hitMask, QueryTriggerInteraction.Ignore);
            Vector3 end = origin + direction * stopAt;
            var seen = new HashSet<HealthComponent>();
            bool stopped = false;
            foreach (RaycastHit hit in hits.OrderBy(h => h.distance))
            {
                HurtBox hurtBox = HurtBox.Of(hit.collider);
                HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
                if (!victim || !seen.Add(victim))
                {
                    continue;
                }
                Vector3 point = hit.distance > 0f ? hit.point : origin + direction * Vector3.Dot(hurtBox.transform.position - origin, direction);
                if (Offer(direction, point, hit.normal, hit.distance, hit.collider, hurtBox) &&
                    (stopperMask & (1 << hit.collider.gameObject.layer)) != 0)
                {
                    end = point;
                    stopped = true;
                    break;
                }
            }
            if (walled && !stopped)
            {
                Offer(direction, wall.point, wall.normal, wall.distance, wall.collider, null);
            }
            if (tracerEffectPrefab)
            {
                EffectManager.SpawnEffect(tracerEffectPrefab, new EffectData { origin = end, start = origin }, true);
            }
        }

        // Returns whether the filter let the hit through.
        private bool Offer(Vector3 direction, Vector3 point, Vector3 normal, float distance, Collider collider, HurtBox hurtBox)
        {
            HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
            var bulletHit = new BulletHit
            {
                direction = direction,
                point = point,
                surfaceNormal = normal,
                distance = distance,
                hitHurtBox = hurtBox,
                entityObject = victim ? victim.gameObject : collider.gameObject
            };
            if (filterCallback != null && !filterCallback(this, ref bulletHit))
            {
                return false;
            }
            hitCallback?.Invoke(this, ref bulletHit);
            return true;
        }

        // The owner and its own team neither take the hit nor stop the bullet.
        private static bool DefaultFilter(BulletAttack attack, ref BulletHit hitInfo)
        {
            if (!attack.owner || !hitInfo.hitHurtBox)
            {
                return !attack.owner || hitInfo.entityObject != attack.owner;
            }
            return hitInfo.entityObject != attack.owner &&
                   FriendlyFireManager.ShouldDirectHitProceed(hitInfo.hitHurtBox.healthComponent, TeamComponent.GetObjectTeam(attack.owner));
        }

        // Returns whether a hurt box was damaged.
        private static bool DefaultHit(BulletAttack attack, ref BulletHit hitInfo)
        {
            if (attack.hitEffectPrefab)
            {
                EffectManager.SpawnEffect(attack.hitEffectPrefab, new EffectData
                {
                    origin = hitInfo.point,
                    rotation = hitInfo.surfaceNormal != Vector3.zero ? Quaternion.LookRotation(hitInfo.surfaceNormal) : Quaternion.identity
                }, true);
            }
            HealthComponent victim = hitInfo.hitHurtBox ? hitInfo.hitHurtBox.healthComponent : null;
            if (!victim || !victim.alive || !FriendlyFireManager.ShouldDirectHitProceed(victim, TeamComponent.GetObjectTeam(attack.owner)))
            {
                return false;
            }
            // The default falloff keeps full damage to 25 m and halves it by 60 m.
            float falloff = attack.falloffModel == FalloffModel.DefaultBullet
                ? Mathf.Lerp(1f, 0.5f, Mathf.InverseLerp(25f, 60f, hitInfo.distance))
                : 1f;
            Strike.Deal(attack, new DamageInfo
            {
                attacker = attack.owner,
                inflictor = attack.weapon,
                damage = attack.damage * falloff,
                crit = attack.isCrit,
                damageType = attack.damageType,
                position = hitInfo.point,
                force = hitInfo.direction * attack.force * falloff,
                procCoefficient = attack.procCoefficient,
                inflictedHurtbox = hitInfo.hitHurtBox
            }, victim);
            return true;
        }
    }

    // Targets: the main hurt box of each living body on the allowed teams, within the distance and angle, optionally
    // in line of sight (no world geometry between).
    public class BullseyeSearch
    {
        public enum SortMode
        {
            Distance,
            Angle
        }

        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true;
        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float maxAngleFilter = 180f;
        public SortMode sortMode = SortMode.Distance;

        private List<(HurtBox box, float distance, float angle)> candidates = new List<(HurtBox, float, float)>();

        public void RefreshCandidates()
        {
            candidates.Clear();
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                HealthComponent health = body.healthComponent;
                HurtBox box = body.mainHurtBox;
                if (!health || !health.alive || !box || !teamMaskFilter.HasTeam(TeamComponent.GetObjectTeam(body.gameObject)))
                {
                    continue;
                }
                Vector3 to = box.transform.position - searchOrigin;
                float distance = to.magnitude;
                float angle = searchDirection.sqrMagnitude > 0f && distance > 0f ? Vector3.Angle(searchDirection, to) : 0f;
                if (distance > maxDistanceFilter || angle > maxAngleFilter)
                {
                    continue;
                }
                if (filterByLoS && distance > 0f &&
                    Physics.Raycast(searchOrigin, to / distance, distance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    continue;
                }
                candidates.Add((box, distance, angle));
            }
            if (sortMode == SortMode.Distance)
            {
                candidates = candidates.OrderBy(c => c.distance).ToList();
            }
            else if (sortMode == SortMode.Angle)
            {
                candidates = candidates.OrderBy(c => c.angle).ToList();
            }
        }

        public void FilterOutGameObject(GameObject gameObject)
        {
            candidates.RemoveAll(c => c.box.healthComponent && c.box.healthComponent.gameObject == gameObject);
        }

        public IEnumerable<HurtBox> GetResults() => candidates.Select(c => c.box).ToList();
    }
}
