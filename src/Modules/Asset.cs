using System.IO;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ZabuzaMod.Modules
{
    // Loads the mod's bundle (shipped beside its dll) and the game's own assets it reuses.
    public static class Asset
    {
        public static AssetBundle LoadAssetBundle(string bundleName)
        {
            string folder = Path.GetDirectoryName(typeof(ZabuzaPlugin).Assembly.Location);
            AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(folder, bundleName));
            if (!bundle)
            {
                Log.Error($"failed to load asset bundle {bundleName} from {folder}");
            }
            return bundle;
        }

        // The game's crosshairs are named <name>Crosshair.
        public static GameObject LoadCrosshair(string crosshairName)
        {
            string address = $"RoR2/Base/UI/{crosshairName}Crosshair.prefab";
            GameObject crosshair = Addressables.LoadAssetAsync<GameObject>(address).WaitForCompletion();
            if (!crosshair)
            {
                Log.Error($"could not load crosshair {address}");
            }
            return crosshair;
        }

        // An effect from the bundle made ready for the game's effect system and registered, so it
        // can be spawned by EffectManager; its lifetime is left to the caller.
        public static GameObject LoadEffect(AssetBundle bundle, string resourceName, string soundName, bool parentToTransform)
        {
            GameObject effect = bundle.LoadAsset<GameObject>(resourceName);
            if (!effect)
            {
                Log.ErrorAssetBundle(resourceName, bundle.name);
                return null;
            }
            if (!effect.GetComponent<DestroyOnTimer>())
            {
                effect.AddComponent<DestroyOnTimer>();
            }
            if (!effect.GetComponent<VFXAttributes>())
            {
                VFXAttributes attributes = effect.AddComponent<VFXAttributes>();
                attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            }
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (!component)
            {
                component = effect.AddComponent<EffectComponent>();
            }
            component.applyScale = false;
            component.parentToReferencedTransform = parentToTransform;
            component.positionAtReferencedTransform = true;
            component.soundName = soundName;

            Content.CreateAndAddEffectDef(effect);
            return effect;
        }
    }
}
