using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.Utilities
{
    /// <summary>
    /// Thin flat lines on the ground as a mesh, one quad per segment: GL lines have no width on
    /// most platforms, and a mesh lets drawings and area outlines share the normal renderer.
    /// </summary>
    public static class LineMeshBuilder
    {
        public static void AddPolyline(List<Vector3> verts, List<int> tris,
                                       IReadOnlyList<Vector3> pts, bool closed, float width)
        {
            int segments = closed && pts.Count > 2 ? pts.Count : pts.Count - 1;
            for (int i = 0; i < segments; i++)
            {
                Vector3 a = pts[i], b = pts[(i + 1) % pts.Count];
                var dir = b - a;
                dir.y = 0f;
                if (dir.sqrMagnitude < 1e-12f) continue;
                // Perpendicular in the ground plane, half the width to each side.
                var side = new Vector3(-dir.z, 0f, dir.x).normalized * (width * 0.5f);
                int v = verts.Count;
                verts.Add(a - side); verts.Add(a + side); verts.Add(b + side); verts.Add(b - side);
                tris.Add(v); tris.Add(v + 1); tris.Add(v + 2);
                tris.Add(v); tris.Add(v + 2); tris.Add(v + 3);
            }
        }

        /// <summary>A child object drawing the lines in one colour.</summary>
        public static GameObject CreateObject(string name, Transform parent,
                                              List<Vector3> verts, List<int> tris, Color color)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var mesh = new Mesh { name = name };
            // Large drawings pass the 65k vertex limit of 16-bit indices.
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.vertices = verts.ToArray();
            mesh.triangles = tris.ToArray();
            mesh.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var shader = Shader.Find("Unlit/Color");
            var r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = new Material(shader) { color = color };
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return go;
        }
    }
}
