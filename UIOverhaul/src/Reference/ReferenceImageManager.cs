/*
 * Holds the reference images placed in the scene as flat textured quads at one fixed height, and
 * tracks which one is active. Build is the single path behind AddImage and LoadImage. It reads a
 * file into a texture and creates a GameObject with a unit quad mesh and its own material. It then
 * sizes the quad through the transform's scale, appends it to the list and makes it active. The
 * list order doubles as stacking order, so PickAt and RemoveActive both treat the last entry as
 * topmost. Highlighting follows the active image only while selection display is on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

namespace UIOverhaul.Reference
{
    /// <summary>
    /// Keeps all reference images that are active in the scene: builds their world-space quads,
    /// tracks which one is selected, and places / removes them.
    /// </summary>
    public class ReferenceImageManager : MonoBehaviour
    {
        private static ReferenceImageManager _instance;
        /// <summary>
        /// Lazily creates a host GameObject on first access; AddComponent runs Awake, which
        /// registers the new component, so later calls return the same one, while Exists checks
        /// without creating anything.
        /// </summary>
        public static ReferenceImageManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[ReferenceImageManager]");
                    _instance = go.AddComponent<ReferenceImageManager>();
                }
                return _instance;
            }
        }

        public static bool Exists => _instance != null;

        /// <summary>
        /// Every image is placed at this Y: Build ignores position.y and SetActivePosition passes
        /// this value, so all quads lie in one horizontal plane.
        /// </summary>
        private const float PlaneY = -0.02f;

        private readonly List<ReferenceImage> _images = new List<ReferenceImage>();
        private ReferenceImage _active;
        /// <summary>
        /// While false, SetActive and RemoveActive leave highlights untouched.
        /// </summary>
        private bool _selectionVisible;

        // ── info API ──
        public IReadOnlyList<ReferenceImage> Images => _images;
        public bool HasAnyImage => _images.Count > 0;
        public bool HasActive => _active != null;
        public ReferenceImage ActiveImage => _active;
        public string ActiveImagePath => _active?.Path;

        void Awake()
        {
            // A second manager destroys its own GameObject so the static instance stays the first
            // one registered.
            if (_instance != null && _instance != this) { Destroy(gameObject); return; }
            _instance = this;
        }

        void OnDestroy()
        {
            // Clears the static only for the registered instance, so a destroyed duplicate does
            // not unregister the live one.
            if (_instance == this) _instance = null;
        }

        // ── add / activate / remove ───────────────────────────────────────────────

        /// <summary>Loads an image from disk and adds it as its own quad. Returns the new image or null.</summary>
        public ReferenceImage AddImage(string path, float worldWidth, float worldHeight)
        {
            // The new quad sits at the origin with no rotation; width and height become its X and
            // Z scale.
            return Build(path, Vector3.zero, worldWidth, worldHeight, 0f);
        }

        public ReferenceImage LoadImage(string path, Vector3 position, float width, float height, float rotationY)
        {
            return Build(path, position, width, height, rotationY);
        }

        /// <summary>
        /// Does not check that img is in the list; passing null clears the selection.
        /// </summary>
        public void SetActive(ReferenceImage img)
        {
            _active = img;
            if (_selectionVisible) RefreshHighlights();
        }

        public void BeginSelectionDisplay() { _selectionVisible = true;  RefreshHighlights(); }
        /// <summary>
        /// Turns the highlight on for every image, not only the active one.
        /// </summary>
        public void EndSelectionDisplay()   { _selectionVisible = false; foreach (var img in _images) img.SetHighlighted(true); }

        /// <summary>Returns the topmost image under the XZ point (the last added wins).</summary>
        public ReferenceImage PickAt(float x, float z)
        {
            // Walks from the end because later images count as on top; where two added images
            // overlap, the second one added is returned.
            for (int i = _images.Count - 1; i >= 0; i--)
                if (_images[i].ContainsXZ(x, z)) return _images[i];
            return null;
        }

        /// <summary>
        /// Does nothing when no image is active; Y is always reset to PlaneY.
        /// </summary>
        public void SetActivePosition(float x, float z) => _active?.SetPosition(x, PlaneY, z);
        public void SetActiveSize(float width, float height) => _active?.SetSize(width, height);

        public void RemoveActive()
        {
            if (_active == null) return;
            _images.Remove(_active);
            _active.Dispose();
            // The last image left in the list becomes active, the same one PickAt would prefer
            // where images overlap; an empty list leaves nothing active.
            _active = _images.Count > 0 ? _images[_images.Count - 1] : null;
            if (_selectionVisible) RefreshHighlights();
        }

        public void ClearAll()
        {
            // Leaves _selectionVisible as it is, so an image built afterwards while selection
            // display is on is highlighted through SetActive.
            foreach (var img in _images) img.Dispose();
            _images.Clear();
            _active = null;
        }

        private void RefreshHighlights()
        {
            foreach (var img in _images) img.SetHighlighted(img == _active);
        }

        private ReferenceImage Build(string path, Vector3 position, float width, float height, float rotationY)
        {
            // Returns null before any GameObject exists when the file is missing or does not
            // decode.
            if (!TryLoadTexture(path, out var tex)) return null;

            var go   = new GameObject("[Reference Image] " + Path.GetFileName(path));
            var mf   = go.AddComponent<MeshFilter>();
            var mr   = go.AddComponent<MeshRenderer>();
            // Each image gets its own newly built mesh and material.
            mf.sharedMesh = BuildUnitQuad();

            // Tries the URP unlit shader first and falls back to the built-in unlit texture shader
            // when the first is not found.
            var shader = Shader.Find("Universal Render Pipeline/Unlit") ?? Shader.Find("Unlit/Texture");
            var mat    = new Material(shader) { name = "ReferenceImage" };
            mat.mainTexture = tex;
            // The property checks let one code path set base map, color and culling on URP while
            // skipping properties the fallback shader lacks; culling off makes the quad visible
            // from below as well.
            if (mat.HasProperty("_BaseMap")) mat.SetTexture("_BaseMap", tex);
            if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", Color.white);
            if (mat.HasProperty("_Cull")) mat.SetInt("_Cull", (int)CullMode.Off);
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows    = false;

            var t = go.transform;
            t.position   = new Vector3(position.x, PlaneY, position.z);
            t.rotation   = Quaternion.Euler(0f, rotationY, 0f);
            // The mesh is 1×1, so scale sets the real size: width 4 and height 3 give a quad
            // spanning 4 units along local X and 3 along local Z, centred on the position.
            t.localScale = new Vector3(width, 1f, height);

            var img = new ReferenceImage(path, go, tex, mat);
            _images.Add(img);
            // A new image becomes active at once and, being appended last, is on top for PickAt.
            SetActive(img);
            return img;
        }

        private static bool TryLoadTexture(string path, out Texture2D tex)
        {
            tex = null;
            try
            {
                if (!File.Exists(path)) return false;

                byte[] bytes = File.ReadAllBytes(path);
                // The 2×2 size is only a starting point; LoadImage replaces it with the decoded
                // image's dimensions and returns false for bytes it cannot decode as PNG or JPG.
                var loaded = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                // The texture that failed to load is destroyed here because nothing else holds it.
                if (!loaded.LoadImage(bytes)) { UnityEngine.Object.Destroy(loaded); return false; }
                // Clamp keeps edge pixels from wrapping to the opposite side of the quad.
                loaded.wrapMode = TextureWrapMode.Clamp;
                tex = loaded;
                return true;
            }
            catch (Exception e) { Debug.LogWarning("[ReferenceImageManager] Image read error: " + e.Message); return false; }
        }

        /// <summary>A unit quad (1×1 in XZ) with UVs — scaled by the transform to the real size.</summary>
        private static Mesh BuildUnitQuad()
        {
            // Vertices lie in the XZ plane at y 0, centred on the origin; UV (0,0) sits at the
            // -X,-Z corner and (1,1) at +X,+Z, so the texture's bottom row runs along -Z.
            var m = new Mesh { name = "ReferenceImageQuad" };
            m.vertices = new[]
            {
                new Vector3(-0.5f, 0f, -0.5f), new Vector3(0.5f, 0f, -0.5f),
                new Vector3( 0.5f, 0f,  0.5f), new Vector3(-0.5f, 0f,  0.5f),
            };
            m.uv = new[]
            {
                new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1),
            };
            // Both triangles share vertices 0 and 2, splitting the square along that diagonal.
            m.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }
    }
}
