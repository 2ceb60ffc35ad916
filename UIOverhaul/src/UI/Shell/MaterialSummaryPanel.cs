/*
 * Shows the net ground area of each surfacing material in an info panel. Every row is rebuilt from
 * all of GroundAreaManager's areas whenever the area list changes, an area is modified or the
 * units change.
 */
using UIOverhaul.GroundArea;
using UIOverhaul.Units;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    // Net ground per surfacing material, the figures the PDF report prints, kept live while the
    // user draws.
    public class MaterialSummaryPanel
    {
        private VisualElement _rows;

        public void Build(VisualElement container)
        {
            _rows = new VisualElement();
            InfoPanel.Add(container, "material-summary-panel", "Materials").Add(_rows);

            var areas = GroundAreaManager.Instance;
            areas.OnAreasChanged += Refresh;
            areas.OnAreaModified += Refresh;
            UnitsManager.Instance.OnUnitsChanged += _ => Refresh();
            Refresh();
        }

        private void Refresh()
        {
            // Rows are rebuilt from scratch, so a material whose areas are gone leaves no stale
            // row.
            _rows.Clear();
            var summary = MaterialAreaCalculator.Calculate(GroundAreaManager.Instance.Areas);
            if (summary.Materials.Length == 0)
            {
                _rows.Add(new Label("No closed areas drawn."));
                return;
            }
            foreach (var m in summary.Materials)
            {
                // Only counts above one get a suffix: three areas give " (3 areas)", and a single
                // area shows none.
                string count = m.Count > 1 ? $" ({m.Count} areas)" : string.Empty;
                _rows.Add(new Label($"{GroundMaterialDefs.DisplayName(m.Material)}: {UnitsManager.FormatArea(m.NetArea)}{count}"));
            }
        }
    }
}
