using System.Collections.Generic;
using UIOverhaul.GroundArea;
using UIOverhaul.UI.Shell;
using UnityEngine;

namespace UIOverhaul.Tools
{
    /// <summary>
    /// Draws a ground area of the shape submenu's kind and material: a rectangle by two opposite
    /// corners, or a polygon corner by corner, closed with Enter. Esc drops the shape in progress.
    /// </summary>
    public class CreateShapeTool : GroundPointTool
    {
        private const string Hint =
            "Rectangle: click two corners. Polygon: click each corner, Enter closes it. Esc cancels.";
        // Below this a side is a slip of the mouse, not a shape.
        private const float MinSide = 0.01f;

        private readonly List<Vector3> _points = new List<Vector3>();
        private ShapeKind _kind;
        private GroundMaterial _material;

        public override string DisplayName => "Create Shape";

        public override void OnEnter()
        {
            _points.Clear();
            SetStatus(Hint);
        }

        public override void OnUpdate()
        {
            if (HandleEscape()) return;

            // Enter in a text field belongs to the field.
            if (_kind == ShapeKind.Polygon && _points.Count > 0 && !Manager.UITextFieldHasFocus &&
                (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
            {
                Manager.InputConsumed = true;
                if (_points.Count >= 3) Finish(_points);
                else SetStatus("A polygon needs at least three corners.");
                return;
            }

            if (!TryGetClick(out Vector3 point)) return;
            // The kind and material are read when a shape starts, so a change in the submenu
            // midway applies to the next shape.
            if (_points.Count == 0) ReadSubmenu();
            _points.Add(point);

            if (_kind == ShapeKind.Rectangle && _points.Count == 2)
            {
                Vector3 a = _points[0], c = _points[1];
                if (Mathf.Abs(c.x - a.x) < MinSide || Mathf.Abs(c.z - a.z) < MinSide)
                {
                    _points.RemoveAt(1);
                    SetStatus("Click the opposite corner.");
                    return;
                }
                Finish(new[] { a, new Vector3(c.x, 0f, a.z), c, new Vector3(a.x, 0f, c.z) });
                return;
            }
            DrawLine(_points, false);
            SetStatus(_kind == ShapeKind.Rectangle ? "Click the opposite corner." : "Click the next corner; Enter closes the polygon.");
        }

        private void ReadSubmenu()
        {
            var menu = AppShell.Instance.ToolPanel.ShapeSubmenu;
            _kind = menu.Kind;
            _material = menu.Material;
        }

        private void Finish(IReadOnlyList<Vector3> corners)
        {
            var outline = new List<Vector2>();
            foreach (var p in corners) outline.Add(new Vector2(p.x, p.z));
            GroundAreaManager.Instance.Add(new GroundArea.GroundArea(outline, _material));
            _points.Clear();
            ClearLine();
            SetStatus(GroundMaterialDefs.DisplayName(_material) + " area added. " + Hint);
        }
    }
}
