/*
 * Turns the shapes of the active imported drawing into snap vertices and edges at ground level.
 * Each point is recentred on the middle of the drawing bounds, scaled to metres, placed by the
 * renderer's transform and flattened to y = 0. Neighbouring points form edges, and closed shapes
 * gain a closing edge. Nothing is added when the manager, drawing, renderer or shape data is
 * missing.
 */
using System.Collections.Generic;
using UIOverhaul.DwgImport;
using UnityEngine;

namespace UIOverhaul.Snapping
{
    public class DwgTargets : ISnapTargetProvider
    {
        public SnapProviderKind Kind => SnapProviderKind.Dwg;

        public void Collect(HashSet<SceneObject> draggedExclusions, List<SnapVertex> vertices, List<SnapEdge> edges)
        {
            DwgImportManager mgr = DwgImportManager.Instance;
            if (mgr == null || !mgr.HasDrawing) return;

            DwgDrawingRenderer renderer = mgr.ActiveDrawing;
            if (renderer == null) return;

            DwgData data = renderer.Data;
            if (data == null || data.Shapes == null) return;

            Vector2 center = (data.BoundsMin + data.BoundsMax) * 0.5f;
            float scale = data.UnitsToMeters > 0f ? data.UnitsToMeters : 0.001f;
            Transform t = renderer.transform;

            foreach (DwgShape shape in data.Shapes)
            {
                if (shape == null || shape.Points == null || shape.Points.Count == 0) continue;

                int n = shape.Points.Count;
                Vector3 prev = Vector3.zero;
                bool havePrev = false;

                for (int i = 0; i < n; i++)
                {
                    Vector2 p = shape.Points[i];
                    // Drawing Y becomes local Z; with centre (100, 50) and scale 0.001, point
                    // (600, 50) becomes local (0.5, 0, 0).
                    Vector3 local = new Vector3((p.x - center.x) * scale, 0f, (p.y - center.y) * scale);
                    Vector3 world = t.TransformPoint(local);
                    world.y = 0f;

                    vertices.Add(new SnapVertex(world, Kind));
                    if (havePrev)
                    {
                        edges.Add(new SnapEdge(prev, world, Kind));
                    }
                    prev = world;
                    havePrev = true;
                }

                // Shapes of one or two points get no closing edge, because it would repeat a point
                // or the segment already added.
                if (shape.IsClosed && n > 2)
                {
                    Vector2 p0 = shape.Points[0];
                    Vector3 local0 = new Vector3((p0.x - center.x) * scale, 0f, (p0.y - center.y) * scale);
                    Vector3 world0 = t.TransformPoint(local0);
                    world0.y = 0f;
                    edges.Add(new SnapEdge(prev, world0, Kind));
                }
            }
        }
    }
}
