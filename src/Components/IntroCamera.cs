/*
 * Drives a scripted intro camera for one body from keyframed shots placed around the body's feet
 * and flat forward direction. The caller feeds elapsed time to Update each frame. Until it has
 * claimed one, Update looks for a camera rig that targets and is viewed by the body, turns off
 * that rig's fading and installs a Stand as the override camera. The Stand forwards state requests
 * to GetCameraState, which samples the shots, scales offsets by model size and keeps the camera in
 * front of world geometry. Release hands control back with a blend and destroys the Stand, which
 * also removes itself once the body is gone.
 */
using System.Reflection;
using RoR2;
using UnityEngine;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
    public class IntroCamera
    {
        const float clearEnough = 0.6f;
        /// <summary>
        /// Read by reflection; if the field is not found, ScreenClear goes by fadeCount alone.
        /// </summary>
        static readonly FieldInfo fadeAlpha = typeof(FadeToBlackManager).GetField("alpha", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public);
        /// <summary>
        /// Private rig state that Release overwrites to set where its blend back starts; it is
        /// skipped if not found.
        /// </summary>
        static readonly FieldInfo lerpCameraState = typeof(CameraRigController).GetField("lerpCameraState", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

        /// <summary>
        /// Yaw is in degrees around world up from the forward direction, distance and height place
        /// the camera, look is the aim height, and ahead and aside shift the anchor along forward
        /// and sideways.
        /// </summary>
        public struct Shot
        {
            public float time;
            public float yaw;
            public float distance;
            public float height;
            public float look;
            public float fov;
            public float ahead;
            public float aside;

            public Shot(float time, float yaw, float distance, float height, float look, float fov = 60f, float ahead = 0f, float aside = 0f)
            {
                this.time = time;
                this.yaw = yaw;
                this.distance = distance;
                this.height = height;
                this.look = look;
                this.fov = fov;
                this.ahead = ahead;
                this.aside = aside;
            }
        }

        /// <summary>
        /// True only while no fade is active and the fade alpha, when readable, is at most 0.6.
        /// </summary>
        public static bool ScreenClear()
        {
            if (FadeToBlackManager.fadeCount > 0) return false;
            return fadeAlpha == null || (float)fadeAlpha.GetValue(null) <= clearEnough;
        }

        class Stand : MonoBehaviour, ICameraStateProvider
        {
            IntroCamera owner;
            GameObject body;

            public static Stand Create(IntroCamera owner, GameObject body)
            {
                Stand s = new GameObject("IntroCamera").AddComponent<Stand>();
                s.owner = owner;
                s.body = body;
                return s;
            }

            void Update()
            {
                if (!body) Destroy(gameObject);
            }

            public void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState) => owner.GetCameraState(ref cameraState);
            /// <summary>
            /// The player can still move, while mouse look and the HUD stay off.
            /// </summary>
            public bool IsUserLookAllowed(CameraRigController cameraRigController) => false;
            public bool IsUserControlAllowed(CameraRigController cameraRigController) => true;
            public bool IsHudAllowed(CameraRigController cameraRigController) => false;
        }

        readonly GameObject body;
        readonly Vector3 feet;
        readonly Vector3 forward;
        readonly Shot[] shots;
        /// <summary>
        /// World y scale of the body's model, or 1 when there is none; it enlarges close shots.
        /// </summary>
        readonly float scale;
        /// <summary>
        /// Shots at a distance of 4 or less are fully scaled by the model and shots from 10 on are
        /// not scaled at all; for example, with scale 2 and distance 7 the smoothstep gives 0.5 and
        /// size 1.5.
        /// </summary>
        const float scaledUpTo = 4f;
        const float unscaledFrom = 10f;
        CameraRigController rig;
        Stand stand;
        bool released;
        float time;
        public Vector3 track;
        public float trackWeight;

        public IntroCamera(GameObject body, Vector3 feet, Vector3 forward, params Shot[] shots)
        {
            this.body = body;
            this.feet = feet;
            forward.y = 0f;
            this.forward = forward.sqrMagnitude > 0.001f ? forward.normalized : Vector3.forward;
            this.shots = shots;
            ModelLocator locator = body ? body.GetComponent<ModelLocator>() : null;
            scale = locator && locator.modelTransform ? locator.modelTransform.lossyScale.y : 1f;
        }

        /// <summary>
        /// When set, shots ignore the model scale.
        /// </summary>
        public bool unscaled;

        /// <summary>
        /// Time is stored on every call, but a rig is searched for only until one is claimed or
        /// Release has run; rigs that already have an override are skipped, and this override cuts
        /// in with no blend.
        /// </summary>
        public void Update(float time)
        {
            this.time = time;
            if (rig || released) return;
            foreach (CameraRigController candidate in CameraRigController.readOnlyInstancesList)
            {
                if (!candidate || candidate.target != body || candidate.hasOverride) continue;
                if (!Own(candidate)) continue;
                rig = candidate;
                rig.enableFading = false;
                stand = Stand.Create(this, body);
                rig.SetOverrideCam(stand, 0f);
                return;
            }
        }

        bool Own(CameraRigController candidate)
        {
            CharacterBody viewed = candidate.viewer ? candidate.viewer.GetCurrentBody() : null;
            return viewed && viewed.gameObject == body;
        }

        public void Release(float blend)
        {
            released = true;
            if (rig)
            {
                rig.enableFading = true;
                if (stand && rig.IsOverrideCam(stand))
                {
                    // The override is cleared while the rig's state faces forward; the saved intro
                    // view is then written into the blend start and the current state, so the
                    // blend of blend seconds begins where the intro camera was.
                    CameraState current = rig.currentCameraState;
                    CameraState reset = current;
                    reset.rotation = Quaternion.LookRotation(forward);
                    rig.currentCameraState = reset;
                    rig.SetOverrideCam(null, blend);
                    if (lerpCameraState != null) lerpCameraState.SetValue(rig, current);
                    rig.currentCameraState = current;
                }
                rig = null;
            }
            if (stand) Object.Destroy(stand.gameObject);
            stand = null;
        }

        void GetCameraState(ref CameraState cameraState)
        {
            Shot shot = Sample(time);
            float size = unscaled ? 1f : Mathf.Lerp(scale, 1f, Mathf.SmoothStep(0f, 1f, (shot.distance - scaledUpTo) / (unscaledFrom - scaledUpTo)));
            Vector3 side = Vector3.Cross(Vector3.up, forward);
            Vector3 anchor = feet + (forward * shot.ahead + side * shot.aside) * size;
            Vector3 point = anchor + Vector3.up * (shot.look * size);
            // Yaw 0 puts the camera distance units along forward from the anchor, looking back at
            // the body; the offsets, the height and the aim height are all multiplied by size.
            Vector3 position = anchor + (Quaternion.AngleAxis(shot.yaw, Vector3.up) * forward * shot.distance + Vector3.up * shot.height) * size;

            Vector3 away = position - point;
            float length = away.magnitude;
            // A sweep of radius 0.3 from the aim point toward the camera pulls the camera in to
            // the first world hit, but never closer than 0.8.
            if (length > 0.01f && Physics.SphereCast(point, 0.3f, away / length, out RaycastHit hit, length, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                position = point + (away / length) * Mathf.Max(0.8f, hit.distance);

            // A trackWeight above 0 swings the aim toward track, fully at 1.
            if (trackWeight > 0f) point = Vector3.Lerp(point, track, Mathf.Clamp01(trackWeight));

            cameraState.position = position;
            cameraState.rotation = Quaternion.LookRotation(point - position);
            cameraState.fov = shot.fov;
        }

        /// <summary>
        /// With no shots a default view is used; before the first shot or after the last, that end
        /// shot holds. Between two shots every field is smoothstep-blended, so distances 10 and 4
        /// at times 0 and 2 give 7 at time 1.
        /// </summary>
        Shot Sample(float t)
        {
            if (shots.Length == 0) return new Shot(0f, 0f, 6f, 1.2f, 1f);
            if (t <= shots[0].time) return shots[0];
            for (int i = 1; i < shots.Length; i++)
            {
                Shot next = shots[i];
                if (t >= next.time) continue;
                Shot prev = shots[i - 1];
                float blend = Mathf.SmoothStep(0f, 1f, (t - prev.time) / Mathf.Max(0.001f, next.time - prev.time));
                return new Shot(t,
                    Mathf.Lerp(prev.yaw, next.yaw, blend),
                    Mathf.Lerp(prev.distance, next.distance, blend),
                    Mathf.Lerp(prev.height, next.height, blend),
                    Mathf.Lerp(prev.look, next.look, blend),
                    Mathf.Lerp(prev.fov, next.fov, blend),
                    Mathf.Lerp(prev.ahead, next.ahead, blend),
                    Mathf.Lerp(prev.aside, next.aside, blend));
            }
            return shots[shots.Length - 1];
        }
    }
}
