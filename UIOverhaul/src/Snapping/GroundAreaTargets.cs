/*
 * Adds each ground area's outline to the snap lists. Every point becomes a vertex at (x, 0, y),
 * and every pair of neighbouring points becomes an edge. Bezier areas use their sampled points in
 * place of their raw vertices.
 */
using System.Collections.Generic;
using UIOverhaul.GroundArea;
using UnityEngine;

namespace UIOverhaul.Snapping
{
    public class GroundAreaTargets : ISnapTargetProvider
    {
        public SnapProviderKind Kind => SnapProviderKind.GroundArea;

        public void Collect(HashSet<SceneObject> draggedExclusions, List<SnapVertex> vertices, List<SnapEdge> edges)
        {
            if (!GroundAreaManager.Exists) return;

            IReadOnlyList<GroundArea.GroundArea> areas = GroundAreaManager.Instance.Areas;
            foreach (GroundArea.GroundArea area in areas)
            {
                if (area == null) continue;

                IReadOnlyList<Vector2> corners = area.IsBezier ? area.SampledPoints : area.Vertices;
                if (corners == null || corners.Count == 0) continue;

                for (int i = 0; i < corners.Count; i++)
                {
                    Vector2 p = corners[i];
                    vertices.Add(new SnapVertex(new Vector3(p.x, 0f, p.y), Kind));
                }

                // Closed areas wrap from the last point to the first through the modulo, while
                // open ones stop one short, so four points give 3 edges when open and 4 when
                // closed.
                int edgeCount = area.IsOpen ? corners.Count - 1 : corners.Count;
                for (int i = 0; i < edgeCount; i++)
                {
                    Vector2 a = corners[i];
                    Vector2 b = corners[(i + 1) % corners.Count];
                    edges.Add(new SnapEdge(new Vector3(a.x, 0f, a.y), new Vector3(b.x, 0f, b.y), Kind));
                }
            }
        }
    }
}
