using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.Selection
{
    /// <summary>
    /// The selected scene objects. Changes go through SelectionCommand so they can be undone;
    /// the objects' own IsSelected flags follow so their outlines show it.
    /// </summary>
    public class SelectionManager : MonoBehaviour
    {
        private static SelectionManager _instance;
        public static SelectionManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[SelectionManager]");
                    _instance = go.AddComponent<SelectionManager>();
                }
                return _instance;
            }
        }
        public static bool Exists => _instance != null;

        private HashSet<SceneObject> _selected = new HashSet<SceneObject>();

        public event Action OnSelectionChanged;

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            SceneObjectRegistry.OnChanged += DropRemoved;
        }

        private void OnDestroy()
        {
            if (_instance != this) return;
            SceneObjectRegistry.OnChanged -= DropRemoved;
            _instance = null;
        }

        public bool IsSelected(SceneObject obj) => obj != null && _selected.Contains(obj);

        /// <summary>A copy, so callers can build the next selection from it freely.</summary>
        public HashSet<SceneObject> GetSelectionSnapshot() => new HashSet<SceneObject>(_selected);

        /// <summary>Replaces the selection; fires OnSelectionChanged only when it differs.</summary>
        public void SetSelection(IEnumerable<SceneObject> objects)
        {
            var next = new HashSet<SceneObject>();
            if (objects != null)
                foreach (var o in objects)
                    if (o != null) next.Add(o);
            if (next.SetEquals(_selected)) return;

            foreach (var o in _selected)
                if (o != null && !next.Contains(o)) o.IsSelected = false;
            foreach (var o in next) o.IsSelected = true;
            _selected = next;
            OnSelectionChanged?.Invoke();
        }

        // A deleted object must leave the selection, or the selection bar would act on it.
        private void DropRemoved()
        {
            var live = new HashSet<SceneObject>(SceneObjectRegistry.All);
            if (_selected.RemoveWhere(o => !live.Contains(o)) > 0) OnSelectionChanged?.Invoke();
        }
    }
}
