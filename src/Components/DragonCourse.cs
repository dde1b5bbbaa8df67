using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
    // The water dragon's course. The state starts it over his head, on his level sight; from there the
    // head runs straight down to the end: a locked body at crosshair height (its core), followed while
    // it runs, or else the reach along the aim, which the state has already cut short at a wall. The
    // head goes straight, as the effect draws the line, so every body on the sight between is struck.
    public class DragonCourse
    {
        public readonly List<Vector3> points = new List<Vector3>();
        public bool over { get; private set; }
        public Vector3 Last => points[points.Count - 1];

        private readonly Vector3 start;
        private readonly float reach;
        private readonly CharacterBody target;
        private Vector3 end;
        private float covered;

        public DragonCourse(Vector3 start, Vector3 direction, float reach, CharacterBody target)
        {
            this.start = start;
            this.reach = reach;
            this.target = target;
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
            // A destroyed target leaves the end where it was last seen; the end stays within the reach.
            if (target)
            {
                end = start + Vector3.ClampMagnitude(target.corePosition - start, reach);
            }
            Vector3 head = Last;
            Vector3 left = end - head;
            float step = travelled - covered;
            covered = travelled;
            if (left.magnitude <= step)
            {
                points.Add(end);
                over = true;
                return;
            }
            points.Add(head + left.normalized * step);
            // A body that keeps ahead of the head would hold the state open, so the head gives up
            // where it is after twice the reach.
            over = travelled >= reach * 2f;
        }
    }
}
