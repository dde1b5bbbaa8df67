// Stand-in for the game's RoR2.ContentManagement: content packs, the providers mods add through
// ContentManager.collectContentPackProviders, and the load that runs them (driven by GameHost.LoadContent).
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    /// <summary>
    /// This stub keeps only the assets, in the order added, with no names attached. The game's
    /// collection also records each asset's name so it can be found by name.
    /// </summary>
    public class NamedAssetCollection<TAsset> : IEnumerable<TAsset>
    {
        private TAsset[] assets = Array.Empty<TAsset>();

        public void Add(params TAsset[] newAssets)
        {
            foreach (TAsset asset in newAssets)
            {
                HG.ArrayUtils.ArrayAppend(ref assets, asset);
            }
        }

        public void CopyFrom(NamedAssetCollection<TAsset> other)
        {
            assets = (TAsset[])other.assets.Clone();
        }

        public IEnumerator<TAsset> GetEnumerator() => ((IEnumerable<TAsset>)assets).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// This stub holds only a subset of the asset collections that the game's ContentPack carries.
    /// </summary>
    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public readonly NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
        public readonly NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public readonly NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public readonly NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.bodyPrefabs.CopyFrom(src.bodyPrefabs);
            dest.masterPrefabs.CopyFrom(src.masterPrefabs);
            dest.projectilePrefabs.CopyFrom(src.projectilePrefabs);
            dest.survivorDefs.CopyFrom(src.survivorDefs);
            dest.unlockableDefs.CopyFrom(src.unlockableDefs);
            dest.skillDefs.CopyFrom(src.skillDefs);
            dest.skillFamilies.CopyFrom(src.skillFamilies);
            dest.entityStateTypes.CopyFrom(src.entityStateTypes);
            dest.buffDefs.CopyFrom(src.buffDefs);
            dest.effectDefs.CopyFrom(src.effectDefs);
            dest.networkSoundEventDefs.CopyFrom(src.networkSoundEventDefs);
        }
    }

    public interface IContentPackProvider
    {
        string identifier { get; }

        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);

        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);

        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class LoadStaticContentAsyncArgs
    {
        // The load runs at once with no loading screen, so the progress is not shown.
        public void ReportProgress(float progress)
        {
        }
    }

    public class GetContentPackAsyncArgs : LoadStaticContentAsyncArgs
    {
        public readonly ContentPack output = new ContentPack();
    }

    public class FinalizeAsyncArgs : LoadStaticContentAsyncArgs
    {
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);

        public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);

        public static event CollectContentPackProvidersDelegate collectContentPackProviders;

        private static readonly List<ContentPack> loaded = new List<ContentPack>();

        public static IReadOnlyList<ContentPack> allLoadedContentPacks => loaded;

        // The game's own pack comes first, then one pack per provider, each stepped through its three phases in turn;
        // the enumerators are run to the end on the spot since nothing here waits on disk or network.
        internal static void LoadContent(ContentPack gameContent)
        {
            loaded.Clear();
            loaded.Add(gameContent);
            List<IContentPackProvider> providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(provider => providers.Add(provider));
            List<GetContentPackAsyncArgs> outputs = new List<GetContentPackAsyncArgs>();
            foreach (IContentPackProvider provider in providers)
            {
                Run(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            }
            foreach (IContentPackProvider provider in providers)
            {
                GetContentPackAsyncArgs args = new GetContentPackAsyncArgs();
                Run(provider.GenerateContentPackAsync(args));
                args.output.identifier = args.output.identifier ?? provider.identifier;
                outputs.Add(args);
            }
            foreach (IContentPackProvider provider in providers)
            {
                Run(provider.FinalizeAsync(new FinalizeAsyncArgs()));
            }
            foreach (GetContentPackAsyncArgs args in outputs)
            {
                loaded.Add(args.output);
            }
        }

        private static void Run(IEnumerator routine)
        {
            Stack<IEnumerator> stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                }
                else if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                }
            }
        }
    }
}
