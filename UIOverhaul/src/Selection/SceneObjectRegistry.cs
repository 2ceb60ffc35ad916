using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.Selection
{
    /// <summary>
    /// Every live SceneObject, kept by the objects themselves, so panels and snapping never have
    /// to search the scene.
    /// </summary>
    public static class SceneObjectRegistry
    {
        // A list rather than a set keeps placement order, which is the order lists show.
        private static readonly List<SceneObject> _all = new List<SceneObject>();

        public static IReadOnlyCollection<SceneObject> All => _all;
        public static event Action OnChanged;

        public static bool AreProductsVisible { get; private set; } = true;
        public static event Action<bool> OnVisibilityChanged;

        internal static void Add(SceneObject obj)
        {
            if (_all.Contains(obj)) return;
            _all.Add(obj);
            // Objects placed while products are hidden arrive hidden too.
            if (!AreProductsVisible) ApplyVisibility(obj, false);
            OnChanged?.Invoke();
        }

        internal static void Remove(SceneObject obj)
        {
            if (_all.Remove(obj)) OnChanged?.Invoke();
        }

        internal static void NotifyChanged() => OnChanged?.Invoke();

        /// <summary>
        /// Shows or hides the objects' renderers only: hidden products stay in the scene, the
        /// lists and the safezone checks.
        /// </summary>
        public static void SetAllVisible(bool visible)
        {
            if (AreProductsVisible == visible) return;
            AreProductsVisible = visible;
            foreach (var obj in _all)
                if (obj != null) ApplyVisibility(obj, visible);
            OnVisibilityChanged?.Invoke(visible);
        }

        private static void ApplyVisibility(SceneObject obj, bool visible)
        {
            foreach (var r in obj.GetComponentsInChildren<Renderer>(true)) r.enabled = visible;
        }
    }
}
