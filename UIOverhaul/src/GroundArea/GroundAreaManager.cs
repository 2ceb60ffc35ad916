using System;
using System.Collections.Generic;
using UIOverhaul.Utilities;
using UnityEngine;

namespace UIOverhaul.GroundArea
{
    /// <summary>
    /// The ground areas of the scene and their outlines in the viewport. Safezone ground checks
    /// and the material summaries listen to its two events.
    /// </summary>
    public class GroundAreaManager : MonoBehaviour
    {
        private const float OutlineWidth = 0.05f;
        // Just above the DWG drawing so an outline traced over it stays visible.
        private const float OutlineHeight = 0.008f;

        private static GroundAreaManager _instance;
        public static GroundAreaManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[GroundAreaManager]");
                    _instance = go.AddComponent<GroundAreaManager>();
                }
                return _instance;
            }
        }
        public static bool Exists => _instance != null;

        private readonly List<GroundArea> _areas = new List<GroundArea>();
        private readonly Dictionary<GroundArea, GameObject> _visuals = new Dictionary<GroundArea, GameObject>();

        public IReadOnlyList<GroundArea> Areas => _areas;
        /// <summary>An area was added, or all were cleared.</summary>
        public event Action OnAreasChanged;
        /// <summary>An area already in the list changed its shape or material.</summary>
        public event Action OnAreaModified;

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
        }

        /// <summary>Adds on top of the earlier areas (the later area wins where they overlap).</summary>
        public GroundArea Add(GroundArea area)
        {
            if (area == null || _areas.Contains(area)) return area;
            _areas.Add(area);
            area.Changed += HandleChanged;
            RebuildVisual(area);
            OnAreasChanged?.Invoke();
            return area;
        }

        public void Clear()
        {
            if (_areas.Count == 0) return;
            foreach (var area in _areas)
            {
                area.Changed -= HandleChanged;
                if (_visuals.TryGetValue(area, out var go) && go != null) Destroy(go);
            }
            _areas.Clear();
            _visuals.Clear();
            OnAreasChanged?.Invoke();
        }

        private void HandleChanged(GroundArea area)
        {
            RebuildVisual(area);
            OnAreaModified?.Invoke();
        }

        private void RebuildVisual(GroundArea area)
        {
            if (_visuals.TryGetValue(area, out var old) && old != null) Destroy(old);
            var pts = new List<Vector3>();
            foreach (var p in area.SampledPoints) pts.Add(new Vector3(p.x, OutlineHeight, p.y));
            var verts = new List<Vector3>();
            var tris = new List<int>();
            if (pts.Count >= 2) LineMeshBuilder.AddPolyline(verts, tris, pts, !area.IsOpen, OutlineWidth);
            _visuals[area] = LineMeshBuilder.CreateObject("[GroundArea]", transform, verts, tris,
                GroundMaterialDefs.Color(area.Material));
        }
    }
}
