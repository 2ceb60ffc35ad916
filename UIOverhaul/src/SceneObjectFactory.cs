using System;
using UIOverhaul.Safezone;
using UnityEngine;

namespace UIOverhaul
{
    /// <summary>
    /// The one place that makes a placed product or decorative, so the catalog, the environment
    /// panel and project loading all build the same thing. The models are art that can't be had
    /// here, so each object is a blank placeholder box standing on the ground at its pivot.
    /// </summary>
    public static class SceneObjectFactory
    {
        public const string DecorativePrefix = "dec-";
        private const string Layer = "ConfiguratorObject";
        private static readonly Vector3 PlaceholderSize = new Vector3(1f, 1f, 1f);
        private static Mesh _boxMesh;
        private static Material _material;

        /// <summary>
        /// Places the object on layer ConfiguratorObject (what the Select tool picks) with a
        /// BoxCollider; catalog products, unlike decoratives, get a safezone.
        /// </summary>
        public static SceneObject Place(string code, Vector3 position, float yawDegrees = 0f)
        {
            var go = new GameObject(code);
            int layer = LayerMask.NameToLayer(Layer);
            if (layer >= 0) go.layer = layer;
            go.transform.position = position;

            go.AddComponent<MeshFilter>().sharedMesh = BoxMesh();
            go.AddComponent<MeshRenderer>().sharedMaterial = PlaceholderMaterial();
            var box = go.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, PlaceholderSize.y * 0.5f, 0f);
            box.size = PlaceholderSize;

            var obj = go.AddComponent<SceneObject>();
            obj.ProductCode = code;
            // Registered unturned: the safezone is derived from the world bounds and kept in the
            // object's own frame, which is the world frame only at yaw 0. The yaw then turns it.
            bool product = !IsDecorative(code);
            if (product) SafezoneManager.Instance.Register(obj, code);
            go.transform.rotation = Quaternion.Euler(0f, yawDegrees, 0f);
            if (product && yawDegrees != 0f) SafezoneManager.Instance.RecheckCollisions();
            return obj;
        }

        public static bool IsDecorative(string code) =>
            code != null && code.StartsWith(DecorativePrefix, StringComparison.OrdinalIgnoreCase);

        private static Material PlaceholderMaterial()
        {
            if (_material != null) return _material;
            _material = new Material(Shader.Find("Standard")) { name = "Placeholder", color = new Color(0.8f, 0.8f, 0.82f) };
            return _material;
        }

        // A unit box with its base at the pivot, four vertices per face for flat normals; the
        // origin marker's arms are this box scaled.
        internal static Mesh BoxMesh()
        {
            if (_boxMesh != null) return _boxMesh;
            Vector3 h = PlaceholderSize * 0.5f;
            Vector3[] n = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            var verts = new Vector3[24];
            var normals = new Vector3[24];
            var tris = new int[36];
            for (int f = 0; f < 6; f++)
            {
                // Two axes spanning the face with u x v = n, so cross(b - a, c - a) of each
                // triangle points outward: clockwise seen from outside, Unity's front face.
                Vector3 u = f < 2 ? Vector3.forward : Vector3.right;
                Vector3 v = Vector3.Cross(n[f], u);
                for (int k = 0; k < 4; k++)
                {
                    float su = k == 1 || k == 2 ? 1f : -1f, sv = k >= 2 ? 1f : -1f;
                    Vector3 p = n[f] + u * su + v * sv;
                    verts[f * 4 + k] = new Vector3(p.x * h.x, p.y * h.y + h.y, p.z * h.z);
                    normals[f * 4 + k] = n[f];
                }
                int[] q = { 0, 1, 2, 0, 2, 3 };
                for (int k = 0; k < 6; k++) tris[f * 6 + k] = f * 4 + q[k];
            }
            _boxMesh = new Mesh { name = "PlaceholderBox", vertices = verts, normals = normals, triangles = tris };
            _boxMesh.RecalculateBounds();
            return _boxMesh;
        }
    }
}
