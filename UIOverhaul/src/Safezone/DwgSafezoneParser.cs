using System;
using System.Collections.Generic;
using System.Text;
using UIOverhaul.DwgImport;
using UnityEngine;

namespace UIOverhaul.Safezone
{
/// <summary>
/// Extracts safezone polygon from DWG entities on Layer "0",
/// and derives the model bounds from the surrounding geometry, falling back to DIMENSION entities.
/// DWG coordinates are in millimeters; output converted to Unity units (1m = 1unit).
/// JSON v2 contains polygon + model bounds (from geometry or dimensions).
/// </summary>
    public static class DwgSafezoneParser
    {
        /// <summary>
        /// Only shapes on this exact layer name are candidates for the outline. The string
        /// comparison is ordinal and case-sensitive.
        /// </summary>
        private const string SafezoneLayer = "0";

        /// <summary>
        /// Returns false, leaving polygon and json null, when the file cannot be parsed or Layer
        /// "0" has no closed shape with nonzero area. On success, polygon is in meters and
        /// centered, while json keeps the millimeter coordinates unchanged.
        /// </summary>
        public static bool TryParse(string dwgPath,
                                     out List<Vector2> polygon,
                                     out string json)
        {
            polygon = null;
            json = null;

            var data = DwgParser.Parse(dwgPath);
            if (data == null) return false;

            Debug.Log($"[DwgSafezoneParser] Parsed DWG: {data.Shapes.Count} shapes, " +
                      $"{data.Dimensions.Count} dimensions, version {data.Version}");

            // This only warns. Every later step still treats coordinates as millimeters, so
            // drawings in other units are scaled by 0.001 all the same.
            if (data.InsUnits != (int)DwgInsUnits.Millimeters &&
                data.InsUnits != (int)DwgInsUnits.Unitless)
            {
                Debug.LogWarning($"[DwgSafezoneParser] DWG units={data.InsUnits} (not mm). " +
                                 "Safezone coordinates may be incorrect.");
            }

            // Find largest closed shape on Layer "0"
            DwgShape best = null;
            // Starting at zero means a closed shape with zero area is never chosen. When two
            // shapes have equal area, the first one wins.
            double bestArea = 0;

            foreach (var s in data.Shapes)
            {
                if (s.LayerName != SafezoneLayer) continue;
                if (!s.IsClosed) continue;
                if (s.Points.Count < 3) continue;

                // The signed area flips with winding direction, so only the magnitude is compared.
                double a = Math.Abs(ShoelaceArea(s.Points));
                if (a > bestArea)
                {
                    bestArea = a;
                    best = s;
                }
            }

            if (best == null)
            {
                Debug.LogWarning($"[DwgSafezoneParser] No closed entity found on Layer '{SafezoneLayer}'");
                return false;
            }

            var raw = best.Points;
            Debug.Log($"[DwgSafezoneParser] Safezone polygon: {raw.Count} vertices " +
                      $"({best.EntityType})");

            if (raw.Count < 3)
            {
                Debug.LogWarning("[DwgSafezoneParser] Polygon has fewer than 3 points");
                return false;
            }

            // Extract bounds from the actual model geometry (all shapes except safezone polygon).
            // This is more reliable than DIMENSION entities which may measure partial areas.
            bool hasModelGeom = ComputeModelBounds(data, best, out var boundsMin, out var boundsMax, out bool reliable);

            if (!hasModelGeom)
            {
                // Fallback: use dimension entities if no other geometry exists
                hasModelGeom = ExtractDimensionBounds(data, out boundsMin, out boundsMax);
                reliable = false; // dimension bounds may be inaccurate
                if (hasModelGeom)
                    Debug.Log($"[DwgSafezoneParser] No model geometry, using dimension-derived bounds");
            }

            // This is written to JSON as modelBoundsReliable. It is true only for geometry-derived
            // bounds, never for dimension-derived ones.
            bool modelBoundsReliable = hasModelGeom && reliable;

            if (hasModelGeom)
            {
                var boundsSize = boundsMax - boundsMin; // in mm
                Debug.Log($"[DwgSafezoneParser] Model geometry bounds: " +
                          $"({boundsMin.x:F1}, {boundsMin.y:F1}) to ({boundsMax.x:F1}, {boundsMax.y:F1}) mm, " +
                          $"size: {boundsSize.x * 0.001f:F2} x {boundsSize.y * 0.001f:F2} m");
            }
            else
            {
                Debug.Log("[DwgSafezoneParser] No model geometry found in DWG");
            }


            // JSON gets the raw millimeter vertices and raw bounds, not the centered meter values
            // computed below.
            json = BuildJsonV2(raw,
                hasModelGeom ? boundsMin : (Vector2?)null,
                hasModelGeom ? boundsMax : (Vector2?)null,
                modelBoundsReliable);

            // Convert mm → Unity (m) and center at geometry bounds
            var dwgCenter = hasModelGeom ? (boundsMin + boundsMax) * 0.5f : ComputeCentroid(raw);
            // Example: bounds (0,0) to (30000,21000) give a center of (15000,10500), so vertex
            // (0,0) becomes (-15,-10.5) m. Without bounds, the vertex average is used as the
            // center.
            polygon = new List<Vector2>(raw.Count);
            foreach (var p in raw)
                polygon.Add((p - dwgCenter) * 0.001f);

            Debug.Log($"[DwgSafezoneParser] Output: {raw.Count} vertices, v2 JSON with model bounds");
            return true;
        }

