/*
 * Registers six buffs at startup, each with an icon loaded from the given bundle and one of three
 * shared colors. Blood is used for iron and kijin, and mist for hidden, vanish and mist rush.
 */
using UnityEngine;
using R2API;
using RoR2;
using ZabuzaMod.Modules;

namespace ZabuzaMod.Survivors.Zabuza
{
    public static class ZabuzaBuffs
    {
        public static readonly Color blood = new Color(0.78f, 0.12f, 0.12f);
        public static readonly Color mist = new Color(0.78f, 0.84f, 0.9f);
        public static readonly Color water = new Color(0.4f, 0.7f, 1f);

        public static BuffDef ironBuff;
        public static BuffDef hiddenBuff;
        public static BuffDef vanishBuff;
        public static BuffDef kijinBuff;
        public static BuffDef wetBuff;
        public static BuffDef mistRushBuff;

        public static void Init(AssetBundle assetBundle)
        {
            ironBuff = Content.CreateAndAddBuff("ZabuzaBloodIron", assetBundle.LoadAsset<Sprite>("texZabuzaSpecialIcon"), blood, true, false);
            hiddenBuff = Content.CreateAndAddBuff("ZabuzaHidden", assetBundle.LoadAsset<Sprite>("texZabuzaPassiveIcon"), mist, false, false);
            // The vanish buff has no icon and is marked hidden, so it never appears on the buff
            // bar.
            vanishBuff = Content.CreateAndAddBuff("ZabuzaVanish", null, mist, false, false);
            vanishBuff.isHidden = true;
            kijinBuff = Content.CreateAndAddBuff("ZabuzaKijin", assetBundle.LoadAsset<Sprite>("texZabuzaKijinIcon"), blood, false, false);
            // Wet is the only buff here that uses the water color.
            wetBuff = Content.CreateAndAddBuff("ZabuzaWet", assetBundle.LoadAsset<Sprite>("texZabuzaSecondaryIcon"), water, false, true);
            mistRushBuff = Content.CreateAndAddBuff("ZabuzaMistRush", assetBundle.LoadAsset<Sprite>("texZabuzaUtilityIcon"), mist, false, false);
        }
    }
}
