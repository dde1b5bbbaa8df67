// Stand-in for the game's CharacterBody: stats from base values and level with RecalculateStatsAPI's coefficients,
// buffs and timed buffs (changes written to GameHost's record as "buff <body> <buff> <count>"), aim and combat
// timers, and visibility (the game's Cloak, through On.RoR2.CharacterBody's hook chain).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EntityStates;
using R2API;
using UnityEngine;

namespace RoR2
{
    public enum VisibilityLevel
    {
        Cloaked,
        Revealed,
        Visible
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags : uint
        {
            IgnoreFallDamage = 1
        }

        private struct TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
        }

        private const float outOfCombatDelay = 5f;

        private static readonly List<CharacterBody> instances = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = instances.AsReadOnly();

        public string baseNameToken;
        public string subtitleNameToken;
        public Color bodyColor = Color.white;
        public Texture portraitIcon;
        public GameObject _defaultCrosshairPrefab;
        public GameObject preferredPodPrefab;
        public HurtBoxGroup hurtBoxGroup;
        public BodyFlags bodyFlags;
        public BodyIndex bodyIndex = BodyIndex.None;
        public SerializableEntityStateType preferredInitialStateType;
        public Transform aimOriginTransform;

        public float baseMaxHealth = 100f;
        public float baseRegen = 1f;
        public float baseArmor;
        public float baseDamage = 12f;
        public float baseAttackSpeed = 1f;
        public float baseCrit = 1f;
        public float baseMoveSpeed = 7f;
        public int baseJumpCount = 1;
        public float levelMaxHealth;
        public float levelRegen;
        public float levelDamage;
        public float level = 1f;
        public float sprintingSpeedMultiplier = 1.45f;

        private CharacterMaster masterValue;
        // Lists, not dictionaries, so an instantiated copy gets its own (the engine copies lists).
        private List<int> buffs = new List<int>();
        private List<TimedBuff> timedBuffs = new List<TimedBuff>();
        private bool sprinting;
        private float aimTimer;
        private float outOfCombatStopwatch = outOfCombatDelay;

        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float armor { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; } = 1f;
        public float crit { get; private set; }
        public float moveSpeed { get; private set; }
        // No caller changes these, so they stay at the game's base values.
        public float acceleration => 80f;
        public float jumpPower => 15f;
        public int maxJumpCount { get; private set; }
        public float critMultiplier => 2f;

        public CharacterMaster master
        {
            get => masterValue;
            set
            {
                masterValue = value;
                RecalculateStats();
            }
        }

        public Inventory inventory => masterValue ? masterValue.inventory : null;
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        /// <summary>
        /// Always true in this stub, whereas the game's body has effective authority only on the
        /// machine that holds network authority over it.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public bool isBoss => masterValue && masterValue.isBoss;
        public bool outOfCombat => outOfCombatStopwatch >= outOfCombatDelay;
        public bool shouldAim => aimTimer > 0f && !sprinting;

        public bool isSprinting
        {
            get => sprinting;
            set
            {
                if (sprinting != value)
                {
                    sprinting = value;
                    RecalculateStats();
                }
            }
        }

        private HurtBox main;

        // The model's bullseye hurt box unless one was set.
        public HurtBox mainHurtBox
        {
            get
            {
                if (main)
                {
                    return main;
                }
                Transform model = modelLocator ? modelLocator.modelTransform : null;
                HurtBox[] boxes = model ? model.GetComponentsInChildren<HurtBox>() : GetComponentsInChildren<HurtBox>();
                foreach (HurtBox box in boxes)
                {
                    if (box.isBullseye)
                    {
                        return box;
                    }
                }
                return boxes.Length > 0 ? boxes[0] : null;
            }
            set => main = value;
        }

        // The body's transform is the middle of its capsule (a CapsuleCollider on the body gives its size); without
        // one the transform stands at the feet.
        public float radius
        {
            get
            {
                CapsuleCollider capsule = GetComponent<CapsuleCollider>();
                return capsule ? capsule.radius : 1f;
            }
        }

        public Vector3 corePosition => transform.position;

        public Vector3 footPosition
        {
            get
            {
                CapsuleCollider capsule = GetComponent<CapsuleCollider>();
                if (!capsule)
                {
                    return transform.position;
                }
                return transform.position + Vector3.up * ((capsule.center.y - capsule.height * 0.5f) * transform.lossyScale.y);
            }
        }

        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;

        private void Awake()
        {
            RecalculateStats();
        }

        private void OnEnable()
        {
            instances.Add(this);
        }

        private void OnDisable()
        {
            instances.Remove(this);
        }

