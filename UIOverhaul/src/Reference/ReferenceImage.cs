using UnityEngine;

namespace UIOverhaul.Reference
{
    /// <summary>
    /// One placed reference image: a textured quad on the XZ plane that owns its quad, texture and material.
    /// </summary>
    public class ReferenceImage
    {
        private static readonly Color ActiveTint = Color.white;
        private static readonly Color InactiveTint = new Color(0.55f, 0.55f, 0.55f, 1f);

        private Texture2D _tex;
        private Material _mat;

        public string Path { get; }
        public GameObject Go { get; private set; }
        public Transform Transform => Go != null ? Go.transform : null;

        /// <summary>
        /// Width and depth come from the X and Z scale, so the quad's scale is its size in world
        /// units.
        /// </summary>
        public Vector2 WorldSize => Go != null
            ? new Vector2(Go.transform.localScale.x, Go.transform.localScale.z)
            : Vector2.zero;

        public ReferenceImage(string path, GameObject go, Texture2D tex, Material mat)
        {
            Path = path;
            Go = go;
            _tex = tex;
            _mat = mat;
        }

        public void SetSize(float width, float height)
        {
            if (Go == null)
                return;
            var scale = Go.transform.localScale;
            // The Y scale is kept; only X and Z carry the image size.
            Go.transform.localScale = new Vector3(width, scale.y, height);
        }

        public void SetPosition(float x, float y, float z)
        {
            if (Go != null)
                Go.transform.position = new Vector3(x, y, z);
        }

        /// <summary>
        /// Axis-aligned test; rotation of the quad is not taken into account.
        /// </summary>
        public bool ContainsXZ(float x, float z)
        {
            if (Go == null)
                return false;
            var position = Go.transform.position;
            var scale = Go.transform.localScale;
            return Mathf.Abs(x - position.x) <= scale.x * 0.5f && Mathf.Abs(z - position.z) <= scale.z * 0.5f;
        }

        /// <summary>
        /// Tints the quad to mark it as the active or an inactive reference image.
        /// </summary>
        public void SetHighlighted(bool active)
        {
            if (_mat == null)
                return;
            Color tint = active ? ActiveTint : InactiveTint;
            // Both names are set so the tint works whichever of these colour properties the shader
            // exposes.
            if (_mat.HasProperty("_BaseColor"))
                _mat.SetColor("_BaseColor", tint);
            if (_mat.HasProperty("_Color"))
                _mat.SetColor("_Color", tint);
        }

        /// <summary>
        /// The instance owns its quad mesh, material, texture and object, so all are destroyed
        /// here; nulling them makes a repeated call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_mat != null)
            {
                Object.Destroy(_mat);
                _mat = null;
            }
            if (_tex != null)
            {
                Object.Destroy(_tex);
                _tex = null;
            }
            if (Go != null)
            {
                Object.Destroy(Go.GetComponent<MeshFilter>().sharedMesh);
                Object.Destroy(Go);
                Go = null;
            }
        }
    }
}
