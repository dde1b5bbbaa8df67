// Stand-in for the game's character movement and model pieces: CharacterMotor (velocity, gravity, hard landings, walls and the
// ground of the world layer, jumps), KinematicCharacterMotor (only ForceUnground), CharacterDirection (facing),
// InputBankTest (buttons and aim, pushed once a fixed step by whoever controls the body), ModelLocator,
// CharacterModel, ChildLocator and AimAnimator.
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        internal float mustUngroundTime;

        public void ForceUnground(float time = 0.1f)
        {
            mustUngroundTime = Mathf.Max(mustUngroundTime, time);
        }
    }
}

namespace RoR2
{
    public struct CharacterGravityParameters
    {
        public int environmentalAntiGravityGranterCount;
        public int channeledAntiGravityGranterCount;

        public bool CheckShouldUseGravity() => environmentalAntiGravityGranterCount <= 0 && channeledAntiGravityGranterCount <= 0;
    }

    // The body's transform is the middle of its capsule (a CapsuleCollider on the body gives height and radius). It
    // stands on colliders of LayerIndex.world found by a ray down from there, and walls of that layer stop it.
    public class CharacterMotor : MonoBehaviour
    {
        private const float groundSnap = 0.3f;
        private const float wallNormalMaxY = 0.7f;
        private const float safeFallSpeed = 25f;
        private const float mass = 100f;

        public Vector3 velocity;
        public Vector3 moveDirection;
        // Movement for this step only, on top of the velocity; used up by the next fixed step.
        public Vector3 rootMotion;
        public float airControl = 0.25f;
        public CharacterGravityParameters gravityParameters;
        public int jumpCount;

        public bool isGrounded { get; private set; }

        public KinematicCharacterController.KinematicCharacterMotor Motor
        {
            get
            {
                var motor = GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
                return motor ? motor : gameObject.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
            }
        }

        public float capsuleRadius
        {
            get
            {
                CapsuleCollider capsule = GetComponent<CapsuleCollider>();
                return capsule ? capsule.radius : 0.5f;
            }
        }

        public void ForceUnground() => Motor.ForceUnground();

        public void ApplyForce(Vector3 force)
        {
            velocity += force / mass;
            if (force.y > 0f)
            {
                ForceUnground();
            }
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            CharacterBody body = GetComponent<CharacterBody>();
            float speed = body ? body.moveSpeed : 7f;
            float acceleration = body ? body.acceleration : 80f;
            var target = new Vector3(moveDirection.x, 0f, moveDirection.z) * speed;
            // A forced unground counts as airborne from the step it was asked for, so a launch is not braked by the
            // ground's grip on its first step.
            var kinematic = GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
            bool grounded = isGrounded && !(kinematic && kinematic.mustUngroundTime > 0f);
            Vector3 flat = Vector3.MoveTowards(new Vector3(velocity.x, 0f, velocity.z), target,
                acceleration * (grounded ? 1f : airControl) * dt);
            velocity = new Vector3(flat.x, velocity.y, flat.z);
            if (!isGrounded && gravityParameters.CheckShouldUseGravity())
            {
                velocity += Physics.gravity * dt;
            }
            Move(velocity * dt + rootMotion);
            rootMotion = Vector3.zero;
            Ground(body, dt);
        }

        private void Move(Vector3 delta)
        {
            var flat = new Vector3(delta.x, 0f, delta.z);
            float length = flat.magnitude;
            if (length > 0f)
            {
                Vector3 direction = flat / length;
                float radius = capsuleRadius;
                if (Physics.Raycast(transform.position, direction, out RaycastHit hit, length + radius, LayerIndex.world.mask,
                        QueryTriggerInteraction.Ignore) && Mathf.Abs(hit.normal.y) < wallNormalMaxY)
                {
                    flat = direction * Mathf.Max(0f, hit.distance - radius);
                    var normal = new Vector3(hit.normal.x, 0f, hit.normal.z).normalized;
                    float into = Vector3.Dot(velocity, normal);
                    if (into < 0f)
                    {
                        velocity -= normal * into;
                    }
                }
            }
            transform.position += flat + Vector3.up * delta.y;
        }

