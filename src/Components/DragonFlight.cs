/*
 * Animates a water dragon that rises from the object's position, arcs over to a line start and
 * then runs straight along the object's forward direction. Start builds a polyline indexed by arc
 * length, moves the model's joints into separate bone frames and attaches spray, mist, light and
 * drip followers. Each Update advances the age and calls Place, which poses them at fixed lags
 * behind a head that moves fast enough to cover the path in the fall time. Splashes fire when the
 * head reaches the end, and End hides everything once the tail has sunk past it. HideSword shrinks
 * a blade in each LateUpdate while it is attached.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RoR2;
using UnityEngine;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
    public class DragonFlight : MonoBehaviour
    {
        /// <summary>
        /// Seconds the dragon spends forming before its head leaves arc length 0; until then HeadAt
        /// is negative.
        /// </summary>
        public const float formTime = 0.35f;
        /// <summary>
        /// Arc length over which bones grow in before the path start and shrink away past its end;
        /// it is also the furthest At extends the path beyond its end.
        /// </summary>
        const float sinkLength = 1.8f;
        const float waveSize = 0.45f;
        const float waveDensity = 0.5f;
        const float waveSpeed = 10f;
        const float riseHeight = 2f;
        const float comeDownFrom = 2f;
        const float massShrinkTime = 0.3f;
        /// <summary>
        /// Seconds between the small splashes spawned while the body is still pouring through the
        /// line end.
        /// </summary>
        const float pourSplashGap = 0.09f;

        readonly List<Bone> bones = new List<Bone>();
        readonly List<Follower> followers = new List<Follower>();
        readonly List<Vector3> path = new List<Vector3>();
        /// <summary>
        /// Cumulative arc length: along[i] is the distance along path from path[0] to path[i], so
        /// along[0] is 0 and the last entry equals pathLength.
        /// </summary>
        readonly List<float> along = new List<float>();
        Transform mass;
        Vector3 massCenter;
        Vector3 lineEnd;
        Vector3 right;
        float bodyLength = 20f;
        float pathLength;
        float speed = 40f;
        float age;
        /// <summary>
        /// Age at which the tail first passed arc length 0, or -1 before that; it starts the 0.3 s
        /// shrink of the mass.
        /// </summary>
        float tailOutAt = -1f;
        bool broken;
        bool done;
        float nextPourSplash;
        /// <summary>
        /// When set, Update keeps the timing and the ending but spawns no splash effects or sound.
        /// </summary>
        public bool quiet;
        public float timeScale = 1f;

        void Start()
        {
            float lineLength = 20f;
            float fallTime = 0.7f;
            // Defaults used when the effect carries no data: a 20 unit line starting 3 units
            // ahead, fallen along in 0.7 s.
            Vector3 lineStart = transform.position + transform.forward * 3f;

            EffectComponent effect = GetComponent<EffectComponent>();
            if (effect && effect.effectData != null)
            {
                // Only a positive scale or genericFloat and a nonzero start replace the defaults,
                // so a sender may set just some of them.
                if (effect.effectData.scale > 0f) lineLength = effect.effectData.scale;
                if (effect.effectData.genericFloat > 0f) fallTime = effect.effectData.genericFloat;
                if (effect.effectData.start != Vector3.zero) lineStart = effect.effectData.start;
            }

            massCenter = transform.position;
            Vector3 direction = transform.forward;
            lineEnd = lineStart + direction * lineLength;
            Vector3 flat = new Vector3(direction.x, 0f, direction.z);
            // When aiming nearly straight up or down, the horizontal offset from the mass to the
            // line start gives the heading; if that is also tiny, world forward is used.
            if (flat.sqrMagnitude < 0.01f) flat = lineStart - massCenter;
            flat.y = 0f;
            flat = flat.sqrMagnitude > 0.001f ? flat.normalized : Vector3.forward;
            // Horizontal sideways axis, shared by the wave offset and the up vector built in
            // Place.
            right = Vector3.Cross(Vector3.up, flat).normalized;

            MakePath(lineStart, direction, flat);
            // For example, a 26 unit path with the default 0.7 s fall time gives a head speed of
            // about 37 units per second; the 0.1 s floor keeps the division finite.
            speed = pathLength / Mathf.Max(0.1f, fallTime);

            // RigBones must run before the drips are attached, because it replaces the default
            // bodyLength that their lags are measured in.
            RigBones();
            Follow(transform.Find("Dragon/Spray"), 0f);
            Follow(transform.Find("Dragon/Mist"), 0.5f);
            Follow(transform.Find("Dragon/Light"), 0f);

            Transform dripPrefab = transform.Find("Dragon/Drip");
            if (dripPrefab)
            {
                float[] trailsAt = { 0.3f, 0.55f, 0.8f };
                foreach (float f in trailsAt)
                {
                    // Three clones trail at 30, 55 and 80 percent of the body length, and the
                    // original drip trails at 12 percent.
                    Follow(Instantiate(dripPrefab.gameObject, transform).transform, bodyLength * f);
                }
                Follow(dripPrefab, bodyLength * 0.12f);
            }

            mass = transform.Find("Mass");
            Transform column = mass ? mass.Find("Column") : null;
            // The Column child is removed; Place scales only the mass itself.
            if (column) Destroy(column.gameObject);

            // Poses everything for age 0 right away, before the first Update.
            Place();
        }

        void MakePath(Vector3 lineStart, Vector3 direction, Vector3 flat)
        {
            // Appends the 25 curve points, the last of which is lineStart, then adds lineEnd and
            // fills along with running distances; pathLength is the curve length plus the straight
            // run of lineLength units.
            Curve(massCenter, lineStart, direction, flat, path);
            path.Add(lineEnd);
            along.Add(0f);
            for (int i = 1; i < path.Count; i++) along.Add(along[i - 1] + Vector3.Distance(path[i - 1], path[i]));
            pathLength = along[along.Count - 1];
        }

        /// <summary>
        /// Samples a cubic Bezier at 25 evenly spaced parameter values from the mass center to
        /// lineStart. The first control point lifts 2 units and leans 1.5 along the heading, and
        /// the second sits 2 units back from lineStart and 1.6 up, so the stream leaves upward and
        /// meets the line along its direction.
        /// </summary>
        static void Curve(Vector3 massCenter, Vector3 lineStart, Vector3 direction, Vector3 flat, List<Vector3> into)
        {
            Vector3 P0 = massCenter;
            Vector3 P1 = massCenter + Vector3.up * 2f + flat * 1.5f;
            Vector3 P2 = lineStart - direction * 2f + Vector3.up * 1.6f;
            const int steps = 24;
            for (int i = 0; i <= steps; i++)
            {
                float t = i / (float)steps;
                float u = 1f - t;
                into.Add(u * u * u * P0 + 3f * u * u * t * P1 + 3f * u * t * t * P2 + t * t * t * lineStart);
            }
        }

        /// <summary>
        /// Length of the curved part alone, using the same heading fallback as Start, so it matches
        /// the curve that an effect with the same inputs builds.
        /// </summary>
        public static float CurveLength(Vector3 massCenter, Vector3 lineStart, Vector3 direction)
        {
            Vector3 flat = new Vector3(direction.x, 0f, direction.z);
            if (flat.sqrMagnitude < 0.01f) flat = lineStart - massCenter;
            flat.y = 0f;
            flat = flat.sqrMagnitude > 0.001f ? flat.normalized : Vector3.forward;
            List<Vector3> prefix = new List<Vector3>();
            Curve(massCenter, lineStart, direction, flat, prefix);
            float length = 0f;
            for (int i = 1; i < prefix.Count; i++) length += Vector3.Distance(prefix[i - 1], prefix[i]);
            return length;
        }

        /// <summary>
        /// Returns the point and unit tangent at arc length s; before the start it clamps to
        /// path[0] with the first segment's direction.
        /// </summary>
        void At(float s, out Vector3 point, out Vector3 tangent)
        {
            if (s <= 0f)
            {
                tangent = (path[1] - path[0]).normalized;
                point = path[0];
                return;
            }
            if (s >= pathLength)
            {
                int last = path.Count - 1;
                tangent = (path[last] - path[last - 1]).normalized;
                // Past the end the point keeps going along the last tangent, capped at sinkLength
                // and scaled by 0.3. For example, 5 units past the end gives min(5,
                // 1.8) * 0.3 = 0.54 units beyond the last point.
                point = path[last] + tangent * Mathf.Min(s - pathLength, sinkLength) * 0.3f;
                return;
            }

            int seg = 1;
            while (seg < along.Count - 1 && along[seg] < s) seg++;
            float segLength = Mathf.Max(0.0001f, along[seg] - along[seg - 1]);
            point = Vector3.Lerp(path[seg - 1], path[seg], (s - along[seg - 1]) / segLength);
            // The tangent spans the points on either side of the segment, clamped at the ends,
            // which smooths the turn between segments.
            Vector3 behind = path[Mathf.Max(0, seg - 2)];
            Vector3 ahead = path[Mathf.Min(path.Count - 1, seg + 1)];
            tangent = (ahead - behind).normalized;
        }

        /// <summary>
        /// Only joints named with _head00 or a _bone-number suffix are rigged; with fewer than 3,
        /// no bones are posed while followers still move.
        /// </summary>
        void RigBones()
        {
            Transform model = transform.Find("Dragon/Model");
            if (!model) return;
            List<Transform> joints = new List<Transform>();
            foreach (Transform t in model.GetComponentsInChildren<Transform>(true))
            {
                if (t.name.EndsWith("_head00") || Regex.IsMatch(t.name, "_bone\\d+$")) joints.Add(t);
            }
            if (joints.Count < 3) return;
            // Orders joints head first by descending z in this object's space, so index 0 is the
            // front.
            joints.Sort((x, y) => transform.InverseTransformPoint(y.position).z.CompareTo(transform.InverseTransformPoint(x.position).z));

            List<Vector3> centers = new List<Vector3>();
            foreach (Transform j in joints) centers.Add(transform.InverseTransformPoint(j.position));
            float front = centers[0].z;
            // Body length is the z span from the front joint to the rearmost one, at least 1.
            bodyLength = Mathf.Max(1f, front - centers[centers.Count - 1].z);

            List<Quaternion> restLocals = new List<Quaternion>();
            List<float> restWorldUniform = new List<float>();
            foreach (Transform j in joints)
            {
                // Each joint's rotation relative to the model, reapplied as its local rotation
                // once the joint hangs under its frame.
                restLocals.Add(Quaternion.Inverse(model.rotation) * j.rotation);
                float uniform = 1f;
                // Product of local x scales from the joint up to, but not including, the model; it
                // is set as the joint's uniform local scale so the joint keeps its size once the
                // frame carries the model's scale.
                for (Transform q = j; q && q != model; q = q.parent) uniform *= q.localScale.x;
                restWorldUniform.Add(uniform);
            }

            for (int i = 0; i < joints.Count; i++)
            {
                Vector3 lo = centers[Mathf.Max(0, i - 1)];
                Vector3 hi = centers[Mathf.Min(centers.Count - 1, i + 1)];
                // Rest direction along the body, from the neighbour behind toward the neighbour in
                // front; each end joint uses itself as one of the two neighbours.
                Vector3 restTangent = (lo - hi).sqrMagnitude > 0.0001f ? (lo - hi).normalized : Vector3.forward;
                Vector3 restRight = Vector3.Cross(restTangent, Vector3.right);

                // Each joint is pulled out of its chain into its own frame under this object, so
                // the frames can be placed independently along the path.
                Transform frame = new GameObject("Frame" + i).transform;
                frame.SetParent(transform, false);
                frame.position = joints[i].position;
                frame.rotation = transform.rotation;
                frame.localScale = model.localScale;
                joints[i].SetParent(frame, false);
                joints[i].localPosition = Vector3.zero;
                joints[i].localRotation = restLocals[i];
                joints[i].localScale = Vector3.one * restWorldUniform[i];

                // behind is the joint's distance back from the front along z and serves as its
                // arc-length lag; restInverse undoes the rest orientation so Place can turn the
                // frame to the path tangent.
                bones.Add(new Bone
                {
                    frame = frame,
                    behind = front - centers[i].z,
                    restInverse = Quaternion.Inverse(Quaternion.LookRotation(restTangent, restRight.sqrMagnitude > 0.0001f ? restRight : Vector3.up)),
                    restScale = model.localScale
                });
            }
        }

        /// <summary>
        /// Reparents the transform keeping its world pose and registers it to ride the path at an
        /// arc-length lag behind the head; missing transforms are skipped.
        /// </summary>
        void Follow(Transform follower, float behind)
        {
            if (!follower) return;
            follower.SetParent(transform, true);
            followers.Add(new Follower { transform = follower, behind = behind });
        }

        /// <summary>
        /// Head arc length, negative until formTime; for example, age 0.45 at speed 40 gives 4
        /// units.
        /// </summary>
        float HeadAt => (age - formTime) * speed;

        void Update()
        {
            if (done) return;
            // timeScale speeds up or slows down only this effect's clock.
            age += Time.deltaTime * timeScale;
            Place();
            float headAt = HeadAt;

            if (quiet)
            {
                // broken is still tracked so that the ending check matches the non-quiet path.
                broken |= headAt >= pathLength;
                if (headAt - bodyLength >= pathLength + sinkLength) End();
                return;
            }

            // Fires once, when the head first reaches the line end: a large splash plus the sound.
            if (!broken && headAt >= pathLength)
            {
                broken = true;
                if (ZabuzaAssets.splashEffect)
                    EffectManager.SpawnEffect(ZabuzaAssets.splashEffect, new EffectData { origin = lineEnd, scale = 5f }, false);
                Util.PlaySound(ZabuzaSounds.splash, gameObject);
            }
            // While the tail has not yet passed the end, small splashes repeat every pourSplashGap
            // seconds.
            if (broken && headAt - bodyLength < pathLength && age >= nextPourSplash)
            {
                nextPourSplash = age + pourSplashGap;
                if (ZabuzaAssets.splashEffect)
                    EffectManager.SpawnEffect(ZabuzaAssets.splashEffect, new EffectData { origin = lineEnd, scale = 2.6f }, false);
            }

            // Ends when the tail is sinkLength past the end, that is, when headAt reaches
            // pathLength plus bodyLength plus 1.8.
            if (headAt - bodyLength >= pathLength + sinkLength) End();
        }

        void Place()
        {
            float headAt = HeadAt;
            float formUp = Mathf.Clamp01(age / formTime);
            // During forming the head instead moves from -1.8 to 0; at half of formTime it is at
            // -0.9, and bones still at negative arc length sit at path[0], scaled by their fade.
            if (headAt < 0f) headAt = -sinkLength * (1f - formUp);

            foreach (Bone b in bones)
            {
                float sb = headAt - b.behind;
                At(sb, out Vector3 p, out Vector3 tangent);

                // Up is perpendicular to both the tangent and the shared right axis, with world up
                // as the fallback when the tangent lies along right.
                Vector3 up = Vector3.Cross(tangent, right);
                if (up.sqrMagnitude < 0.0001f) up = Vector3.up;
                up.Normalize();

                // Wave strength grows over the first 4 units behind the head and drops to zero
                // within 3 units of either path end, so the body holds straight where it leaves
                // the mass and where it meets the line.
                float undulation = Mathf.Clamp01(b.behind / 4f)
                    * Mathf.Clamp01(sb / 3f)
                    * Mathf.Clamp01((pathLength - sb) / 3f);
                // The phase advances about 0.785 radians per unit along the body and 10 radians
                // per second, giving a travelling ripple; the sideways swing is 0.45 times
                // undulation, and the vertical swing is 0.45 of that.
                float wave = b.behind * waveDensity * 2f * Mathf.PI * 0.25f - age * waveSpeed;
                p += (right * Mathf.Sin(wave) + up * (waveSize * Mathf.Cos(wave))) * (waveSize * undulation);

                // Scale rises from 0 at 1.8 units before the start to 1 at the start, and falls
                // back to 0 at 1.8 units past the end.
                float fade = sb < 0f ? Mathf.Clamp01(1f + sb / sinkLength)
                           : sb > pathLength ? Mathf.Clamp01(1f - (sb - pathLength) / sinkLength)
                           : 1f;

                b.frame.position = p;
                b.frame.rotation = Quaternion.LookRotation(tangent, up) * b.restInverse;
                b.frame.localScale = b.restScale * Mathf.Max(0.02f, fade);
            }

            foreach (Follower f in followers)
            {
                // Followers are held at the path start until the head has covered their lag.
                At(Mathf.Max(0f, headAt - f.behind), out Vector3 p, out _);
                f.transform.position = p;
            }

            if (mass)
            {
                // The mass grows with a cubic ease-out over formTime and shrinks toward 55 percent
                // as the head runs one body length. It then falls to zero over 0.3 s after the
                // tail passes arc length 0, with a 6 percent pulse on top.
                float eased = 1f - Mathf.Pow(1f - formUp, 3f);
                eased *= Mathf.Lerp(1f, 0.55f, Mathf.Clamp01(headAt / bodyLength));
                if (headAt - bodyLength > 0f)
                {
                    if (tailOutAt < 0f) tailOutAt = age;
                    eased *= 1f - Mathf.Clamp01((age - tailOutAt) / massShrinkTime);
                }
                eased *= 1f + 0.06f * Mathf.Sin(age * 14f);

                mass.position = massCenter;
                mass.rotation = Quaternion.identity;
                mass.localScale = Vector3.one * Mathf.Max(0.001f, eased);
                // Switched off once the shrink has taken it to 1 percent or less after the tail is
                // out.
                if (eased <= 0.01f && tailOutAt >= 0f && mass.gameObject.activeSelf) mass.gameObject.SetActive(false);
            }
        }

        public float PathLength => pathLength;

        /// <summary>
        /// Stops Update and hides the dragon: frames collapse to zero scale, non-particle renderers
        /// are disabled, particle systems are stopped and cleared, and each light gets a LightFade
        /// over 0.3 s.
        /// </summary>
        public void End()
        {
            done = true;
            foreach (Bone b in bones) b.frame.localScale = Vector3.zero;
            foreach (Renderer r in GetComponentsInChildren<Renderer>())
            {
                if (r is ParticleSystemRenderer) continue;
                r.enabled = false;
            }
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            foreach (Light l in GetComponentsInChildren<Light>()) l.gameObject.AddComponent<LightFade>().duration = massShrinkTime;
        }

        /// <summary>
        /// Per-joint frame, its arc-length lag behind the head, the inverse of its rest look
        /// rotation and the model scale it is drawn at.
        /// </summary>
        struct Bone
        {
            public Transform frame;
            public float behind;
            public Quaternion restInverse;
            public Vector3 restScale;
        }

        struct Follower
        {
            public Transform transform;
            public float behind;
        }
    }

    /// <summary>
    /// The high execution order makes this LateUpdate run after default-order scripts, so the blade
    /// is left at 0.001 scale even if another script sets it.
    /// </summary>
    [DefaultExecutionOrder(10000)]
    public class HideSword : MonoBehaviour
    {
        Transform blade;

        /// <summary>
        /// Hiding adds one hider per model, or reuses an existing one, and updates its blade;
        /// unhiding removes it and restores the blade passed in, not the stored one, to unit scale.
        /// </summary>
        public static void Set(Transform model, bool hide, Transform blade)
        {
            if (!model) return;
            HideSword hider = model.GetComponent<HideSword>();
            if (hide)
            {
                if (!hider) hider = model.gameObject.AddComponent<HideSword>();
                hider.blade = blade;
                return;
            }
            if (hider)
            {
                // At once, so its LateUpdate cannot shrink the blade again this frame.
                DestroyImmediate(hider);
                if (blade) blade.localScale = Vector3.one;
            }
        }

        void LateUpdate()
        {
            if (blade) blade.localScale = Vector3.one * 0.001f;
        }
    }
}
