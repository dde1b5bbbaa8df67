/*
 * Defines the Zabuza survivor on the SurvivorBase template: body stats, renderer materials,
 * hitboxes, four entity state machines, the four skill slots plus an extra Kijin skill, and the
 * hooks the mod relies on. InitializeCharacter sets the order. It runs the base setup, then
 * scaling, the module initialisers, state machines, skills, skins and the AI master, then extra
 * body components, the Kijin slot, the hooks and finally the water clone. Materials share a lazily
 * built rim ramp texture. IsZabuza caches the body index for the hooks that take it as a
 * predicate.
 */
using RoR2;
using BepInEx.Configuration;
using ZabuzaMod.Survivors.Zabuza.Bonds;
using EntityStates;
using R2API;
using RoR2.Skills;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using ZabuzaMod.Modules;
using ZabuzaMod.Modules.Characters;
using ZabuzaMod.Survivors.Zabuza.Components;
using ZabuzaMod.Survivors.Zabuza.SkillStates;

namespace ZabuzaMod.Survivors.Zabuza
{
    public class ZabuzaSurvivor : SurvivorBase<ZabuzaSurvivor>
    {
        public const string ZABUZA_PREFIX = "QUANENIA_ZABUZA_";

        private static Texture2D rimRamp;
        private static BodyIndex zabuzaBodyIndex = BodyIndex.None;

        //gives the materials a faint emission and rim-lights the metal so the sword and
        //armour keep their silhouette in shadow
        private static Material Lit(Material material, float glow, float rim)
        {
            // A missing material is handed back as is, so the renderer entry keeps whatever the
            // loader returned.
            if (!material)
            {
                return material;
            }
            // Without an emission texture the main texture is used, so the glow follows the
            // surface pattern rather than a flat colour.
            if (!material.GetTexture("_EmTex"))
            {
                material.SetTexture("_EmTex", material.mainTexture);
            }
            Materials.SetEmission(material, glow, Color.white);
            // A rim of zero or less stops after emission; the eye passes 0 and gets no rim light.
            if (rim <= 0f)
            {
                return material;
            }
            // Fresnel rim: the shared ramp colours the edge, the white mask lets every texel take
            // it, power 3.2 pushes it toward grazing angles and the boost scales it by rim.
            material.EnableKeyword("FRESNEL_EMISSION");
            material.SetFloat("_FEON", 1);
            material.SetTexture("_FresnelRamp", RimRamp());
            material.SetTexture("_FresnelMask", Texture2D.whiteTexture);
            material.SetFloat("_FresnelPower", 3.2f);
            material.SetFloat("_FresnelBoost", rim);
            return material;
        }