        /// <summary>
        /// Extract model bounds from DIMENSION entities.
        /// Groups dimensions by direction: horizontal (angle ≈ 0° or 180°) for X extent,
        /// vertical (angle ≈ 90° or 270°) for Y extent.
        /// </summary>
        private static bool ExtractDimensionBounds(DwgData data,
                                                    out Vector2 boundsMin, out Vector2 boundsMax)
        {
            // Both outputs stay zero whenever false is returned.
            boundsMin = boundsMax = Vector2.zero;

            // Find the longest horizontal and vertical dimensions
            DwgDimension bestH = null, bestV = null;
            double bestHLen = 0, bestVLen = 0;

            foreach (var d in data.Dimensions)
            {
                // C# % keeps the sign of the dividend, so -90° stays -90 after the first %. The
                // +360 step below turns it into 270.
                double angleDeg = d.RotationRad * Mathf.Rad2Deg;
                // Normalize to [0, 360)
                angleDeg = ((angleDeg % 360) + 360) % 360;

                // Horizontal: 0°, 180° (within 10° tolerance)
                bool isH = (angleDeg < 10 || (angleDeg > 170 && angleDeg < 190) || angleDeg > 350);
                // Vertical: 90°, 270° (within 10° tolerance)
                bool isV = (angleDeg > 80 && angleDeg < 100) || (angleDeg > 260 && angleDeg < 280);

                // The comparison is strictly greater, so zero or negative measurements never count
                // and ties keep the earlier dimension. Dimensions at other angles, such as 45°,
                // are ignored. The H and V ranges do not overlap, so else-if drops nothing.
                if (isH && d.Measurement > bestHLen)
                {
                    bestH = d;
                    bestHLen = d.Measurement;
                }
                else if (isV && d.Measurement > bestVLen)
                {
                    bestV = d;
                    bestVLen = d.Measurement;
                }
            }

            // Both axes are needed, since one direction alone gives no box.
            if (bestH == null || bestV == null)
            {
                Debug.Log($"[DwgSafezoneParser] Dimension bounds: " +
                          $"H={bestH != null}, V={bestV != null} — insufficient for bounds");
                return false;
            }

            // Dimension FirstPoint/SecondPoint give us the extent endpoints.
            // For a horizontal dimension, the two extension-line points span the width.
            double minX = Math.Min(bestH.FirstPoint.x, bestH.SecondPoint.x);
            double maxX = Math.Max(bestH.FirstPoint.x, bestH.SecondPoint.x);
            // Measurement only picks the dimension; the box comes from its definition points. The
            // Y extent comes only from the vertical dimension, wherever the horizontal one lies.
            double minY = Math.Min(bestV.FirstPoint.y, bestV.SecondPoint.y);
            double maxY = Math.Max(bestV.FirstPoint.y, bestV.SecondPoint.y);

            boundsMin = new Vector2((float)minX, (float)minY);
            boundsMax = new Vector2((float)maxX, (float)maxY);

            Debug.Log($"[DwgSafezoneParser] Dimension bounds: " +
                      $"({minX:F1}, {minY:F1}) to ({maxX:F1}, {maxY:F1}) mm, " +
                      $"size: {(maxX - minX) * 0.001:F2} x {(maxY - minY) * 0.001:F2} m " +
                      $"(H={bestHLen * 0.001:F2}m, V={bestVLen * 0.001:F2}m)");

            return true;
        }

