// Stand-in for BepInEx's plug-in side: the BepInPlugin/BepInDependency attributes, BaseUnityPlugin with its Logger,
// Config and Info, and PluginInfo.
using System;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out Version parsed) ? parsed : null;
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    // Only one assembly's plug-ins are loaded here, so nothing is ordered or checked by its dependencies.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID)
        {
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // The chainloader hands the plug-in its info before AddComponent, because Awake already reads Logger and Config.
        protected BaseUnityPlugin()
        {
            Info = Chainloader.loading ?? new PluginInfo { Metadata = MetadataOf(GetType()), Location = GetType().Assembly.Location };
            Info.Instance = this;
            BepInPlugin metadata = Info.Metadata;
            Logger = new ManualLogSource(metadata != null ? metadata.Name : GetType().Name);
            string folder = Chainloader.configFolder ?? System.IO.Path.GetDirectoryName(Info.Location) ?? ".";
            Config = new ConfigFile(System.IO.Path.Combine(folder, (metadata != null ? metadata.GUID : GetType().FullName) + ".cfg"), false);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
        public PluginInfo Info { get; }

        internal static BepInPlugin MetadataOf(Type type)
        {
            return (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
        }
    }
}
