/*
 * Draws a safezone polygon as a flat ribbon mesh on a separate GameObject, built in world space
 * from the host's position and yaw. Init must run first: it takes the host's SceneObject, creates
 * the mesh object, picks the colour and builds the geometry. SetPolygon and UpdatePositions
 * rebuild every vertex, while UpdateColor only repaints the existing ones. SafezoneManager calls
 * UpdatePositions and then UpdateColor after each collision check.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.Safezone
{
    /// <summary>
    /// Draws a constant-width outline around a safezone polygon using a mesh-based
    /// line strip (two triangles per segment) with mitered joints.
    /// Color follows selection/hover/collision state.
    /// </summary>
    [RequireComponent(typeof(SceneObject))]
    public class SafezoneOutline : MonoBehaviour
    {
        // Colours
        static readonly Color ClearColor = new Color(0.30f, 0.78f, 0.35f, 0.8f);
        static readonly Color HoverColor = new Color(0.40f, 0.70f, 1.00f, 0.9f);
        static readonly Color SelectedColor = new Color(1.00f, 0.60f, 0.00f, 1.0f);
        static readonly Color SelectedHoverColor = new Color(1.00f, 0.75f, 0.20f, 1.0f);
        static readonly Color CollidingColor = new Color(1.00f, 0.15f, 0.15f, 0.9f);  // vivid red

        Color _currentColor = ClearColor;

        /// <summary>
        /// Full ribbon width in world units; each side of the polygon line gets half, 0.04.
        /// </summary>
        const float LineWidth = 0.08f;
        const float GroundOffset = 0.01f;
        /// <summary>
        /// Caps a sharp corner's miter point at this many half-widths from the vertex.
        /// </summary>
        const float MiterLimit = 4f;

        GameObject _meshObject;
        MeshFilter _meshFilter;
        MeshRenderer _meshRenderer;
        Mesh _mesh;

        SceneObject _sceneObject;
        List<Vector2> _localPolygon;

        /// <summary>
        /// Static, so one material is created on first use and shared by every outline.
        /// </summary>
        static Material _lineMaterial;

        /// <summary>
        /// Initialize the outline with a safezone polygon.
        /// </summary>
        public void Init(List<Vector2> localPolygon)
        {
            _localPolygon = localPolygon;
            _sceneObject = GetComponent<SceneObject>();
            EnsureMesh();
            // Colour comes before geometry because RebuildMesh writes _currentColor into the
            // vertex colours.
            ResolveColor();
            RebuildMesh();
        }

        public void SetPolygon(List<Vector2> localPolygon)
        {
            _localPolygon = localPolygon;
            RebuildMesh();
        }

        public void UpdatePositions()
        {
            RebuildMesh();
        }

        public void SetVisible(bool visible)
        {
            // Only the renderer is toggled, so the mesh is still rebuilt while hidden; OnEnable
            // and OnDisable separately toggle the whole mesh object.
            if (_meshRenderer != null) _meshRenderer.enabled = visible;
        }

        public void UpdateColor()
        {
            if (_sceneObject == null) return;
            ResolveColor();
            ApplyColorToMesh();
        }

        // ── Internals ───────────────────────────────────────────────────────

        void ResolveColor()
        {
            // Without a SceneObject the clear colour is used; otherwise a collision or missing
            // ground wins, then selected-and-hovered, then selected, then hovered.
            if (_sceneObject == null) { _currentColor = ClearColor; return; }
            // A safezone that sticks out past any existing ground area counts as a
            // placement violation too, so the same red as a polygon-vs-polygon overlap.
            if (_sceneObject.IsColliding || _sceneObject.IsMissingGround)
                _currentColor = CollidingColor;
            else if (_sceneObject.IsSelected && _sceneObject.IsHovered)
                _currentColor = SelectedHoverColor;
            else if (_sceneObject.IsSelected)
                _currentColor = SelectedColor;
            else if (_sceneObject.IsHovered)
                _currentColor = HoverColor;
            else
                _currentColor = ClearColor;
        }

        void ApplyColorToMesh()
        {
            // A mesh cleared for a polygon under two points has no vertices to colour.
            if (_mesh == null || _mesh.vertexCount == 0) return;
            var colors = new Color[_mesh.vertexCount];
            for (int i = 0; i < colors.Length; i++)
                colors[i] = _currentColor;
            _mesh.colors = colors;
        }

        void EnsureMesh()
        {
            if (_meshObject != null) return;

            // Created without a parent, so its vertices are world coordinates and it is not
            // disabled or destroyed along with the host; the lifecycle methods below do that.
            _meshObject = new GameObject("[SafezoneOutlineMesh]");
            _meshFilter = _meshObject.AddComponent<MeshFilter>();
            _meshRenderer = _meshObject.AddComponent<MeshRenderer>();
            _meshRenderer.sharedMaterial = GetLineMaterial();
            _meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _meshRenderer.receiveShadows = false;
            _meshRenderer.allowOcclusionWhenDynamic = false;

            _mesh = new Mesh { name = "SafezoneOutline" };
            _mesh.MarkDynamic();
            _meshFilter.sharedMesh = _mesh;
        }

        void RebuildMesh()
        {
            // With fewer than two points there is no edge, so old geometry is cleared rather than
            // left showing.
            if (_mesh == null || _localPolygon == null || _localPolygon.Count < 2)
            {
                if (_mesh != null) _mesh.Clear();
                return;
            }

            int m = _localPolygon.Count;
            float px = transform.position.x;
            float pz = transform.position.z;
            // Same yaw-only rotation as TransformToWorld in SafezoneManager, so the ribbon lies on
            // the polygon used for the collision tests.
            float yawRad = transform.eulerAngles.y * Mathf.Deg2Rad;
            float cosT = Mathf.Cos(yawRad);
            float sinT = Mathf.Sin(yawRad);

            // World-space XZ points
            var world = new Vector2[m];
            for (int i = 0; i < m; i++)
            {
                var pt = _localPolygon[i];
                float wx = pt.x * cosT + pt.y * sinT + px;
                float wz = -pt.x * sinT + pt.y * cosT + pz;
                world[i] = new Vector2(wx, wz);
            }

            // Per-vertex normals (left-facing, perpendicular to edge)
            var normals = new Vector2[m];
            for (int i = 0; i < m; i++)
            {
                // The modulo closes the loop: the last vertex's edge runs back to vertex 0. A
                // zero-length edge gives a zero normal.
                var edge = world[(i + 1) % m] - world[i];
                float edgeLen = edge.magnitude;
                var dir = edgeLen > 1e-6f ? edge / edgeLen : Vector2.zero;
                normals[i] = new Vector2(-dir.y, dir.x);
            }

            // Mitered outer and inner points for each vertex
            var vertices = new Vector3[m * 2];
            var colors = new Color[m * 2];

            for (int i = 0; i < m; i++)
            {
                var nA = normals[(i - 1 + m) % m];
                var nB = normals[i];
                // Right-angle example: nA=(1,0), nB=(0,1) give bisector (0.707,0.707), dot 0.707,
                // miterLen 1.414, miter (0.04,0.04), so both edges stay 0.04 from the centre line.
                var bisector = nA + nB;
                float bLen = bisector.magnitude;

                Vector2 miter;
                // Opposite normals (a 180° turn) or two zero normals cancel out; the offset then
                // follows the next edge's normal alone.
                if (bLen < 1e-6f)
                {
                    miter = nB * LineWidth * 0.5f;
                }
                else
                {
                    bisector /= bLen;
                    float dot = Vector2.Dot(bisector, nB);
                    // Sharp corners make dot small and 1/dot large; the clamp keeps the point
                    // within 0.16 of the vertex.
                    float miterLen = dot > 0.001f ? Mathf.Min(1f / dot, MiterLimit) : MiterLimit;
                    miter = bisector * (LineWidth * 0.5f * miterLen);
                }

                var outerPt = world[i] + miter;
                var innerPt = world[i] - miter;

                // Even index takes the +miter side, odd the -miter side, at a fixed world Y
                // regardless of the host's height.
                vertices[i * 2 + 0] = new Vector3(outerPt.x, GroundOffset, outerPt.y);
                vertices[i * 2 + 1] = new Vector3(innerPt.x, GroundOffset, innerPt.y);
                colors[i * 2 + 0] = _currentColor;
                colors[i * 2 + 1] = _currentColor;
            }

            // Triangles — closed loop (wraps around)
            var tris = new int[m * 6];
            int ti = 0;
            for (int i = 0; i < m; i++)
            {
                int next = (i + 1) % m;
                int curO = i * 2, curI = i * 2 + 1;
                int nextO = next * 2, nextI = next * 2 + 1;

                tris[ti++] = curO; tris[ti++] = nextO; tris[ti++] = curI;
                tris[ti++] = curI; tris[ti++] = nextO; tris[ti++] = nextI;
            }

            // Clearing first keeps the new indices from being checked against a shorter old vertex
            // array.
            _mesh.Clear();
            _mesh.vertices = vertices;
            _mesh.colors = colors;
            _mesh.triangles = tris;
            _mesh.RecalculateBounds();
        }

        static Material GetLineMaterial()
        {
            if (_lineMaterial != null) return _lineMaterial;
            // Use a vertex-colored shader, falling back to Unlit/Color
            var shader = Shader.Find("Sprites/Default");
            if (shader == null)
                shader = Shader.Find("Unlit/Color");
            _lineMaterial = new Material(shader) { name = "SafezoneOutline" };
            return _lineMaterial;
        }

        void OnEnable()
        {
            if (_meshObject != null) _meshObject.SetActive(true);
        }

        void OnDisable()
        {
            if (_meshObject != null) _meshObject.SetActive(false);
        }

        void OnDestroy()
        {
            // Neither the unparented mesh object nor the runtime mesh goes away with this
            // component, so both are destroyed here.
            if (_meshObject != null) Destroy(_meshObject);
            if (_mesh != null) Destroy(_mesh);
        }
    }
}
