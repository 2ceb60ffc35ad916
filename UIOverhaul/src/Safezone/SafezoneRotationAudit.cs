/*
 * Measures, for each product, how far its 3D model's footprint orientation is from its 2D
 * drawing's footprint orientation, and records the gap as rows of a markdown table. RunTrial
 * drives the work: it downloads each FBX, passes it to AnalyzeFbx, passes the matching local DWG
 * to AnalyzeDwgModel, folds the two mod-90 angles into a 0–45 degree residual, and appends one row
 * per code. Both analyses find a principal axis the same way, from the eigenvectors of a 2x2
 * covariance matrix, so their angles share one convention. The results document gets its header
 * only when it does not exist yet, so repeated runs keep appending rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;
using UIOverhaul.Utilities;

namespace UIOverhaul.Safezone
{
    /// <summary>
    /// Measures how much rotation the safezone placement machinery is hiding, by comparing each
    /// product's model FBX footprint (read directly via TriLib) against
    /// its Layout DWG safezone footprint.
    ///
    /// Residual definition: angle between the two footprints' principal axes (PCA), folded to
    /// mod 90 and then to 0-45 degrees. Also reports the raw mod-90 angle of each.
    /// </summary>
    public static class SafezoneRotationAudit
    {
        private const string DefaultBaseUrl = "https://alvobex.example";

        /// <summary>
        /// Evaluated on every access, so each product URL uses the setting's current value, with
        /// DefaultBaseUrl passed as the fallback.
        /// </summary>
        private static string BaseUrl => BaseUrlSetting.Read("storage_base_url", DefaultBaseUrl);

        /// <summary>
        /// Result of AnalyzeFbx. When ok is false, only error is meaningful, plus loadMs for
        /// failures after the load; the geometry fields stay zero.
        /// </summary>
        public struct FbxFootprint
        {
            public bool ok;
            public string error;
            public long loadMs;
            /// <summary>
            /// Covers only the two vertex passes; the eigen step runs after this timer stops.
            /// </summary>
            public long obbMs;
            public long vertexCount;
            public float aabbX;           // width along model X (m)
            public float aabbZ;           // depth along model Z (m)
            /// <summary>
            /// Half of an atan2 result, so it lies in (-90, 90], measured from +X toward +Z.
            /// </summary>
            public double pcaAngleDeg;    // principal axis angle
            /// <summary>
            /// Folded into [0, 90): an angle of -30 becomes ((-30 % 90) + 90) % 90 = 60.
            /// </summary>
            public double pcaAngleMod90;
            /// <summary>
            /// Near 1 when the spread is the same in every direction, as for a square, where the
            /// angle means little; infinity when the minor variance is at most 1e-9.
            /// </summary>
            public double elongation;     // sqrt(l1/l2)
        }

        /// <summary>
        /// Result of AnalyzeDwgModel. safezoneType and safezonePointCount are filled before the
        /// model-point check, so they are set even on a too-few-points error.
        /// </summary>
        public struct DwgFootprint
        {
            public bool ok;
            public string error;
            public long parseMs;
            public int modelPointCount;
            public int safezonePointCount;
            public string safezoneType;
            /// <summary>
            /// The model's extent in metres: the mm extent is multiplied by 0.001 before storing,
            /// so 2400 mm becomes 2.4.
            /// </summary>
            public float modelSizeX;
            public float modelSizeZ;
            public double modelAngleDeg;
            public double modelAngleMod90;
            public double modelElongation;
            /// <summary>
            /// Computed by Pca over the outline's vertices alone, so vertex placement, not enclosed
            /// area, decides it.
            /// </summary>
            public double safezoneAngleDeg; // the safezone outline itself, for reference
        }

        /// <summary>Load an FBX with TriLib (blocking) and measure its footprint.</summary>
        public static FbxFootprint AnalyzeFbx(string fbxPath, bool skipMaterials = false)
        {
            // ok starts false, and every early return leaves it false with only error set.
            FbxFootprint r = new FbxFootprint();
            if (!File.Exists(fbxPath)) { r.error = "FBX not found: " + fbxPath; return r; }

            TriLibCore.AssetLoaderOptions opts = TriLibCore.AssetLoader.CreateDefaultLoaderOptions(false, true);
            // Meshes must stay CPU-readable; the isReadable checks below skip any that are not,
            // and those add no vertices.
            opts.ReadEnabled = true;
            opts.Timeout = 240;
            if (skipMaterials)
                opts.MaterialMappers = new TriLibCore.Mappers.MaterialMapper[0]; // geometry only — enough for a footprint

            var sw = Stopwatch.StartNew();
            TriLibCore.AssetLoaderContext ctx;
            try
            {
                // Runs on the calling thread, so the whole trial blocks until each model is
                // loaded.
                ctx = TriLibCore.AssetLoader.LoadModelFromFileNoThread(fbxPath, null, null, opts, null, false);
            }
            catch (Exception ex) { r.error = "Load threw: " + ex.Message; return r; }
            sw.Stop();
            r.loadMs = sw.ElapsedMilliseconds;

            // A null context also ends up here, as a null root.
            GameObject rootGo = ctx?.RootGameObject;
            if (rootGo == null) { r.error = "Load returned null root"; return r; }
            try
            {
                var obbSw = Stopwatch.StartNew();

                // AABB in model-root coordinates.
                var filters = rootGo.GetComponentsInChildren<MeshFilter>(true);
                // Combined with each filter's localToWorldMatrix, this maps mesh vertices into the
                // root's local space, so the root's scene placement does not change the footprint.
                Matrix4x4 rootInv = rootGo.transform.worldToLocalMatrix;
                long n = 0;
                double sx = 0, sz = 0;
                // float.MinValue is the most negative float, so the first vertex sets both ends of
                // each range.
                float minX = float.MaxValue, maxX = float.MinValue, minZ = float.MaxValue, maxZ = float.MinValue;
                foreach (var mf in filters)
                {
                    var mesh = mf.sharedMesh;
                    if (mesh == null || !mesh.isReadable) continue;
                    Vector3[] v = mesh.vertices;
                    Matrix4x4 m = rootInv * mf.transform.localToWorldMatrix;
                    for (int i = 0; i < v.Length; i++)
                    {
                        Vector3 p = m.MultiplyPoint3x4(v[i]);
                        sx += p.x; sz += p.z; n++;
                        if (p.x < minX) minX = p.x;
                        if (p.x > maxX) maxX = p.x;
                        if (p.z < minZ) minZ = p.z;
                        if (p.z > maxZ) maxZ = p.z;
                    }
                }
                // This return is inside the try, so the finally still destroys the loaded
                // hierarchy.
                if (n == 0) { r.error = "No readable vertices"; return r; }

                double cx = sx / n, cz = sz / n;
                double cxx = 0, cxz = 0, czz = 0;
                // A second pass is needed because the covariance is taken about the centroid,
                // which is only known after the first pass; vertices are transformed again rather
                // than kept.
                foreach (var mf in filters)
                {
                    var mesh = mf.sharedMesh;
                    if (mesh == null || !mesh.isReadable) continue;
                    Vector3[] v = mesh.vertices;
                    Matrix4x4 m = rootInv * mf.transform.localToWorldMatrix;
                    for (int i = 0; i < v.Length; i++)
                    {
                        Vector3 p = m.MultiplyPoint3x4(v[i]);
                        double dx = p.x - cx, dz = p.z - cz;
                        cxx += dx * dx; cxz += dx * dz; czz += dz * dz;
                    }
                }
                // Dividing by n gives population covariance; only ratios and angles are used
                // later, so the divisor does not affect them.
                cxx /= n; cxz /= n; czz /= n;

                obbSw.Stop();

                // Eigen-decomposition of 2x2 [[cxx,cxz],[cxz,czz]].
                double tr = cxx + czz;
                double det = cxx * czz - cxz * cxz;
                // Eigenvalues are tr/2 ± sqrt(tr²/4 − det). Math.Max clamps a slightly negative
                // rounding result to zero. Example: cxx=4, czz=1, cxz=0 gives tr=5, det=4, s=1.5,
                // l1=4, l2=1.
                double s = Math.Sqrt(Math.Max(0, tr * tr / 4 - det));
                double l1 = tr / 2 + s, l2 = tr / 2 - s;
                // Direction of the major eigenvector. With the example above, 0.5·atan2(0, 3) = 0
                // degrees, and the elongation is sqrt(4/1) = 2.
                double angle = 0.5 * Math.Atan2(2 * cxz, cxx - czz) * 180.0 / Math.PI;

                r.ok = true;
                r.obbMs = obbSw.ElapsedMilliseconds;
                r.vertexCount = n;
                // Axis-aligned in root space, so a rotated model reports a larger box than its
                // true footprint.
                r.aabbX = maxX - minX;
                r.aabbZ = maxZ - minZ;
                r.pcaAngleDeg = angle;
                r.pcaAngleMod90 = ((angle % 90) + 90) % 90;
                r.elongation = l2 > 1e-9 ? Math.Sqrt(l1 / l2) : double.PositiveInfinity;
                return r;
            }
            finally
            {
                // The loaded hierarchy, with the meshes and materials loaded for it, is destroyed
                // on every exit from the try, including the no-vertices return, so repeated trials
                // do not pile up objects.
                foreach (var mf in rootGo.GetComponentsInChildren<MeshFilter>(true)) UnityEngine.Object.DestroyImmediate(mf.sharedMesh);
                foreach (var mr in rootGo.GetComponentsInChildren<Renderer>(true)) foreach (var mat in mr.sharedMaterials) UnityEngine.Object.DestroyImmediate(mat);
                UnityEngine.Object.DestroyImmediate(rootGo);
            }
        }

        /// <summary>Parse a DWG model (barren-floor) file and measure its footprint.</summary>
        public static DwgFootprint AnalyzeDwgModel(string dwgPath)
        {
            DwgFootprint r = new DwgFootprint();
            if (!File.Exists(dwgPath)) { r.error = "DWG not found: " + dwgPath; return r; }

            var sw = Stopwatch.StartNew();
            UIOverhaul.DwgImport.DwgData data;
            try { data = UIOverhaul.DwgImport.DwgParser.Parse(dwgPath); }
            catch (Exception ex) { r.error = "Parse threw: " + ex.Message; return r; }
            sw.Stop();
            r.parseMs = sw.ElapsedMilliseconds;
            if (data == null) { r.error = "Parse returned null"; return r; }

            // 1) find the safezone polygon: closed shape on layer "0" (barren floor) with the largest area.
            UIOverhaul.DwgImport.DwgShape safezone = null;
            // Starting at zero means degenerate zero-area shapes are never chosen; on equal areas
            // the first shape found wins.
            double bestArea = 0;
            foreach (var sh in data.Shapes)
            {
                if (sh.LayerName != "0") continue;
                if (!sh.IsClosed) continue;
                if (sh.Points.Count < 3) continue;
                // The signed area's sign depends on winding, so Abs makes clockwise and
                // counter-clockwise outlines compare equally.
                double area = Math.Abs(Shoelace(sh.Points));
                if (area > bestArea) { bestArea = area; safezone = sh; }
            }
            if (safezone == null) { r.error = "No closed shape on layer 0"; return r; }
            r.safezoneType = safezone.EntityType.ToString();
            r.safezonePointCount = safezone.Points.Count;

            // 2) safezone bbox in DWG/block space (points are LOCAL to the block, mm), expanded by 5%
            //    on each side.
            var safezonePts = safezone.Points;
            Vector2 bmin = safezonePts[0], bmax = safezonePts[0];
            foreach (var p in safezonePts) { bmin = Vector2.Min(bmin, p); bmax = Vector2.Max(bmax, p); }
            // Pads by 5% of the span on each side: a 2000×1000 outline gets 100 and 50, which
            // widens the box to 2200×1100.
            Vector2 pad = (bmax - bmin) * 0.05f;
            bmin -= pad; bmax += pad;

            // 3) collect model points = vertices of all other shapes that lie inside the expanded bbox.
            var modelPts = new List<Vector2>();
            // Points are tested one by one, so a shape partly inside the box contributes only its
            // inside vertices. Shapes on every layer count, including other layer-0 shapes.
            foreach (var sh in data.Shapes)
            {
                if (sh == safezone) continue;
                foreach (var p in sh.Points)
                {
                    if (p.x < bmin.x || p.x > bmax.x || p.y < bmin.y || p.y > bmax.y) continue;
                    modelPts.Add(p);
                }
            }
            r.modelPointCount = modelPts.Count;
            // Pca divides by the point count, so the empty case must stop here; three is the
            // minimum accepted.
            if (modelPts.Count < 3)
            {
                r.error = "Too few model points (" + modelPts.Count + ")";
                return r;
            }

            // Model extent (AABB) in mm — then convert to metres for comparison with the FBX.
            float mnX = float.MaxValue, mxX = float.MinValue, mnZ = float.MaxValue, mxZ = float.MinValue;
            foreach (var p in modelPts)
            {
                if (p.x < mnX) mnX = p.x; if (p.x > mxX) mxX = p.x;
                // The drawing's Y axis is treated as the model's Z axis, for comparison with the
                // FBX X/Z footprint.
                if (p.y < mnZ) mnZ = p.y; if (p.y > mxZ) mxZ = p.y;
            }
            r.modelSizeX = (mxX - mnX) * 0.001f;
            r.modelSizeZ = (mxZ - mnZ) * 0.001f;

            // Measured from DWG X toward DWG Y, the same formula and convention as the FBX angle
            // from X toward Z.
            Pca(modelPts, out double mAng, out double mElong);
            r.modelAngleDeg = mAng;
            r.modelAngleMod90 = ((mAng % 90) + 90) % 90;
            r.modelElongation = mElong;

            // Only the angle is kept; the outline's elongation is discarded.
            Pca(safezone.Points, out double zAng, out _);
            r.safezoneAngleDeg = zAng;
            r.ok = true;
            return r;
        }

        /// <summary>Run the trial over a set of product codes: download each FBX, measure it against its local DWG, append results to a markdown doc.</summary>
        public static string RunTrial(string[] codes, string[] slugs, string token, string workDir, string dwgDir, string docPath, double residualThreshold)
        {
            Directory.CreateDirectory(workDir);
            // The header is written only for a new document, so the threshold shown is from the
            // first run, even if later runs pass a different one.
            if (!File.Exists(docPath))
            {
                var hdr = new StringBuilder();
                hdr.AppendLine("# VELDETRO24001 — Safezone Rotation Residual Trial");
                hdr.AppendLine();
                hdr.AppendLine("Residual = angle between FBX footprint and DWG model footprint (PCA, mod 90, folded to 0-45 deg).");
                hdr.AppendLine("Reliable = both footprints elongated enough (elongation > 1.3) for orientation to be defined.");
                hdr.AppendLine("Flagged = reliable AND residual > " + residualThreshold.ToString("F1") + " deg.");
                hdr.AppendLine();
                hdr.AppendLine("| Product | Residual (deg) | FBX angle | DWG angle | FBX elong | DWG elong | Reliable | Flagged | Notes |");
                hdr.AppendLine("|---|---|---|---|---|---|---|---|---|");
                File.WriteAllText(docPath, hdr.ToString());
            }

            int ok = 0, flagged = 0, failed = 0;
            // codes and slugs are read by the same index: codes label the rows, and slugs build
            // the URL and file names.
            for (int i = 0; i < codes.Length; i++)
            {
                string code = codes[i];
                string slug = slugs[i];
                string fbxUrl = BaseUrl.TrimEnd('/') + "/storage/product/" + slug + "/" + slug + "-3d.fbx";
                string dwgPath = Path.Combine(dwgDir, slug + ".dwg");
                string fbxPath = Path.Combine(workDir, slug + ".fbx");

                // Download FBX.
                string err = "";
                try
                {
                    // The download blocks. The bearer header is added only when a token is given.
                    using (var wc = new System.Net.WebClient())
                    {
                        if (!string.IsNullOrEmpty(token))
                            wc.Headers[System.Net.HttpRequestHeader.Authorization] = "Bearer " + token;
                        wc.DownloadFile(fbxUrl, fbxPath);
                    }
                }
                catch (Exception ex)
                {
                    failed++;
                    // The dash placeholders keep the row at the table's nine columns.
                    File.AppendAllText(docPath, "| " + code + " | - | - | - | - | - | - | - | DOWNLOAD FAILED: " + Clean(ex.Message) + " |\n");
                    continue;
                }
                // The size is read before the file is deleted below.
                long fbxBytes = new FileInfo(fbxPath).Length;

                var f = AnalyzeFbx(fbxPath, skipMaterials: true);
                // The DWG is analyzed even when the FBX failed, so a row can report both errors.
                var d = File.Exists(dwgPath) ? AnalyzeDwgModel(dwgPath) : new DwgFootprint { ok = false, error = "DWG missing" };

                // The downloaded FBX is removed whatever the outcome; a failed delete is ignored
                // and the trial continues.
                try { File.Delete(fbxPath); } catch { }

                if (!f.ok || !d.ok)
                {
                    failed++;
                    err = (!f.ok ? "FBX: " + f.error + " " : "") + (!d.ok ? "DWG: " + d.error : "");
                    File.AppendAllText(docPath, "| " + code + " | - | - | - | - | - | - | - | " + Clean(err) + " |\n");
                    continue;
                }

                // Difference folded into [0, 90), then mirrored into [0, 45]. FBX 80 and DWG 5
                // give 75, reported as 15; FBX 5 and DWG 80 give ((-75 % 90) + 90) % 90 = 15.
                double residual = ((f.pcaAngleMod90 - d.modelAngleMod90) % 90 + 90) % 90;
                if (residual > 45) residual = 90 - residual;
                // Both footprints must exceed 1.3 elongation; otherwise the row is kept and
                // counted as ok but never flagged.
                bool reliable = f.elongation > 1.3 && d.modelElongation > 1.3;
                bool isFlagged = reliable && residual > residualThreshold;
                if (isFlagged) flagged++;
                ok++;

                // Megabytes here are 1048576 bytes.
                string fbxPart = (fbxBytes / 1048576.0).ToString("F1") + "MB, " + f.loadMs + "ms";
                File.AppendAllText(docPath,
                    "| " + code + " | " + residual.ToString("F2") + " | " +
                    f.pcaAngleMod90.ToString("F2") + " | " + d.modelAngleMod90.ToString("F2") + " | " +
                    f.elongation.ToString("F2") + " | " + d.modelElongation.ToString("F2") + " | " +
                    (reliable ? "yes" : "NO") + " | " + (isFlagged ? "**YES**" : "no") + " | fbx " + fbxPart + " |\n");
            }

            // Download and analysis failures are both counted in failed, so ok + failed equals the
            // number of codes.
            return "done: ok=" + ok + " flagged=" + flagged + " failed=" + failed + " -> " + docPath;
        }

        /// <summary>
        /// Pipes would split a markdown cell and line breaks would end the row, so both are
        /// replaced to keep each row on one line.
        /// </summary>
        private static string Clean(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            return s.Replace("|", "/").Replace("\n", " ").Replace("\r", " ");
        }

        /// <summary>
        /// The same covariance and eigenvalue steps as AnalyzeFbx, applied to 2D points in x/y.
        /// Callers pass at least three points.
        /// </summary>
        private static void Pca(List<Vector2> pts, out double angleDeg, out double elongation)
        {
            double sx = 0, sy = 0; int n = pts.Count;
            foreach (var p in pts) { sx += p.x; sy += p.y; }
            double cx = sx / n, cy = sy / n;
            double cxx = 0, cxy = 0, cyy = 0;
            foreach (var p in pts)
            {
                double dx = p.x - cx, dy = p.y - cy;
                cxx += dx * dx; cxy += dx * dy; cyy += dy * dy;
            }
            cxx /= n; cxy /= n; cyy /= n;
            double tr = cxx + cyy, det = cxx * cyy - cxy * cxy;
            double s = Math.Sqrt(Math.Max(0, tr * tr / 4 - det));
            double l1 = tr / 2 + s, l2 = tr / 2 - s;
            angleDeg = 0.5 * Math.Atan2(2 * cxy, cxx - cyy) * 180.0 / Math.PI;
            elongation = l2 > 1e-9 ? Math.Sqrt(l1 / l2) : double.PositiveInfinity;
        }

        /// <summary>
        /// Trapezoid form of the shoelace formula; j trails i and starts at the last vertex, which
        /// closes the polygon. The counter-clockwise unit square (0,0),(1,0),(1,1),(0,1) sums to
        /// −2, giving −1, so the sign shows winding. The double casts keep the sums out of float
        /// precision.
        /// </summary>
        private static double Shoelace(List<Vector2> pts)
        {
            int n = pts.Count;
            if (n < 3) return 0;
            double a = 0;
            for (int i = 0, j = n - 1; i < n; j = i++)
                a += ((double)pts[j].x + pts[i].x) * ((double)pts[j].y - pts[i].y);
            return a * 0.5;
        }
    }
}
