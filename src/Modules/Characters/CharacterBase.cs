using RoR2;
using UnityEngine;

namespace ZabuzaMod.Modules.Characters
{
    // A character of the mod: its bundle, its body prefab (a game body with the mod's model in
    // it) and the steps a subclass fills in after the base has built them.
    public abstract class CharacterBase<T> where T : CharacterBase<T>
    {
        public static T instance { get; private set; }

        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string masterName { get; }
        public abstract string modelPrefabName { get; }

        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }

        // Builds and registers the body only; the subclass runs its state machines, skills,
        // skins and master itself, after its own set-up in between.
        public virtual void InitializeCharacter()
        {
            instance = (T)this;
            // bodyInfo and customRendererInfos load from the bundle, so it is opened first
            assetBundle = Asset.LoadAssetBundle(assetBundleName);

            GameObject modelPrefab = assetBundle.LoadAsset<GameObject>(modelPrefabName);
            bodyPrefab = Prefabs.CreateBodyPrefab(modelPrefab, bodyInfo);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
            characterModelObject = bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject;
            prefabCharacterModel = Prefabs.SetupCharacterModel(characterModelObject, prefabCharacterBody, customRendererInfos);
            Content.AddCharacterBodyPrefab(bodyPrefab);
        }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();
    }

    // A character the player can pick: adds the lobby display and the survivor entry.
    public abstract class SurvivorBase<T> : CharacterBase<T> where T : SurvivorBase<T>
    {
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }
        // Null when the survivor is there from the start.
        public abstract UnlockableDef characterUnlockableDef { get; }
        public abstract GameObject displayPrefab { get; protected set; }

        public override void InitializeCharacter()
        {
            base.InitializeCharacter();
            displayPrefab = Prefabs.CreateDisplayPrefab(assetBundle, displayPrefabName, customRendererInfos);

            BodyInfo info = bodyInfo;
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.cachedName = bodyName;
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = info.bodyColor;
            survivorDef.displayNameToken = survivorTokenPrefix + "NAME";
            survivorDef.descriptionToken = survivorTokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = survivorTokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = survivorTokenPrefix + "OUTRO_FAILURE";
            survivorDef.desiredSortPosition = info.sortPosition;
            survivorDef.unlockableDef = characterUnlockableDef;
            Content.AddSurvivorDef(survivorDef);
        }
    }

    // What the base writes into the cloned body.
    public class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;

        public Texture characterPortrait;
        public Color bodyColor;
        public float sortPosition;

        public GameObject crosshair;
        // Null: the survivor starts a stage without a drop pod.
        public GameObject podPrefab;

        public float maxHealth;
        public float healthRegen;
        public float armor;
        public float damage;
        public float moveSpeed;
        public int jumpCount;
    }

    // A renderer of the model, named by its ChildLocator child, and the material it wears.
    public class CustomRendererInfo
    {
        public string childName;
        public Material material;
    }

    // Where item displays for a character would be described; a character without any returns
    // null.
    public abstract class ItemDisplaysBase
    {
    }
}
