using System.Collections.Generic;
using UIOverhaul.Utilities;
using UnityEngine;

namespace UIOverhaul.DwgImport
{
    /// <summary>
    /// Draws an imported drawing as thin lines on the ground, one child object per layer so
    /// layers can be shown and hidden. Points are centred on the drawing's bounds and scaled to
    /// metres exactly as DwgTargets maps them, so snapping lands on the lines shown.
    /// </summary>
    public class DwgDrawingRenderer : MonoBehaviour
    {
        private const float LineWidth = 0.02f;
        // Above the ground plane to avoid z-fighting, below area and safezone outlines.
        private const float Height = 0.005f;
        private static readonly Color LineColor = new Color(0.45f, 0.47f, 0.5f);

        private readonly Dictionary<string, GameObject> _layers = new Dictionary<string, GameObject>();

        public DwgData Data { get; private set; }
        public IReadOnlyCollection<string> LayerNames => _layers.Keys;

        public void Init(DwgData data)
        {
            Data = data;
            Vector2 center = (data.BoundsMin + data.BoundsMax) * 0.5f;
            // Unitless drawings are taken as millimetres, as DwgTargets takes them.
            float scale = data.UnitsToMeters > 0f ? data.UnitsToMeters : 0.001f;

            var byLayer = new Dictionary<string, (List<Vector3> verts, List<int> tris)>();
            var pts = new List<Vector3>();
            foreach (var shape in data.Shapes)
            {
                if (shape.Points.Count < 2) continue;
                string layer = shape.LayerName ?? "0";
                if (!byLayer.TryGetValue(layer, out var mesh))
                    byLayer[layer] = mesh = (new List<Vector3>(), new List<int>());
                pts.Clear();
                foreach (var p in shape.Points)
                    pts.Add(new Vector3((p.x - center.x) * scale, Height, (p.y - center.y) * scale));
                LineMeshBuilder.AddPolyline(mesh.verts, mesh.tris, pts, shape.IsClosed, LineWidth);
            }
            foreach (var kv in byLayer)
                _layers[kv.Key] = LineMeshBuilder.CreateObject(kv.Key, transform, kv.Value.verts, kv.Value.tris, LineColor);
        }

        public bool IsLayerVisible(string layer) => _layers.TryGetValue(layer, out var go) && go.activeSelf;

        public void SetLayerVisible(string layer, bool visible)
        {
            if (_layers.TryGetValue(layer, out var go)) go.SetActive(visible);
        }
    }
}
