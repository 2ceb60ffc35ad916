/*
 * Measures the straight distance between two snapped ground clicks and shows it, formatted in the
 * current units, in the status bar.
 */
using UIOverhaul.Units;
using UnityEngine;

namespace UIOverhaul.Tools
{
    /// <summary>Two ground clicks; their distance goes to the status bar, and a third click starts over.</summary>
    public class MeasureTool : GroundPointTool
    {
        private const string Hint = "Click two points on the ground to measure. Esc ends.";
        private Vector3? _start;

        public override string DisplayName => "Measure";

        public override void OnEnter()
        {
            _start = null;
            SetStatus(Hint);
        }

        public override void OnUpdate()
        {
            // When Esc is pressed the click check is skipped, so Esc leaves for Select even if a
            // click also came that frame.
            if (HandleEscape() || !TryGetClick(out Vector3 point)) return;
            if (_start == null)
            {
                _start = point;
                ClearLine();
                SetStatus("Click the second point.");
                return;
            }
            // The line stays drawn after the result, until the next first click or the tool's exit
            // clears it.
            DrawLine(new[] { _start.Value, point }, false);
            SetStatus("Distance: " + UnitsManager.FormatLength(Vector3.Distance(_start.Value, point)));
            _start = null;
        }
    }
}
