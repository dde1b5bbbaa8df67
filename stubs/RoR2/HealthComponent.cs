// Stand-in for the game's HealthComponent (health, barrier, regen, the damage path through On.RoR2.HealthComponent's
// TakeDamageProcess chain, death), CharacterDeathBehavior (the death state) and GlobalEventManager (the server's
// damage and death events).
using System;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class HealthComponent : MonoBehaviour
    {
        public float health;
        /// <summary>
        /// Unlike the game, barrier here never decays and there is no shield, so fullCombinedHealth
        /// is only fullHealth.
        /// </summary>
        public float barrier;

        private bool filled;
        private bool dead;

        public CharacterBody body => GetComponent<CharacterBody>();
        public bool alive => !dead && health > 0f;
        public float fullHealth => body ? body.maxHealth : 0f;
        public float fullCombinedHealth => fullHealth;
        public float combinedHealth => health + barrier;
        public float combinedHealthFraction => fullCombinedHealth > 0f ? combinedHealth / fullCombinedHealth : 0f;

        // The first stats fill the body up; a later rise in maximum health adds the difference, a fall only caps.
        internal void OnMaxHealthChanged(float oldMax, float newMax)
        {
            if (dead)
            {
                return;
            }
            if (!filled)
            {
                filled = newMax > 0f;
                health = newMax;
                return;
            }
            if (newMax > oldMax)
            {
                health += newMax - oldMax;
            }
            health = Mathf.Min(health, newMax);
        }

        private void FixedUpdate()
        {
            CharacterBody b = body;
            if (alive && b && b.regen > 0f)
            {
                Heal(b.regen * Time.fixedDeltaTime, default, false);
            }
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!NetworkServer.active || damageInfo == null)
            {
                return;
            }
            On.RoR2.HealthComponent.CallTakeDamageProcess((self, info) => self.TakeDamageProcess(info), this, damageInfo);
        }

        // Crit multiplies, armor divides (armor/(100+|armor|) of the hit is absorbed, negative armor adds), barrier
        // takes the hit before health.
        private void TakeDamageProcess(DamageInfo damageInfo)
        {
            CharacterBody victimBody = body;
            if (!alive || damageInfo.rejected)
            {
                return;
            }
            bool bypass = (damageInfo.damageType.damageType & DamageType.BypassBlock) != 0;
            if (!bypass && victimBody && victimBody.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
            {
                damageInfo.rejected = true;
                return;
            }
            CharacterBody attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            float damage = damageInfo.damage;
            if (damageInfo.crit)
            {
                damage *= attackerBody ? attackerBody.critMultiplier : 2f;
            }
            if (victimBody && (damageInfo.damageType.damageType & DamageType.BypassArmor) == 0)
            {
                float armor = victimBody.armor;
                damage *= 1f - armor / (100f + Mathf.Abs(armor));
            }
            damage = Mathf.Max(0f, damage);
            float toBarrier = Mathf.Min(barrier, damage);
            barrier -= toBarrier;
            health -= damage - toBarrier;
            if (victimBody)
            {
                victimBody.MarkInCombat();
                CharacterMotor motor = victimBody.characterMotor;
                if (motor && damageInfo.force != Vector3.zero)
                {
                    motor.ApplyForce(damageInfo.force);
                }
            }
            if (attackerBody)
            {
                attackerBody.MarkInCombat();
            }
            var report = new DamageReport(damageInfo, this, damage);
            SetStateOnHurt hurt = GetComponent<SetStateOnHurt>();
            if (hurt)
            {
                hurt.OnTakeDamageServer(report);
            }
            GlobalEventManager.ServerDamageDealt(report);
            if (health <= 0f && !dead)
            {
                health = 0f;
                Die(report);
            }
        }

        private void Die(DamageReport report)
        {
            dead = true;
            CharacterDeathBehavior death = GetComponent<CharacterDeathBehavior>();
            if (death)
            {
                death.OnDeath();
            }
            GlobalEventManager.ServerCharacterDeath(report);
            CharacterMaster master = report.victimMaster;
            if (master)
            {
                master.OnBodyDeath(report.victimBody);
            }
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            // Unlike the game's Heal, which returns 0 off the server, this one never checks
            // NetworkServer.active, and it ignores procChainMask and nonRegen.
            if (!alive || amount <= 0f)
            {
                return 0f;
            }
            float healed = Mathf.Min(amount, Mathf.Max(0f, fullHealth - health));
            health += healed;
            return healed;
        }

        public float HealFraction(float fraction, ProcChainMask procChainMask) => Heal(fraction * fullHealth, procChainMask);

        // Goes through the damage path like any hit, so hooks and death events see it, but nothing blocks it.
        public void Suicide(GameObject killerOverride = null, GameObject inflictorOverride = null, DamageTypeCombo damageType = default)
        {
            if (!alive)
            {
                return;
            }
            damageType.damageType |= DamageType.BypassArmor | DamageType.BypassBlock;
            TakeDamage(new DamageInfo
            {
                damage = combinedHealth,
                attacker = killerOverride,
                inflictor = inflictorOverride,
                position = transform.position,
                damageType = damageType,
                procCoefficient = 0f
            });
        }
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        // Every other machine of the body goes idle, so no skill keeps running on a dead body.
        public void OnDeath()
        {
            EntityStateMachine machine = deathStateMachine ? deathStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            // idleStateMachine is never read here: every machine but the death one is set to Idle,
            // where the game idles only the machines listed there. The states are also set at
            // once, where the game sets them as next states.
            foreach (EntityStateMachine other in GetComponents<EntityStateMachine>())
            {
                if (other != machine)
                {
                    other.SetState(new Idle());
                }
            }
            if (machine)
            {
                machine.SetState(deathState.Instantiate() ?? new GenericCharacterDeath());
            }
        }
    }

    public class GlobalEventManager : MonoBehaviour
    {
        private static GlobalEventManager single;

        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageReport> onCharacterDeathGlobal;

        // The game keeps one in the scene; here it is made when first asked for.
        public static GlobalEventManager instance
        {
            get
            {
                if (!single)
                {
                    single = new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();
                }
                return single;
            }
        }

        internal static void ServerDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);

        internal static void ServerCharacterDeath(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);

        // The on-hit effects of items; no item acts here.
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim)
        {
        }

        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject)
        {
        }
    }
}
