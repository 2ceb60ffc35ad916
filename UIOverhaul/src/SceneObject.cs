using UIOverhaul.Safezone;
using UIOverhaul.Selection;
using UnityEngine;

namespace UIOverhaul
{
    /// <summary>
    /// A placed catalog product or decorative. Its flags drive the safezone outline's colour, so
    /// every setter refreshes the outline at once instead of waiting for the next recheck.
    /// </summary>
    public class SceneObject : MonoBehaviour
    {
        private string _productCode;
        private bool _isColliding;
        private bool _isMissingGround;
        private bool _isSelected;
        private bool _isHovered;

        public string ProductCode
        {
            get => _productCode;
            set
            {
                _productCode = value;
                // The object joined the registry in Awake, before its code was known; lists
                // keyed by code have to hear about it once more.
                SceneObjectRegistry.NotifyChanged();
            }
        }

        /// <summary>Locked objects stay in the scene and the checks but can't be selected.</summary>
        public bool IsPickable { get; set; } = true;

        public bool IsColliding { get => _isColliding; set => SetFlag(ref _isColliding, value); }
        public bool IsMissingGround { get => _isMissingGround; set => SetFlag(ref _isMissingGround, value); }
        public bool IsSelected { get => _isSelected; set => SetFlag(ref _isSelected, value); }
        public bool IsHovered { get => _isHovered; set => SetFlag(ref _isHovered, value); }

        /// <summary>
        /// World bounds of the object's own renderers. Hidden renderers still count, so hiding the
        /// products never changes their safezones.
        /// </summary>
        public Bounds Bounds
        {
            get
            {
                var renderers = GetComponentsInChildren<Renderer>(true);
                if (renderers.Length == 0) return new Bounds(transform.position, Vector3.zero);
                var b = renderers[0].bounds;
                for (int i = 1; i < renderers.Length; i++) b.Encapsulate(renderers[i].bounds);
                return b;
            }
        }

        private void SetFlag(ref bool field, bool value)
        {
            if (field == value) return;
            field = value;
            var outline = GetComponent<SafezoneOutline>();
            if (outline != null) outline.UpdateColor();
        }

        private void Awake()
        {
            SceneObjectRegistry.Add(this);
        }

        private void OnDestroy()
        {
            SceneObjectRegistry.Remove(this);
            // Looked up rather than through Instance, so a teardown that already took the manager
            // does not build a new one just to forget this object.
            var safezones = FindFirstObjectByType<SafezoneManager>();
            if (safezones != null) safezones.Unregister(this);
        }
    }
}
