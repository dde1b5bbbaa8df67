using BepInEx.Logging;

namespace ZabuzaMod.Modules
{
    // The mod's one logger, handed over by the plug-in on Awake. Messages that come before it
    // are dropped rather than thrown.
    public static class Log
    {
        private static ManualLogSource logSource;

        public static void Init(ManualLogSource source)
        {
            logSource = source;
        }

        public static void Error(string message)
        {
            logSource?.LogError(message);
        }

        public static void ErrorAssetBundle(string assetName, string bundleName)
        {
            Error($"failed to load asset {assetName} from bundle {bundleName}");
        }
    }
}
