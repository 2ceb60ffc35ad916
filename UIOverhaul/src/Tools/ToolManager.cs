using System;
using System.Collections.Generic;
using UIOverhaul.Utilities;
using UnityEngine;

namespace UIOverhaul.Tools
{
    /// <summary>
    /// Runs the active viewport tool. Each tool's state lives as long as the manager, so a tool
    /// switched back to is the same object.
    /// </summary>
    public class ToolManager : MonoBehaviour
    {
        private static ToolManager _instance;
        public static ToolManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[ToolManager]");
                    _instance = go.AddComponent<ToolManager>();
                }
                return _instance;
            }
        }
        public static bool Exists => _instance != null;

        // The tool keys that ShortcutOverlay lists; Esc and Enter belong to the tools themselves.
        private static readonly (KeyCode Key, ToolType Tool)[] ToolKeys =
        {
            (KeyCode.V, ToolType.Select),
            (KeyCode.M, ToolType.Measure),
            (KeyCode.S, ToolType.CreateShape),
        };

        private readonly Dictionary<ToolType, ToolState> _states = new Dictionary<ToolType, ToolState>();
        private ToolState _active;

        public ToolType ActiveToolType { get; private set; }
        public event Action<ToolType> OnToolChanged;

        /// <summary>Raised by UI text fields while they have the focus: typed letters are not shortcuts.</summary>
        public bool UITextFieldHasFocus { get; set; }

        /// <summary>Set by a tool that used this frame's input, so nothing else acts on it too.</summary>
        public bool InputConsumed { get; set; }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            Add(ToolType.Select, new SelectTool());
            Add(ToolType.Measure, new MeasureTool());
            Add(ToolType.CreateShape, new CreateShapeTool());
            Add(ToolType.ReferenceMove, new ReferenceMoveTool());
            ActiveToolType = ToolType.Select;
            _active = _states[ActiveToolType];
            _active.OnEnter();
        }

        private void OnDestroy()
        {
            // No OnExit here: the tools' exits reach into the shell, which may be gone already.
            if (_instance == this) _instance = null;
        }

        private void Add(ToolType type, ToolState state)
        {
            state.Manager = this;
            _states[type] = state;
        }

        public void SwitchTool(ToolType type)
        {
            if (type == ActiveToolType || !_active.CanSwitchAway) return;
            _active.OnExit();
            ActiveToolType = type;
            _active = _states[type];
            _active.OnEnter();
            OnToolChanged?.Invoke(type);
        }

        private void Update()
        {
            InputConsumed = false;
            _active.OnUpdate();

            // After the tool, so a key the tool used this frame is not taken twice; with the
            // modifier held the letter is part of another shortcut (Ctrl+S is not Create Shape).
            if (InputConsumed || UITextFieldHasFocus || InputUtil.IsPrimaryModifierHeld()) return;
            foreach (var (key, tool) in ToolKeys)
            {
                if (!Input.GetKeyDown(key)) continue;
                SwitchTool(tool);
                InputConsumed = true;
                return;
            }
        }
    }
}
