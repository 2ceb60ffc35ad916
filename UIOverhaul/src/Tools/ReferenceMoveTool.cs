using UIOverhaul.UI.Shell;
using UIOverhaul.Reference;
using UnityEngine;

namespace UIOverhaul.Tools
{
    /// <summary>
    /// Drag a reference image along the ground plane with the mouse.
    /// </summary>
    public partial class ReferenceMoveTool : ToolState
    {
        // A Y=0 plane at world origin, independent of the map's actual terrain.
        private static readonly Plane GroundPlane = new Plane(Vector3.up, Vector3.zero);

        /// <summary>
        /// True only between a mouse-down that picked an image and the matching mouse-up.
        /// </summary>
        private bool _dragging;
        /// <summary>
        /// Holds the offset from the grab point to the image's origin, so the image does not jump
        /// to centre on the cursor when a drag starts.
        /// </summary>
        private Vector3 _grabOffset;

        public override string DisplayName => "Move Reference";
        public override CursorType Cursor => CursorType.Move;
        // Don't let a click-to-select-and-drag get interrupted mid-gesture by a toolbar click.
        public override bool CanSwitchAway => !_dragging;

        public override void OnEnter()
        {
            _dragging = false;
            // With no images, selection display is not started; OnUpdate then switches straight
            // back to Select.
            if (!ReferenceImageManager.Instance.HasAnyImage) return;
            ReferenceImageManager.Instance.BeginSelectionDisplay();
            SetStatus("Click an image to select it, then drag to move it. Press Esc when done.");
        }

        public override void OnExit()
        {
            _dragging = false;
            // Exists is checked because on exit, for example during shutdown, the manager may
            // already be gone, and Instance must not be touched.
            if (ReferenceImageManager.Exists) ReferenceImageManager.Instance.EndSelectionDisplay();
            ClearStatus();
        }

        public override void OnUpdate()
        {
            var mgr = ReferenceImageManager.Instance;
            if (!mgr.HasAnyImage)
            {
                // Nothing left to move — don't sit here waiting.
                Manager.SwitchTool(ToolType.Select);
                return;
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Consume Esc so it doesn't also fall through to whatever are-you-sure/exit shortcut
                // is wired up elsewhere this frame.
                Manager.SwitchTool(ToolType.Select);
                Manager.InputConsumed = true;
                return;
            }

            if (Input.GetMouseButtonUp(0))
                _dragging = false;

            // Clicks over UI must not start or continue a drag on the ground underneath.
            if (IsPointerOverUI()) return;

            if (Input.GetMouseButtonDown(0) && TryRaycastGround(out Vector3 hit))
            {
                var picked = mgr.PickAt(hit.x, hit.z);
                if (picked != null)
                {
                    mgr.SetActive(picked);
                    var p = picked.Transform.position;
                    // Y is zeroed because only the horizontal position is moved.
                    _grabOffset = new Vector3(p.x - hit.x, 0f, p.z - hit.z);
                    _dragging = true;
                    Manager.InputConsumed = true;
                }
            }

            // The drag is applied in the same frame as the pick, so movement starts immediately.
            if (_dragging && Input.GetMouseButton(0))
            {
                // If the ray misses the plane, for example when pointed at the sky, the image
                // stays where it was for that frame.
                if (TryRaycastGround(out Vector3 drag))
                    mgr.SetActivePosition(drag.x + _grabOffset.x, drag.z + _grabOffset.z);
                Manager.InputConsumed = true;
            }
        }

        private static void SetStatus(string text)
        {
            if (AppShell.Instance != null && AppShell.Instance.StatusBar != null)
                AppShell.Instance.StatusBar.ShowTooltip(text);
        }

        private static void ClearStatus()
        {
            if (AppShell.Instance != null && AppShell.Instance.StatusBar != null)
                AppShell.Instance.StatusBar.ClearTooltip();
        }
    }
}
