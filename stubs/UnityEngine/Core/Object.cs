// Stand-in for the Unity engine (UnityEngine.Object, ScriptableObject): identity, Unity's null rules
// (a destroyed object equals null), deferred Destroy, Instantiate and the Find* searches.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None = 0 }
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }

    public partial class Object
    {
        private static int _nextId;
        // Every live object, so Find* can search them and EngineHost.Reset can destroy them all.
        private static readonly Dictionary<int, Object> _live = new Dictionary<int, Object>();
        private static readonly List<Object> _pendingDestroy = new List<Object>();
        private int _id;
        private string _name = "";
        internal bool _destroyed;

        public Object() { Register(); }
        private void Register() { _id = Interlocked.Increment(ref _nextId); lock (_live) _live[_id] = this; }

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => _name;
        internal virtual void SetName(string value) => _name = value ?? "";
        public int GetInstanceID() => _id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        private static bool IsNull(Object o) => (object)o == null || o._destroyed;
        public static bool operator ==(Object a, Object b) => (object)b == null ? IsNull(a) : (object)a == null ? IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => _id;

        // Unity destroys at the end of the frame; the object still answers until then.
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) lock (_pendingDestroy) if (!_pendingDestroy.Contains(obj)) _pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) obj.DestroyNow(); }
        // One scene only: nothing is ever unloaded, and EngineHost.Reset destroys these too.
        public static void DontDestroyOnLoad(Object target) { }
        internal virtual void DestroyNow() => MarkDestroyed();
        internal void MarkDestroyed() { _destroyed = true; lock (_live) _live.Remove(_id); }

        internal static void FlushDestroys()
        {
            // OnDestroy may Destroy more; those go in the same frame.
            for (int pass = 0; pass < 100; pass++)
            {
                Object[] batch;
                lock (_pendingDestroy) { batch = _pendingDestroy.ToArray(); _pendingDestroy.Clear(); }
                if (batch.Length == 0) return;
                foreach (var o in batch) if (!IsNull(o)) o.DestroyNow();
            }
        }

        internal static void DestroyAll()
        {
            // An OnDestroy may touch a lazy singleton and make a new object; later passes take it.
            for (int pass = 0; pass < 10; pass++)
            {
                lock (_pendingDestroy) _pendingDestroy.Clear();
                var all = Snapshot();
                if (all.Length == 0) break;
                foreach (var o in all) if (o is GameObject g && !IsNull(g) && g.transform._parent == null) g.DestroyNow();
                foreach (var o in all) if (!IsNull(o) && !(o is Component c && c._gameObject != null)) o.DestroyNow();
            }
            lock (_pendingDestroy) _pendingDestroy.Clear();
        }

        private static Object[] Snapshot() { lock (_live) return _live.Values.OrderBy(o => o._id).ToArray(); }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindAll(typeof(T)).Cast<T>().ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include).Cast<T>().ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => (T)FindAll(typeof(T)).FirstOrDefault();

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive = false) => Snapshot().Where(o => type.IsInstanceOfType(o) && !IsNull(o)
            && (includeInactive || (o is Component c ? c._gameObject != null && c._gameObject.activeInHierarchy : !(o is GameObject g) || g.activeInHierarchy)));

        public static T Instantiate<T>(T original) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go != null) return (T)GameObject.CloneHierarchy(go)[original];
            var copy = original.CloneAsset();
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject) { Messages.Send(copy, "Awake"); Messages.Send(copy, "OnEnable"); }
            return (T)copy;
        }

        // Assets: a new instance with the fields copied as CopyFields does; a type whose state can't
        // be shared that way overrides this.
        internal virtual Object CloneAsset()
        {
            var copy = (Object)Activator.CreateInstance(GetType(), true);
            CopyFields(this, copy, null);
            return copy;
        }

        // Unity copies serialized fields: a script's public and [SerializeField] ones, and all of an
        // engine type's state (native there). [NonSerialized] fields and events start fresh.
        internal static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && (f.IsInitOnly || !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        // References into the cloned hierarchy point at the copies; lists and arrays are not copied or
        // remapped: the copy shares them with the original.
        private static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map != null && map.TryGetValue(o, out var m) ? m : o;
            return v;
        }
    }

    public partial class ScriptableObject : Object
    {
        private bool _dying;

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }

        internal override void DestroyNow()
        {
            if (_dying) return;
            _dying = true;
            Messages.Send(this, "OnDisable");
            Messages.Send(this, "OnDestroy");
            MarkDestroyed();
        }
    }

    // Unity's script messages (Awake, Start, Update...), found by name at any access level.
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> _cache = new Dictionary<(Type, string), MethodInfo>();

        // As in Unity, an exception in a message is logged and the frame goes on.
        internal static object Send(Object target, string name)
        {
            MethodInfo m;
            lock (_cache)
                if (!_cache.TryGetValue((target.GetType(), name), out m))
                {
                    for (var t = target.GetType(); m == null && t != null && t != typeof(Object); t = t.BaseType)
                        m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    _cache[(target.GetType(), name)] = m;
                }
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }
    }
}
