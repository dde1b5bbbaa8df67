// Stand-in for the game's content definitions the mod registers or reads: survivors, unlockables, effects, network
// sounds, items, skins, game endings and difficulties, and the game's own content (RoR2Content, DLC1Content).
using System;
using System.Collections.Generic;
using RoR2.Audio;
using UnityEngine;

namespace RoR2
{
    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public Color primaryColor;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public string mainEndingEscapeFailureFlavorToken;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
        public string nameToken;
        public Sprite achievementIcon;
    }

    // Effects are spawned from their prefabs directly; the catalog only counts the defs.
    public class EffectDef
    {
        public EffectDef(GameObject prefab)
        {
            this.prefab = prefab;
        }

        public GameObject prefab { get; }
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;

        public NetworkSoundEventIndex index { get; internal set; } = NetworkSoundEventIndex.Invalid;
    }

    public enum ItemIndex
    {
        None = -1
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex { get; internal set; } = ItemIndex.None;
    }

    public class SkinDef : ScriptableObject
    {
        [Serializable]
        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public string nameToken;
        public Sprite icon;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public GameObjectActivation[] gameObjectActivations = Array.Empty<GameObjectActivation>();

        // The skin is authored against rootObject; each object it names is found in the given model by the same path,
        // so a skin made on the prefab applies to every instance of it.
        public void Apply(GameObject modelObject)
        {
            // This stub applies only renderer materials and object activations; the game's SkinDef
            // also replaces meshes when a skin is applied.
            if (rendererInfos.Length > 0)
            {
                CharacterModel model = modelObject.GetComponent<CharacterModel>();
                List<CharacterModel.RendererInfo> infos = new List<CharacterModel.RendererInfo>();
                foreach (CharacterModel.RendererInfo info in rendererInfos)
                {
                    CharacterModel.RendererInfo mapped = info;
                    mapped.renderer = info.renderer ? Map(info.renderer.transform, modelObject)?.GetComponent<Renderer>() : null;
                    if (mapped.renderer)
                    {
                        mapped.renderer.sharedMaterial = mapped.defaultMaterial;
                        infos.Add(mapped);
                    }
                }
                if (model)
                {
                    model.baseRendererInfos = infos.ToArray();
                }
            }
            foreach (GameObjectActivation activation in gameObjectActivations)
            {
                Transform found = activation.gameObject ? Map(activation.gameObject.transform, modelObject) : null;
                if (found)
                {
                    found.gameObject.SetActive(activation.shouldActivate);
                }
            }
        }

        private Transform Map(Transform authored, GameObject modelObject)
        {
            Stack<string> path = new Stack<string>();
            Transform root = rootObject ? rootObject.transform : null;
            for (Transform t = authored; t && t != root; t = t.parent)
            {
                path.Push(t.name);
            }
            Transform at = modelObject.transform;
            while (at && path.Count > 0)
            {
                at = at.Find(path.Pop());
            }
            return at;
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = Array.Empty<SkinDef>();
        public int currentSkinIndex = -1;

        // The host has no loadout, so a model wears its first (default) skin unless one was applied before it started.
        private void Start()
        {
            if (currentSkinIndex < 0)
            {
                ApplySkin(0);
            }
        }

        public void ApplySkin(int skinIndex)
        {
            if (skinIndex >= 0 && skinIndex < skins.Length && skins[skinIndex])
            {
                currentSkinIndex = skinIndex;
                skins[skinIndex].Apply(gameObject);
            }
        }
    }

    public class GameEndingDef : ScriptableObject
    {
        public string cachedName;
        public bool isWin;
    }

    public enum DifficultyIndex
    {
        Invalid = -1,
        Easy,
        Normal,
        Hard,
        Eclipse1,
        Eclipse2,
        Eclipse3,
        Eclipse4,
        Eclipse5,
        Eclipse6,
        Eclipse7,
        Eclipse8
    }

    public class DifficultyDef
    {
        public DifficultyDef(float scalingValue, string nameToken)
        {
            this.scalingValue = scalingValue;
            this.nameToken = nameToken;
        }

        public readonly float scalingValue;
        public readonly string nameToken;
    }

    public static class DifficultyCatalog
    {
        // Drizzle, Rainstorm and Monsoon scale by 1, 2 and 3; every Eclipse level scales as Monsoon does.
        private static readonly DifficultyDef[] defs =
        {
            new DifficultyDef(1f, "DIFFICULTY_EASY_NAME"),
            new DifficultyDef(2f, "DIFFICULTY_NORMAL_NAME"),
            new DifficultyDef(3f, "DIFFICULTY_HARD_NAME"),
            new DifficultyDef(3f, "ECLIPSE_1_NAME"),
            new DifficultyDef(3f, "ECLIPSE_2_NAME"),
            new DifficultyDef(3f, "ECLIPSE_3_NAME"),
            new DifficultyDef(3f, "ECLIPSE_4_NAME"),
            new DifficultyDef(3f, "ECLIPSE_5_NAME"),
            new DifficultyDef(3f, "ECLIPSE_6_NAME"),
            new DifficultyDef(3f, "ECLIPSE_7_NAME"),
            new DifficultyDef(3f, "ECLIPSE_8_NAME")
        };

        public static DifficultyDef GetDifficultyDef(DifficultyIndex difficultyIndex)
        {
            int i = (int)difficultyIndex;
            return i >= 0 && i < defs.Length ? defs[i] : null;
        }

        internal static void AddTokens()
        {
            Language.SetToken(Language.english, "DIFFICULTY_EASY_NAME", "Drizzle");
            Language.SetToken(Language.english, "DIFFICULTY_NORMAL_NAME", "Rainstorm");
            Language.SetToken(Language.english, "DIFFICULTY_HARD_NAME", "Monsoon");
            for (int level = 1; level <= 8; level++)
            {
                Language.SetToken(Language.english, "ECLIPSE_" + level + "_NAME", "Eclipse (" + level + ")");
            }
        }
    }

    public struct Wave
    {
        public float amplitude;
        public float frequency;
        public float cycleOffset;
    }

    // The game's own content the mod reads by name; GameHost.LoadContent puts it in the game's content pack.
    public static class RoR2Content
    {
        internal static BuffDef Buff(string name, bool hidden)
        {
            BuffDef def = ScriptableObject.CreateInstance<BuffDef>();
            def.name = name;
            def.isHidden = hidden;
            return def;
        }

        internal static ItemDef Item(string name)
        {
            ItemDef def = ScriptableObject.CreateInstance<ItemDef>();
            def.name = name;
            return def;
        }

        internal static GameEndingDef Ending(string name, bool win)
        {
            GameEndingDef def = ScriptableObject.CreateInstance<GameEndingDef>();
            def.name = name;
            def.cachedName = name;
            def.isWin = win;
            return def;
        }

        public static class Buffs
        {
            public static BuffDef Cloak { get; } = Buff("bdCloak", false);
            public static BuffDef HiddenInvincibility { get; } = Buff("bdHiddenInvincibility", true);
        }

        public static class Items
        {
            public static ItemDef ExtraLife { get; } = Item("ExtraLife");
            public static ItemDef BeetleGland { get; } = Item("BeetleGland");
            public static ItemDef RoboBallBuddy { get; } = Item("RoboBallBuddy");
        }

        public static class GameEndings
        {
            public static GameEndingDef MainEnding { get; } = Ending("MainEnding", true);
            // Obliterating counts as beating the game, so clear-the-game achievements grant on it too.
            public static GameEndingDef ObliterationEnding { get; } = Ending("ObliterationEnding", true);
            public static GameEndingDef StandardLoss { get; } = Ending("StandardLoss", false);
        }
    }

    public static class DLC1Content
    {
        public static class Items
        {
            public static ItemDef ExtraLifeVoid { get; } = RoR2Content.Item("ExtraLifeVoid");
        }
    }
}
