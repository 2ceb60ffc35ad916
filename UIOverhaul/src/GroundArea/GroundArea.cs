using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.GroundArea
{
    /// <summary>
    /// An outline of surfacing on the ground, in world XZ (Vector2.y is world z).
    /// A bezier outline is a chain of cubic segments, one between each pair of neighbouring
    /// vertices, whose control points follow the neighbours (uniform Catmull-Rom): the curve
    /// passes through every vertex the user placed and bends smoothly between them.
    /// </summary>
    public class GroundArea
    {
        private const int SamplesPerSegment = 12;

        private List<Vector2> _vertices;
        private List<Vector2> _sampled;

        public GroundArea(IEnumerable<Vector2> vertices, GroundMaterial material,
                          bool isBezier = false, bool isOpen = false)
        {
            _vertices = new List<Vector2>(vertices);
            Material = material;
            IsBezier = isBezier;
            IsOpen = isOpen;
        }

        public IReadOnlyList<Vector2> Vertices => _vertices;
        public bool IsBezier { get; }
        /// <summary>An open outline is a path: it covers nothing and has no area.</summary>
        public bool IsOpen { get; }

        public GroundMaterial Material { get; }

        /// <summary>Raised on a change of shape; GroundAreaManager passes it on.</summary>
        public event Action<GroundArea> Changed;

        public void SetVertices(IEnumerable<Vector2> vertices)
        {
            _vertices = new List<Vector2>(vertices);
            _sampled = null;
            Changed?.Invoke(this);
        }

        /// <summary>The outline as straight pieces: the vertices, or the sampled curve.</summary>
        public IReadOnlyList<Vector2> SampledPoints
        {
            get
            {
                if (!IsBezier || _vertices.Count < 3) return _vertices;
                return _sampled ?? (_sampled = SampleCurve());
            }
        }

        private List<Vector2> SampleCurve()
        {
            int n = _vertices.Count;
            int segments = IsOpen ? n - 1 : n;
            var pts = new List<Vector2>(segments * SamplesPerSegment + 1);
            for (int s = 0; s < segments; s++)
            {
                Vector2 p1 = _vertices[s], p2 = _vertices[(s + 1) % n];
                // At an open end the missing neighbour is the end vertex itself.
                Vector2 p0 = IsOpen && s == 0 ? p1 : _vertices[(s - 1 + n) % n];
                Vector2 p3 = IsOpen && s == segments - 1 ? p2 : _vertices[(s + 2) % n];
                Vector2 c1 = p1 + (p2 - p0) / 6f;
                Vector2 c2 = p2 - (p3 - p1) / 6f;
                for (int i = 0; i < SamplesPerSegment; i++)
                    pts.Add(Cubic(p1, c1, c2, p2, i / (float)SamplesPerSegment));
            }
            // A closed curve wraps back to its first point; an open one ends on its last vertex.
            if (IsOpen) pts.Add(_vertices[n - 1]);
            return pts;
        }

        private static Vector2 Cubic(Vector2 a, Vector2 b, Vector2 c, Vector2 d, float t)
        {
            float u = 1f - t;
            return u * u * u * a + 3f * u * u * t * b + 3f * u * t * t * c + t * t * t * d;
        }
    }
}