        private void Start()
        {
            RecalculateStats();
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            aimTimer = Mathf.Max(0f, aimTimer - dt);
            outOfCombatStopwatch += dt;
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                TimedBuff timed = timedBuffs[i];
                timed.timer -= dt;
                if (timed.timer <= 0f)
                {
                    timedBuffs.RemoveAt(i);
                    SetBuffCount(timed.buffIndex, GetBuffCount(timed.buffIndex) - 1);
                }
                else
                {
                    timedBuffs[i] = timed;
                }
            }
        }

        public void RecalculateStats()
        {
            float levelBonus = level - 1f;
            RecalculateStatsAPI.StatHookEventArgs args = RecalculateStatsAPI.Collect(this);
            float oldMaxHealth = maxHealth;
            maxHealth = baseMaxHealth + levelMaxHealth * levelBonus;
            regen = baseRegen + levelRegen * levelBonus;
            // Armor and crit stay at their base values here, with no level growth, items or buffs.
            // Of the RecalculateStatsAPI arguments, only the damage, attack-speed and move-speed
            // multipliers are applied. The game's recalculation also folds in item counts, buffs
            // and the hook's other additions, such as health, armor and crit.
            armor = baseArmor;
            damage = (baseDamage + levelDamage * levelBonus) * (1f + args.damageMultAdd);
            attackSpeed = baseAttackSpeed * (1f + args.attackSpeedMultAdd);
            crit = baseCrit;
            moveSpeed = baseMoveSpeed * (1f + args.moveSpeedMultAdd);
            if (sprinting)
            {
                moveSpeed *= sprintingSpeedMultiplier;
            }
            maxJumpCount = baseJumpCount;
            HealthComponent health = healthComponent;
            if (health)
            {
                health.OnMaxHealthChanged(oldMaxHealth, maxHealth);
            }
        }

        public bool RollCrit() => Util.CheckRoll(crit, masterValue);

        public void SetAimTimer(float duration)
        {
            aimTimer = duration;
        }

        internal void MarkInCombat()
        {
            outOfCombatStopwatch = 0f;
        }

        public void OnSkillActivated(GenericSkill skill)
        {
            if (skill && skill.skillDef && skill.skillDef.isCombatSkill)
            {
                MarkInCombat();
            }
        }

        public int GetBuffCount(BuffIndex buffIndex) => buffIndex >= 0 && (int)buffIndex < buffs.Count ? buffs[(int)buffIndex] : 0;
        public int GetBuffCount(BuffDef buffDef) => buffDef ? GetBuffCount(buffDef.buffIndex) : 0;
        public bool HasBuff(BuffIndex buffIndex) => GetBuffCount(buffIndex) > 0;
        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        public void AddBuff(BuffIndex buffIndex)
        {
            BuffDef def = BuffCatalog.GetBuffDef(buffIndex);
            if (def && (def.canStack || GetBuffCount(buffIndex) == 0))
            {
                SetBuffCount(buffIndex, GetBuffCount(buffIndex) + 1);
            }
        }

        public void AddBuff(BuffDef buffDef)
        {
            if (buffDef)
            {
                AddBuff(buffDef.buffIndex);
            }
        }

        public void RemoveBuff(BuffIndex buffIndex) => SetBuffCount(buffIndex, GetBuffCount(buffIndex) - 1);

        public void RemoveBuff(BuffDef buffDef)
        {
            if (buffDef)
            {
                RemoveBuff(buffDef.buffIndex);
            }
        }

        // A stacking buff gains one stack with its own timer per call; a single buff has its timer raised to the
        // longer of the two.
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef || buffDef.buffIndex == BuffIndex.None)
            {
                return;
            }
            BuffIndex index = buffDef.buffIndex;
            if (!buffDef.canStack)
            {
                for (int i = 0; i < timedBuffs.Count; i++)
                {
                    if (timedBuffs[i].buffIndex == index)
                    {
                        timedBuffs[i] = new TimedBuff { buffIndex = index, timer = Mathf.Max(timedBuffs[i].timer, duration) };
                        return;
                    }
                }
                if (HasBuff(index))
                {
                    // Held untimed already: it stays as it is.
                    return;
                }
            }
            timedBuffs.Add(new TimedBuff { buffIndex = index, timer = duration });
            AddBuff(index);
        }

        public void ClearTimedBuffs(BuffDef buffDef)
        {
            if (!buffDef)
            {
                return;
            }
            int removed = timedBuffs.RemoveAll(t => t.buffIndex == buffDef.buffIndex);
            if (removed > 0)
            {
                SetBuffCount(buffDef.buffIndex, GetBuffCount(buffDef.buffIndex) - removed);
            }
        }

        public void SetBuffCount(BuffIndex buffIndex, int count)
        {
            if (buffIndex < 0)
            {
                return;
            }
            count = Mathf.Max(0, count);
            int old = GetBuffCount(buffIndex);
            if (count == old)
            {
                return;
            }
            while (buffs.Count <= (int)buffIndex)
            {
                buffs.Add(0);
            }
            buffs[(int)buffIndex] = count;
            if (count == 0)
            {
                timedBuffs.RemoveAll(t => t.buffIndex == buffIndex);
            }
            BuffDef def = BuffCatalog.GetBuffDef(buffIndex);
            GameHost.Note("buff " + Util.GetBestBodyName(gameObject) + " " + (def ? def.name : ((int)buffIndex).ToString()) + " " + count);
            RecalculateStats();
        }

        public VisibilityLevel GetVisibilityLevel(CharacterBody observer) =>
            On.RoR2.CharacterBody.CallGetVisibilityLevel((self, o) => self.OwnVisibilityLevel(o), this, observer);

        public VisibilityLevel GetVisibilityLevel(TeamIndex observerTeam)
        {
            if (HasBuff(RoR2Content.Buffs.Cloak) && observerTeam != TeamComponent.GetObjectTeam(gameObject))
            {
                return VisibilityLevel.Cloaked;
            }
            return VisibilityLevel.Visible;
        }

        private VisibilityLevel OwnVisibilityLevel(CharacterBody observer) =>
            GetVisibilityLevel(observer && observer.teamComponent ? observer.teamComponent.teamIndex : TeamIndex.None);

        // The podless entry a run gives a player: the Body machine takes the body's preferred first state.
        public void SetBodyStateToPreferredInitialState()
        {
            EntityState state = preferredInitialStateType.Instantiate();
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (state != null && machine)
            {
                machine.SetState(state);
            }
        }
    }
}
