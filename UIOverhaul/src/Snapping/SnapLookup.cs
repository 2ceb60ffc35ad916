using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.Snapping
{
    /// <summary>
    /// Where a ground click should land: the nearest target vertex within the radius, else the
    /// nearest point on a target edge within it. Vertices win over edges so a click near a
    /// corner takes the corner, not a point just beside it on one of its edges.
    /// </summary>
    public static class SnapLookup
    {
        /// <summary>Metres around the click within which a target is taken.</summary>
        public const float DefaultRadius = 0.3f;

        private static readonly ISnapTargetProvider[] Providers =
        {
            new DwgTargets(), new GroundAreaTargets(), new SafezoneTargets(),
        };

        /// <summary>False (and the point itself) when nothing is near; distances are in XZ.</summary>
        public static bool TrySnap(Vector3 groundPoint, float radius, HashSet<SceneObject> exclusions,
                                   out Vector3 snapped)
        {
            var vertices = new List<SnapVertex>();
            var edges = new List<SnapEdge>();
            foreach (var provider in Providers) provider.Collect(exclusions, vertices, edges);

            snapped = groundPoint;
            var p = new Vector2(groundPoint.x, groundPoint.z);
            float best = radius * radius;
            bool found = false;
            foreach (var v in vertices)
            {
                float d = (new Vector2(v.Position.x, v.Position.z) - p).sqrMagnitude;
                if (d <= best) { best = d; snapped = v.Position; found = true; }
            }
            if (found) return true;

            foreach (var e in edges)
            {
                Vector2 a = new Vector2(e.A.x, e.A.z), b = new Vector2(e.B.x, e.B.z);
                Vector2 ab = b - a;
                float t = ab.sqrMagnitude > 1e-12f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
                Vector2 q = a + ab * t;
                float d = (q - p).sqrMagnitude;
                if (d <= best) { best = d; snapped = new Vector3(q.x, 0f, q.y); found = true; }
            }
            return found;
        }
    }
}
