// Stand-in for the game's catalogs: every loaded content pack's bodies, masters, projectiles, survivors, buffs,
// effects, unlockables and network sounds, indexed in load order once content is loaded.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Audio;
using RoR2.ContentManagement;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1
    }

    public static class BodyCatalog
    {
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        public static int bodyCount => bodyPrefabs.Length;

        // A spawned body carries the index its prefab was given, so instances and prefabs both resolve.
        public static BodyIndex FindBodyIndex(GameObject bodyObject)
        {
            CharacterBody body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            return body ? body.bodyIndex : BodyIndex.None;
        }

        public static BodyIndex FindBodyIndex(string bodyName)
        {
            int i = Array.FindIndex(bodyPrefabs, prefab => prefab.name == bodyName);
            return i < 0 ? BodyIndex.None : (BodyIndex)i;
        }

        public static GameObject FindBodyPrefab(string bodyName) => GetBodyPrefab(FindBodyIndex(bodyName));

        public static GameObject GetBodyPrefab(BodyIndex bodyIndex) => Catalogs.At(bodyPrefabs, (int)bodyIndex);

        internal static void Set(GameObject[] prefabs)
        {
            bodyPrefabs = prefabs;
            for (int i = 0; i < prefabs.Length; i++)
            {
                prefabs[i].GetComponent<CharacterBody>().bodyIndex = (BodyIndex)i;
            }
        }
    }

    public static class MasterCatalog
    {
        private static GameObject[] masterPrefabs = Array.Empty<GameObject>();

        public static IReadOnlyList<GameObject> allMasters => masterPrefabs;

        internal static void Set(GameObject[] prefabs) => masterPrefabs = prefabs;
    }

    public static class SurvivorCatalog
    {
        private static SurvivorDef[] survivorDefs = Array.Empty<SurvivorDef>();

        public static IEnumerable<SurvivorDef> orderedSurvivorDefs => survivorDefs.OrderBy(def => def.desiredSortPosition);

        internal static void Set(SurvivorDef[] defs) => survivorDefs = defs;
    }

    public static class BuffCatalog
    {
        private static BuffDef[] buffDefs = Array.Empty<BuffDef>();

        public static int buffCount => buffDefs.Length;

        public static BuffDef GetBuffDef(BuffIndex buffIndex) => buffIndex >= 0 && (int)buffIndex < buffDefs.Length ? buffDefs[(int)buffIndex] : null;

        internal static void Set(BuffDef[] defs)
        {
            buffDefs = defs;
            for (int i = 0; i < defs.Length; i++)
            {
                defs[i].buffIndex = (BuffIndex)i;
            }
        }
    }

    public static class EffectCatalog
    {
        private static EffectDef[] effectDefs = Array.Empty<EffectDef>();

        public static int effectCount => effectDefs.Length;

        internal static void Set(EffectDef[] defs) => effectDefs = defs;
    }

    public static class ProjectileCatalog
    {
        private static GameObject[] projectilePrefabs = Array.Empty<GameObject>();

        public static int projectileCount => projectilePrefabs.Length;

        internal static void Set(GameObject[] prefabs) => projectilePrefabs = prefabs;
    }

    public static class UnlockableCatalog
    {
        private static UnlockableDef[] unlockableDefs = Array.Empty<UnlockableDef>();

        public static UnlockableDef GetUnlockableDef(string name) => unlockableDefs.FirstOrDefault(def => def.cachedName == name);

        internal static void Set(UnlockableDef[] defs) => unlockableDefs = defs;
    }

    public static class NetworkSoundEventCatalog
    {
        private static NetworkSoundEventDef[] defs = Array.Empty<NetworkSoundEventDef>();

        public static string GetEventNameFromEventIndex(NetworkSoundEventIndex index) => Catalogs.At(defs, (int)index)?.eventName;

        internal static void Set(NetworkSoundEventDef[] all)
        {
            defs = all;
            for (int i = 0; i < all.Length; i++)
            {
                all[i].index = (NetworkSoundEventIndex)i;
            }
        }
    }

    internal static class Catalogs
    {
        internal static T At<T>(T[] items, int index) where T : class => index >= 0 && index < items.Length ? items[index] : null;

        internal static void Fill(IReadOnlyList<ContentPack> packs)
        {
            BodyCatalog.Set(All(packs, pack => pack.bodyPrefabs));
            MasterCatalog.Set(All(packs, pack => pack.masterPrefabs));
            ProjectileCatalog.Set(All(packs, pack => pack.projectilePrefabs));
            SurvivorCatalog.Set(All(packs, pack => pack.survivorDefs));
            BuffCatalog.Set(All(packs, pack => pack.buffDefs));
            EffectCatalog.Set(All(packs, pack => pack.effectDefs));
            UnlockableCatalog.Set(All(packs, pack => pack.unlockableDefs));
            NetworkSoundEventCatalog.Set(All(packs, pack => pack.networkSoundEventDefs));
        }

        // A null entry, or the same asset registered twice, would shift every later index; both are left out.
        private static T[] All<T>(IReadOnlyList<ContentPack> packs, Func<ContentPack, NamedAssetCollection<T>> pick) =>
            packs.SelectMany(pack => pick(pack)).Where(item => item != null && !(item is UnityEngine.Object o && !o)).Distinct().ToArray();
    }
}
