using BepInEx.Configuration;
using ZabuzaMod.Modules;
using ZabuzaMod.Modules.Characters;
using ZabuzaMod.Survivors.Zabuza.SkillStates;
using System.Runtime.CompilerServices;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using EntityStates;
using RoR2;
using RoR2.Skills;
using RoR2.WwiseUtils;
using R2API;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Survivors.Zabuza {
    public class ZabuzaSurvivor : SurvivorBase<ZabuzaSurvivor> {
        //prefix for every language token of this survivor
        public const string ZABUZA_PREFIX = "QUANENIA_ZABUZA_";

        //used whenever you need to work with this body specifically
        public override string assetBundleName => "zabuzabundle";
        public override string bodyName => "ZabuzaBody";
        //used when registering your survivor's master prefab to the catalog
        public override string masterName => "ZabuzaMonsterMaster";
        //names of model prefab
        public override string modelPrefabName => "mdlZabuza";
        public override string displayPrefabName => "ZabuzaDisplay";
        public override string survivorTokenPrefix => ZABUZA_PREFIX;

        public override BodyInfo bodyInfo {
            get {
                return new BodyInfo() {
                    bodyName = bodyName,
                    bodyNameToken = ZABUZA_PREFIX + "NAME",
                    subtitleNameToken = ZABUZA_PREFIX + "SUBTITLE",
                    characterPortrait = assetBundle.LoadAsset<Texture>("texZabuzaIcon"),
                    bodyColor = new Color(0.62f, 0.68f, 0.78f),
                    sortPosition = 109,

                    crosshair = Asset.LoadCrosshair("Standard"),
                    podPrefab = null,

                    maxHealth = 150f,
                    healthRegen = 2.5f,
                    armor = 20f,
                    damage = 12f,
                    moveSpeed = 7f,
                    jumpCount = 2,
                };
            }
        }

        public override CustomRendererInfo[] customRendererInfos {
            get {
                return new CustomRendererInfo[] {
                    new CustomRendererInfo {
                        childName = "ZabuzaBody",
                        material = Lit(Modules.Materials.LoadMaterial(assetBundle, "matZabuzaBody"), 0.16f, 0.70f)
                    },
                    new CustomRendererInfo {
                        childName = "ZabuzaEye",
                        material = Lit(Modules.Materials.LoadMaterial(assetBundle, "matZabuzaEye"), 0.50f, 0f)
                    },
                    new CustomRendererInfo {
                        childName = "ZabuzaSword",
                        material = Lit(Modules.Materials.LoadMaterial(assetBundle, "matZabuzaSword"), 0.20f, 0.90f)
                    },
                    new CustomRendererInfo {
                        childName = "ZabuzaKiriBody",
                        material = Lit(Modules.Materials.LoadMaterial(assetBundle, "matZabuzaKiriBody"), 0.16f, 0.70f)
                    },

                };
            }
        }

        // emission from the diffuse map, plus a fresnel rim when rim is above zero
        private static Material Lit(Material material, float glow, float rim) {
            // A material that failed to load is handed back as is, so the renderer info still
            // builds.
            if (!material) return material;
            // Without an emission texture the emission strength has nothing to light, so the
            // diffuse map is borrowed when none is set.
            if (!material.GetTexture("_EmTex")) material.SetTexture("_EmTex", material.mainTexture);
            Modules.Materials.SetEmission(material, glow, Color.white);
            // A rim of zero or less keeps plain emission only; the eye material passes 0 and gets
            // no fresnel.
            if (rim <= 0f) return material;
            material.EnableKeyword("FRESNEL_EMISSION");
            material.SetFloat("_FEON", 1f);
            material.SetTexture("_FresnelRamp", RimRamp());
            material.SetTexture("_FresnelMask", Texture2D.whiteTexture);
            material.SetFloat("_FresnelPower", 3.2f);
            material.SetFloat("_FresnelBoost", rim);
            return material;
        }

        // cold steel rim ramp, built once
        private static Texture2D rimRamp;
        /// <summary>
        /// The ramp is cached in a static field, so every material with a rim shares one texture
        /// across calls.
        /// </summary>
        private static Texture2D RimRamp() {
            if (rimRamp) return rimRamp;
            Texture2D ramp = new Texture2D(64, 4, TextureFormat.RGBA32, false);
            ramp.wrapMode = TextureWrapMode.Clamp;
            ramp.name = "texZabuzaRim";
            // Cached before it is filled; the loop and Apply below always run in the same call, so
            // no caller sees it half built.
            rimRamp = ramp;
            Color steel = new Color(0.45f, 0.52f, 0.60f);
            Color edge = new Color(0.85f, 0.90f, 0.95f);
            for (int i = 0; i < 64; i++) {
                float t = i / 63f;
                // Black up to t = 0.45, easing to steel by t = 0.82; for example i = 40 gives t of
                // about 0.635, roughly halfway between.
                Color c = Color.Lerp(Color.black, steel, Mathf.SmoothStep(0.00f, 1f, Mathf.InverseLerp(0.45f, 0.82f, t)));
                // The last stretch from t = 0.85 to 1 blends towards the pale edge colour, so only
                // the brightest rim reads as near white.
                c = Color.Lerp(c, edge, Mathf.SmoothStep(0.00f, 1f, Mathf.InverseLerp(0.85f, 1.00f, t)));
                // Every row of the 4 pixel tall strip gets the same colour, so the ramp only
                // varies along x.
                for (int y = 0; y < 4; y++) ramp.SetPixel(i, y, c);
            }
            // SetPixel changes are held on the CPU until Apply uploads them.
            ramp.Apply();
            return ramp;
        }

        public override UnlockableDef characterUnlockableDef => null;

        public override ItemDisplaysBase itemDisplays => null;

        public override AssetBundle assetBundle { get; protected set; }

        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }

        public override void InitializeCharacter() {
            base.InitializeCharacter();
            // Scales the model by 1.17, and the hitboxes made later divide by this model's lossy
            // scale so their sizes stay in world units.
            characterModelObject.transform.localScale = Vector3.one * 1.17f;
            if (displayPrefab) displayPrefab.transform.localScale = Vector3.one * 1.17f;
            StormVoice.Init("Zabuza_Voices.bnk", "Zabuza_Sfx.bnk");
            ZabuzaDamage.Init();
            ZabuzaStates.Init();
            ZabuzaTokens.Init();
            ZabuzaBuffs.Init(assetBundle);
            Components.KijinMastery.Init();
            ZabuzaAssets.Init(assetBundle);

            // Order matters: state machines must exist before skills name them, and the hitboxes
            // in AdditionalBodySetup hang off the already scaled model.
            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();
            AdditionalBodySetup();
            InitializeKijin();
            AddHooks();
            // Runs last and takes the finished body prefab.
            Components.WaterClone.Init(bodyPrefab);
        }

        private void AdditionalBodySetup() {
            AddHitboxes();

            prefabCharacterBody.preferredInitialStateType = new SerializableEntityStateType(typeof(ZabuzaIntro));

            // Reuses the stock Commando death state rather than one of his own.
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(EntityStates.Commando.DeathState));

            Ragdoll.Setup(characterModelObject);
            bodyPrefab.AddComponent<MistHider>();
            bodyPrefab.AddComponent<KijinVisual>();
            bodyPrefab.AddComponent<ZabuzaVoice>();
            characterModelObject.AddComponent<BladeBlood>();
            characterModelObject.AddComponent<SwordTrail>();
            if (displayPrefab) displayPrefab.AddComponent<ZabuzaLobbyVoice>();
            // The display prefab can be missing, so each target is checked before a loader is
            // added.
            foreach (GameObject soundbankTarget in new[] { bodyPrefab, displayPrefab }) {
                if (!soundbankTarget) continue;
                SoundbankLoader loader = soundbankTarget.AddComponent<SoundbankLoader>();
                loader.soundbankStrings = ZabuzaSounds.soundbanks;
            }
        }

        private void AddHitboxes() {
            // Reach of 5 gives a slash box centred 2.5 ahead, 7.5 wide and 5 deep.
            const float reach = 5f;

            Prefabs.SetupHitBoxGroup(characterModelObject, "SlashGroup",
                CreateHitboxTransform("SlashHitbox", new Vector3(0f, 1.2f, reach * 0.5f), new Vector3(reach * 1.5f, 3.4f, reach))
            );

            // The air box sits lower and closer, 2 ahead, and is 5 tall against 3.4 so it reaches
            // targets below him.
            Prefabs.SetupHitBoxGroup(characterModelObject, "AirSlashGroup",
                CreateHitboxTransform("AirSlashHitbox", new Vector3(0f, 0.6f, reach * 0.4f), new Vector3(reach * 1.3f, 5f, reach))
            );
        }

        private Transform CreateHitboxTransform(string name, Vector3 localPosition, Vector3 size) {
            Transform model = characterModelObject.transform;

            Transform t = new GameObject(name).transform;
            // Parented without keeping world position, so the local values below are read in the
            // model's space.
            t.SetParent(model, false);

            Vector3 scale = model.lossyScale;

            // Dividing by lossy scale turns world sizes into local ones; with a 1.17 scale a 5
            // deep box gets a local depth of about 4.27.
            t.localPosition = new Vector3(localPosition.x / scale.x, localPosition.y / scale.y, localPosition.z / scale.z);
            t.localScale = new Vector3(size.x / scale.x, size.y / scale.y, size.z / scale.z);

            return t;
        }

        #region skills
        public override void InitializeEntityStateMachines() {
            Prefabs.ClearEntityStateMachines(bodyPrefab);

            //the main state machine controls what state the character is in
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(ZabuzaMain), typeof(SpawnTeleporterState));

            //the weapon state machine controls only weapon states, and runs in parallel to the main state machine
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
            // The utility runs on Slide and the demon skill on Kijin, so neither blocks the Weapon
            // machine.
            Prefabs.AddEntityStateMachine(bodyPrefab, "Slide");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Kijin");
        }

        public override void InitializeSkills() {
            //remove existing generic skills
            Skills.ClearGenericSkills(bodyPrefab);
            //add our own
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill {
                enabled = true,
                skillNameToken = ZABUZA_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = ZABUZA_PREFIX + "PASSIVE_DESCRIPTION",
                icon = assetBundle.LoadAsset<Sprite>("texZabuzaPassiveIcon"),
            };

            //primary
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);
            // Three steps with a 0.6 second grace window, after which the combo starts over at the
            // first step.
            SteppedSkillDef primaryDef = Skills.CreateSkillDef<SlotSteppedSkillDef>(new SkillDefInfo(
                "ZabuzaKenjutsu",
                ZABUZA_PREFIX + "PRIMARY_KENJUTSU_NAME",
                ZABUZA_PREFIX + "PRIMARY_KENJUTSU_DESCRIPTION",
                assetBundle.LoadAsset<Sprite>("texZabuzaPrimaryIcon"),
                new SerializableEntityStateType(typeof(ZabuzaPrimary)),
                "Weapon",
                true
            ));
            primaryDef.stepCount = 3;
            primaryDef.stepGraceDuration = 0.6f;
            Skills.AddPrimarySkills(bodyPrefab, primaryDef);

            //seal
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);
            Skills.AddSecondarySkills(bodyPrefab, Skills.CreateSkillDef(new SkillDefInfo {
                skillName = "ZabuzaSuiryudan",
                skillNameToken = ZABUZA_PREFIX + "SECONDARY_DRAGON_NAME",
                skillDescriptionToken = ZABUZA_PREFIX + "SECONDARY_DRAGON_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texZabuzaSecondaryIcon"),
                activationState = new SerializableEntityStateType(typeof(WaterDragon)),
                activationStateMachineName = "Weapon",
                interruptPriority = EntityStates.InterruptPriority.Skill,

                baseRechargeInterval = 8f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,

                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
            }));

            //mist
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);
            Skills.AddUtilitySkills(bodyPrefab, Skills.CreateSkillDef(new SkillDefInfo {
                skillName = "ZabuzaKirigakure",
                skillNameToken = ZABUZA_PREFIX + "UTILITY_MIST_NAME",
                skillDescriptionToken = ZABUZA_PREFIX + "UTILITY_MIST_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texZabuzaUtilityIcon"),
                activationState = new SerializableEntityStateType(typeof(MistStep)),
                activationStateMachineName = "Slide",
                interruptPriority = EntityStates.InterruptPriority.Skill,

                baseRechargeInterval = 10f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,

                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                mustKeyPress = true,
            }));

            //decapitation
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);
            // Runs on the Body machine, not Weapon, so it takes over his whole state while active.
            Skills.AddSpecialSkills(bodyPrefab, Skills.CreateSkillDef(new SkillDefInfo {
                skillName = "ZabuzaDecapitation",
                skillNameToken = ZABUZA_PREFIX + "SPECIAL_DECAPITATION_NAME",
                skillDescriptionToken = ZABUZA_PREFIX + "SPECIAL_DECAPITATION_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texZabuzaSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(Decapitation)),
                activationStateMachineName = "Body",
                interruptPriority = EntityStates.InterruptPriority.Skill,

                baseRechargeInterval = 8f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,

                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = true,
            }));
        }

        #endregion skills

        #region skins
        public override void InitializeSkins()
        {
            ZabuzaSkins.Init(prefabCharacterModel, displayPrefab, assetBundle.LoadAsset<Sprite>("texMainSkin"));
        }
        #endregion skins

        #region charactermaster
        //setup ai stuff
        public override void InitializeCharacterMaster()
        {
            ZabuzaAI.Init(bodyPrefab, masterName);
        }
        #endregion charactermaster

        // Kijin, the Demon of the Hidden Mist
        private void InitializeKijin() {
            // The Kijin skill family sits outside the four standard slots and is triggered from a
            // bound key.
            GenericSkill kijinSkill = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, "ZabuzaKijin", true);
            SkillDef kijinDef = Skills.CreateSkillDef(new SkillDefInfo {
                skillName = "ZabuzaKijin",
                skillNameToken = ZABUZA_PREFIX + "KIJIN_NAME",
                skillDescriptionToken = ZABUZA_PREFIX + "KIJIN_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texZabuzaKijinIcon"),
                activationState = new SerializableEntityStateType(typeof(KijinAwaken)),
                activationStateMachineName = "Kijin",
                interruptPriority = EntityStates.InterruptPriority.Skill,

                baseRechargeInterval = 60f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                fullRestockOnAssign = true,

                mustKeyPress = true,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
            });
            Skills.AddSkillsToFamily(kijinSkill.skillFamily, kijinDef);

            KijinController.icon = kijinDef.icon;
            KijinController.key = Config.BindAndOptions(
                "Kijin", "Demon key", new KeyboardShortcut(KeyCode.X),
                "Awakens the demon of the Hidden Mist (Kirigakure no Kijin)", false);
            bodyPrefab.AddComponent<KijinController>();
            KijinHud.Init();

            KizunaMod.KizunaSkillList.Register(bodyName, () => new[] {
                KizunaMod.KizunaSkillList.Key(kijinDef.icon,
                    ZABUZA_PREFIX + "KIJIN_NAME", ZABUZA_PREFIX + "KIJIN_DESCRIPTION",
                    KijinController.color, KijinController.KeyText())
            });

            // no pips, only the blood iron count
            PipHud.Register(new PipHud.Source {
                bodyName = bodyName,
                pips = 0,
                filled = (body) => 0,
                points = Passive.Iron,
                color = ZabuzaBuffs.blood,
                slot = 3
            });
        }

        private void AddHooks() {
            Passive.Init();
            Kijin.Init();
            Bonds.ZabuzaKizuna.Init();
            DamageMeter.Init("Zabuza", IsZabuza);
            DamageMeter.tag = ZabuzaDamage.Tag;
            DamageMeter.bodyNote = (body) => ", blood iron " + Passive.Iron(body) + (body.HasBuff(ZabuzaBuffs.kijinBuff) ? ", demon" : "");
            HitStop.Init(IsZabuza);
        }

        // body index, looked up on first use
        private static BodyIndex zabuzaBodyIndex = (BodyIndex) (-1);

        public static bool IsZabuza(CharacterBody body) {
            // Resolved lazily because the body catalog is not yet filled at load time; -1 marks it
            // as unresolved.
            if (zabuzaBodyIndex == (BodyIndex) (-1) && CharacterBase<ZabuzaSurvivor>.instance != null) {
                zabuzaBodyIndex = BodyCatalog.FindBodyIndex(CharacterBase<ZabuzaSurvivor>.instance.bodyName);
            }
            // A body with an invalid index never matches, even while the cached index is still -1.
            return body && body.bodyIndex != (BodyIndex) (-1) && body.bodyIndex == zabuzaBodyIndex;
        }
    }
}