        private const double StrayGapMm = 1500;      // 1.5m gap between sorted samples marks a stray
        /// <summary>
        /// An axis with fewer than 10 samples gets no trimming, because floor(n * 0.1) is 0.
        /// </summary>
        private const double MaxStrayFraction = 0.1; // stray-rejection ratchet is capped at 10%

        /// <summary>
        /// Compute the bounding box of the DWG geometry that lies within the safezone polygon's
        /// (slightly expanded) bounding box, excluding the safezone polygon itself.
        /// </summary>
        private static bool ComputeModelBounds(DwgData data, DwgShape excludeShape,
                                                out Vector2 boundsMin, out Vector2 boundsMax,
                                                out bool fromGeometry)
        {
            // fromGeometry is true exactly when true is returned.
            fromGeometry = false;

            // Compute the safezone polygon's bounding box first.
            var ref_min = excludeShape.Points[0];
            // The caller only passes shapes with at least three points, so index 0 exists.
            var ref_max = excludeShape.Points[0];
            foreach (var p in excludeShape.Points)
            {
                ref_min = Vector2.Min(ref_min, p);
                ref_max = Vector2.Max(ref_max, p);
            }
            // Expand slightly to account for wall thickness overlapping polygon edges
            var expand = (ref_max - ref_min) * 0.05f;
            // The box grows by 5% of its size on each side. For example, a 20000 mm wide outline
            // gains 1000 mm left and right.
            ref_min -= expand;
            ref_max += expand;

            // Collect the points of all other shapes that lie inside the safezone polygon's bbox.
            // Samples are bucketed per-axis so a few outliers can be trimmed
            // before taking min/max below.
            var xs = new List<double>();
            var ys = new List<double>();
            // Shapes on every layer count, including other closed shapes on Layer "0". Only the
            // chosen outline itself is skipped, compared by reference.
            foreach (var s in data.Shapes)
            {
                if (s == excludeShape) continue;
                foreach (var p in s.Points)
                {
                    // Keep only points that fall inside the safezone polygon's bbox
                    if (p.x < ref_min.x || p.x > ref_max.x ||
                        p.y < ref_min.y || p.y > ref_max.y)
                        continue;
                    // xs and ys grow in pairs, so checking xs alone below covers both.
                    xs.Add(p.x);
                    ys.Add(p.y);
                }
            }

            // No other geometry near the outline, so false sends the caller to the dimension
            // fallback.
            if (xs.Count == 0)
            {
                boundsMin = boundsMax = Vector2.zero;
                return false;
            }

            // Reject stray points at either end of each axis: a gap larger than StrayGapMm
            // within the outermost MaxStrayFraction of the sorted samples cuts the bound there.
            ComputeStrayRejectedBounds(xs, ys, out boundsMin, out boundsMax);

            fromGeometry = true;
            Debug.Log($"[DwgSafezoneParser] Model bounds from {xs.Count} in-safezone geometry samples");
            return true;
        }

