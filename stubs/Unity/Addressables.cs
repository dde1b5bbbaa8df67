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
            string k = key is AssetReference reference ? reference.RuntimeKey as string : key as string;
            if (k == null || !built.TryGetValue(k, out Object asset) || !asset)
            {
                if (k == null || !factories.TryGetValue(k, out Func<Object> factory))
                {
                    Debug.LogError("Addressables: no asset is known for the key '" + k + "'");
                    return new AsyncOperationHandle<TObject>(default, AsyncOperationStatus.Failed);
                }
                built[k] = asset = factory();
            }
            if (asset is TObject result)
            {
                return new AsyncOperationHandle<TObject>(result, AsyncOperationStatus.Succeeded);
            }
            Debug.LogError($"Addressables: the asset at '{k}' is not a {typeof(TObject).Name}");
            return new AsyncOperationHandle<TObject>(default, AsyncOperationStatus.Failed);
        }
    }

    public class AssetReference
    {
        public AssetReference(string guid)
        {
            AssetGUID = guid;
        }

        public string AssetGUID { get; }
        public virtual object RuntimeKey => AssetGUID;
        public bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(AssetGUID);
    }

    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid)
        {
        }

        public AsyncOperationHandle<TObject> LoadAssetAsync() => Addressables.LoadAssetAsync<TObject>(RuntimeKey);
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed,
    }

    // Every load here finishes at once, so the handle is done when it is returned.
    public struct AsyncOperationHandle<TObject>
    {
        public AsyncOperationHandle(TObject result, AsyncOperationStatus status)
        {
            Result = result;
            Status = status;
        }

        public TObject Result { get; }
        public AsyncOperationStatus Status { get; }
        public bool IsDone => true;
        public TObject WaitForCompletion() => Result;
    }
}
