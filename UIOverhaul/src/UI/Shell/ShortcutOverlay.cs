using UIOverhaul.Tools;
using UIOverhaul.Utilities;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    // The keyboard shortcuts. The tool keys are handled by ToolManager and the tools, H and K by
    // the cards themselves; the modifier's name comes from InputUtil so label and check agree.
    public class ShortcutOverlay : KeyToggledPanel
    {
        protected override KeyCode Key => KeyCode.K;
        protected override string Name => "shortcut-overlay";
        protected override string Title => "Keyboard Shortcuts";

        // The product search is the shell's own text field and tracks no focus itself: its letters
        // are text, not these shortcuts. Here because this card is built once, after the list.
        public override void Build(VisualElement root, VisualElement anchor)
        {
            base.Build(root, anchor);
            var search = root.Q<TextField>("product-list-search");
            search.RegisterCallback<FocusInEvent>(_ => ToolManager.Instance.UITextFieldHasFocus = true);
            search.RegisterCallback<FocusOutEvent>(_ => ToolManager.Instance.UITextFieldHasFocus = false);
        }

        protected override void Fill(VisualElement panel)
        {
            string mod = InputUtil.PrimaryModifierLabel;
            AddLine(panel, "V — Select");
            AddLine(panel, "M — Measure");
            AddLine(panel, "S — Create Shape");
            AddLine(panel, "Enter — close the polygon being drawn");
            AddLine(panel, "Esc — cancel, back to Select");
            AddLine(panel, mod + "+Z — Undo");
            AddLine(panel, "H — show or hide help");
            AddLine(panel, "K — show or hide this list");
        }
    }
}