        // Outlier-rejection bounds via per-axis gap scan, ratchetCap = MaxStrayFraction
        // (cap on how much of each end the ratchet can consume).
        private static void ComputeStrayRejectedBounds(List<double> xs, List<double> ys,
                                                        out Vector2 boundsMin, out Vector2 boundsMax)
        {
            // This sorts the caller's lists in place. Axes are trimmed independently, so a point
            // cut on X may still set the Y bound.
            xs.Sort();
            ys.Sort();
            GapCutAxis(xs, out double xMin, out double xMax);
            GapCutAxis(ys, out double yMin, out double yMax);
            boundsMin = new Vector2((float)xMin, (float)yMin);
            boundsMax = new Vector2((float)xMax, (float)yMax);
        }

        private static void GapCutAxis(List<double> sorted, out double min, out double max)
        {
            int n = sorted.Count;
            int lo = 0, hi = n - 1;
            // Example: n = 25 gives ratchetCap 2, so only gaps among the first three and last
            // three samples are inspected. Indexing stays in range because a positive ratchetCap
            // never exceeds n - 1.
            int ratchetCap = (int)(n * MaxStrayFraction);
            for (int i = 0; i < ratchetCap; i++)
                if (sorted[i + 1] - sorted[i] > StrayGapMm) lo = i + 1;
            for (int i = n - 1; i > n - 1 - ratchetCap; i--)
                if (sorted[i] - sorted[i - 1] > StrayGapMm) hi = i - 1;
            // lo ≤ ratchetCap and hi ≥ n - 1 - ratchetCap, so lo never passes hi.
            min = sorted[lo];
            max = sorted[hi];
        }

        /// <summary>
        /// This is a plain vertex average, not the area centroid. It only centers the output when
        /// no model bounds exist.
        /// </summary>
        private static Vector2 ComputeCentroid(List<Vector2> points)
        {
            var sum = Vector2.zero;
            foreach (var p in points) sum += p;
            return sum / points.Count;
        }

        /// <summary>Signed area via shoelace formula, in the input coordinate space.</summary>
        private static double ShoelaceArea(List<Vector2> points)
        {
            int n = points.Count;
            if (n < 3) return 0;

            double area = 0;
            // Trapezoid form of the shoelace sum over edge (j, i). A unit square gives magnitude
            // 1, and the sign follows winding.
            for (int i = 0, j = n - 1; i < n; j = i++)
                area += (points[j].x + points[i].x) * (points[j].y - points[i].y);

            return area * 0.5;
        }

        private static string BuildJsonV2(List<Vector2> polygonMm,
                                           Vector2? modelBoundsMin, Vector2? modelBoundsMax,
                                           bool modelBoundsReliable)
        {
            // Invariant culture keeps '.' as the decimal separator, so comma-decimal locales
            // cannot corrupt the JSON numbers.
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            var sb = new StringBuilder();
            sb.AppendLine("{");
            sb.AppendLine("  \"version\": 2,");
            sb.AppendLine("  \"polygonMm\": [");
            for (int i = 0; i < polygonMm.Count; i++)
            {
                var p = polygonMm[i];
                // No comma after the last vertex, since JSON forbids trailing commas.
                string comma = i < polygonMm.Count - 1 ? "," : "";
                sb.AppendLine($"    [{p.x.ToString("F4", inv)}, {p.y.ToString("F4", inv)}]{comma}");
            }
            sb.AppendLine("  ],");

            if (modelBoundsMin.HasValue && modelBoundsMax.HasValue)
            {
                var min = modelBoundsMin.Value;
                var max = modelBoundsMax.Value;
                sb.AppendLine($"  \"modelBoundsMinMm\": [{min.x.ToString("F4", inv)}, {min.y.ToString("F4", inv)}],");
                sb.AppendLine($"  \"modelBoundsMaxMm\": [{max.x.ToString("F4", inv)}, {max.y.ToString("F4", inv)}],");
            }
            else
            {
                // Both keys are always present, with null marking missing bounds.
                sb.AppendLine("  \"modelBoundsMinMm\": null,");
                sb.AppendLine("  \"modelBoundsMaxMm\": null,");
            }

            // This is the last property, so it has no trailing comma.
            sb.AppendLine($"  \"modelBoundsReliable\": {(modelBoundsReliable ? "true" : "false")}");
            sb.AppendLine("}");
            return sb.ToString();
        }
    }
}
