using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.UI
{
    /// <summary>
    /// Keeps one modal open at a time: an overlay that registers on show closes the others.
    /// </summary>
    public class OverlayManager : MonoBehaviour
    {
        private static OverlayManager _instance;
        public static OverlayManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[OverlayManager]");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<OverlayManager>();
                }
                return _instance;
            }
        }

        private readonly List<IDismissable> _open = new List<IDismissable>();

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
        }

        public void Register(IDismissable overlay)
        {
            if (overlay == null) return;
            // Dismiss calls back into Unregister, so the others are walked from a copy. An
            // overlay that refuses (a mandatory update) stays registered and open.
            foreach (var other in _open.ToArray())
                if (other != overlay && IsAlive(other)) other.Dismiss();
            _open.RemoveAll(o => !IsAlive(o));
            if (!_open.Contains(overlay)) _open.Add(overlay);
        }

        public void Unregister(IDismissable overlay)
        {
            _open.Remove(overlay);
        }

        // A destroyed overlay component compares equal to null only through Unity's operator.
        private static bool IsAlive(IDismissable overlay) => !(overlay is Object o) || o != null;
    }
}
