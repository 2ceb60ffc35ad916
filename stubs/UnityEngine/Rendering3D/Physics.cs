// Stand-in for the Unity engine (3D): colliders and Physics raycasts. Only BoxColliders are solid (oriented by their transform).
using System;

namespace UnityEngine
{
    public partial struct RaycastHit
    {
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public partial class Collider : Component
    {
        internal virtual bool Hit(Ray ray, float maxDistance, out float distance) { distance = 0f; return false; }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // The ray goes into the box's local space, where the box is axis-aligned; the ray parameter is the same in both spaces.
        internal override bool Hit(Ray ray, float maxDistance, out float distance)
        {
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 half = size * 0.5f, c = center;
            half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin), d = toLocal.MultiplyVector(ray.direction);
            // A ray that starts inside a collider does not hit it (Unity's rule).
            return Bounds.Slab(o, d, c - half, c + half, out distance) && distance >= 0f && distance <= maxDistance;
        }
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;

        // The nearest hit among the active BoxColliders on the layers of layerMask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            bool any = false;
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Hit(ray, maxDistance, out float t) && (!any || t < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { collider = c, distance = t };
                    any = true;
                }
            return any;
        }
    }
}
