// Stand-in for BepInEx's chainloader: loads the [BepInPlugin] classes of one assembly, each on its own GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        internal static PluginInfo loading;
        internal static string configFolder;

        public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly, string configFolder)
        {
            Directory.CreateDirectory(configFolder);
            Chainloader.configFolder = configFolder;
            List<BaseUnityPlugin> plugins = new List<BaseUnityPlugin>();
            // No BepInDependency, BepInProcess or BepInIncompatibility check and no dependency
            // sort happen here, unlike BepInEx, which orders plug-ins by their dependencies; here
            // they load in the order GetTypes gives.
            IEnumerable<Type> types = assembly.GetTypes()
                .Where(type => typeof(BaseUnityPlugin).IsAssignableFrom(type) && !type.IsAbstract && BaseUnityPlugin.MetadataOf(type) != null);
            foreach (Type type in types)
            {
                BepInPlugin metadata = BaseUnityPlugin.MetadataOf(type);
                // A plug-in whose object EngineHost.Reset destroyed may be loaded again.
                if (PluginInfos.TryGetValue(metadata.GUID, out PluginInfo loaded) && loaded.Instance)
                {
                    Console.WriteLine("[Warning:   BepInEx] Skipping " + metadata.Name + ": a plug-in with GUID " + metadata.GUID + " is already loaded");
                    continue;
                }
                PluginInfo info = new PluginInfo { Metadata = metadata, Location = assembly.Location };
                PluginInfos[metadata.GUID] = info;
                Console.WriteLine("[Info   :   BepInEx] Loading [" + metadata.Name + " " + metadata.Version + "]");
                GameObject holder = new GameObject(metadata.Name);
                loading = info;
                try
                {
                    plugins.Add((BaseUnityPlugin)holder.AddComponent(type));
                }
                finally
                {
                    loading = null;
                }
            }
            return plugins;
        }
    }
}
