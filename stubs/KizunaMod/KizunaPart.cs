// Stand-in for KizunaMod's KizunaPart: the entity state a character plays in a combo, bound to the combo's data and
// frame, with the timing, movement and blast helpers the parts call. The base alone ends the part at the combo's end.
using System.Collections.Generic;
using EntityStates;
using RoR2;
using UnityEngine;

namespace KizunaMod
{
    public abstract class KizunaPart : BaseState
    {
        protected KizunaCombo combo;
        protected Vector3 target;
        protected Vector3 forward;
        protected Vector3 right;

        private readonly HashSet<string> fired = new HashSet<string>();
        private bool hidden;

        internal void Bind(KizunaCombo combo, Vector3 target, Vector3 forward)
        {
            this.combo = combo;
            this.target = target;
            this.forward = forward;
            right = Vector3.Cross(Vector3.up, forward);
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // No main state runs during the part to clear the input the body came in with.
            Hold();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && (combo == null || fixedAge >= combo.duration))
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            SetHidden(false);
            base.OnExit();
        }

        // Skills and stuns must not cut a combo short.
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }

        // Catches up after a long step: a key whose time has gone by fires on the next tick, once.
        protected bool Passed(string key)
        {
            if (fired.Contains(key) || fixedAge < combo[key])
            {
                return false;
            }
            fired.Add(key);
            return true;
        }

        protected float Since(string key)
        {
            return fixedAge - combo[key];
        }

        protected Vector3 Frame(float side, float along, float up = 0f)
        {
            return target + right * side + forward * along + Vector3.up * up;
        }

        protected Vector3 Appear(Vector3 point)
        {
            var feet = Kizuna.Ground(point, 3f, 8f);
            if (isAuthority)
            {
                TeleportHelper.TeleportBody(characterBody, feet);
                Hold();
            }
            return feet;
        }

        protected void Hold()
        {
            if (isAuthority && characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                characterMotor.velocity = Vector3.zero;
            }
        }

        // Leaves root motion alone, so a Track made earlier in the same tick still lands.
        protected void Hover()
        {
            Hold();
        }

        // Root motion moves the body this step whatever its velocity, so a following Hover keeps the move.
        protected void Track(Vector3 feet, float maxSpeed)
        {
            if (!isAuthority || !characterMotor)
            {
                return;
            }
            var step = Vector3.ClampMagnitude(feet - characterBody.footPosition, maxSpeed * Time.fixedDeltaTime);
            characterMotor.rootMotion += step;
            characterMotor.velocity = Vector3.zero;
            characterMotor.moveDirection = Vector3.zero;
            if (step.y > 0f)
            {
                characterMotor.Motor.ForceUnground(0.1f);
            }
        }

        protected Vector3 Arc(Vector3 from, Vector3 to, float k, float height)
        {
            k = Mathf.Clamp01(k);
            return Vector3.Lerp(from, to, k) + Vector3.up * (4f * height * k * (1f - k));
        }

        protected void Face(Vector3 direction)
        {
            direction.y = 0f;
            if (direction.sqrMagnitude > 1e-4f && characterDirection)
            {
                characterDirection.forward = direction.normalized;
                characterDirection.moveVector = direction.normalized;
            }
        }

        // A flag, not a counter, so repeated calls are harmless and exit can undo it.
        protected void SetHidden(bool hide)
        {
            if (hide == hidden)
            {
                return;
            }
            hidden = hide;
            var model = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<CharacterModel>() : null;
            if (model)
            {
                model.invisibilityCount += hide ? 1 : -1;
            }
        }

        protected BlastAttack FinalBlast(DamageTypeCombo type)
        {
            return new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = target + Vector3.up,
                radius = combo.radius,
                baseDamage = damageStat * combo["finalDamage"],
                crit = RollCrit(),
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = type,
                procCoefficient = 1f,
                baseForce = 0f,
                bonusForce = Vector3.zero
            };
        }

        protected static GameObject Instantiate(GameObject original)
        {
            return Object.Instantiate(original);
        }

        protected static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return Object.Instantiate(original, position, rotation);
        }
    }
}
