using UnityEngine;

namespace UIOverhaul.Tools
{
    public partial class ReferenceMoveTool
    {
        /// <summary>
        /// The point on the ground plane under the mouse; false when there is no main camera or
        /// the ray misses the plane (the 3D view looking at the sky). Internal because the Measure
        /// and Create Shape tools click on the same plane.
        /// </summary>
        internal static bool TryRaycastGround(out Vector3 point)
        {
            point = default;
            // Without a camera MouseRay is a default ray with no direction, which hits nothing real.
            if (Camera.main == null) return false;
            Ray ray = MouseRay();
            if (!GroundPlane.Raycast(ray, out float enter)) return false;
            point = ray.GetPoint(enter);
            return true;
        }
    }
}
