using Clipper2Lib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.Safezone
{
    /// <summary>
    /// Aligns a safezone polygon (in DWG millimeters) to the GLB model's coordinate space.
    /// Picks a rotation pair (0/180° or 90/270°) by matching aspect ratios, then chooses
    /// between the two by the centroid of the margin zone (polygon area outside the model bounds).
    /// </summary>
    public static class SafezoneAligner
    {
        /// <param name="modelBoundsReliable">
        /// True when dwgModelMin/Max came from a trustworthy source (DWG entity geometry or
        /// reliable DIMENSION extraction). When true, the polygon is centered on the DWG
        /// model-bounds mid-point rather than on the polygon's own bounds, which preserves the
        /// actual material margin designers put around the safezone.
        /// </param>
        public static List<Vector2> Align(
            List<Vector2> polygonMm,
            Vector2 dwgModelMinMm, Vector2 dwgModelMaxMm,
            Bounds unityBounds, Vector3 modelPosition, bool modelBoundsReliable = true)
        {
            // ── DWG model bounds ────────────────────────────────────────────────
            var dwgCenterMm = (dwgModelMinMm + dwgModelMaxMm) * 0.5f;
            // These are meters, so they compare directly with the Unity size below.
            var dwgSizeM = (dwgModelMaxMm - dwgModelMinMm) * 0.001f;

            // ── Safezone polygon bounds (used when model bounds are unreliable) ─
            Vector2 szMin = polygonMm[0], szMax = polygonMm[0];
            // polygonMm must be non-empty, because index 0 seeds the box.
            foreach (var p in polygonMm) { szMin = Vector2.Min(szMin, p); szMax = Vector2.Max(szMax, p); }
            // Reliable bounds keep the polygon's offset from the model center. Otherwise, the
            // polygon's own box center is mapped onto the Unity center.
            var pivotMm = modelBoundsReliable ? dwgCenterMm : (szMin + szMax) * 0.5f;

            // Unity model bounds in XZ (relative to model)
            var unityMin = new Vector2(unityBounds.min.x - modelPosition.x, unityBounds.min.z - modelPosition.z);
            var unityMax = new Vector2(unityBounds.max.x - modelPosition.x, unityBounds.max.z - modelPosition.z);
            var unityCenter = (unityMin + unityMax) * 0.5f;
            var unitySize = unityMax - unityMin;

            Debug.Log($"[SafezoneAligner] DWG model size: {dwgSizeM.x:F2} x {dwgSizeM.y:F2} m, " +
                      $"Unity model size: {unitySize.x:F2} x {unitySize.y:F2} m");

            // Below 1 cm on any axis, AspectError would divide by near-zero sizes. The fallback
            // neither rotates nor moves to the Unity center, and it uses dwgCenterMm even when the
            // bounds are unreliable.
            if (dwgSizeM.x < 0.01f || dwgSizeM.y < 0.01f || unitySize.x < 0.01f || unitySize.y < 0.01f)
            {
                Debug.LogWarning("[SafezoneAligner] Degenerate bounding box, falling back to simple centering");
                return FallbackCenter(polygonMm, dwgCenterMm);
            }

            // ── Pick rotation: choose whichever preserves model aspect ratio ───
            // Rotating the model 90° swaps its width/height. If the DWG model is not square
            // (e.g. 30 m wide × 21 m tall) the rotation which best matches the target
            // unity bounds' aspect is correct.
            float errNoSwap = AspectError(dwgSizeM.x, dwgSizeM.y, unitySize.x, unitySize.y);
            float errSwap = AspectError(dwgSizeM.y, dwgSizeM.x, unitySize.x, unitySize.y);
            // Strict comparison means equal errors keep 0/180°.
            bool swap = errSwap < errNoSwap;
            float bestScore = swap ? errSwap : errNoSwap;

            Debug.Log($"[SafezoneAligner] Aspect error: no-swap={errNoSwap:F3}, swap={errSwap:F3} → {(swap ? "90/270°" : "0/180°")}");

            // Aspect cannot separate a rotation from its 180° twin, since both give the same size.
            // The margin test below decides within the pair.
            int angle0, angle180;
            if (!swap) { angle0 = 0; angle180 = 180; }
            else       { angle0 = 90; angle180 = 270; }

            // Uniform scale: don't scale the polygon to fit the target bounds;
            // physical extent is preserved.
            float scale = 1f;

            Debug.Log($"[SafezoneAligner] Scale: 1.0 (physical dimensions preserved)");

            // ── Transform polygon at both angles ────────────────────────────────
            var cand0 = TransformPolygon(polygonMm, pivotMm, angle0, scale, unityCenter);
            var cand180 = TransformPolygon(polygonMm, pivotMm, angle180, scale, unityCenter);

            // ── Compute margin-zone area for each candidate ─────────────────────
            // Model bounds rectangle (CCW)
            var modelPathD = new PathD();
            // This is the rectangle of the Unity bounds. Subtracting it leaves each candidate's
            // area outside the model, which is the margin zone.
            modelPathD.Add(new PointD(unityMin.x, unityMin.y));
            modelPathD.Add(new PointD(unityMax.x, unityMin.y));
            modelPathD.Add(new PointD(unityMax.x, unityMax.y));
            modelPathD.Add(new PointD(unityMin.x, unityMax.y));

            var subj0 = new PathsD { ToPathD(cand0) };
            var subj180 = new PathsD { ToPathD(cand180) };
            var clip = new PathsD { modelPathD };
            var margin0 = Clipper.Difference(subj0, clip, FillRule.NonZero);
            var margin180 = Clipper.Difference(subj180, clip, FillRule.NonZero);

            // ── Centroid dominance: margin centroid closer to origin = chosen rotation ───
            var centroid0 = ComputeMarginCentroid(margin0);
            var centroid180 = ComputeMarginCentroid(margin180);
            float dist0 = centroid0.magnitude;
            float dist180 = centroid180.magnitude;

            // Distance is measured from the origin of the model-relative frame, not from
            // unityCenter. Ties, including both margins being empty, pick angle0.
            var best = dist0 <= dist180 ? cand0 : cand180;
            int chosenAngle = dist0 <= dist180 ? angle0 : angle180;

            Debug.Log($"[SafezoneAligner] Best rotation: {chosenAngle}°, " +
                      $"margin centroid dist: {angle0}°={dist0:F3}m, {angle180}°={dist180:F3}m, " +
                      $"error: {bestScore * 100:F1}%");

            // ── Log final alignment bounds ──────────────────────────────────────
            float finalMinX = float.MaxValue, finalMinY = float.MaxValue;
            float finalMaxX = float.MinValue, finalMaxY = float.MinValue;
            foreach (var p in best)
            {
                if (p.x < finalMinX) finalMinX = p.x;
                if (p.x > finalMaxX) finalMaxX = p.x;
                if (p.y < finalMinY) finalMinY = p.y;
                if (p.y > finalMaxY) finalMaxY = p.y;
            }
            Debug.Log($"[SafezoneAligner] Aligned polygon bounds: " +
                      $"({finalMinX:F2}, {finalMinY:F2}) to ({finalMaxX:F2}, {finalMaxY:F2}), " +
                      $"Unity model local bounds: ({unityMin.x:F2}, {unityMin.y:F2}) to ({unityMax.x:F2}, {unityMax.y:F2})");

            return best;
        }

        /// <summary>
        /// Mismatch between two (width, height) sizes, in [0, 1].
        /// Computed as the relative difference of the per-axis scale factors: 0 = identical aspect.
        /// </summary>
        private static float AspectError(float dwgW, float dwgH, float uW, float uH)
        {
            // These are the per-axis scale factors from DWG to Unity, and equal factors mean
            // matching aspect. Example: DWG 30 x 21 m to Unity 30 x 21 m gives 0 unswapped and
            // |30/21 - 21/30| / (30/21) ≈ 0.51 swapped.
            float widthScale = uW / dwgW;
            float heightScale = uH / dwgH;
            return Mathf.Abs(widthScale - heightScale) / Mathf.Max(widthScale, heightScale);
        }

        /// <summary>
        /// Transform polygon: rotate around DWG center by angleDeg, scale, then translate to Unity center.
        /// </summary>
        private static List<Vector2> TransformPolygon(
            List<Vector2> polygonMm, Vector2 dwgCenter,
            int angleDeg, float scale, Vector2 unityCenter)
        {
            float rad = angleDeg * Mathf.Deg2Rad;
            float cos = Mathf.Cos(rad), sin = Mathf.Sin(rad);
            var result = new List<Vector2>(polygonMm.Count);

            foreach (var p in polygonMm)
            {
                // Offset from DWG center, convert mm → m
                float ox = (p.x - dwgCenter.x) * 0.001f;
                float oy = (p.y - dwgCenter.y) * 0.001f;

                // Rotate around center
                float rx = ox * cos - oy * sin;
                float ry = ox * sin + oy * cos;

                // Scale
                rx *= scale; ry *= scale;

                // Translate to Unity local center
                rx += unityCenter.x; ry += unityCenter.y;

                result.Add(new Vector2(rx, ry));
            }
            return result;
        }

        private static PathD ToPathD(List<Vector2> polygon)
        {
            var path = new PathD(polygon.Count);
            foreach (var p in polygon)
                path.Add(new PointD(p.x, p.y));
            return path;
        }

        /// <summary>Computes area-weighted centroid of all margin-zone parts.</summary>
        private static Vector2 ComputeMarginCentroid(PathsD paths)
        {
            double totalArea = 0, weightedX = 0, weightedY = 0;
            if (paths == null) return Vector2.zero;
            foreach (var path in paths)
            {
                if (path.Count < 3) continue;
                // Clipper.Area is signed by orientation, so the magnitude is used as the weight.
                double area = Math.Abs(Clipper.Area(path));
                // Parts under 1e-10 m² are skipped, since PolygonCentroid would return zero for
                // them.
                if (area < 1e-10) continue;
                var centroid = PolygonCentroid(path);
                weightedX += centroid.x * area;
                weightedY += centroid.y * area;
                totalArea += area;
            }
            // No margin at all yields the origin, which gives that candidate a distance of 0.
            if (totalArea < 1e-10) return Vector2.zero;
            return new Vector2((float)(weightedX / totalArea), (float)(weightedY / totalArea));
        }

        /// <summary>Standard polygon centroid via shoelace formula. Returns (0,0) for degenerate polygons.</summary>
        private static Vector2 PolygonCentroid(PathD path)
        {
            double cx = 0, cy = 0, signedArea = 0;
            int n = path.Count;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                // This is the cross term of edge i→j, and the centroid is Σ(xi+xj)·cross / (6A). A
                // unit square gives A = 1 and (0.5, 0.5). The signs of cross and A cancel, so
                // winding does not matter.
                double cross = path[i].x * path[j].y - path[j].x * path[i].y;
                signedArea += cross;
                cx += (path[i].x + path[j].x) * cross;
                cy += (path[i].y + path[j].y) * cross;
            }
            signedArea *= 0.5;
            if (Math.Abs(signedArea) < 1e-10) return Vector2.zero;
            double factor = 1.0 / (6.0 * signedArea);
            return new Vector2((float)(cx * factor), (float)(cy * factor));
        }

        private static List<Vector2> FallbackCenter(List<Vector2> polygonMm, Vector2 centerMm)
        {
            // No rotation and no Unity-center offset are applied: points are only re-centered and
            // converted to meters.
            var result = new List<Vector2>(polygonMm.Count);
            foreach (var p in polygonMm)
                result.Add((p - centerMm) * 0.001f);
            return result;
        }
    }
}
