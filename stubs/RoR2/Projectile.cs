// Stand-in for the game's projectiles: ProjectileManager instantiates the prefab at the given pose with its owner
// (written to GameHost's record as "projectile <prefab> <position> <owner>"). The flight, impact and targeting
// components are plain markers here; the mod strips them from the prefabs it makes.
using RoR2.Audio;
using UnityEngine;

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public float damage;
        public bool crit;
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public GameObject ghostPrefab;
        public float procCoefficient = 1f;
        public string startSound;
        public LoopSoundDef flightSoundLoop;
        public bool allowPrediction = true;

        private void Start()
        {
            if (!string.IsNullOrEmpty(startSound))
            {
                Util.PlaySound(startSound, gameObject);
            }
        }
    }

    public class ProjectileNetworkTransform : MonoBehaviour
    {
        public bool allowClientsideCollision;
    }

    public class ProjectileSimple : MonoBehaviour
    {
    }

    public class ProjectileSingleTargetImpact : MonoBehaviour
    {
    }

    public class ProjectileImpactExplosion : MonoBehaviour
    {
    }

    public class ProjectileStickOnImpact : MonoBehaviour
    {
    }

    public class ProjectileDotZone : MonoBehaviour
    {
    }

    public class ProjectileSteerTowardTarget : MonoBehaviour
    {
    }

    public class ProjectileDirectionalTargetFinder : MonoBehaviour
    {
    }

    public class ProjectileManager : MonoBehaviour
    {
        private static ProjectileManager single;

        // The game keeps one in the scene; here it is made when first asked for.
        public static ProjectileManager instance
        {
            get
            {
                if (!single)
                {
                    single = new GameObject("ProjectileManager").AddComponent<ProjectileManager>();
                }
                return single;
            }
        }

        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            GameObject prefab = fireProjectileInfo.projectilePrefab;
            if (!prefab)
            {
                return;
            }
            GameHost.Note("projectile " + prefab.name + " " + fireProjectileInfo.position + " " +
                          Util.GetBestBodyName(fireProjectileInfo.owner));
            GameObject projectile = Instantiate(prefab, fireProjectileInfo.position, fireProjectileInfo.rotation);
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = fireProjectileInfo.owner;
            }
        }
    }
}
