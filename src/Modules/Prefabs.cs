using System;
using System.Collections.Generic;
using EntityStates;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.AddressableAssets;
using ZabuzaMod.Modules.Characters;

namespace ZabuzaMod.Modules
{
    // Builds the mod's prefabs (body, display, master) and the body's state machines and hit boxes.
    public static class Prefabs
    {
        // The body is a copy of a plain game body, so it starts with every component a body needs
        // (motor, direction, health, team, skills, death behaviour); only the model is the mod's.
        internal static GameObject CreateBodyPrefab(GameObject modelPrefab, BodyInfo bodyInfo)
        {
            GameObject template = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Commando.CommandoBody_prefab).WaitForCompletion();
            GameObject bodyPrefab = template.InstantiateClone(bodyInfo.bodyName, true);

            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = bodyInfo.bodyNameToken;
            body.subtitleNameToken = bodyInfo.subtitleNameToken;
            body.portraitIcon = bodyInfo.characterPortrait;
            body.bodyColor = bodyInfo.bodyColor;
            body._defaultCrosshairPrefab = bodyInfo.crosshair;
            body.preferredPodPrefab = bodyInfo.podPrefab;

            // each level adds what the game's own survivors gain: 30% of the base health and 20%
            // of the base regen and damage
            body.baseMaxHealth = bodyInfo.maxHealth;
            body.levelMaxHealth = bodyInfo.maxHealth * 0.3f;
            body.baseRegen = bodyInfo.healthRegen;
            body.levelRegen = bodyInfo.healthRegen * 0.2f;
            body.baseArmor = bodyInfo.armor;
            body.baseDamage = bodyInfo.damage;
            body.levelDamage = bodyInfo.damage * 0.2f;
            body.baseMoveSpeed = bodyInfo.moveSpeed;
            body.baseJumpCount = bodyInfo.jumpCount;

            SetupModel(bodyPrefab, modelPrefab);
            return bodyPrefab;
        }

        // The template's model is thrown away and the mod's goes in its place, under the model
        // base that the direction component already turns.
        private static void SetupModel(GameObject bodyPrefab, GameObject modelPrefab)
        {
            ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            UnityEngine.Object.DestroyImmediate(modelLocator.modelTransform.gameObject, true);
            Transform modelBase = modelLocator.modelBaseTransform;
            GameObject model = UnityEngine.Object.Instantiate(modelPrefab, modelBase, false);
            model.name = modelPrefab.name;
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;
            modelLocator.modelTransform = model.transform;
            SetupHurtBoxes(bodyPrefab, model);
        }

        // Every hurt box of the model belongs to the body's health; the one named MainHurtbox is
        // the one aimed at and targeted.
        private static void SetupHurtBoxes(GameObject bodyPrefab, GameObject model)
        {
            HurtBox[] hurtBoxes = model.GetComponentsInChildren<HurtBox>(true);
            HurtBox main = Array.Find(hurtBoxes, box => box.name == "MainHurtbox");
            HurtBoxGroup group = model.GetComponent<HurtBoxGroup>();
            if (!group)
            {
                group = model.AddComponent<HurtBoxGroup>();
            }
            HealthComponent health = bodyPrefab.GetComponent<HealthComponent>();
            for (short i = 0; i < hurtBoxes.Length; i++)
            {
                hurtBoxes[i].healthComponent = health;
                hurtBoxes[i].hurtBoxGroup = group;
                hurtBoxes[i].indexInGroup = i;
                hurtBoxes[i].isBullseye = hurtBoxes[i] == main;
            }
            group.hurtBoxes = hurtBoxes;
            group.mainHurtBox = main;

            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            body.hurtBoxGroup = group;
            body.mainHurtBox = main;
        }

        // Renderer infos pair each named child's renderer with its material, which the model
        // shows and the skins copy.
        internal static CharacterModel SetupCharacterModel(GameObject model, CharacterBody body, CustomRendererInfo[] rendererInfos)
        {
            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            characterModel.body = body;

            List<CharacterModel.RendererInfo> infos = new List<CharacterModel.RendererInfo>();
            foreach (CustomRendererInfo info in rendererInfos)
            {
                Transform child = childLocator.FindChild(info.childName);
                Renderer renderer = child ? child.GetComponent<Renderer>() : null;
                if (!renderer)
                {
                    Log.Error($"{model.name} has no renderer {info.childName}");
                    continue;
                }
                Material material = info.material ? info.material : renderer.sharedMaterial;
                renderer.sharedMaterial = material;
                infos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = material,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false
                });
            }
            characterModel.baseRendererInfos = infos.ToArray();
            return characterModel;
        }

        // The lobby display is a copy of the bundle's display set up like the body's model, so the
        // skins apply to both alike. Null when the bundle has none.
        internal static GameObject CreateDisplayPrefab(AssetBundle bundle, string displayName, CustomRendererInfo[] rendererInfos)
        {
            GameObject display = bundle.LoadAsset<GameObject>(displayName);
            if (!display)
            {
                Log.ErrorAssetBundle(displayName, bundle.name);
                return null;
            }
            GameObject displayPrefab = display.InstantiateClone(displayName, false);
            SetupCharacterModel(displayPrefab, null, rendererInfos);
            return displayPrefab;
        }

        public static void SetupHitBoxGroup(GameObject modelPrefab, string hitBoxGroupName, params Transform[] hitBoxTransforms)
        {
            HitBoxGroup group = modelPrefab.AddComponent<HitBoxGroup>();
            group.groupName = hitBoxGroupName;
            group.hitBoxes = Array.ConvertAll(hitBoxTransforms, t => t.gameObject.AddComponent<HitBox>());
        }

        // The cloned body's machines go, and with them the death behaviour's references to them.
        public static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
            {
                UnityEngine.Object.DestroyImmediate(machine, true);
            }
            CharacterDeathBehavior death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            death.deathStateMachine = null;
            death.idleStateMachine = new EntityStateMachine[0];
        }

        // The main machine runs movement, so death replaces its state.
        public static void AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathStateMachine = AddMachine(bodyPrefab, machineName, mainStateType, initialStateType);
        }

        // A side machine idles while none of its skills runs, and death sends it back to idle so no
        // skill outlives the body.
        public static void AddEntityStateMachine(GameObject bodyPrefab, string machineName)
        {
            CharacterDeathBehavior death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            List<EntityStateMachine> idle = new List<EntityStateMachine>(death.idleStateMachine);
            idle.Add(AddMachine(bodyPrefab, machineName, typeof(Idle), typeof(Idle)));
            death.idleStateMachine = idle.ToArray();
        }

        private static EntityStateMachine AddMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine machine = bodyPrefab.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
            machine.mainStateType = new SerializableEntityStateType(mainStateType);
            machine.initialStateType = new SerializableEntityStateType(initialStateType);
            return machine;
        }

        // A copy of a game master (so it carries the AI and an inventory) that spawns this body, with
        // the game's skill drivers removed: its caller adds its own, in its own order.
        public static GameObject CreateBlankMasterPrefab(GameObject bodyPrefab, string masterName)
        {
            GameObject template = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Commando.CommandoMonsterMaster_prefab).WaitForCompletion();
            GameObject masterPrefab = template.InstantiateClone(masterName, true);
            masterPrefab.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            foreach (AISkillDriver driver in masterPrefab.GetComponents<AISkillDriver>())
            {
                UnityEngine.Object.DestroyImmediate(driver, true);
            }
            Content.AddMasterPrefab(masterPrefab);
            return masterPrefab;
        }
    }
}