        private static Texture2D RimRamp()
        {
            // Built once and cached in the static field; later calls reuse the same texture.
            if (rimRamp)
            {
                return rimRamp;
            }
            Texture2D ramp = new Texture2D(64, 4, TextureFormat.RGBA32, false);
            // Clamp wrapping keeps lookups past either end on the first or last colour.
            ramp.wrapMode = TextureWrapMode.Clamp;
            ramp.name = "texZabuzaRim";
            rimRamp = ramp;
            Color metal = new Color(0.45f, 0.52f, 0.6f);
            Color pale = new Color(0.85f, 0.9f, 0.95f);
            for (int x = 0; x < 64; x++)
            {
                // t runs from 0 to 1 across the 64 columns. Below 0.45 the colour is black; it
                // eases to the metal tint by 0.82 and then to the pale tint from 0.85 to 1. At x =
                // 40, t is about 0.635, halfway between 0.45 and 0.82, so smoothstep gives 0.5 and
                // the colour is half the metal tint.
                float t = x / 63f;
                Color c = Color.Lerp(Color.black, metal, Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.45f, 0.82f, t)));
                c = Color.Lerp(c, pale, Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.85f, 1f, t)));
                // The four rows are identical, so only the horizontal coordinate of a lookup
                // matters.
                for (int y = 0; y < 4; y++)
                {
                    rimRamp.SetPixel(x, y, c);
                }
            }
            // Apply uploads the pixels written above so the shader can sample them.
            rimRamp.Apply();
            return rimRamp;
        }

        public override string assetBundleName => "zabuzabundle";
        //the name of the prefab we will create. conventionally ending in "Body" - must be unique
        public override string bodyName => "ZabuzaBody";

        //name of the ai master for vengeance and goobo. must be unique
        public override string masterName => "QuaneniaZabuzaMonsterMaster";

        public override string modelPrefabName => "mdlZabuza";
        public override string displayPrefabName => "ZabuzaDisplay";

        //used when registering your survivor's language tokens
        public override string survivorTokenPrefix => ZABUZA_PREFIX;

        /// <summary>
        /// Each read builds a new BodyInfo and loads the portrait again.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo
        {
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
            jumpCount = 2
        };

        /// <summary>
        /// Each read builds a new array and runs Lit again on what Materials.LoadMaterial returns;
        /// the body and Kiri body share one glow and rim, the sword gets a stronger rim, and the
        /// eye gets glow only.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos => new CustomRendererInfo[]
        {
                new CustomRendererInfo
                {
                    childName = "ZabuzaBody",
                    material = Lit(Materials.LoadMaterial(assetBundle, "matZabuzaBody"), 0.16f, 0.7f)
                },
                new CustomRendererInfo
                {
                    childName = "ZabuzaEye",
                    material = Lit(Materials.LoadMaterial(assetBundle, "matZabuzaEye"), 0.5f, 0f)
                },
                new CustomRendererInfo
                {
                    childName = "ZabuzaSword",
                    material = Lit(Materials.LoadMaterial(assetBundle, "matZabuzaSword"), 0.2f, 0.9f)
                },
                new CustomRendererInfo
                {
                    childName = "ZabuzaKiriBody",
                    material = Lit(Materials.LoadMaterial(assetBundle, "matZabuzaKiriBody"), 0.16f, 0.7f)
                }
        };

        /// <summary>
        /// No unlock requirement and no item displays are supplied.
        /// </summary>
        public override UnlockableDef characterUnlockableDef => null;

        public override ItemDisplaysBase itemDisplays => null;

        #region Assets
        public override AssetBundle assetBundle { get; protected set; }
        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }
        #endregion Assets

        public override void InitializeCharacter()
        {
            base.InitializeCharacter();

            //slightly larger than life, in game and in the lobby
            characterModelObject.transform.localScale = Vector3.one * ZabuzaStaticValues.modelScale;
            // The display prefab is optional; the lobby copy is scaled only when it exists.
            if (displayPrefab)
            {
                displayPrefab.transform.localScale = Vector3.one * ZabuzaStaticValues.modelScale;
            }
            // Registers the voice line and sound effect resources with StormVoice.
            StormVoice.Init(new[]
            {
                ZabuzaVoiceLines.resource,
                ZabuzaSfx.resource
            });

            // The module initialisers run before the state machines and skills are built;
            // ZabuzaAssets receives the same bundle that supplies the icons and materials.
            ZabuzaDamage.Init();
            ZabuzaStates.Init();
            ZabuzaTokens.Init();
            ZabuzaBuffs.Init(assetBundle);
            KijinMastery.Init();
            ZabuzaAssets.Init(assetBundle);

            // The machine names added here are the ones the skill definitions below name as their
            // activation machines.
            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();
            
            // Runs after the model was scaled above, which CreateHitboxTransform depends on when
            // it divides by the model's world scale.
            AdditionalBodySetup();

            InitializeKijin();
            AddHooks();
            // WaterClone is given the body prefab after every component above has been added.
            WaterClone.Init(bodyPrefab);
        }

        private void AdditionalBodySetup()
        {
            AddHitboxes();

            // New bodies start in ZabuzaIntro, and death uses the Commando death state.
            prefabCharacterBody.preferredInitialStateType = new SerializableEntityStateType(typeof(ZabuzaIntro));
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(EntityStates.Commando.DeathState));
            Ragdoll.Setup(characterModelObject);
            bodyPrefab.AddComponent<MistHider>();
            bodyPrefab.AddComponent<KijinVisual>();
            bodyPrefab.AddComponent<ZabuzaVoice>();
            // The blood and trail components go on the model object, not on the body prefab.
            characterModelObject.AddComponent<BladeBlood>();
            characterModelObject.AddComponent<SwordTrail>();
            if (displayPrefab)
            {
                //lobby display barks for itself (character select has no live body)
                displayPrefab.AddComponent<ZabuzaLobbyVoice>();
            }
            //the soundbanks are loaded on both the body and the display, so the character
            //select screen can play them too
            foreach (GameObject visual in new[] { bodyPrefab, displayPrefab })
            {
                // A missing display prefab is skipped.
                if (visual)
                {
                    visual.AddComponent<RoR2.WwiseUtils.SoundbankLoader>().soundbankStrings = ZabuzaSounds.soundbanks;
                }
            }
        }
        private void AddHitboxes()
        {
            // Both boxes are sized from slashReach in world units. With a reach of 4, the ground
            // box is centred 2 m ahead and 4 m deep, so it spans from the model origin to 4 m out,
            // 6 m wide and 3.4 m tall. The air box is centred 1.6 m ahead and runs from 0.4 m
            // behind to 3.6 m ahead, 5.2 m wide and 5 m tall.
            const float range = ZabuzaStaticValues.slashReach;
            Prefabs.SetupHitBoxGroup(characterModelObject, "SlashGroup", new[]
            {
                CreateHitboxTransform("SlashHitbox", new Vector3(0f, 1.2f, range * 0.5f), new Vector3(range * 1.5f, 3.4f, range))
            });
            Prefabs.SetupHitBoxGroup(characterModelObject, "AirSlashGroup", new[]
            {
                CreateHitboxTransform("AirSlashHitbox", new Vector3(0f, 0.6f, range * 0.4f), new Vector3(range * 1.3f, 5f, range))
            });
        }

        private Transform CreateHitboxTransform(string name, Vector3 localPosition, Vector3 size)
        {
            Transform modelRoot = characterModelObject.transform;
            Transform hitbox = new GameObject(name).transform;
            hitbox.SetParent(modelRoot, false);
            // Dividing by the model root's world scale keeps the given offset and size in world
            // units whatever modelScale is; with a scale of 1.2, a size of 6 becomes a local scale
            // of 5, which comes back out as 6.
            Vector3 scale = modelRoot.lossyScale;
            hitbox.localPosition = new Vector3(localPosition.x / scale.x, localPosition.y / scale.y, localPosition.z / scale.z);
            hitbox.localScale = new Vector3(size.x / scale.x, size.y / scale.y, size.z / scale.z);
            return hitbox;
        }

        #region Entity State Machines

        public override void InitializeEntityStateMachines()
        {
            //clear existing state machines from your cloned body
            Prefabs.ClearEntityStateMachines(bodyPrefab);

            //the main state machine controlling movement and the like
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(ZabuzaMain), typeof(SpawnTeleporterState));
            // Weapon hosts the primary and the water dragon, Slide the mist step, and Kijin the
            // awakening, while Body also runs Decapitation.
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Slide");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Kijin");
        }

        #endregion

        #region Skills

        public override void InitializeSkills()
        {
            //remove their skills
            Skills.ClearGenericSkills(bodyPrefab);
            // The passive carries only tokens and an icon for display; it has no state of its own.
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = ZABUZA_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = ZABUZA_PREFIX + "PASSIVE_DESCRIPTION",
                icon = assetBundle.LoadAsset<Sprite>("texZabuzaPassiveIcon"),
            };

            //add their own
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);
            // A three-step combo on the Weapon machine; after 0.6 s without firing, the combo
            // starts over at the first step.
            SteppedSkillDef kenjutsu = Skills.CreateSkillDef<SlotSteppedSkillDef>(new SkillDefInfo(
                "ZabuzaKenjutsu",
                ZABUZA_PREFIX + "PRIMARY_KENJUTSU_NAME",
                ZABUZA_PREFIX + "PRIMARY_KENJUTSU_DESCRIPTION",
                assetBundle.LoadAsset<Sprite>("texZabuzaPrimaryIcon"),
                new SerializableEntityStateType(typeof(ZabuzaPrimary)),
                "Weapon",
                true));
            kenjutsu.stepCount = 3;
            kenjutsu.stepGraceDuration = 0.6f;
            Skills.AddPrimarySkills(bodyPrefab, kenjutsu);

            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);
            // The dragon needs a fresh key press for each cast, and sprinting neither cancels it
            // nor is cancelled by it.
            Skills.AddSecondarySkills(bodyPrefab, Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "ZabuzaSuiryudan",
                skillNameToken = ZABUZA_PREFIX + "SECONDARY_DRAGON_NAME",
                skillDescriptionToken = ZABUZA_PREFIX + "SECONDARY_DRAGON_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texZabuzaSecondaryIcon"),
                activationState = new SerializableEntityStateType(typeof(WaterDragon)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = ZabuzaStaticValues.dragonCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false
            }));

            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);
            // The mist step runs on the Slide machine, apart from Weapon skills, and is not
            // flagged as a combat skill.
            Skills.AddUtilitySkills(bodyPrefab, Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "ZabuzaKirigakure",
                skillNameToken = ZABUZA_PREFIX + "UTILITY_MIST_NAME",
                skillDescriptionToken = ZABUZA_PREFIX + "UTILITY_MIST_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texZabuzaUtilityIcon"),
                activationState = new SerializableEntityStateType(typeof(MistStep)),
                activationStateMachineName = "Slide",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = ZabuzaStaticValues.mistStepCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false
            }));

            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);
            // Decapitation runs on the Body machine, taking the place of the main state while it
            // lasts, and stops sprinting on activation.
            Skills.AddSpecialSkills(bodyPrefab, Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "ZabuzaDecapitation",
                skillNameToken = ZABUZA_PREFIX + "SPECIAL_DECAPITATION_NAME",
                skillDescriptionToken = ZABUZA_PREFIX + "SPECIAL_DECAPITATION_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texZabuzaSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(Decapitation)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = ZabuzaStaticValues.decapitationCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = true
            }));
        }
        #endregion Skills

        #region Skins

        public override void InitializeSkins()
        {
            // Skins receive the model, the lobby display and the default skin icon.
            ZabuzaSkins.Init(prefabCharacterModel, displayPrefab, assetBundle.LoadAsset<Sprite>("texMainSkin"));
        }

        #endregion Skins

        #region Monster

        public override void InitializeCharacterMaster()
        {
            // Builds the AI master under masterName for this body.
            ZabuzaAI.Init(bodyPrefab, masterName);
        }
        #endregion

        #region Kijin
        private void InitializeKijin()
        {
            // An extra skill slot beside the four standard ones, with its own family, activated on
            // the Kijin machine.
            GenericSkill kijin = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, "ZabuzaKijin", true);
            // fullRestockOnAssign fills the stock as soon as the skill is assigned.
            SkillDef kijinDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "ZabuzaKijin",
                skillNameToken = ZABUZA_PREFIX + "KIJIN_NAME",
                skillDescriptionToken = ZABUZA_PREFIX + "KIJIN_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texZabuzaKijinIcon"),
                activationState = new SerializableEntityStateType(typeof(KijinAwaken)),
                activationStateMachineName = "Kijin",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = ZabuzaStaticValues.kijinCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                fullRestockOnAssign = true,
                mustKeyPress = true,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false
            });
            Skills.AddSkillsToFamily(kijin.skillFamily, kijinDef);

            KijinController.icon = kijinDef.icon;
            // The key defaults to X and is read from the mod config.
            KijinController.key = Modules.Config.Bind(
                "Kijin", "Demon key", new KeyboardShortcut(KeyCode.X),
                "Awakens the demon of the Hidden Mist (Kirigakure no Kijin)");
            bodyPrefab.AddComponent<KijinController>();
            KijinHud.Init();
            // The lambda runs whenever the list asks for it, so it reads KijinController's colour
            // and key text at that moment.
            KizunaMod.KizunaSkillList.Register(bodyName,
                () => new[] { KizunaMod.KizunaSkillList.Key(kijinDef.icon, "QUANENIA_ZABUZA_KIJIN_NAME", "QUANENIA_ZABUZA_KIJIN_DESCRIPTION", KijinController.color, KijinController.KeyText()) });
            //the third bar: blood iron
            PipHud.Register(new PipHud.Source
            {
                bodyName = bodyName,
                pips = 0,
                filled = body => 0,
                points = Components.Passive.Iron,
                color = ZabuzaBuffs.blood,
                slot = 3
            });
        }
        #endregion

        #region Hooks
        private void AddHooks()
        {
            Passive.Init();
            Kijin.Init();
            ZabuzaKizuna.Init();
            // The damage meter and hit stop both pick out bodies with IsZabuza.
            DamageMeter.Init("Zabuza", IsZabuza);
            DamageMeter.tag = ZabuzaDamage.Tag;
            // Appended to the meter line, for example ", blood iron 3, demon" while the Kijin buff
            // is up.
            DamageMeter.bodyNote = body =>
                ", blood iron " + Passive.Iron(body) + (body.HasBuff(ZabuzaBuffs.kijinBuff) ? ", demon" : "");
            HitStop.Init(IsZabuza);
        }

        public static bool IsZabuza(CharacterBody body)
        {
            // The index is looked up lazily and stays None until the catalog knows the body, so
            // the lookup is retried on later calls.
            if (zabuzaBodyIndex == BodyIndex.None && CharacterBase<ZabuzaSurvivor>.instance != null)
            {
                zabuzaBodyIndex = BodyCatalog.FindBodyIndex(CharacterBase<ZabuzaSurvivor>.instance.bodyName);
            }
            // Requiring a real body index keeps a body whose index is None from matching while the
            // cached index is still None.
            return body && body.bodyIndex != BodyIndex.None && body.bodyIndex == zabuzaBodyIndex;
        }
        #endregion
    }
}
