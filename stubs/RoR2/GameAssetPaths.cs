// Stand-in for RoR2BepInExPack's GameAssetPathsBetter: the addresses of the game's own assets, the keys GameHost
// registers with Addressables.
namespace RoR2BepInExPack
{
    public static class GameAssetPathsBetter
    {
        public static class RoR2_Base_Bandit2
        {
            public const string Bandit2ShivProjectile_prefab = "RoR2/Base/Bandit2/Bandit2ShivProjectile.prefab";
        }

        public static class RoR2_Base_Commando
        {
            public const string CommandoBody_prefab = "RoR2/Base/Commando/CommandoBody.prefab";
            public const string CommandoMonsterMaster_prefab = "RoR2/Base/Commando/CommandoMonsterMaster.prefab";
        }

        public static class RoR2_Base_UI
        {
            public const string StandardCrosshair_prefab = "RoR2/Base/UI/StandardCrosshair.prefab";
        }
    }
}
