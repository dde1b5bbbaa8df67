// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.AsyncOperations):
// the game's own assets come from factories that the game stand-in registers per key; each is built once.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<string, Func<Object>> factories = new Dictionary<string, Func<Object>>();
        private static readonly Dictionary<string, Object> built = new Dictionary<string, Object>();

        public static void Register(string key, Func<Object> factory)
        {
            factories[key] = factory;
            built.Remove(key);
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string k = key as string;
            if (k == null || !built.TryGetValue(k, out Object asset) || !asset)
            {
                if (k == null || !factories.TryGetValue(k, out Func<Object> factory))
                {
                    Debug.LogError("Addressables: no asset is known for the key '" + k + "'");
                    return new AsyncOperationHandle<TObject>(default);
                }
                built[k] = asset = factory();
            }
            if (asset is TObject result)
            {
                return new AsyncOperationHandle<TObject>(result);
            }
            Debug.LogError($"Addressables: the asset at '{k}' is not a {typeof(TObject).Name}");
            return new AsyncOperationHandle<TObject>(default);
        }
    }

    // Nothing loads through a reference here (the mod only blanks a projectile's ghost with one), so it keeps no key.
    public class AssetReferenceT<TObject> where TObject : Object
    {
        public AssetReferenceT(string guid)
        {
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    // Every load here finishes at once, so the handle is done when it is returned.
    public struct AsyncOperationHandle<TObject>
    {
        public AsyncOperationHandle(TObject result)
        {
            Result = result;
        }

        public TObject Result { get; }
        public TObject WaitForCompletion() => Result;
    }
}
