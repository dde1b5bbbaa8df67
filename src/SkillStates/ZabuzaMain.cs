/*
 * Character main state that adds wall climbing: holding jump in the air next to a steep surface
 * cancels gravity and turns movement input into motion along the wall. On the authority,
 * UpdateClimbing raycasts for the wall and sets the motor's velocity. On other clients,
 * UpdateRemoteClimbing infers a climb from the estimated velocity and a raycast along the facing.
 * Both paths then share the facing, heading and animator code, which crossfades a climb layer
 * between run and hang poses. The wall direction is passed across state changes through
 * ZabuzaCast.wallInto, and sprint is dropped while attacking away from the move direction.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Survivors.Zabuza.SkillStates
{
    public class ZabuzaMain : GenericCharacterMain
    {
        /// <summary>
        /// Turn speed saved when facing is first locked to the wall; -1 means nothing is saved.
        /// </summary>
        private float normalTurnSpeed = -1f;
        /// <summary>
        /// Ray heights above the feet. chestHeight finds the wall, and shinHeight checks, after the
        /// wall is lost, whether a ledge lip is still in front of the body.
        /// </summary>
        private const float chestHeight = 1.2f;

        private const float shinHeight = 0.35f;

        /// <summary>
        /// The largest vertical part of a hit normal that still counts as a wall.
        /// </summary>
        private const float maxWallNormalUp = 0.6f;

        private const float wallAcceleration = 90f;

        private const float wallTurnRate = 12f;

        /// <summary>
        /// Small push into the wall each tick so the body stays in contact with it.
        /// </summary>
        internal const float stickSpeed = 1f;
        /// <summary>Below this the pose is idle, not running in place.</summary>
        private const float stillSpeed = 0.5f;
        private const float ledgeForwardCoefficient = 0.5f;

        private const float headingTurnRate = 720f;

        private const float aimAlongWall = 0.35f;

        private const float remoteStickSpeed = 2f;

        private const float remoteFallMargin = 1.5f;

        private const string wallLayer = "Wall, Override";
        private const string runState = "WallRun";
        private const string hangState = "WallHang";
        private const string wallRunRate = "WallRun.playbackRate";
        private const string wallHeadingParameter = "WallHeading";
        /// <summary>
        /// Not a pose of its own: on the climb layer it holds the last one rather than
        /// resetting the rest of the body to its rest pose.
        /// </summary>
        private const string releaseState = "BufferEmpty";

        /// <summary>
        /// Cosine of 60 degrees, that is 0.5. While attacking, sprint is kept only if the move
        /// direction is within 60 degrees of the aim.
        /// </summary>
        private static readonly float attackSprintMinDot = Mathf.Cos(60f * Mathf.Deg2Rad);

        private bool climbing;
        /// <summary>
        /// Records whether this state added an anti-gravity grant, so the grant is removed exactly
        /// once.
        /// </summary>
        private bool gravityOff;

        /// <summary>
        /// Where the body faces: always into the wall.
        /// </summary>
        private Vector3 intoWall;

        private Vector3 wallVelocity;

        /// <summary>
        /// heading is the animated angle in degrees and eases toward targetHeading. snapHeading
        /// makes the next UpdateHeading jump straight to the target, which happens when a climb
        /// starts.
        /// </summary>
        private float heading;
        private float targetHeading;
        private bool snapHeading;

        /// <summary>
        /// The last thing the climb asked the state machine for, held for authority
        /// and proxies alike, since both run this to animate their own body.
        /// </summary>
        private string wallAnimation;
        /// <summary>
        /// Cache for the parameter lookup: 0 means unchecked, 1 means found and -1 means missing.
        /// </summary>
        private int headingParameterFound;

        /// <summary>
        /// Wall direction handed over from the previous state. It is used only for the first
        /// authority climb check, because UpdateClimbing clears it right after.
        /// </summary>
        private Vector3 resumeWall;

        public override void OnEnter()
        {
            base.OnEnter();
            ZabuzaCast cast = GetComponent<ZabuzaCast>();
            if (cast)
            {
                // Only the authority resumes the climb. The handoff field is cleared on every
                // client so a stale direction is not picked up later.
                if (isAuthority)
                {
                    resumeWall = cast.wallInto;
                }
                cast.wallInto = Vector3.zero;
            }
        }

        public override void GatherInputs()
        {
            base.GatherInputs();
            if (!sprintInputReceived || !hasInputBank || !characterBody || !Attacking())
            {
                return;
            }
            Vector3 aim = inputBank.aimDirection;
            aim.y = 0f;
            Vector3 move = inputBank.moveVector;
            move.y = 0f;
            // Example: aiming north while moving east gives a dot of 0, which is below 0.5, so
            // sprint is dropped.
            if (Vector3.Dot(aim.normalized, move.normalized) < attackSprintMinDot)
            {
                sprintInputReceived = false;
            }
        }

        private bool Attacking()
        {
            // Holding the utility input does not count as attacking here.
            return characterBody.shouldAim
                || inputBank.skill1.down
                || inputBank.skill2.down
                || inputBank.skill4.down;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority drives the motor; proxies mirror the climb so they can animate
            // it.
            if (isAuthority)
            {
                UpdateClimbing();
            }
            else
            {
                UpdateRemoteClimbing(false);
            }
            if (climbing)
            {
                FaceWall(); // once more, after the base turned the body
            }
            UpdateWallAnimation();
        }

        public override void Update()
        {
            base.Update();
            if (climbing)
            {
                FaceWall();
            }
            // Heading eases once per rendered frame, while its target is set once per fixed tick.
            TurnOnWall();
        }

        public override void OnExit()
        {
            if (climbing && isAuthority)
            {
                // Saved before StopClimbing so the next state can resume climbing toward the same
                // wall.
                ZabuzaCast.Get(gameObject).wallInto = intoWall;
            }
            StopClimbing();
            UpdateWallAnimation();
            base.OnExit();
        }

        /// <summary>
        /// In the air next to a wall, a jump press is consumed instead of spending an air jump,
        /// because holding jump there means climbing.
        /// </summary>
        public override void ProcessJump()
        {
            if (hasCharacterMotor && jumpInputReceived && !characterMotor.isGrounded)
            {
                if (FindWall(chestHeight, WallDirection(), out _))
                {
                    jumpInputReceived = false;
                    return;
                }
            }
            base.ProcessJump();
        }

        private void UpdateClimbing()
        {
            if (!hasCharacterMotor || !hasInputBank)
            {
                StopClimbing();
                return;
            }

            bool jumpHeldInAir = inputBank.jump.down
                && !characterMotor.isGrounded;
            RaycastHit wall = default;
            // Climbing needs jump held, the body in the air, and a steep surface within reach at
            // chest height.
            bool holding = jumpHeldInAir
                && FindWall(chestHeight, WallDirection(), out wall);
            resumeWall = Vector3.zero;
            if (holding)
            {
                Climb(wall);
                return;
            }
            if (climbing)
            {
                bool climbingUp = wallVelocity.y > 0.5f;
                Vector3 facing = intoWall;
                StopClimbing();
                // Losing the chest ray while climbing upward, with the shin ray still hitting,
                // means the body is at the top of the wall. It is pushed up by at least
                // climbLedgeBoost and forward over the lip.
                if (jumpHeldInAir && climbingUp && FindWall(shinHeight, facing, out _))
                {
                    float push = Mathf.Max(ZabuzaStaticValues.climbLedgeBoost, ClimbSpeed());
                    characterMotor.velocity = Vector3.up * push
                        + facing * characterBody.moveSpeed * ledgeForwardCoefficient;
                }
            }
        }
        /// <summary>
        /// A new climb snaps straight to the wall direction. Later ticks slerp toward it by the
        /// frame-rate-independent factor 1 - e^(-12 dt), which is about 0.21 at dt = 0.02.
        /// </summary>
        private void Climb(RaycastHit wall)
        {
            Vector3 into = WallInto(wall);
            if (!climbing)
            {
                climbing = true;
                intoWall = into;
                wallVelocity = Vector3.zero;
                targetHeading = 0f;
                snapHeading = true;
            }
            else
            {
                intoWall = Vector3.Slerp(intoWall, into, 1f - Mathf.Exp(-wallTurnRate * Time.fixedDeltaTime)).normalized;
            }
            SetGravity(false);

            Vector3 move = moveVector;
            move.y = 0f;
            if (move.sqrMagnitude > 0.01f)
            {
                move.Normalize();
            }
            // Input toward the wall climbs up and input away from it climbs down; the rest of the
            // input moves sideways along the wall. For example, a stick pushed straight at the
            // wall gives intoAmount 1 and a desired velocity straight up at ClimbSpeed.
            float intoAmount = Vector3.Dot(move, intoWall);
            Vector3 along = move - intoWall * intoAmount;

            Vector3 desired = (Vector3.up * intoAmount + along) * ClimbSpeed();
            // Velocity changes by at most wallAcceleration * dt per tick, which is 1.8 at dt =
            // 0.02, so starts and stops ease in.
            wallVelocity = Vector3.MoveTowards(wallVelocity, desired, wallAcceleration * Time.fixedDeltaTime);

            characterMotor.velocity = wallVelocity + intoWall * stickSpeed;
            // Zeroing moveDirection keeps the motor's own walking from adding to the climb
            // velocity.
            characterMotor.moveDirection = Vector3.zero;
        }

        /// <summary>
        /// Climbing speed is always based on sprint speed: when the body is not sprinting, the
        /// sprint multiplier is applied here instead. Without a body it falls back to the state's
        /// moveSpeedStat.
        /// </summary>
        private float ClimbSpeed()
        {
            if (!characterBody)
            {
                return moveSpeedStat * ZabuzaStaticValues.climbSpeedCoefficient;
            }
            float speed = characterBody.moveSpeed;
            if (!characterBody.isSprinting)
            {
                speed *= characterBody.sprintingSpeedMultiplier;
            }
            return speed * ZabuzaStaticValues.climbSpeedCoefficient;
        }

        /// <summary>
        /// Does nothing unless a climb or a gravity change is active, so it can be called every
        /// tick.
        /// </summary>
        private void StopClimbing()
        {
            if (!climbing && !gravityOff)
            {
                return;
            }
            climbing = false;
            wallVelocity = Vector3.zero;
            SetGravity(true);
            ReleaseFacing();
        }

        /// <summary>
        /// FindWall only accepts normals with |y| below 0.6, so the horizontal part is at least 0.8
        /// long before it is normalized.
        /// </summary>
        private static Vector3 WallInto(RaycastHit wall)
        {
            Vector3 n = wall.normal;
            n.y = 0f;
            return (-n).normalized;
        }

        /// <summary>
        /// Adds or removes one anti-gravity grant. gravityOff guards it, so repeated calls never
        /// stack the shared counter or take it below what this state added.
        /// </summary>
        private void SetGravity(bool on)
        {
            if (!hasCharacterMotor || gravityOff == !on)
            {
                return;
            }
            gravityOff = !on;
            CharacterGravityParameters p = characterMotor.gravityParameters;
            p.channeledAntiGravityGranterCount += on ? -1 : 1;
            characterMotor.gravityParameters = p;
        }

        private void FaceWall()
        {
            if (!hasCharacterDirection)
            {
                return;
            }
            // The first call saves the turn speed and sets it to zero so the body's own turning
            // cannot rotate it away from the wall; ReleaseFacing restores it.
            if (normalTurnSpeed < 0f)
            {
                normalTurnSpeed = characterDirection.turnSpeed;
                characterDirection.turnSpeed = 0f;
            }
            characterDirection.moveVector = intoWall;
            characterDirection.forward = intoWall;
        }

        private void ReleaseFacing()
        {
            if (normalTurnSpeed >= 0f && hasCharacterDirection)
            {
                characterDirection.turnSpeed = normalTurnSpeed;
            }
            normalTurnSpeed = -1f;
        }

        /// <summary>
        /// Order of preference: the current wall, then the handed-over wall, then horizontal move
        /// input, then horizontal aim. It can return zero, which FindWall treats as no wall.
        /// </summary>
        private Vector3 WallDirection()
        {
            if (climbing)
            {
                return intoWall;
            }
            if (resumeWall.sqrMagnitude > 0.01f)
            {
                return resumeWall;
            }
            Vector3 along = moveVector;
            along.y = 0f;
            if (along.sqrMagnitude < 0.01f && hasInputBank)
            {
                along = inputBank.aimDirection;
                along.y = 0f;
            }
            return along;
        }

        /// <summary>
        /// Proxies have no input, so a climb is inferred from three things. The body must be in the
        /// air and not falling faster than a limit, which is 2 when starting and climb speed + 1.5
        /// while already climbing. A wall ray along the current wall or the facing must also hit.
        /// wallVelocity is the estimated velocity with its into-wall part removed.
        /// </summary>
        private void UpdateRemoteClimbing(bool winged)
        {
            bool wasClimbing = climbing;
            climbing = false;
            float maxFallSpeed = wasClimbing ? ClimbSpeed() + remoteFallMargin : remoteStickSpeed;
            if (!winged && hasCharacterMotor && !characterMotor.isGrounded
                && estimatedVelocity.y >= -maxFallSpeed)
            {
                Vector3 along = wasClimbing ? intoWall
                    : hasCharacterDirection ? characterDirection.forward : transform.forward;
                if (FindWall(chestHeight, along, out RaycastHit wall))
                {
                    climbing = true;
                    Vector3 into = WallInto(wall);
                    intoWall = wasClimbing
                        ? Vector3.Slerp(intoWall, into, 1f - Mathf.Exp(-wallTurnRate * Time.fixedDeltaTime)).normalized
                        : into;
                    wallVelocity = estimatedVelocity - intoWall
                        * Vector3.Dot(estimatedVelocity, intoWall);
                    if (!wasClimbing)
                    {
                        targetHeading = 0;
                        snapHeading = true;
                    }
                }
            }
            if (!climbing)
            {
                wallVelocity = Vector3.zero;
                if (wasClimbing)
                {
                    ReleaseFacing();
                }
            }
        }

        /// <summary>
        /// Casts a horizontal ray from the given height above the feet, reaching the capsule radius
        /// plus climbWallDistance, against world geometry only. A hit counts only if its normal has
        /// |y| below 0.6, so floors, ceilings and gentle slopes are rejected.
        /// </summary>
        private bool FindWall(float height, Vector3 direction, out RaycastHit hit)
        {
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.01f || !hasCharacterMotor)
            {
                hit = default;
                return false;
            }
            Vector3 origin = characterBody.footPosition + Vector3.up * height;
            float distance = characterMotor.capsuleRadius + ZabuzaStaticValues.climbWallDistance;
            return Physics.Raycast(origin, direction.normalized, out hit, distance,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && Mathf.Abs(hit.normal.y) < maxWallNormalUp;
        }

        /// <summary>Where the body faces: the climb, else an aim not against the wall.</summary>
        private void UpdateHeading(bool moving)
        {
            Vector3 face = Vector3.zero;
            if (moving)
            {
                face = wallVelocity;
            }
            else if (characterBody && characterBody.shouldAim && hasInputBank)
            {
                Vector3 aim = inputBank.aimDirection;
                Vector3 along = aim - intoWall * Vector3.Dot(aim, intoWall);
                if (along.magnitude >= aimAlongWall)
                {
                    face = along;
                }
            }
            if (face.sqrMagnitude >= 0.0001f)
            {
                Vector3 right = Vector3.Cross(Vector3.up, intoWall);
                // 0 points straight up the wall. Moving to the body's right gives -90 and moving
                // straight down gives ±180.
                targetHeading = Mathf.Atan2(-Vector3.Dot(face, right), face.y) * Mathf.Rad2Deg;
            }
            if (snapHeading)
            {
                heading = targetHeading;
                snapHeading = false;
            }
        }

        private void TurnOnWall()
        {
            if (!climbing)
            {
                return;
            }
            // MoveTowardsAngle takes the short way round at 720 degrees per second, and DeltaAngle
            // wraps the result back into -180..180.
            heading = Mathf.DeltaAngle(0f, Mathf.MoveTowardsAngle(heading, targetHeading, headingTurnRate * Time.deltaTime));
            Animator animator = modelAnimator;
            if (HasHeadingParameter(animator))
            {
                animator.SetFloat(wallHeadingParameter, heading);
            }
        }

        /// <summary>
        /// Crossfades only when the wanted state changes. Leaving a climb plays releaseState, and a
        /// state missing from the animator counts as no state.
        /// </summary>
        private void UpdateWallAnimation()
        {
            Animator animator = modelAnimator;
            bool moving = wallVelocity.magnitude > stillSpeed;
            string state = null;
            if (climbing)
            {
                UpdateHeading(moving);
                string wanted = moving ? runState : hangState;
                if (HasState(animator, wanted))
                {
                    state = wanted;
                }
            }
            if (state != wallAnimation)
            {
                if (state != null || wallAnimation != null)
                {
                    PlayCrossfade(wallLayer, state ?? releaseState, 0.15f);
                }
                wallAnimation = state;
            }
            if (state != null && moving && animator)
            {
                // Playback rate follows speed relative to climb speed, clamped to 0.3..1.5. For
                // example, 3 units per second against a climb speed of 6 plays at 0.5.
                float full = Mathf.Max(1f, ClimbSpeed());
                animator.SetFloat(wallRunRate, Mathf.Clamp(wallVelocity.magnitude / full, 0.3f, 1.5f));
            }
        }

        private static bool HasState(Animator animator, string state)
        {
            if (!animator)
            {
                return false;
            }
            int layer = animator.GetLayerIndex(wallLayer);
            return layer >= 0 && animator.HasState(layer, Animator.StringToHash(state));
        }

        private bool HasHeadingParameter(Animator animator)
        {
            if (!animator)
            {
                return false;
            }
            if (headingParameterFound == 0)
            {
                headingParameterFound = -1;
                foreach (AnimatorControllerParameter p in animator.parameters)
                {
                    if (p.name == wallHeadingParameter)
                    {
                        headingParameterFound = 1;
                    }
                }
            }
            return headingParameterFound > 0;
        }
    }
}
