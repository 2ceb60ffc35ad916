using System.Collections.Generic;
using UIOverhaul.Snapping;
using UIOverhaul.UI.Shell;
using UIOverhaul.Utilities;
using UnityEngine;

namespace UIOverhaul.Tools
{
    /// <summary>
    /// The tools that click points on the ground (Measure, Create Shape): a click lands on the
    /// ground plane and snaps to a drawing, area or safezone corner or edge nearby, the points so
    /// far show as a line, and Esc goes back to Select.
    /// </summary>
    public abstract class GroundPointTool : ToolState
    {
        private const float LineWidth = 0.05f;
        // Above the area outlines, so a shape traced over one stays visible.
        private const float LineHeight = 0.012f;
        private static readonly Color LineColor = new Color(1f, 0.55f, 0.1f);

        private GameObject _line;

        public override void OnExit()
        {
            ClearLine();
            SetStatus(null);
        }

        /// <summary>True when Esc was pressed; the tool is then left for Select.</summary>
        protected bool HandleEscape()
        {
            if (!Input.GetKeyDown(KeyCode.Escape)) return false;
            Manager.SwitchTool(ToolType.Select);
            Manager.InputConsumed = true;
            return true;
        }

        /// <summary>The ground point clicked this frame, snapped; false without a viewport click.</summary>
        protected bool TryGetClick(out Vector3 point)
        {
            point = default;
            if (!Input.GetMouseButtonDown(0) || IsPointerOverUI() ||
                !ReferenceMoveTool.TryRaycastGround(out Vector3 hit)) return false;
            SnapLookup.TrySnap(new Vector3(hit.x, 0f, hit.z), SnapLookup.DefaultRadius, null, out point);
            Manager.InputConsumed = true;
            return true;
        }

        protected void DrawLine(IReadOnlyList<Vector3> points, bool closed)
        {
            ClearLine();
            var pts = new List<Vector3>();
            foreach (var p in points) pts.Add(new Vector3(p.x, LineHeight, p.z));
            var verts = new List<Vector3>();
            var tris = new List<int>();
            LineMeshBuilder.AddPolyline(verts, tris, pts, closed, LineWidth);
            _line = LineMeshBuilder.CreateObject("[ToolLine]", null, verts, tris, LineColor);
        }

        protected void ClearLine()
        {
            if (_line != null) Object.Destroy(_line);
            _line = null;
        }

        protected static void SetStatus(string text) => AppShell.Instance.StatusBar.ShowTooltip(text);
    }
}
