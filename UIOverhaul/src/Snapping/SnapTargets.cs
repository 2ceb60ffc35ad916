using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.Snapping
{
    public enum SnapProviderKind { Dwg, GroundArea, Safezone }

    /// <summary>A point a ground click can snap to, on the y = 0 plane.</summary>
    public struct SnapVertex
    {
        public Vector3 Position;
        public SnapProviderKind Kind;

        public SnapVertex(Vector3 position, SnapProviderKind kind)
        {
            Position = position;
            Kind = kind;
        }
    }

    /// <summary>A segment a ground click can snap onto, on the y = 0 plane.</summary>
    public struct SnapEdge
    {
        public Vector3 A;
        public Vector3 B;
        public SnapProviderKind Kind;

        public SnapEdge(Vector3 a, Vector3 b, SnapProviderKind kind)
        {
            A = a;
            B = b;
            Kind = kind;
        }
    }

    /// <summary>A source of snap targets; exclusions are the objects being dragged.</summary>
    public interface ISnapTargetProvider
    {
        SnapProviderKind Kind { get; }
        void Collect(HashSet<SceneObject> draggedExclusions, List<SnapVertex> vertices, List<SnapEdge> edges);
    }
}
