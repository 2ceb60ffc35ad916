using UIOverhaul.GroundArea;
using UIOverhaul.Units;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    // The drawn ground areas at a glance: how many, and how much ground they cover (closed areas,
    // overlaps counted once, as the material summary and the report count them).
    public class AreaInfoPanel
    {
        private Label _count;
        private Label _total;

        public void Build(VisualElement container)
        {
            var root = InfoPanel.Add(container, "area-info-panel", "Ground Areas");
            _count = new Label { name = "area-info-count" };
            _total = new Label { name = "area-info-total" };
            root.Add(_count);
            root.Add(_total);

            var areas = GroundAreaManager.Instance;
            areas.OnAreasChanged += Refresh;
            // Moving a vertex changes the area without adding or removing one.
            areas.OnAreaModified += Refresh;
            UnitsManager.Instance.OnUnitsChanged += _ => Refresh();
            Refresh();
        }

        private void Refresh()
        {
            var areas = GroundAreaManager.Instance.Areas;
            _count.text = $"Areas: {areas.Count}";
            _total.text = "Total: " + UnitsManager.FormatArea(MaterialAreaCalculator.Calculate(areas).TotalNetArea);
        }
    }
}
