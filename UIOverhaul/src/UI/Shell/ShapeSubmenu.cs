using System;
using System.Collections.Generic;
using UIOverhaul.GroundArea;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    public enum ShapeKind { Rectangle, Polygon }

    // What the Create Shape tool draws next: the outline kind and the surfacing material. It floats
    // beside the tool bar while that tool is active (ToolPanel shows and hides it); the tool reads
    // Kind and Material when it starts a shape.
    public class ShapeSubmenu
    {
        private VisualElement _root;

        public ShapeKind Kind { get; private set; }
        public GroundMaterial Material { get; private set; }

        public void Build(VisualElement parent)
        {
            _root = new VisualElement { name = "shape-submenu" };
            _root.AddToClassList("shape-submenu");
            _root.style.position = Position.Absolute;
            _root.style.left = 64f;
            _root.style.top = 120f;

            AddGroup("Shape", (ShapeKind[])Enum.GetValues(typeof(ShapeKind)), k => k.ToString(),
                () => Kind, k => Kind = k);
            AddGroup("Material", (GroundMaterial[])Enum.GetValues(typeof(GroundMaterial)), GroundMaterialDefs.DisplayName,
                () => Material, m => Material = m);

            parent.Add(_root);
            // The submenu lies over the workspace; clicks on it must not reach the tool.
            AppShell.Instance.RegisterPanelPointerTracking(_root);
            Hide();
        }

        public void Show() => _root.style.display = DisplayStyle.Flex;
        public void Hide() => _root.style.display = DisplayStyle.None;

        private void AddGroup<T>(string title, T[] values, Func<T, string> label, Func<T> get, Action<T> set)
        {
            var heading = new Label(title);
            heading.AddToClassList("shape-submenu-title");
            _root.Add(heading);
            var buttons = new List<Button>();
            void Mark()
            {
                for (int i = 0; i < values.Length; i++)
                    buttons[i].EnableInClassList("shape-submenu-btn--active", EqualityComparer<T>.Default.Equals(values[i], get()));
            }
            foreach (var value in values)
            {
                var btn = new Button(() => { set(value); Mark(); }) { text = label(value) };
                btn.AddToClassList("shape-submenu-btn");
                buttons.Add(btn);
                _root.Add(btn);
            }
            Mark();
        }
    }
}