        private void Ground(CharacterBody body, float dt)
        {
            var kinematic = GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
            if (kinematic && kinematic.mustUngroundTime > 0f)
            {
                kinematic.mustUngroundTime -= dt;
                isGrounded = false;
                return;
            }
            bool was = isGrounded;
            isGrounded = false;
            if (velocity.y > 0f)
            {
                return;
            }
            float toFeet = body ? transform.position.y - body.footPosition.y : 0f;
            // From the top of the capsule (or a little above feet without one), so a body set down with its middle at
            // or below the ground's top still finds it.
            float lift = toFeet > 0f ? toFeet : 0.5f;
            float reach = toFeet + lift + (was ? groundSnap : 0.05f);
            Vector3 start = transform.position + Vector3.up * lift;
            if (Physics.Raycast(start, Vector3.down, out RaycastHit hit, reach, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && hit.normal.y >= wallNormalMaxY)
            {
                transform.position += Vector3.up * (hit.point.y - (transform.position.y - toFeet));
                if (!was)
                {
                    Landed(body, -velocity.y);
                }
                velocity.y = 0f;
                isGrounded = true;
                jumpCount = 0;
            }
        }

        // A hard landing hurts: each m/s of downward speed past the safe limit costs 2% of full health, dealt by the
        // world, unless the body is flagged to ignore fall damage. Ordinary jumps never reach the limit.
        private void Landed(CharacterBody body, float speed)
        {
            HealthComponent health = body ? body.healthComponent : null;
            if (!health || speed <= safeFallSpeed || (body.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0)
            {
                return;
            }
            health.TakeDamage(new DamageInfo { damage = health.fullHealth * 0.02f * (speed - safeFallSpeed), position = body.footPosition, procCoefficient = 0f });
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        public float turnSpeed = 360f;
        public Vector3 moveVector;

        private float yaw;

        public Vector3 forward
        {
            get => Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            set
            {
                value.y = 0f;
                if (value.sqrMagnitude > 0.0001f)
                {
                    yaw = Mathf.Atan2(value.x, value.z) * Mathf.Rad2Deg;
                    Apply();
                }
            }
        }

        private void Awake()
        {
            Transform target = Target();
            Vector3 look = target ? target.forward : transform.forward;
            yaw = Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg;
        }

        private void FixedUpdate()
        {
            var flat = new Vector3(moveVector.x, 0f, moveVector.z);
            if (flat.sqrMagnitude > 0.0001f)
            {
                yaw = Mathf.MoveTowardsAngle(yaw, Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg, turnSpeed * Time.fixedDeltaTime);
                Apply();
            }
        }

        // The body's transform never turns; the model's base does.
        private Transform Target()
        {
            if (targetTransform)
            {
                return targetTransform;
            }
            ModelLocator locator = GetComponent<ModelLocator>();
            return locator ? locator.modelBaseTransform ? locator.modelBaseTransform : locator.modelTransform : null;
        }

        private void Apply()
        {
            Transform target = Target();
            if (target)
            {
                target.rotation = Quaternion.Euler(0f, yaw, 0f);
            }
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            public bool wasDown;
            public bool hasPressBeenClaimed;

            public bool justPressed => down && !wasDown;

            // A claim lasts until the button is let go.
            public void PushState(bool newState)
            {
                hasPressBeenClaimed &= newState;
                wasDown = down;
                down = newState;
            }
        }

        public ButtonState skill1;
        public ButtonState skill2;
        public ButtonState skill3;
        public ButtonState skill4;
        public ButtonState jump;
        public ButtonState sprint;
        public Vector3 moveVector;

        private Vector3 aim = Vector3.forward;

        public Vector3 aimDirection
        {
            get => aim;
            set
            {
                if (value.sqrMagnitude > 0f)
                {
                    aim = value.normalized;
                }
            }
        }

        public Vector3 aimOrigin
        {
            get
            {
                CharacterBody body = GetComponent<CharacterBody>();
                return body ? body.aimOrigin : transform.position;
            }
        }

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
    }

    // Hides its renderers while invisibilityCount is above zero (applied when the count crosses zero, so renderers the
    // mod switches itself are left alone otherwise).
    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public int invisibilityCount;

        private CharacterBody owner;
        private bool hidden;

        public CharacterBody body
        {
            get
            {
                if (!owner)
                {
                    owner = GetComponentInParent<CharacterBody>();
                }
                return owner;
            }
            set => owner = value;
        }

        private void LateUpdate()
        {
            bool hide = invisibilityCount > 0;
            if (hide == hidden)
            {
                return;
            }
            hidden = hide;
            foreach (RendererInfo info in baseRendererInfos)
            {
                if (info.renderer)
                {
                    info.renderer.enabled = !hide;
                }
            }
        }
    }

    public class ChildLocator : MonoBehaviour
    {
        // The descendants by name, so a model only needs its objects named right.
        public Transform FindChild(string childName) => Search(transform, childName);

        public T FindChildComponent<T>(string childName)
        {
            Transform child = FindChild(childName);
            return child ? child.GetComponent<T>() : default;
        }

        private static Transform Search(Transform parent, string childName)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.name == childName)
                {
                    return child;
                }
                Transform deeper = Search(child, childName);
                if (deeper)
                {
                    return deeper;
                }
            }
            return null;
        }
    }

    public class AimAnimator : MonoBehaviour
    {
    }
}
