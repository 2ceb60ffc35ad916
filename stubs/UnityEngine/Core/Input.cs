// Stand-in for the Unity engine (Input, KeyCode, Touch): keys, mouse buttons and pointer as
// the host feeds them. A press or release shows as GetKeyDown/GetKeyUp during the next frame only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _nextDown = new HashSet<KeyCode>(), _nextUp = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");

        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => _up.Contains(key);
        // Mouse buttons are the keys Mouse0..Mouse6, as in Unity.
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static void SetKey(KeyCode key, bool down)
        {
            if (down ? _held.Add(key) : _held.Remove(key)) (down ? _nextDown : _nextUp).Add(key);
        }

        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static void SetMousePosition(Vector3 screenPos) => mousePosition = screenPos;

        internal static void BeginFrame()
        {
            _down.UnionWith(_nextDown);
            _up.UnionWith(_nextUp);
            _nextDown.Clear();
            _nextUp.Clear();
        }

        internal static void EndFrame()
        {
            _down.Clear();
            _up.Clear();
        }

        internal static void Clear()
        {
            EndFrame();
            _held.Clear();
            _nextDown.Clear();
            _nextUp.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public partial struct Touch
    {
        public int fingerId { get; }
        public TouchPhase phase { get; }
    }

    public enum TouchPhase { Began }

    // Unity's names and values, for the keys that the program, the LandaDex scene and the README use.
    public enum KeyCode
    {
        Return = 13, Escape = 27, H = 104, K = 107, M = 109, S = 115, V = 118, Z = 122,
        KeypadEnter = 271, F5 = 286, RightControl = 305, LeftControl = 306, Mouse0 = 323
    }
}
