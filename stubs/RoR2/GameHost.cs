// Stand-in for the game itself: the host entry points the example and the tests drive (boot, content, run,
// stage, spawning, the player's input, run end, character select, language) and the record of what the game would
// show or play. Boot registers the game's own assets with Addressables under these addresses
// (RoR2BepInExPack.GameAssetPathsBetter): a plain body to clone (RoR2/Base/Commando/CommandoBody.prefab), a plain AI
// master for it (RoR2/Base/Commando/CommandoMonsterMaster.prefab), the shiv projectile
// (RoR2/Base/Bandit2/Bandit2ShivProjectile.prefab) and the standard crosshair (RoR2/Base/UI/StandardCrosshair.prefab).
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.SurvivorMannequins;
using RoR2.UI;
using RoR2BepInExPack;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace RoR2
{
    public static class GameHost
    {
        public static readonly List<string> Record = new List<string>();

        public static event Action<string> Recorded;

        private static NetworkUser networkUser;
        private static CharacterMaster playerMaster;
        private static GameObject mannequinSlot;

        public static LocalUser localUser { get; private set; }
        public static HUD hud { get; private set; }

        public static CharacterBody playerBody => playerMaster ? playerMaster.GetBody() : null;

        // Sounds, effects and unlocks are not shown or played; they are written here so a host can print them.
        public static void Note(string line)
        {
            Record.Add(line);
            Recorded?.Invoke(line);
        }

        // Safe to call again after EngineHost.Reset: it only remakes what is gone.
        public static void Boot()
        {
            // The game's own physics setting, not Unity's default (the mod's Decapitation throw counts on 30).
            Physics.gravity = new Vector3(0f, -30f, 0f);
            if (!RoR2Application.instance)
            {
                new GameObject("RoR2Application").AddComponent<RoR2Application>();
            }
            if (localUser != null)
            {
                return;
            }
            localUser = new LocalUser();
            LocalUserManager.AddUser(localUser);
            DifficultyCatalog.AddTokens();
            Language.SetToken(Language.english, "COMMANDO_BODY_NAME", "Commando");
            Language.SetToken(Language.english, "DEFAULT_SKIN", "Default");
            Addressables.Register(GameAssetPathsBetter.RoR2_Base_Commando.CommandoBody_prefab, PlainBody);
            Addressables.Register(GameAssetPathsBetter.RoR2_Base_Commando.CommandoMonsterMaster_prefab, PlainMaster);
            Addressables.Register(GameAssetPathsBetter.RoR2_Base_Bandit2.Bandit2ShivProjectile_prefab, ShivProjectile);
            Addressables.Register(GameAssetPathsBetter.RoR2_Base_UI.StandardCrosshair_prefab, Crosshair);
        }

        // The game's own pack first, then the plug-ins' packs; catalogs are filled, RoR2Application.onLoad fires and the
        // achievements found in the loaded assemblies are installed for the local user.
        public static void LoadContent()
        {
            Boot();
            ContentPack game = new ContentPack { identifier = "RoR2.BaseContent" };
            game.bodyPrefabs.Add(Game(GameAssetPathsBetter.RoR2_Base_Commando.CommandoBody_prefab));
            game.masterPrefabs.Add(Game(GameAssetPathsBetter.RoR2_Base_Commando.CommandoMonsterMaster_prefab));
            game.projectilePrefabs.Add(Game(GameAssetPathsBetter.RoR2_Base_Bandit2.Bandit2ShivProjectile_prefab));
            game.buffDefs.Add(RoR2Content.Buffs.Cloak, RoR2Content.Buffs.HiddenInvincibility);
            ContentManager.LoadContent(game);
            Catalogs.Fill(ContentManager.allLoadedContentPacks);
            ItemDef[] items = { RoR2Content.Items.ExtraLife, RoR2Content.Items.BeetleGland, RoR2Content.Items.RoboBallBuddy, DLC1Content.Items.ExtraLifeVoid };
            for (int i = 0; i < items.Length; i++)
            {
                // Item indices are set by hand here; in the game, ItemCatalog gives each item its
                // index while content loads.
                items[i].itemIndex = (ItemIndex)i;
            }
            RoR2Application.onLoad?.Invoke();
            AchievementManager.CollectAchievementDefs();
            localUser.achievements?.UninstallAll();
            localUser.achievements = new UserAchievementManager(localUser);
            localUser.achievements.InstallAll();
            Note("content " + string.Join(", ", ContentManager.allLoadedContentPacks.Select(pack => pack.identifier)) + ": "
                + BodyCatalog.bodyCount + " bodies, " + SurvivorCatalog.orderedSurvivorDefs.Count() + " survivors, "
                + BuffCatalog.buffCount + " buffs, " + EffectCatalog.effectCount + " effects, "
                + ProjectileCatalog.projectileCount + " projectiles, " + AchievementManager.achievementCount + " achievements");
        }

        public static Run StartRun(DifficultyIndex difficulty)
        {
            Boot();
            if (Run.instance)
            {
                UnityEngine.Object.DestroyImmediate(Run.instance.gameObject);
            }
            Run run = new GameObject("Run").AddComponent<Run>();
            run.ruleBook = new RuleBook(difficulty);
            Note("run " + Language.GetString(DifficultyCatalog.GetDifficultyDef(difficulty)?.nameToken ?? difficulty.ToString()));
            return run;
        }

        // A flat ground of the world layer whose top is at y = 0.
        public static Stage BeginStage()
        {
            if (Stage.instance)
            {
                UnityEngine.Object.DestroyImmediate(Stage.instance.gameObject);
            }
            Stage stage = new GameObject("Stage").AddComponent<Stage>();
            GameObject ground = new GameObject("Ground");
            ground.layer = LayerIndex.world.intVal;
            ground.transform.SetParent(stage.transform, false);
            BoxCollider box = ground.AddComponent<BoxCollider>();
            box.size = new Vector3(1000f, 1f, 1000f);
            box.center = new Vector3(0f, -0.5f, 0f);
            Note("stage");
            stage.Begin();
            return stage;
        }

        // The player enters as the game's first stage entry does without a drop pod: the body starts in its preferred
        // initial state. The player's previous body, if any, is replaced.
        public static CharacterBody SpawnPlayer(string bodyName)
        {
            GameObject prefab = FindBody(bodyName);
            EnsureUser();
            if (!playerMaster)
            {
                GameObject masterObject = new GameObject("PlayerMaster");
                playerMaster = masterObject.AddComponent<CharacterMaster>();
                playerMaster.teamIndex = TeamIndex.Player;
                playerMaster.destroyOnBodyDeath = false;
                masterObject.AddComponent<Inventory>();
                masterObject.AddComponent<PlayerCharacterMasterController>().networkUser = networkUser;
            }
            if (playerBody)
            {
                UnityEngine.Object.DestroyImmediate(playerBody.gameObject);
            }
            networkUser.master = playerMaster;
            playerMaster.bodyPrefab = prefab;
            Note("spawn " + prefab.name + " " + TeamIndex.Player + " " + Vector3.zero + " (player)");
            CharacterBody body = playerMaster.SpawnBody(FeetToCenter(prefab, Vector3.zero), Quaternion.identity);
            body.SetBodyStateToPreferredInitialState();
            localUser.RefreshBody();
            EnsureView(body);
            return body;
        }

        public static CharacterBody SpawnBody(string bodyName, TeamIndex team, Vector3 position) => SpawnBody(FindBody(bodyName), team, position);

        // The body comes with the AI master made for it if the content has one, else with the plain AI master; the
        // position is where its feet go.
        public static CharacterBody SpawnBody(GameObject bodyPrefab, TeamIndex team, Vector3 position)
        {
            GameObject masterPrefab = MasterCatalog.allMasters.FirstOrDefault(m => m.GetComponent<CharacterMaster>()?.bodyPrefab == bodyPrefab)
                ?? Game(GameAssetPathsBetter.RoR2_Base_Commando.CommandoMonsterMaster_prefab);
            CharacterMaster master = UnityEngine.Object.Instantiate(masterPrefab).GetComponent<CharacterMaster>();
            master.bodyPrefab = bodyPrefab;
            master.teamIndex = team;
            Note("spawn " + bodyPrefab.name + " " + team + " " + position);
            return master.SpawnBody(FeetToCenter(bodyPrefab, position), Quaternion.identity);
        }

        public static void SetMove(Vector3 moveVector) => Controller().moveVector = moveVector;

        public static void SetAim(Vector3 aimDirection) => Controller().aimDirection = aimDirection;

        public static void AimAt(Vector3 point)
        {
            CharacterBody body = playerBody;
            Vector3 from = body ? body.aimOrigin : Vector3.zero;
            Controller().aimDirection = point - from;
        }

        public static void SetJump(bool down) => Controller().jump = down;

        public static void SetSprint(bool down) => Controller().sprint = down;

        public static void SetSkill(SkillSlot slot, bool down)
        {
            if (slot < SkillSlot.Primary || slot > SkillSlot.Special)
            {
                throw new ArgumentOutOfRangeException(nameof(slot), "only the four skill buttons can be pressed");
            }
            Controller().skills[(int)slot] = down;
        }

        public static void SetKey(KeyCode key, bool down) => EngineHost.SetKey(key, down);

        // A win is the main ending; otherwise the run is obliterated, which the game also counts as a win, or lost.
        public static void EndRun(bool win, bool obliterate = false)
        {
            Run run = Run.instance;
            if (!run)
            {
                throw new InvalidOperationException("no run to end");
            }
            GameEndingDef ending = win ? RoR2Content.GameEndings.MainEnding
                : obliterate ? RoR2Content.GameEndings.ObliterationEnding : RoR2Content.GameEndings.StandardLoss;
            Note("game over " + ending.cachedName);
            run.BeginGameOver(ending);
            // The run is destroyed at once, whereas in the game it lasts through the game-over
            // report until the players leave.
            UnityEngine.Object.DestroyImmediate(run.gameObject);
        }

        // The survivor's display stands on a mannequin slot of the local user until HideCharacterSelect.
        public static GameObject ShowCharacterSelect(string survivorBodyName)
        {
            SurvivorDef survivor = SurvivorCatalog.orderedSurvivorDefs.FirstOrDefault(def => def.bodyPrefab && def.bodyPrefab.name == survivorBodyName);
            if (!survivor)
            {
                throw new ArgumentException("no survivor has the body " + survivorBodyName);
            }
            HideCharacterSelect();
            EnsureUser();
            mannequinSlot = new GameObject("SurvivorMannequinSlot");
            mannequinSlot.AddComponent<SurvivorMannequinSlotController>().networkUser = networkUser;
            Note("character select " + Language.GetString(survivor.displayNameToken));
            return survivor.displayPrefab ? UnityEngine.Object.Instantiate(survivor.displayPrefab, mannequinSlot.transform) : null;
        }

        public static void HideCharacterSelect()
        {
            if (mannequinSlot)
            {
                mannequinSlot.SetActive(false);
                UnityEngine.Object.DestroyImmediate(mannequinSlot);
            }
            mannequinSlot = null;
        }

        public static void SetLanguage(string languageName)
        {
            Language.SetCurrentLanguage(languageName);
            Note("language " + languageName);
        }

        private static GameObject FindBody(string bodyName)
        {
            GameObject prefab = BodyCatalog.FindBodyPrefab(bodyName);
            return prefab ? prefab : throw new ArgumentException("no body is called " + bodyName);
        }

        private static GameObject Game(string address) => Addressables.LoadAssetAsync<GameObject>(address).WaitForCompletion();

        private static Vector3 FeetToCenter(GameObject bodyPrefab, Vector3 feet)
        {
            CapsuleCollider capsule = bodyPrefab.GetComponent<CapsuleCollider>();
            return capsule ? feet + Vector3.up * (capsule.height * 0.5f * bodyPrefab.transform.localScale.y - capsule.center.y) : feet;
        }

        private static PlayerCharacterMasterController Controller()
        {
            PlayerCharacterMasterController controller = playerMaster ? playerMaster.GetComponent<PlayerCharacterMasterController>() : null;
            return controller ? controller : throw new InvalidOperationException("no player has been spawned");
        }

        // The local user's network user and event system, remade if EngineHost.Reset destroyed them.
        private static void EnsureUser()
        {
            Boot();
            if (!networkUser)
            {
                networkUser = new GameObject("NetworkUser").AddComponent<NetworkUser>();
                networkUser.localUser = localUser;
                localUser.currentNetworkUser = networkUser;
                playerMaster = null;
            }
            if (!localUser.eventSystem)
            {
                localUser.eventSystem = new GameObject("MPEventSystem").AddComponent<MPEventSystem>();
            }
        }

        // The camera rig follows the player's body and the HUD shows it.
        private static void EnsureView(CharacterBody body)
        {
            if (!localUser.cameraRigController)
            {
                CameraRigController rig = new GameObject("CameraRig").AddComponent<CameraRigController>();
                GameObject camera = new GameObject("SceneCamera");
                camera.tag = "MainCamera";
                camera.transform.SetParent(rig.transform, false);
                rig.sceneCam = camera.AddComponent<Camera>();
                localUser.cameraRigController = rig;
            }
            localUser.cameraRigController.target = body.gameObject;
            localUser.cameraRigController.viewer = networkUser;
            if (!hud)
            {
                hud = UnityEngine.Object.Instantiate(HudPrefab()).GetComponent<HUD>();
                hud.localUserViewer = localUser;
            }
        }

        private static GameObject hudPrefab;

        private static GameObject HudPrefab()
        {
            if (hudPrefab)
            {
                return hudPrefab;
            }
            string[] keys = { "M1", "M2", "Shift", "R" };
            hudPrefab = Prefab("HUDSimple", true, root =>
            {
                HUD view = root.AddComponent<HUD>();
                Stretch(root);
                view.mainContainer = Stretch(UiChild(root, "MainContainer"));
                GameObject bar = UiChild(view.mainContainer, "SkillIconContainer");
                RectTransform barRect = (RectTransform)bar.transform;
                barRect.anchorMin = barRect.anchorMax = new Vector2(1f, 0f);
                barRect.sizeDelta = new Vector2(4 * 70f, 70f);
                barRect.anchoredPosition = new Vector2(-160f, 60f);
                view.skillIcons = new SkillIcon[4];
                for (int i = 0; i < 4; i++)
                {
                    GameObject slot = UiChild(bar, "Skill" + (i + 1) + "Root");
                    ((RectTransform)slot.transform).sizeDelta = new Vector2(64f, 64f);
                    slot.transform.localPosition = new Vector3(-105f + 70f * i, 0f, 0f);
                    SkillIcon icon = slot.AddComponent<SkillIcon>();
                    icon.targetSkillSlot = SkillSlot.Primary + i;
                    icon.tooltipProvider = slot.AddComponent<TooltipProvider>();
                    icon.iconImage = Stretch(UiChild(slot, "IconPanel")).AddComponent<Image>();
                    icon.cooldownRemapPanel = Stretch(UiChild(slot, "CooldownPanel")).AddComponent<RawImage>();
                    icon.cooldownText = UiChild(slot, "CooldownText").AddComponent<TextMeshProUGUI>();
                    icon.stockText = UiChild(slot, "StockText").AddComponent<TextMeshProUGUI>();
                    icon.isReadyPanelObject = Stretch(UiChild(slot, "IsReadyPanel"));
                    icon.flashPanelObject = Stretch(UiChild(slot, "FlashPanel"));
                    icon.flashPanelObject.SetActive(false);
                    GameObject key = UiChild(slot, "SkillKeyText");
                    key.AddComponent<TextMeshProUGUI>().text = keys[i];
                    key.AddComponent<InputBindingDisplayController>();
                    view.skillIcons[i] = icon;
                }
            });
            return hudPrefab;
        }

        private static GameObject PlainBody() => Prefab("CommandoBody", false, root =>
        {
            CapsuleCollider capsule = root.AddComponent<CapsuleCollider>();
            capsule.radius = 0.5f;
            capsule.height = 1.8f;
            CharacterBody body = root.AddComponent<CharacterBody>();
            body.baseNameToken = "COMMANDO_BODY_NAME";
            root.AddComponent<HealthComponent>();
            root.AddComponent<TeamComponent>();
            root.AddComponent<CharacterMotor>();
            CharacterDirection direction = root.AddComponent<CharacterDirection>();
            root.AddComponent<InputBankTest>();
            ModelLocator locator = root.AddComponent<ModelLocator>();
            // The SkillLocator gets no GenericSkill, unlike the game's CommandoBody, whose four
            // slots hold skills.
            root.AddComponent<SkillLocator>();
            EntityStateMachine main = root.AddComponent<EntityStateMachine>();
            main.customName = "Body";
            main.initialStateType = new SerializableEntityStateType(typeof(SpawnTeleporterState));
            main.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            EntityStateMachine weapon = root.AddComponent<EntityStateMachine>();
            weapon.customName = "Weapon";
            weapon.initialStateType = weapon.mainStateType = new SerializableEntityStateType(typeof(Idle));
            // stuns and freezes take the body's state as the game's bodies let them
            root.AddComponent<SetStateOnHurt>();
            CharacterDeathBehavior death = root.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = main;
            death.idleStateMachine = new[] { weapon };

            GameObject modelBase = Child(root, "ModelBase", new Vector3(0f, -0.9f, 0f));
            GameObject model = Child(modelBase, "mdlCommandoDualies", Vector3.zero);
            model.AddComponent<Animator>();
            model.AddComponent<CharacterModel>();
            model.AddComponent<ChildLocator>();
            GameObject hurtBox = Child(model, "MainHurtbox", new Vector3(0f, 0.9f, 0f));
            CapsuleCollider hurtShape = hurtBox.AddComponent<CapsuleCollider>();
            hurtShape.radius = 0.5f;
            hurtShape.height = 1.8f;
            hurtBox.AddComponent<HurtBox>().isBullseye = true;
            body.aimOriginTransform = Child(root, "AimOrigin", new Vector3(0f, 0.8f, 0f)).transform;
            Child(root, "CameraPivot", new Vector3(0f, 0.8f, 0f));
            locator.modelBaseTransform = modelBase.transform;
            locator.modelTransform = model.transform;
            direction.targetTransform = modelBase.transform;
        });

        private static GameObject PlainMaster() => Prefab("CommandoMonsterMaster", false, root =>
        {
            root.AddComponent<CharacterMaster>().bodyPrefab = Game(GameAssetPathsBetter.RoR2_Base_Commando.CommandoBody_prefab);
            root.AddComponent<Inventory>();
            root.AddComponent<BaseAI>();
        });

        private static GameObject ShivProjectile() => Prefab("Bandit2ShivProjectile", false, root =>
        {
            Rigidbody rigidbody = root.AddComponent<Rigidbody>();
            rigidbody.useGravity = false;
            root.AddComponent<SphereCollider>().radius = 0.3f;
            root.AddComponent<ProjectileController>();
            root.AddComponent<ProjectileNetworkTransform>();
            root.AddComponent<ProjectileSimple>();
            root.AddComponent<ProjectileSingleTargetImpact>();
            root.AddComponent<ProjectileStickOnImpact>();
            root.AddComponent<ProjectileSteerTowardTarget>();
            root.AddComponent<ProjectileDirectionalTargetFinder>();
            GameObject blade = Child(root, "ShivMesh", Vector3.zero);
            blade.AddComponent<MeshFilter>();
            blade.AddComponent<MeshRenderer>();
        });

        private static GameObject Crosshair() => Prefab("StandardCrosshair", true, root =>
        {
            ((RectTransform)root.transform).sizeDelta = new Vector2(32f, 32f);
            root.AddComponent<RawImage>();
        });

        // No message runs while a prefab is wired, and as an asset it stays out of the scene until instantiated.
        private static GameObject Prefab(string name, bool ui, Action<GameObject> build)
        {
            Scene.building++;
            try
            {
                GameObject root = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
                root.asset = true;
                build(root);
                return root;
            }
            finally
            {
                Scene.building--;
            }
        }

        private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        private static GameObject UiChild(GameObject parent, string name)
        {
            GameObject child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static GameObject Stretch(GameObject ui)
        {
            RectTransform rect = (RectTransform)ui.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            return ui;
        }
    }
}
