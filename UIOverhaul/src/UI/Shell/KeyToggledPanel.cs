using UIOverhaul.Tools;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    // Help and the shortcut list: a card that floats over the workspace beside its anchor (the
    // tool bar), shown and hidden by its own key. The key is polled here rather than in the
    // tools, so the card works whatever tool is active.
    public abstract class KeyToggledPanel
    {
        private VisualElement _panel;
        private VisualElement _anchor;
        private bool _visible;

        protected abstract KeyCode Key { get; }
        protected abstract string Name { get; }
        protected abstract string Title { get; }
        protected abstract void Fill(VisualElement panel);

        public virtual void Build(VisualElement root, VisualElement anchor)
        {
            _anchor = anchor;
            _panel = new VisualElement { name = Name };
            _panel.AddToClassList("shell-card");
            _panel.style.position = Position.Absolute;
            var title = new Label(Title);
            title.AddToClassList("shell-card-title");
            _panel.Add(title);
            Fill(_panel);
            _panel.Add(new Button(Toggle) { text = "Close" });
            _panel.style.display = DisplayStyle.None;
            root.Add(_panel);
            AppShell.Instance.RegisterPanelPointerTracking(_panel);

            root.schedule.Execute(() =>
            {
                // Not while signing in or typing: the letter belongs to the field.
                if (Input.GetKeyDown(Key) && AppShell.Instance.IsShellVisible &&
                    !ToolManager.Instance.UITextFieldHasFocus)
                    Toggle();
            }).Every(0);
        }

        private void Toggle()
        {
            _visible = !_visible;
            if (_visible)
            {
                // Read at show time: the anchor's bounds are known only after layout.
                var a = _anchor.worldBound;
                _panel.style.left = a.xMax + 8f;
                _panel.style.top = a.yMin + 8f;
                _panel.BringToFront();
            }
            else
            {
                AppShell.Instance.ResetPointerTracking();
            }
            _panel.style.display = _visible ? DisplayStyle.Flex : DisplayStyle.None;
        }

        protected static void AddLine(VisualElement panel, string text) => panel.Add(new Label(text));
    }
}
