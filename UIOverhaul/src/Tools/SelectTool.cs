using System.Collections.Generic;
using UIOverhaul.Commands;
using UIOverhaul.Selection;
using UnityEngine;

namespace UIOverhaul.Tools
{
    /// <summary>
    /// A click on an object selects it, a click on nothing clears the selection, both undoable;
    /// the object under the pointer is marked as hovered.
    /// </summary>
    public class SelectTool : ToolState
    {
        private SceneObject _hovered;

        public override string DisplayName => "Select";

        public override void OnExit() => SetHovered(null);

        public override void OnUpdate()
        {
            // Over the panels the pointer belongs to them: nothing behind is hovered or picked.
            if (IsPointerOverUI())
            {
                SetHovered(null);
                return;
            }

            SceneObject target = PickUnderMouse();
            SetHovered(target);
            if (!Input.GetMouseButtonDown(0)) return;

            var next = new HashSet<SceneObject>();
            if (target != null) next.Add(target);
            var command = new SelectionCommand(SelectionManager.Instance.GetSelectionSnapshot(), next);
            // A click that changes nothing stays out of the undo history.
            if (!command.IsNoOp()) CommandManager.Instance.Execute(command);
            Manager.InputConsumed = true;
        }

        private static SceneObject PickUnderMouse()
        {
            if (Camera.main == null) return null;
            if (!Physics.Raycast(MouseRay(), out RaycastHit hit, float.PositiveInfinity, ConfiguratorObjectMask))
                return null;
            var obj = hit.collider.GetComponent<SceneObject>();
            // A locked object stays in the scene but can't be picked; the click counts as on nothing.
            return obj != null && obj.IsPickable ? obj : null;
        }

        private void SetHovered(SceneObject obj)
        {
            if (_hovered == obj) return;
            if (_hovered != null) _hovered.IsHovered = false;
            _hovered = obj;
            if (obj != null) obj.IsHovered = true;
        }
    }
}
