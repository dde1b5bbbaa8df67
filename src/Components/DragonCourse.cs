using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
    // The water dragon's course: out on a level sight for the first half of the way, then a lift
    // over the head and a fall to crosshair height on the end. A locked body is the end and is
    // followed while it runs; without one the end is the reach along the aim, which the state has
    // already cut short at a wall.
    public class DragonCourse
    {
        // Share of the level distance run out flat before the lift begins.
        private const float levelShare = 0.5f;
        // Clearance over the end, and over the head of a locked body.
        private const float lift = 1.5f;
        // Samples per course; the head's points are taken from them, about a metre apart at full reach.
        private const int samples = 32;

        public readonly List<Vector3> points = new List<Vector3>();
        public bool over { get; private set; }
        public Vector3 Last => points[points.Count - 1];

        private readonly Vector3 start;
        private readonly Vector3 level;
        private readonly float reach;
        private readonly CharacterBody target;
        private Vector3 end;
        private float covered;
        private readonly Vector3[] shape = new Vector3[samples + 1];
        private readonly float[] lengths = new float[samples + 1];

        public DragonCourse(Vector3 start, Vector3 direction, float reach, CharacterBody target)
        {
            this.start = start;
            this.reach = reach;
            this.target = target;
            level = new Vector3(direction.x, 0f, direction.z);
            // Aimed straight up or down there is no level sight, so any flat direction does.
            level = level.sqrMagnitude > 0.0001f ? level.normalized : Vector3.forward;
            end = start + direction.normalized * reach;
            points.Add(start);
        }

        // travelled is the head's distance along the course; it starts negative while the head is
        // still on the curve behind the start, and only grows.
        public void RunTo(float travelled)
        {
            if (over || travelled <= covered)
            {
                return;
            }
            // A destroyed target leaves the end where it was last seen.
            if (target)
            {
                // The end stays within the reach, so a body fleeing faster than the head cannot
                // keep the course from ending.
                Vector3 toward = Vector3.ClampMagnitude(target.corePosition - start, reach);
                end = start + toward;
            }
            float length = Lay();
            if (travelled >= length)
            {
                for (int i = 1; i < samples; i++)
                {
                    if (lengths[i] > covered) points.Add(shape[i]);
                }
                points.Add(end);
                over = true;
                return;
            }
            for (int i = 1; i < samples; i++)
            {
                if (lengths[i] > covered && lengths[i] < travelled) points.Add(shape[i]);
            }
            points.Add(At(travelled));
            covered = travelled;
        }

        // Samples the course from the start to the current end and returns its length.
        private float Lay()
        {
            Vector3 flat = end - start;
            flat.y = 0f;
            Vector3 run = flat.sqrMagnitude > 0.0001f ? flat.normalized : level;
            float distance = flat.magnitude;
            float headroom = lift;
            if (target)
            {
                headroom += Mathf.Max(0f, target.corePosition.y - target.footPosition.y);
            }
            // At half the arc the rise clears the higher of the two ends by the headroom.
            float bump = Mathf.Abs(end.y - start.y) * 0.5f + headroom;
            for (int i = 0; i <= samples; i++)
            {
                float u = (float)i / samples;
                float height = 0f;
                if (u > levelShare)
                {
                    float v = (u - levelShare) / (1f - levelShare);
                    height = (end.y - start.y) * v + bump * Mathf.Sin(Mathf.PI * v);
                }
                shape[i] = start + run * (distance * u) + Vector3.up * height;
                lengths[i] = i == 0 ? 0f : lengths[i - 1] + Vector3.Distance(shape[i - 1], shape[i]);
            }
            shape[samples] = end;
            return lengths[samples];
        }

        private Vector3 At(float travelled)
        {
            for (int i = 1; i <= samples; i++)
            {
                if (lengths[i] >= travelled)
                {
                    float span = lengths[i] - lengths[i - 1];
                    return Vector3.Lerp(shape[i - 1], shape[i], span > 0f ? (travelled - lengths[i - 1]) / span : 1f);
                }
            }
            return end;
        }
    }
}
