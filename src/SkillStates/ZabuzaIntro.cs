using System;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using ZabuzaMod;
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Survivors.Zabuza.SkillStates
{
    /// <summary>
    /// Zabuza's opening scene: his sword flies into a tree, he appears behind it, takes it out,
    /// jumps down in front of the player, lands and says his name.
    /// The player can leave it early by moving or using a skill once skippableAfter has passed.
    /// </summary>
    public class ZabuzaIntro : BaseState
    {
        // The tree and the sword's resting place are placed first, measured from where the player
        // stands; Zabuza's own spot is then derived from where the sword ends up.
        private const float maxWait = 6f; // longest wait for the screen to clear before the scene starts anyway
        private const float standBack = 1.5f; // metres the tree stands behind the player
        private const float trunkAside = 1.45f; // metres the tree stands to the player's right
        private const float treeScale = 1.17f;
        private const float flightTime = 0.9f;
        private const int spins = 3;
        private const float flightFrom = 15f; // metres from the tree, along his line, that the blade is drawn from

        // the blade enters the trunk this much short of its widest point...
        private const float cutPast = 0.06f;

        // ...and its tip comes out past the far side of the trunk by this much
        private const float tipOut = 0.12f;

        private const float spinWay = 1f;

        // how far to his right he stands from the grip
        private const float feetTowardBlade = 0.15f;

        // the most he will turn his feet, whichever way he is going
        private const float maxFeetTurn = 40f;

        // the hum the blade makes as it flies - Huntress M2's own loop
        private const string flightLoop = "Play_huntress_m2_flight_loop";
        private const string flightLoopStop = "Stop_huntress_m2_flight_loop";
        private const float appearAt = 1.35f;
        private const float turnAt = 2.5f; // turns to face the player
        private const float turnTime = 0.45f;
        private const float jumpAt = 3.35f;
        private const float jumpTime = 0.55f;
        private const float jumpHeight = 1.2f;
        private const float landAt = 3.9f;
        private const float pointLength = 1.75f;
        private const float duration = 5.8f;
        private const float skippableAfter = 1.1f;
        private const float treeFade = 0.8f;

        private CharacterModel characterModel;
        private AimAnimator aimAnimator;
        private IntroCamera introCamera;

        // The body transform is the pivot of the capsule, above the ground, so the model base is
        // moved by hand and restored from these on exit.
        private Transform modelBase;
        private Vector3 baseLocalPosition;
        private Quaternion baseLocalRotation;

        private Transform bladeBone;

        // feet measured rather than assumed, so he stands on them whichever way he faces
        private Transform model;
        private Transform footL, footR;
        private Vector3 lastFacing;
        private Vector3 feetMiddle;
        private Vector3 feetLine;
        private bool feetKnown;

        // everything is measured once, from where the player stands
        private Vector3 feet;
        private Vector3 forward;
        private Vector3 right;

        private bool hidden;
        private bool showing;
        private float showStart;

        private GameObject tree;
        private Vector3 trunk;
        private GameObject sword;
        private Vector3 swordFrom;
        private Vector3 swordAt; // where the sword rests in the trunk
        private Quaternion swordTurn;
        private Vector3 swordMiddle; // blade centre, in the sword's own space
        private Vector3 standAt;
        private Vector3 impactAt;
        private bool stuck;
        private bool appeared;
        private bool jumped;
        private bool landed;
        private bool pointed;

        private float ShowTime => fixedAge - showStart;

        public override void OnEnter()
        {
            base.OnEnter();
            feet = characterBody.footPosition;

            Vector3 facing = characterDirection ? characterDirection.forward : transform.forward;
            facing.y = 0f;
            facing = facing.sqrMagnitude > 0.001f ? facing.normalized : Vector3.forward;
            // forward points from the tree to the player; he starts facing -forward, away from the
            // player.
            forward = AwayFromTree(facing);
            right = Vector3.Cross(Vector3.up, forward).normalized;

            model = GetModelTransform();
            characterModel = model ? model.GetComponent<CharacterModel>() : null;

            // He stays hidden while the sword flies and is only shown once he appears behind the tree.
            if (characterModel)
            {
                // A counter rather than a flag; Reveal gives back exactly the one added here,
                // guarded by hidden, so calling it again from OnExit cannot undo it twice.
                characterModel.invisibilityCount += 1;
                hidden = true;
            }

            aimAnimator = GetAimAnimator();
            if (aimAnimator)
            {
                aimAnimator.enabled = false;
            }

            modelBase = modelLocator ? modelLocator.modelBaseTransform : null;
            if (modelBase)
            {
                baseLocalPosition = modelBase.localPosition;
                baseLocalRotation = modelBase.localRotation;
            }

            ChildLocator locator = model ? model.GetComponent<ChildLocator>() : null;
            bladeBone = locator ? locator.FindChild("Blade") : null;

            footL = locator ? locator.FindChild("FootL") : null;
            footR = locator ? locator.FindChild("FootR") : null;
            lastFacing = -forward;

            if (characterDirection)
            {
                // everything he does during the scene is placed by hand
                characterDirection.moveVector = Vector3.zero;
                characterDirection.forward = -forward;
            }

            PlaceProps(locator);

            // Every camera move is placed by hand, from where the player stands.
            Vector3 toStand = standAt - feet;
            float standDist = -Vector3.Dot(toStand, forward);
            float standUp = toStand.y;
            float trunkAcross = Vector3.Dot(trunk - feet, right);
            float trunkDist = -Vector3.Dot(trunk - feet, forward);
            float trunkHeight = trunk.y - feet.y;
            introCamera = new IntroCamera(gameObject, feet, forward, new[]
            {
                // 0-1 the sword flies and cuts into the trunk
                new IntroCamera.Shot(0f, -62f, 7f, trunkHeight + 5.0f, trunkHeight + 0f, 58f, -trunkDist, trunkAcross),
                // 1-1.3 the sword in the trunk
                new IntroCamera.Shot(1f, -70f, 6.5f, trunkHeight + 2.5f, trunkHeight + 0.2f, 52f, -trunkDist, trunkAcross),
                // 1.3-2.5 eye level as he appears
                new IntroCamera.Shot(1.3f, -24f, 2.8f, standUp - 1.5f - 0.8f, standUp + 1.8f, 60f, -standDist, 0f),
                // 2.5-3.05 the turn
                new IntroCamera.Shot(turnAt, -18f, 2.6f, standUp - 1.5f - 0.7f, standUp + 1.9f, 58f, -standDist, 0f),
                // 3.05-3.35 up close before the jump
                new IntroCamera.Shot(jumpAt-0.3f, -14f, 3.2f, standUp - 1.6f, standUp + 0.9f, 55f, -standDist, 0f),
                // the jump
                new IntroCamera.Shot(jumpAt, -10f, 3.0f, standUp - 1.5f, standUp + 1f, 52f, -standDist, 0f),
                // landing - low, looking up at him
                new IntroCamera.Shot(landAt, 20f, 6.5f, 1.6f, 1.6f - 0.2f, 55f, -standDist * 0.4f, 0f),
                // pulls back
                new IntroCamera.Shot(4.3f, 12f, 4.2f, 1.75f, 1.9f, 46f, 0f, 0f),
                // settles
                new IntroCamera.Shot(5.3f, 6f, 2.6f, 1.6f + 0.45f, 1.6f + 0.4f, 36f, 0f, 0f),
                // held there by the end
                new IntroCamera.Shot(duration, -165f, 7f, 2.4f, 1.6f + 0.4f, 55f, 0f, 0)
            })
            { unscaled = true };

            if (NetworkServer.active)
            {
                characterBody.AddBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility);
            }

            if (isAuthority && characterMotor)
            {
                characterMotor.velocity = Vector3.zero;
            }
        }

        // The first direction, starting from the player's own facing, with room clear for the
        // tree and behind the player.
        private Vector3 AwayFromTree(Vector3 facing)
        {
            // Tried in this order, so the player's own facing wins whenever it has room; if none
            // does, the facing is used as it is.
            foreach (float turn in new[] { 0f, 60f, -60f, 120f, -120f, 180f })
            {
                Vector3 away = Quaternion.AngleAxis(turn, Vector3.up) * facing;
                Vector3 to = Vector3.Cross(Vector3.up, away).normalized;
                // Cast from 1.5 above the feet so low ground clutter does not block the
                // check.
                Vector3 at = feet + Vector3.up * 1.5f;
                Vector3 goal = -away * standBack + to * trunkAside;

                bool trunkClear = !Physics.Raycast(at, goal.normalized, goal.magnitude + 1f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
                bool behindClear = !Physics.Raycast(at, -away, 2.3f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
                if (trunkClear && behindClear)
                {
                    return away;
                }
            }

            return facing;
        }

        private void PlaceProps(ChildLocator locator)
        {
            Vector3 standOn = feet - forward * standBack + right * trunkAside;
            RaycastHit hit;
            if (Physics.Raycast(standOn + Vector3.up * 3f, Vector3.down, out hit, 10f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                standOn = hit.point;
            }

            // sunk a little into the ground
            standOn += Vector3.down * 0.25f;
            trunk = standOn + Vector3.up * 2.80f;

            // radius of the trunk where the sword goes in
            float trunkRadius = 0.5f;
            if (ZabuzaAssets.treePrefab)
            {
                tree = UnityEngine.Object.Instantiate(ZabuzaAssets.treePrefab, standOn, Quaternion.LookRotation(forward));
                tree.transform.localScale = Vector3.one * treeScale;
                Transform bladeSpot = tree ? tree.transform.Find("SwordSpot") : null;
                if (bladeSpot)
                {
                    // The spot's x scale stands for the trunk's radius there.
                    trunkRadius = bladeSpot.localScale.x * treeScale;

                    // moved so the sword spot sits straight over where the tree was placed
                    Vector3 anchor = bladeSpot.position - standOn;
                    anchor.y = 0f;
                    // Only the horizontal offset is removed, so the tree keeps its height on the
                    // ground.
                    tree.transform.position -= anchor;
                    trunk = bladeSpot.position;
                }
            }

            swordTurn = Quaternion.LookRotation(right, Vector3.up);
            float bladeHalfWidth = 0.16f;
            float bladeLength = 1.64f;
            var gripAt = new Vector3(0f, 0f, -0.42f);

            swordMiddle = new Vector3(0f, 0f, 0.5f);
            if (ZabuzaAssets.swordPropPrefab)
            {
                sword = UnityEngine.Object.Instantiate(ZabuzaAssets.swordPropPrefab);
                sword.transform.localScale = Vector3.one * treeScale;

                // his own blade's material
                Renderer fromHim = locator ? locator.FindChildComponent<Renderer>("ZabuzaSword") : null;
                Renderer bladeRenderer = sword.GetComponent<Renderer>();
                if (fromHim && bladeRenderer && fromHim.sharedMaterial)
                {
                    bladeRenderer.sharedMaterial = fromHim.sharedMaterial;
                }

                // measured on the asset rather than guessed
                Transform tip = sword.transform.Find("Tip");
                Transform grip = sword.transform.Find("Handle");
                MeshFilter mesh = sword.GetComponent<MeshFilter>();
                if (tip)
                {
                    bladeLength = tip.localPosition.z * treeScale;
                }
                if (grip)
                {
                    gripAt = grip.localPosition * treeScale;
                }
                if (mesh && mesh.sharedMesh)
                {
                    Bounds bounds = mesh.sharedMesh.bounds;
                    bladeHalfWidth = bounds.max.x * treeScale;
                    swordMiddle = new Vector3(0f, 0f, bounds.center.z * treeScale);
                }

                // Kept inactive until the scene starts, so it is not seen during the wait.
                sword.SetActive(false);
            }

            // the sword enters the trunk this far in front of its axis
            float enter = Mathf.Max(0f, bladeHalfWidth -  cutPast);
            Vector3 axis = trunk + forward * enter;
            // The square root is the half-chord of the trunk's circle at depth enter; e.g. radius
            // 0.5 and enter 0.1 give about 0.49. The floor of 0.01 keeps the root real when enter
            // exceeds the radius, so the chord never drops below 0.1.
            float crossed = Mathf.Sqrt(Mathf.Max(0.01f, trunkRadius * trunkRadius - enter * enter));
            // the tip comes out just past the trunk's far side
            Vector3 tipThrough = axis + right * (crossed + tipOut);
            // The sword's pivot sits a blade length back from the tip along right, so the tip
            // lands tipOut past the far side of the trunk.
            swordAt = tipThrough - right * bladeLength;
            impactAt = trunk + forward * trunkRadius;

            // where he has to stand to hold it by the grip
            // His spot is built from the resting sword, so moving the tree or changing the sword's
            // size moves him with it.
            standAt = swordAt
                + swordTurn * gripAt
                + right * feetTowardBlade
                + Vector3.up * cutPast;
            swordFrom = swordAt + forward * flightFrom + Vector3.up * 0.6f;
        }

        public override void Update()
        {
            base.Update();

            // The model and camera move every frame from render time (age), while events are
            // triggered from fixedAge in FixedUpdate.
            float showTime = showing ? age - showStart : 0f;
            FlySword(showTime);
            PlaceHim(showTime);
            introCamera.Update(showTime);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority && characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                // Only downward velocity is kept, so he can settle to the ground but not drift or
                // rise.
                characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);
            }

            if (characterDirection)
            {
                characterDirection.moveVector = Vector3.zero;
            }

            // Waits until the screen is clear (or maxWait runs out) before the scene starts.
            if (!showing)
            {
                // Holds here every fixed step until the screen clears; after maxWait the scene
                // starts anyway.
                if (!IntroCamera.ScreenClear() && fixedAge < maxWait)
                {
                    return;
                }

                showing = true;
                showStart = fixedAge;
                Util.PlaySound(ZabuzaSounds.swing, gameObject);

                if (sword)
                {
                    sword.SetActive(true);
                    Util.PlaySound(flightLoop, sword);
                }
            }

            float t = ShowTime;

            // Once, when the blade arrives in the trunk.
            if (!stuck && t >= flightTime)
            {
                Stick();
            }

            if (!appeared && t >= appearAt)
            {
                Appear();
            }
            if (!jumped && t >= jumpAt)
            {
                Jump();
            }
            if (!landed && t >= landAt)
            {
                Land();
            }

            // Shortly after landing he points and says his name.
            if (!pointed && t >= (landAt + 0.15f))
            {
                pointed = true;
                PlayCrossfade("FullBody, Override", "Point", "Roll.playbackRate", 1.8375f, 0.1f);
                StormVoice.Say(gameObject, ZabuzaVoiceLines.Intro, 1f, true);
            }

            if (!isAuthority)
            {
                return;
            }

            // the scene plays out, but the player may leave it once skippableAfter has passed
            if (t >= duration || (t >= skippableAfter && WantsToGo()))
            {
                outer.SetNextStateToMain();
            }
        }

        // The sword flies from swordFrom to its place in the tree along a soft arc, spinning.
        private void FlySword(float t)
        {
            if (!sword || stuck)
            {
                return;
            }

            float through = Mathf.Clamp01(t / flightTime);
            // The sine adds 0.3 m at the midpoint and nothing at either end, so the arc starts at
            // swordFrom and ends at swordAt.
            Vector3 at = Vector3.Lerp(swordFrom, swordAt, through) + Vector3.up * (Mathf.Sin(through * Mathf.PI) * 0.3f); // one soft arc

            // the spin eases out towards the stop
            Quaternion turn = Quaternion.AngleAxis(360f * spins * (1f - through) * (1f - through * 0.3f), Vector3.up) * swordTurn;

            // rotated about the blade's centre rather than its pivot
            Vector3 middle = at + swordTurn * swordMiddle;
            // Placing the pivot at middle minus the turned offset keeps the blade's centre on the
            // arc while it spins.
            sword.transform.SetPositionAndRotation(middle - turn * swordMiddle, turn);
            introCamera.track = middle;
            introCamera.trackWeight = 0.7f;
        }

        private void Stick()
        {
            stuck = true;
            introCamera.trackWeight = 0f;

            if (sword)
            {
                Util.PlaySound(flightLoopStop, sword);
                sword.transform.SetPositionAndRotation(swordAt, swordTurn);
                // Added only once, since stuck stops this from running again.
                sword.AddComponent<Quiver>();

                if (tree)
                {
                    sword.transform.SetParent(tree.transform, true);
                }
            }

            Util.PlaySound(ZabuzaSounds.slam, gameObject);

            if (ZabuzaAssets.leafFallPrefab)
            {
                // The leaf effect cleans itself up after six seconds, whether or not the state
                // ended.
                UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(ZabuzaAssets.leafFallPrefab, impactAt, Quaternion.identity), 6f);
            }
            if (tree)
            {
                Quiver shake = tree.AddComponent<Quiver>();
                shake.strength = 0.6f;
            }

            ShakeEmitter.CreateSimpleShakeEmitter(impactAt, new Wave {amplitude = 1.5f, frequency = 18f, cycleOffset = 0f }, 0.3f, 25f, true);
        }

        private void Appear()
        {
            appeared = true;
            Reveal();
            // The blade on his model stays hidden while the prop still sits in the tree.
            HideSword.Set(GetModelTransform(), true, bladeBone);

            if (ZabuzaAssets.vanishEffect)
            {
                EffectManager.SpawnEffect(ZabuzaAssets.vanishEffect, new EffectData
                {
                    origin = standAt + Vector3.up * 1.1f,
                    scale = 1f
                }, false);
            }
            Util.PlaySound(ZabuzaSounds.mist, gameObject);
        }

        private void Jump()
        {
            jumped = true;

            // he carries the sword off with him
            if (sword)
            {
                // The prop goes as his own blade comes back, so only one sword shows.
                sword.SetActive(false);
            }
            HideSword.Set(GetModelTransform(), false, bladeBone);

            PlayCrossfade("FullBody, Override", "Arrive", "Roll.playbackRate", 0.63f, 0.05f);
            Util.PlaySound(ZabuzaSounds.swing, gameObject);
        }

        private void Land()
        {
            landed = true;
            if (ZabuzaAssets.slamEffect)
            {
                EffectManager.SpawnEffect(ZabuzaAssets.slamEffect, new EffectData
                {
                    origin = feet,
                    scale = 3f
                }, false);
            }
            Util.PlaySound(ZabuzaSounds.slam, gameObject);
        }

        // Stands at standAt turning to face the player, then jumps in an arc back to where the
        // player stood. Untouched until he has appeared.
        private void PlaceHim(float t)
        {
            if (!modelBase || !appeared)
            {
                return;
            }

            MeasureFeet();

            Vector3 feetAt;
            Vector3 facing;
            float weight = 1f;

            if (!jumped)
            {
                feetAt = standAt;
                float t0 = Mathf.Clamp01((t - turnAt) / turnTime);
                // Starts facing away (180 degrees from forward) and eases round to face forward
                // over turnTime after turnAt.
                facing = Quaternion.AngleAxis(180f * (1f - Mathf.SmoothStep(0f, 1f, t0)), Vector3.up) * forward;
            }
            else if (t < landAt)
            {
                float j = Mathf.Clamp01((t - jumpAt) / jumpTime);
                // 4.8·j·(1−j) peaks at 1.2 m at j = 0.5, matching jumpHeight, and is zero at both
                // ends so he leaves standAt and lands on the player's spot.
                feetAt = Vector3.Lerp(standAt, feet, j) + Vector3.up * (4.8f * j * (1f - j));
                facing = forward;
                // The feet correction fades out over the jump, so by landing the body sits on its
                // own pivot again.
                weight = 1f - j;
            }
            else
            {
                // After landing the model goes back to its own place and facing.
                modelBase.localPosition = baseLocalPosition;

                if (characterDirection)
                {
                    characterDirection.forward = forward;
                }

                return;
            }

            Vector3 feetOffset = Vector3.zero;
            if (feetKnown)
            {
                Vector3 across = Quaternion.LookRotation(facing) * feetLine;
                across.y = 0f;
                // Below 2 cm the feet overlap in this view and the angle would be unstable, so no
                // turn is applied.
                if (across.sqrMagnitude > 0.0004f)
                {
                    // turns his feet line towards the player's right or left, whichever is nearer
                    float want = Mathf.Clamp(Vector3.SignedAngle(across, Vector3.Dot(across, right) >= 0f ? right : -right, Vector3.up), -maxFeetTurn, maxFeetTurn) * weight;
                    facing = Quaternion.AngleAxis(want, Vector3.up) * facing;
                }

                // and keeps the middle of his feet, not his body's centre, on the spot
                feetOffset = Quaternion.LookRotation(facing) * feetMiddle;
                feetOffset.y = 0f;
                feetOffset *= weight;
            }

            Vector3 bodyAt = modelBase.parent ? modelBase.parent.TransformPoint(baseLocalPosition): baseLocalPosition;
            // Keeps the offset between the body's rest point and the capsule's foot position, so
            // the model base moves by feet alone.
            modelBase.position = feetAt + (bodyAt - characterBody.footPosition) - feetOffset;

            if (characterDirection)
            {
                characterDirection.forward = facing;
            }

            lastFacing = facing;
        }

        // how his feet stand around his model: the middle of the pair and the line between them,
        // measured in a space that turns with his facing.
        private void MeasureFeet()
        {
            if (!model || !footL || !footR)
            {
                return;
            }

            // Feet are measured in the space of the last facing used, so that turning him later
            // with the same feet gives the same result.
            Quaternion inverse = Quaternion.Inverse(Quaternion.LookRotation(lastFacing));
            Vector3 leftFoot = inverse * (footL.position - model.position);
            Vector3 rightFoot = inverse * (footR.position - model.position);

            feetMiddle = (leftFoot + rightFoot) * 0.5f;
            feetLine = rightFoot - leftFoot;
            feetKnown = true;
        }

        private void Reveal()
        {
            if (!hidden)
            {
                return;
            }

            hidden = false;
            if (characterModel)
            {
                characterModel.invisibilityCount -= 1;
            }
        }

        // Anything that takes him out of the scene: moving, jumping, sprinting or a skill.
        private bool WantsToGo()
        {
            if (!inputBank)
            {
                return false;
            }

            // 0.04 is a stick deflection of 0.2, which ignores small drift.
            return inputBank.moveVector.sqrMagnitude > 0.04f
                || inputBank.jump.down || inputBank.sprint.down
                || inputBank.skill1.down || inputBank.skill2.down || inputBank.skill3.down || inputBank.skill4.down;
        }

        public override void OnExit()
        {
            Reveal();
            // Run even when the scene is skipped before Jump, so his blade is never left hidden.
            HideSword.Set(GetModelTransform(), false, bladeBone);

            if (modelBase)
            {
                modelBase.localPosition = baseLocalPosition;
                modelBase.localRotation = baseLocalRotation;
            }
            if (characterDirection)
            {
                characterDirection.forward = forward;
            }

            if (sword)
            {
                Util.PlaySound(flightLoopStop, sword);
                // The loop is stopped first in case the scene ends while the sword is still
                // flying.
                UnityEngine.Object.Destroy(sword);
            }

            // the tree fades rather than vanishing
            if (tree)
            {
                tree.AddComponent<Dissolve>().duration = treeFade;
            }

            if (aimAnimator)
            {
                aimAnimator.enabled = true;
            }

            introCamera.Release(0.6f);

            if (NetworkServer.active)
            {
                // Paired with the buff added in OnEnter; both only on the server.
                characterBody.RemoveBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility);
            }

            // crossfading into an empty clip puts the layer back
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);

            base.OnExit();
        }

        // Nothing but death interrupts the scene until skippableAfter has passed.
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Until the skip delay, only death can interrupt; after it, skills can.
            return (!showing || ShowTime < skippableAfter) ? InterruptPriority.Death : InterruptPriority.Skill;
        }
    }
}
