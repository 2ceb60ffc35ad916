using System;
using System.Collections.Generic;
using UIOverhaul.GroundArea;
using Clipper2Lib;
using UnityEngine;

namespace UIOverhaul.Safezone
{
    /// <summary>
    /// Singleton that tracks all placed objects' safezone polygons and
    /// detects collisions between them using runtime polygon intersection.
    /// Sets <see cref="SceneObject.IsColliding"/> when overlap is found.
    /// </summary>
    public class SafezoneManager : MonoBehaviour
    {
        private static SafezoneManager _instance;
        public static SafezoneManager Instance
        {
            get
            {
                // Unity overloads == so a destroyed manager also compares equal to null, and a
                // fresh host object is then created on next access.
                if (_instance == null)
                {
                    var go = new GameObject("[SafezoneManager]");
                    _instance = go.AddComponent<SafezoneManager>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// One per registered object; LocalPolygon is in the object's local XZ plane, so it follows
        /// moves and yaw without being re-registered.
        /// </summary>
        private class Entry
        {
            public SceneObject Object;
            public string ProductCode;
            public List<Vector2> LocalPolygon;   // XZ vertices relative to object pivot
            public SafezoneOutline Outline;       // line outline component
            public bool IsFlipped;                // true if local polygon is currently mirrored
        }

        private readonly Dictionary<SceneObject, Entry> _entries = new Dictionary<SceneObject, Entry>();
        private readonly HashSet<SceneObject> _colliding = new HashSet<SceneObject>();

        // ── Visibility ──────────────────────────────────────────────────────
        private bool _areSafezonesVisible = true;
        private const string VisibilityPrefKey = "Safezone.Visible";
        public bool AreSafezonesVisible => _areSafezonesVisible;
        public event Action<bool> OnVisibilityChanged;

        /// <summary>
        /// Fires whenever the per-object collision state changes (an object entered or
        /// left a collision pair). Triggered after each <see cref="RecheckCollisions"/>.
        /// </summary>
        public event Action OnCollisionStateChanged;

        // ── Ground-coverage tracking ────────────────────────────────────────
        //
        // An object is "missing ground" when part of its safezone sticks out past every
        // GroundArea. We test this as |safezone - union(grounds)| == 0 in world space, which
        // Clipper2 handles natively (no manual point-in-poly).
        //
        // The check is recomputed after every collision check and whenever the set of
        // ground areas changes.
        private bool _groundSubscribed;

        // ── Visibility ──────────────────────────────────────────────────────

        public void SetAllVisible(bool visible)
        {
            // Returning early keeps the preference write and OnVisibilityChanged from firing when
            // nothing changes.
            if (_areSafezonesVisible == visible) return;
            _areSafezonesVisible = visible;
            PlayerPrefs.SetInt(VisibilityPrefKey, visible ? 1 : 0);
            foreach (var entry in _entries.Values)
                if (entry.Outline != null)
                    entry.Outline.SetVisible(visible);
            OnVisibilityChanged?.Invoke(visible);
        }

        private void Awake()
        {
            // A second manager placed in a scene removes its own GameObject, so only the first
            // instance keeps receiving events.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            // A missing preference reads as 1, so outlines start visible on first run.
            _areSafezonesVisible = PlayerPrefs.GetInt(VisibilityPrefKey, 1) != 0;
        }

        // ── Public API ──────────────────────────────────────────────────────

        /// <summary>
        /// Register a scene object with its safezone polygon (from database or derived).
        /// Looks up the per-file cached polygon aligned to the object's live mesh AABB.
        /// If no polygon is supplied at all, falls back to a rectangular bounding box.
        /// </summary>
        public void Register(SceneObject obj, string productCode)
        {
            // Registering an object twice is ignored; the first polygon, outline and flip state
            // stay in place.
            if (obj == null || _entries.ContainsKey(obj)) return;

            var aligned = SafezonePolygonDatabase.GetPolygon(
                productCode, obj.Bounds, obj.transform.position);

            bool hasAligned = aligned != null;
            if (!hasAligned)
            {
                aligned = GenerateBoundsPolygon(obj);
            }
            else
            {
                // Only database or cache polygons are pruned; the four-corner bounds rectangle has
                // no spikes to remove.
                aligned = RemoveDegenerateSpikes(aligned);
            }

            // Line outline component
            var outline = obj.GetComponent<SafezoneOutline>();
            if (outline == null)
                outline = obj.gameObject.AddComponent<SafezoneOutline>();
            // The outline holds the same list instance as the entry until FlipSafezone swaps in a
            // new one through SetPolygon.
            outline.Init(aligned);
            outline.SetVisible(_areSafezonesVisible);

            _entries[obj] = new Entry
            {
                Object = obj,
                ProductCode = productCode,
                LocalPolygon = aligned,
                Outline = outline,
            };

            Debug.Log($"[SafezoneManager] Registered '{productCode}' " +
                      $"({aligned.Count} vertices, {(hasAligned ? "custom/aligned" : "bbox")})");

            // Restore persisted flip state
            if (SafezoneFlipPreferences.Get(productCode))
            {
                // The flip runs after the entry exists, because FlipSafezone looks the object up
                // in _entries and returns quietly otherwise.
                FlipSafezone(obj);
            }

            // The ground subscription is made on the first registration, which also creates the
            // GroundAreaManager instance if needed.
            EnsureGroundSubscribed();
            RecheckCollisions();
            RecheckGroundCoverage();
        }

        /// <summary>Unregister an object (e.g. on deletion).</summary>
        public void Unregister(SceneObject obj)
        {
            // Unknown or null objects return here, so no recheck runs for them.
            if (obj == null || !_entries.Remove(obj)) return;
            if (_colliding.Remove(obj))
                obj.IsColliding = false;
            // Objects that overlapped the removed safezone may now be clear, so
            // collisions are re-checked (which also fires OnCollisionStateChanged).
            RecheckCollisions();
        }

        /// <summary>
        /// Recompute collision state for all registered objects.
        /// Call after placing/deleting an object or moving a library model.
        /// </summary>
        public void RecheckCollisions()
        {
            var newColliding = new HashSet<SceneObject>();
            var worldPolys = new List<(SceneObject, PathD)>();

            // Collect world-space polygons
            foreach (var kv in _entries)
            {
                var entry = kv.Value;
                if (entry.Object == null) continue;
                // Inactive objects are skipped and so can never be marked as colliding, but their
                // previous flag is still cleared below.
                if (!entry.Object.gameObject.activeInHierarchy) continue;

                var worldPoly = TransformToWorld(entry.LocalPolygon, entry.Object.transform);
                worldPolys.Add((entry.Object, worldPoly));
            }

            // Every pair is tested once (j starts after i); with n objects that is n·(n−1)/2
            // intersections, e.g. 45 for 10 objects.
            for (int i = 0; i < worldPolys.Count; i++)
            {
                for (int j = i + 1; j < worldPolys.Count; j++)
                {
                    var solution = Clipper.Intersect(
                        new PathsD { worldPolys[i].Item2 },
                        new PathsD { worldPolys[j].Item2 },
                        FillRule.NonZero
                    );

                    // Edges or corners that only touch leave no polygon with three or more points,
                    // so they do not count as overlap.
                    if (solution != null && solution.Count > 0 &&
                        solution[0].Count >= 3)
                    {
                        newColliding.Add(worldPolys[i].Item1);
                        newColliding.Add(worldPolys[j].Item1);
                    }
                }
            }

            // Update states and outline colors
            bool anyChange = false;
            foreach (var kv in _entries)
            {
                var obj = kv.Value.Object;
                if (obj == null) continue;
                bool wasColliding = _colliding.Contains(obj);
                bool isNow = newColliding.Contains(obj);
                if (wasColliding != isNow)
                {
                    obj.IsColliding = isNow;
                    anyChange = true;
                }
                // Update outline color
                if (kv.Value.Outline != null)
                {
                    // Positions are rebuilt for every entry, not only changed ones, so this call
                    // also follows objects that have moved.
                    kv.Value.Outline.UpdatePositions();
                    kv.Value.Outline.UpdateColor();
                }
            }

            // _colliding is compared against above, so it must be replaced only after the
            // per-object comparison loop.
            _colliding.Clear();
            foreach (var o in newColliding) _colliding.Add(o);

            if (anyChange)
            {
                Debug.Log($"[SafezoneManager] Collision state changed. " +
                          $"{_colliding.Count} objects colliding.");
                OnCollisionStateChanged?.Invoke();
            }

            // Coverage is refreshed on every collision pass, so callers that only call
            // RecheckCollisions keep both flags current.
            RecheckGroundCoverage();
        }

        // ── Ground-coverage tracking ────────────────────────────────────────

        /// <summary>
        /// Refresh each registered object's <see cref="SceneObject.IsMissingGround"/> flag.
        /// A safezone that extends past every closed ground area is considered missing ground,
        /// which then triggers the warning tint in <see cref="SafezoneOutline"/>.
        /// </summary>
        public void RecheckGroundCoverage()
        {
            var grounds = CollectGroundPaths();
            foreach (var kv in _entries)
            {
                var entry = kv.Value;
                if (entry.Object == null) continue;
                if (!entry.Object.gameObject.activeInHierarchy) continue;

                var worldPoly = TransformToWorld(entry.LocalPolygon, entry.Object.transform);
                bool covered = IsFullyCovered(worldPoly, grounds);
                entry.Object.IsMissingGround = !covered;
            }
        }

        private static PathsD CollectGroundPaths()
        {
            var paths = new PathsD();
            // With no ground manager, an empty set is returned and every active object is then
            // flagged as missing ground.
            if (!GroundAreaManager.Exists) return paths;
            var areas = GroundAreaManager.Instance.Areas;
            if (areas == null) return paths;

            foreach (var area in areas)
            {
                // Open areas have no inside, so only closed outlines with at least three sampled
                // points take part in the union.
                if (area == null || area.IsOpen) continue;
                var pts = area.SampledPoints;
                if (pts == null || pts.Count < 3) continue;

                var poly = new PathD(pts.Count);
                foreach (var p in pts)
                    poly.Add(new PointD(p.x, p.y));
                paths.Add(poly);
            }
            return paths;
        }

        private const double UncoveredAreaTolerance = 1e-3;

        /// <summary>
        /// Returns true when the safezone polygon is fully covered by the ground areas.
        /// We approximate "fully covered" by subtracting every ground area from the
        /// safezone and checking that the leftover area is ~0.
        /// </summary>
        private static bool IsFullyCovered(PathD worldPoly, PathsD grounds)
        {
            // No ground at all means nothing is covered, rather than treating an empty set as no
            // constraint.
            if (grounds == null || grounds.Count == 0) return false;

            var subject = new PathsD { worldPoly };
            var leftover = Clipper.Difference(subject, grounds, FillRule.NonZero);
            if (leftover == null || leftover.Count == 0) return true;

            double totalLeft = 0;
            foreach (var p in leftover)
                totalLeft += Math.Abs(Clipper.Area(p));
            // Small slivers from rounding are ignored: leftover under 0.001 square units, e.g. a 1
            // m by 0.5 mm strip, still counts as covered.
            return totalLeft < UncoveredAreaTolerance;
        }

        private void EnsureGroundSubscribed()
        {
            if (_groundSubscribed) return;
            var mgr = GroundAreaManager.Instance;
            mgr.OnAreasChanged += RecheckGroundCoverage;
            mgr.OnAreaModified += RecheckGroundCoverage;
            _groundSubscribed = true;
        }

        private void OnDestroy()
        {
            // Exists is checked first so that shutdown does not create a new ground manager just
            // to unsubscribe.
            if (_groundSubscribed && GroundAreaManager.Exists)
            {
                var mgr = GroundAreaManager.Instance;
                mgr.OnAreasChanged -= RecheckGroundCoverage;
                mgr.OnAreaModified -= RecheckGroundCoverage;
            }
        }

        /// <summary>Get world-space polygon for the given object, or null if not registered.</summary>
        public PathD GetWorldPolygon(SceneObject obj)
        {
            if (obj == null || !_entries.TryGetValue(obj, out var entry)) return null;
            return TransformToWorld(entry.LocalPolygon, obj.transform);
        }

        /// <summary>True if any registered objects currently overlap.</summary>
        public bool HasCollisions => _colliding.Count > 0;

        // ── Flip ────────────────────────────────────────────────────────────

        /// <summary>
        /// Mirrors the safezone polygon through the centre of the object's box collider
        /// (or the local pivot when there is none).
        /// </summary>
        public void FlipSafezone(SceneObject obj)
        {
            if (obj == null || !_entries.TryGetValue(obj, out var entry)) return;

            // Mirror through the box collider centre (not the mesh bounds center).
            var box = obj.GetComponent<BoxCollider>();
            // Both coordinates are mirrored, which is a 180° turn about this centre: with centre
            // (1, 0), point (3, 2) maps to (−1, −2).
            Vector2 center = box != null ? new Vector2(box.center.x, box.center.z) : Vector2.zero;

            var flipped = new List<Vector2>(entry.LocalPolygon.Count);
            foreach (var pt in entry.LocalPolygon)
                flipped.Add(new Vector2(2 * center.x - pt.x, 2 * center.y - pt.y));

            // A new list is assigned instead of editing in place, so the outline is given the new
            // list through SetPolygon.
            entry.LocalPolygon = flipped;
            // Flipping twice returns the original points, so IsFlipped toggles rather than being
            // set.
            entry.IsFlipped = !entry.IsFlipped;

            if (entry.Outline != null)
                entry.Outline.SetPolygon(flipped);

            Debug.Log($"[SafezoneManager] Flipped safezone for '{entry.ProductCode}' (flipped={entry.IsFlipped})");
            RecheckCollisions();
        }

        /// <summary>Returns whether the given object's safezone is flipped.</summary>
        public bool IsFlipped(SceneObject obj)
        {
            return obj != null && _entries.TryGetValue(obj, out var entry) && entry.IsFlipped;
        }

        /// <summary>
        /// Returns true if the given world-space point (X, Z) lies inside the
        /// object's safezone polygon on the X/Z ground plane.
        /// </summary>
        public bool ContainsWorldPoint(SceneObject obj, Vector3 worldPoint)
        {
            if (obj == null || !_entries.TryGetValue(obj, out var entry)) return false;
            var poly = TransformToWorld(entry.LocalPolygon, obj.transform);
            var pt = new PointD(worldPoint.x, worldPoint.z);
            // Points on the boundary count as inside.
            return Clipper.PointInPolygon(pt, poly) != PointInPolygonResult.IsOutside;
        }

        // ── Coordinate helpers ──────────────────────────────────────────────

        /// <summary>Transform XZ local polygon to world-space PathD via position + Y rotation.</summary>
        private static PathD TransformToWorld(List<Vector2> localPoly, Transform transform)
        {
            var world = new PathD(localPoly.Count);
            float px = transform.position.x;
            float pz = transform.position.z;
            // Only yaw is applied; pitch, roll and scale of the transform are ignored. This must
            // match the same formula in SafezoneOutline.RebuildMesh.
            float yawRad = transform.eulerAngles.y * Mathf.Deg2Rad;
            float cos = Mathf.Cos(yawRad);
            float sin = Mathf.Sin(yawRad);

            foreach (var pt in localPoly)
            {
                // Rotate then translate
                double wx = pt.x * cos + pt.y * sin + px;
                // With yaw 90°, local (1, 0) maps to offset (0, −1), matching Unity's clockwise Y
                // rotation for the x/z plane.
                double wz = -pt.x * sin + pt.y * cos + pz;
                world.Add(new PointD(wx, wz));
            }
            return world;
        }

        // ── Fallback: bounds polygon ────────────────────────────────────────

        /// <summary>
        /// Removes degenerate "spike" vertices: when a vertex within the next few
        /// positions lies at practically the same spot as an earlier one, the vertices
        /// between them collapse into that earlier vertex.
        /// </summary>
        private static List<Vector2> RemoveDegenerateSpikes(List<Vector2> pts)
        {
            int n = pts.Count;
            // Polygons under four points are returned as they are, since removing any vertex from
            // them would leave no area.
            if (n < 4) return pts;

            const float SpikeDistance = 1e-4f; // meters — practically zero
            const int SpikeMax = 4;

            bool[] remove = new bool[n];

            for (int startIdx = 0; startIdx < n; startIdx++)
            {
                if (remove[startIdx]) continue;

                // Look ahead up to SpikeMax vertices to see if we end back at startIdx
                for (int step = 1; step <= SpikeMax; step++)
                {
                    // No wrap-around at the end of the list, so a spike that spans the last and
                    // first vertex is kept.
                    int endIdx = startIdx + step;
                    if (endIdx >= n) break;
                    if (remove[endIdx]) continue;

                    float distSq = (pts[endIdx] - pts[startIdx]).sqrMagnitude;
                    if (distSq <= SpikeDistance * SpikeDistance)
                    {
                        // Mark everything in between (exclusive of start, inclusive of end)
                        for (int removeIdx = startIdx + 1; removeIdx <= endIdx; removeIdx++)
                            remove[removeIdx] = true;
                        break; // jump to next start
                    }
                }
            }

            var filtered = new List<Vector2>(n);
            for (int i = 0; i < n; i++)
            {
                if (!remove[i]) filtered.Add(pts[i]);
            }

            // If pruning leaves fewer than three points, the unpruned list is returned instead.
            if (filtered.Count < 3)
            {
                return pts; // safety: don't over-prune
            }

            return filtered;
        }

        /// <summary>Generate a simple axis-aligned rectangle around the object's world bounds.</summary>
        private static List<Vector2> GenerateBoundsPolygon(SceneObject obj)
        {
            var bounds = obj.Bounds;
            var pivot = obj.transform.position;
            // Offsets from the pivot in world axes, turned back by the yaw so that TransformToWorld's
            // rotation lands them on the world bounds again.
            float minX = bounds.min.x - pivot.x;
            float maxX = bounds.max.x - pivot.x;
            float minZ = bounds.min.z - pivot.z;
            float maxZ = bounds.max.z - pivot.z;
            float yawRad = obj.transform.eulerAngles.y * Mathf.Deg2Rad;
            float cos = Mathf.Cos(yawRad);
            float sin = Mathf.Sin(yawRad);
            Vector2 Local(float x, float z) => new Vector2(x * cos - z * sin, x * sin + z * cos);

            return new List<Vector2>
            {
                Local(minX, minZ),
                Local(maxX, minZ),
                Local(maxX, maxZ),
                Local(minX, maxZ),
            };
        }
    }
}
