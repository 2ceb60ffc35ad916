using System;
using System.IO;
using UIOverhaul.DwgImport;
using UIOverhaul.Units;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    // What the imported drawing is: its file, DXF version, declared units, how many shapes were
    // read and how large it is on the ground.
    public class DwgShapeInfoPanel
    {
        private Label _info;

        public void Build(VisualElement container)
        {
            _info = new Label { name = "dwg-info" };
            InfoPanel.Add(container, "dwg-info-panel", "DWG Drawing").Add(_info);

            DwgImportManager.Instance.OnDrawingChanged += Refresh;
            UnitsManager.Instance.OnUnitsChanged += _ => Refresh();
            Refresh();
        }

        private void Refresh()
        {
            var mgr = DwgImportManager.Instance;
            var data = mgr.HasDrawing ? mgr.ActiveDrawing.Data : null;
            if (data == null)
            {
                _info.text = "No drawing imported.";
                return;
            }

            string units = Enum.IsDefined(typeof(DwgInsUnits), data.InsUnits)
                ? ((DwgInsUnits)data.InsUnits).ToString()
                : "code " + data.InsUnits;
            var size = data.BoundsMax - data.BoundsMin;
            // A unitless drawing has no known scale, so its size stays in drawing units.
            string sizeText = data.UnitsToMeters > 0f
                ? UnitsManager.FormatLength(size.x * data.UnitsToMeters) + " × " + UnitsManager.FormatLength(size.y * data.UnitsToMeters)
                : $"{size.x:F1} × {size.y:F1} drawing units";
            _info.text = $"File: {Path.GetFileName(mgr.ActivePath)}\nVersion: {data.Version}\nUnits: {units}\n" +
                         $"Shapes: {data.Shapes.Count}\nSize: {sizeText}";
        }
    }
}
