using BepInEx;
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza;

namespace ZabuzaMod
{
    // The mod's entry point. BepInEx creates it before the game collects content, so everything is
    // built here and handed over through the content pack. The R2API modules and the game's
    // BepInEx pack it calls are loaded first.
    [BepInDependency("com.bepis.r2api.prefab")]
    [BepInDependency("com.bepis.r2api.damagetype")]
    [BepInDependency("com.bepis.r2api.recalculatestats")]
    [BepInDependency("___riskofthunder.RoR2BepInExPack")]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class ZabuzaPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.Quanenia.ZabuzaMod";
        public const string MODNAME = "ZabuzaMod";
        public const string MODVERSION = "1.0.0";

        private void Awake()
        {
            Log.Init(Logger);
            Modules.Config.Init(Config);

            new ZabuzaSurvivor().InitializeCharacter();

            new ContentPacks().Initialize();
        }
    }
}
