using RoR2;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZabuzaMod.Modules;
using ZabuzaMod.Modules.Survivors;

namespace ZabuzaMod.Survivors.Zabuza
{
    // The skins, registered all at once on the model's ModelSkinController, and on the
    // display's too. The default is the model as authored; the second one shows the
    // Kirigakure body in place of his own.
    public static class ZabuzaSkins
    {
        /// <summary>
        /// Filled by Init with the default skin first and the Kirigakure skin second; it stays null
        /// until Init runs.
        /// </summary>
        public static SkinDef[] skins;

        private struct PartLookup
        {
            public ChildLocator children;
        }

        private static readonly string[] own = new string[] { "ZabuzaBody" };
        public static readonly string[] kiri = new string[] { "ZabuzaKiriBody" };

        /// <summary>
        /// Returns only the parts that were found, so the array can be shorter than names; each
        /// missing part is logged rather than thrown.
        /// </summary>
        private static GameObject[] FindParts(string[] names, ref PartLookup lookup)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (string name in names)
            {
                // With no ChildLocator on the model every lookup fails and each name is logged as
                // missing.
                Transform t = lookup.children ? lookup.children.FindChild(name) : null;
                if (t)
                {
                    list.Add(t.gameObject);
                }
                else
                {
                    Log.Error($"skins: his model has no {name}");
                }
            }
            return list.ToArray();
        }

        public static void Init(CharacterModel model, GameObject display, Sprite defaultIcon)
        {
            PartLookup lookup;
            // The locator is read once and shared by all four part lookups below.
            lookup.children = model.GetComponent<ChildLocator>();

            // Default: his own body shown, the Kirigakure body hidden.
            SkinDef defaultSkin = Skins.CreateSkinDef("DEFAULT_SKIN", defaultIcon,
                model.baseRendererInfos, model.gameObject, FindParts(own, ref lookup), FindParts(kiri, ref lookup), null);

            // Kirigakure: the Kirigakure body shown, his own hidden. Unlocked by mastery.
            string kiriToken = "QUANENIA_ZABUZA_KIRI_SKIN_NAME";
            // The four colors are passed straight to the icon builder; changing them changes only
            // the icon.
            Sprite kiriSkinIcon = Skins.CreateSkinIcon(
                new Color(0.20f, 0.24f, 0.40f),
                new Color(0.56f, 0.50f, 0.60f),
                new Color(0.44f, 0.38f, 0.36f),
                new Color(0.88f, 0.88f, 0.86f));
            // The shown and hidden lists are the reverse of the default skin's, so each skin hides
            // the other body; the unlockable is built from the same token and icon.
            SkinDef kiriSkin = Skins.CreateSkinDef(kiriToken, kiriSkinIcon,
                model.baseRendererInfos, model.gameObject,
                FindParts(kiri, ref lookup), FindParts(own, ref lookup), ZabuzaMastery.Unlockable(kiriToken, kiriSkinIcon));

            skins = new SkinDef[] { defaultSkin, kiriSkin };
            // The model and the display share one array, so the skin index chosen in the lobby
            // matches the index in play.
            model.gameObject.AddComponent<ModelSkinController>().skins = skins;

            if (display)
            {
                ModelSkinController controller = display.GetComponent<ModelSkinController>();
                // The display's existing controller is reused when there is one, so a second
                // controller is never added.
                if (!controller)
                {
                    controller = display.AddComponent<ModelSkinController>();
                }
                controller.skins = skins;
            }
        }
    }
}
