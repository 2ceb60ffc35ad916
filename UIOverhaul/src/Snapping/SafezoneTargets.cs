/*
 * Collects the world-space safezone polygon of each registered scene object that is not being
 * dragged. Its corners are added as snap vertices and its sides as snap edges on the ground plane.
 */
using System.Collections.Generic;
using Clipper2Lib;
using UIOverhaul.Safezone;
using UIOverhaul.Selection;
using UnityEngine;

namespace UIOverhaul.Snapping
{
    public class SafezoneTargets : ISnapTargetProvider
    {
        public SnapProviderKind Kind => SnapProviderKind.Safezone;

        public void Collect(HashSet<SceneObject> draggedExclusions, List<SnapVertex> vertices, List<SnapEdge> edges)
        {
            IReadOnlyCollection<SceneObject> all = SceneObjectRegistry.All;
            if (all == null) return;

            SafezoneManager mgr = SafezoneManager.Instance;

            foreach (SceneObject obj in all)
            {
                if (obj == null) continue;
                // Objects in the dragged set contribute no targets, so what is moving cannot snap
                // to its own outline.
                if (draggedExclusions != null && draggedExclusions.Contains(obj)) continue;

                PathD poly = mgr.GetWorldPolygon(obj);
                if (poly == null || poly.Count == 0) continue;

                for (int i = 0; i < poly.Count; i++)
                {
                    PointD a = poly[i];
                    vertices.Add(new SnapVertex(new Vector3((float)a.x, 0f, (float)a.y), Kind));

                    // The modulo wraps the last corner back to the first, so every polygon is
                    // treated as closed and a triangle gives three edges.
                    PointD b = poly[(i + 1) % poly.Count];
                    edges.Add(new SnapEdge(
                        new Vector3((float)a.x, 0f, (float)a.y),
                        new Vector3((float)b.x, 0f, (float)b.y),
                        Kind));
                }
            }
        }
    }
}
