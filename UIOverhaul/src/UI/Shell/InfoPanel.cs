using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    // The frame the right panel's cards share (layers, ground areas, drawing, materials).
    internal static class InfoPanel
    {
        public static VisualElement Add(VisualElement container, string name, string title)
        {
            var root = new VisualElement { name = name };
            root.AddToClassList("info-panel");
            var label = new Label(title);
            label.AddToClassList("info-panel-title");
            root.Add(label);
            container.Add(root);
            return root;
        }
    }
}
