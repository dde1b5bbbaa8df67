// Stand-in for R2API's PrefabAPI: a renamed copy of a GameObject kept as a prefab, outside the scene loop.
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        // registerNetwork only matters to a networked game; the single host machine needs no network registration.
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            GameObject prefab = Object.InstantiatePrefab(g);
            prefab.name = nameToSet;
            return prefab;
        }
    }
}
