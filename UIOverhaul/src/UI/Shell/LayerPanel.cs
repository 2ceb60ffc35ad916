using System.Collections.Generic;
using UIOverhaul.DwgImport;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    // The imported drawing's layers; clicking a layer's name shows or hides its lines on the
    // ground. Hiding is only a view: snapping and the safezone checks still see every layer.
    public class LayerPanel
    {
        private VisualElement _list;

        public void Build(VisualElement container)
        {
            _list = new VisualElement { name = "layer-list" };
            InfoPanel.Add(container, "layer-panel", "Layers").Add(_list);

            DwgImportManager.Instance.OnDrawingChanged += Refresh;
            Refresh();
        }

        private void Refresh()
        {
            _list.Clear();
            var drawing = DwgImportManager.Instance.ActiveDrawing;
            if (drawing == null)
            {
                _list.Add(new Label("No drawing imported."));
                return;
            }

            foreach (string layer in new SortedSet<string>(drawing.LayerNames))
            {
                var state = new Label();
                var btn = new Button { name = "layer-" + layer, text = layer };
                btn.AddToClassList("layer-row");
                btn.Add(state);
                void Show(bool visible)
                {
                    btn.EnableInClassList("layer-row--hidden", !visible);
                    state.text = visible ? "Shown" : "Hidden";
                }
                btn.clicked += () =>
                {
                    // A new drawing rebuilds the list, so the renderer captured here is the
                    // active one.
                    bool visible = !drawing.IsLayerVisible(layer);
                    drawing.SetLayerVisible(layer, visible);
                    Show(visible);
                };
                Show(drawing.IsLayerVisible(layer));
                _list.Add(btn);
            }
        }
    }
}
