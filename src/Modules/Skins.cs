using System.Linq;
using RoR2;
using UnityEngine;

namespace ZabuzaMod.Modules.Survivors
{
    public static class Skins
    {
        // The renderer infos are copied, so later changes to a live model's infos (a tinted blade,
        // the water clone's material) never reach the skin. Shown objects are switched on and
        // hidden ones off when the skin is applied.
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] rendererInfos,
            GameObject root, GameObject[] shown, GameObject[] hidden, UnlockableDef unlockableDef)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.unlockableDef = unlockableDef;
            skinDef.rootObject = root;
            skinDef.rendererInfos = (CharacterModel.RendererInfo[])rendererInfos.Clone();
            skinDef.gameObjectActivations = shown
                .Select(part => new SkinDef.GameObjectActivation { gameObject = part, shouldActivate = true })
                .Concat(hidden.Select(part => new SkinDef.GameObjectActivation { gameObject = part, shouldActivate = false }))
                .ToArray();
            return skinDef;
        }

        // A round icon cut into four wedges by its diagonals: top, right, bottom and left, each in
        // its own colour, on a clear background.
        public static Sprite CreateSkinIcon(Color top, Color right, Color bottom, Color left)
        {
            const int size = 128;
            const float half = size / 2f;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dx = x + 0.5f - half;
                    float dy = y + 0.5f - half;
                    Color color;
                    if (dx * dx + dy * dy > half * half)
                    {
                        color = Color.clear;
                    }
                    else if (Mathf.Abs(dy) >= Mathf.Abs(dx))
                    {
                        color = dy > 0f ? top : bottom;
                    }
                    else
                    {
                        color = dx > 0f ? right : left;
                    }
                    texture.SetPixel(x, y, color);
                }
            }
            texture.Apply();
            return Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
        }
    }
}
