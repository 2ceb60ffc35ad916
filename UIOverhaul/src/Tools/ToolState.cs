using UnityEngine;
using UnityEngine.EventSystems;
using UIOverhaul.UI;
using UIOverhaul.UI.Shell;

namespace UIOverhaul.Tools
{
    /// <summary>
    /// One member of the canvas tool palette: its display name, the viewport
    /// cursor it requests, whether it may be switched away from, and the
    /// enter/exit/update hooks driven by <see cref="ToolManager"/>.
    /// </summary>
    public abstract class ToolState
    {
        private static LayerMask _configuratorObjectMask;

        /// <summary>
        /// Short label shown on the palette button.
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// The manager this state belongs to, set by <see cref="ToolManager"/>.
        /// </summary>
        public ToolManager Manager { get; internal set; }

        /// <summary>
        /// The viewport cursor this tool requests. Override to provide a
        /// tool-specific cursor.
        /// </summary>
        public virtual CursorType Cursor => CursorType.Default;

        /// <summary>
        /// Whether the manager may switch away from this state. A state can return
        /// false to veto a switch.
        /// </summary>
        public virtual bool CanSwitchAway => true;

        /// <summary>
        /// Called when the state becomes the active one.
        /// </summary>
        public virtual void OnEnter()
        {
        }

        /// <summary>
        /// Called when the state stops being active.
        /// </summary>
        public virtual void OnExit()
        {
        }

        /// <summary>
        /// Called once per frame while this state is active.
        /// </summary>
        public virtual void OnUpdate()
        {
        }

        /// <summary>
        /// Layer mask covering every configurable object.
        /// </summary>
        protected static LayerMask ConfiguratorObjectMask
        {
            get
            {
                // LayerMask converts implicitly to int, so zero means not yet resolved; if the
                // layer does not exist GetMask keeps returning 0 and the lookup repeats on every
                // access.
                if (_configuratorObjectMask == 0)
                {
                    _configuratorObjectMask = LayerMask.GetMask("ConfiguratorObject");
                }

                return _configuratorObjectMask;
            }
        }

        /// <summary>
        /// True when the cursor is over any part of the configurator's own UI
        /// (event-system UI, the shell panel or the selection action bar) — so
        /// a tool's raycast or click must not act on the model behind it.
        /// </summary>
        protected static bool IsPointerOverUI()
        {
            // Checked first so ordinary event-system UI short-circuits before the shell and
            // action-bar singletons are consulted.
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
            {
                return true;
            }

            // The shell panel and action bar are tested separately because a pointer over them is
            // not guaranteed to register as over an event-system object.
            if (AppShell.Instance != null && AppShell.Instance.IsPointerOverPanel)
            {
                return true;
            }

            if (SelectionActionBar.Instance != null && SelectionActionBar.Instance.IsPointerOverBar)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// World-space ray through the current mouse position, using the game's
        /// main camera.
        /// </summary>
        protected static Ray MouseRay()
        {
            Camera camera = Camera.main;
            // Without a main camera the default ray has zero origin and zero direction, so callers
            // must not treat it as a real hit ray.
            if (camera == null)
            {
                return default;
            }

            // Uses the legacy Input mouse position in screen pixels, bottom-left origin.
            return camera.ScreenPointToRay(Input.mousePosition);
        }
    }
}
