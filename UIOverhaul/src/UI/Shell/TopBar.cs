/*
 * Builds the top bar into a given container and links its 2D/3D toggle to the scene camera. Build
 * adds, in order, a logo, file and drawing actions, the project name, the view toggle, a flexible
 * spacer that pushes Settings to the far end, and then wires the toggle. Plain buttons run their
 * action on click, while split buttons open a dropdown under themselves. Each action reaches its
 * manager through Instance at click time rather than at build time. ProjectName and ViewToggle
 * only work after Build.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using UIOverhaul.SaveLoad;
using UIOverhaul.Export;
using UIOverhaul.Settings;
using UIOverhaul.DwgImport;

namespace UIOverhaul.UI.Shell
{
    public class TopBar
    {
        private Label _projectNameLabel;
        private SlidingToggle _viewToggle;

        public SlidingToggle ViewToggle => _viewToggle;

        public string ProjectName
        {
            // Before Build the getter returns an empty string and the setter does nothing.
            get => _projectNameLabel?.text ?? "";
            set { if (_projectNameLabel != null) _projectNameLabel.text = value; }
        }

        public void Build(VisualElement container)
        {
            var logo = new VisualElement();
            logo.name = "top-logo";
            logo.AddToClassList("top-logo");
            logo.pickingMode = PickingMode.Ignore;
            // If the logo texture is missing, the element stays empty instead of failing.
            var logoTex = Resources.Load<Texture2D>("Icons/alvobex-logo-beltalor-2111");
            if (logoTex != null) logo.style.backgroundImage = new StyleBackground(logoTex);
            container.Add(logo);

            AddMenuButton(container, "lucide--file-plus", "New Project",
                () => SaveLoadManager.Instance.NewProject());
            AddSplitButton(container, "lucide--save", "Save / Save As...", ShowSaveMenu);
            AddMenuButton(container, "lucide--folder-open", "Open",
                () => SaveLoadManager.Instance.Open());
            AddSplitButton(container, "lucide--triangle", "DWG (Import / Clear)", ShowDwgMenu);
            AddMenuButton(container, "ph--file-pdf", "Export PDF",
                () => ExportManager.Instance.ExportPdf());

            // The label is filled once from the save manager's name. Later changes must come
            // through the ProjectName setter.
            _projectNameLabel = new Label(SaveLoadManager.Instance.ProjectName);
            _projectNameLabel.name = "top-project-name";
            container.Add(_projectNameLabel);

            var toggleWrapper = new VisualElement();
            toggleWrapper.name = "top-toggle-wrapper";
            toggleWrapper.pickingMode = PickingMode.Ignore;
            _viewToggle = new SlidingToggle("2D", "3D");
            _viewToggle.name = "top-view-toggle";
            toggleWrapper.Add(_viewToggle);
            container.Add(toggleWrapper);

            var spacer = new VisualElement();
            spacer.style.flexGrow = 1;
            spacer.pickingMode = PickingMode.Ignore;
            container.Add(spacer);

            AddMenuButton(container, "lucide--settings", "Settings",
                () => SettingsOverlay.Instance.Show());

            // This runs last because it needs _viewToggle to exist.
            WireCameraToggle();
        }

        private static void AddMenuButton(VisualElement parent, string iconResource, string tooltip,
                                          Action onClick)
        {
            var btn = new Button(() => { onClick?.Invoke(); });
            btn.AddToClassList("top-menu-btn");

            // Tries a texture first and then a sprite. If neither loads, the tooltip text becomes
            // the button caption.
            if (TryLoadIconBackground(iconResource, out var iconBackground))
            {
                btn.AddToClassList("top-menu-btn--icon");
                var icon = new VisualElement();
                icon.AddToClassList("top-menu-btn-icon");
                icon.style.backgroundImage = iconBackground;
                btn.Add(icon);
            }
            else
            {
                btn.text = tooltip;
            }
            parent.Add(btn);
            TooltipHelper.RegisterTooltip(btn, tooltip);
        }

        private static bool TryLoadIconBackground(string iconResource, out StyleBackground background)
        {
            var tex = Resources.Load<Texture2D>("Icons/" + iconResource);
            if (tex != null) { background = new StyleBackground(tex); return true; }
            var sprite = Resources.Load<Sprite>("Icons/" + iconResource);
            if (sprite != null) { background = new StyleBackground(sprite); return true; }
            background = default;
            return false;
        }

        private static void AddSplitButton(VisualElement parent, string iconResource, string tooltip,
                                           Action<VisualElement> onClick)
        {
            var btn = new Button();
            btn.AddToClassList("top-menu-btn");
            btn.AddToClassList("top-menu-btn--split");

            // Unlike AddMenuButton, only a Texture2D is looked up here.
            var icon = Resources.Load<Texture2D>("Icons/" + iconResource);
            if (icon != null)
            {
                btn.AddToClassList("top-menu-btn--icon");
                var iconEl = new VisualElement();
                iconEl.AddToClassList("top-menu-btn-icon");
                iconEl.style.backgroundImage = new StyleBackground(icon);
                btn.Add(iconEl);
            }
            else
            {
                // Without an icon, the caption is the tooltip's first word: "Save / Save As..."
                // gives "Save", and "DWG (Import / Clear)" gives "DWG".
                string label = tooltip.Split(' ', '/')[0];
                btn.text = label;
            }

            var chevron = new Label("▾");
            chevron.AddToClassList("top-menu-btn-chevron");
            btn.Add(chevron);

            // The button passes itself so that the menu handler can open the dropdown at its
            // bounds.
            btn.clicked += () => { onClick?.Invoke(btn); };
            parent.Add(btn);
            TooltipHelper.RegisterTooltip(btn, tooltip);
        }

        private static void ShowSaveMenu(VisualElement anchor)
        {
            var menu = new GenericDropdownMenu();
            menu.AddItem("Save", false, () => SaveLoadManager.Instance.Save());
            menu.AddItem("Save As...", false, () => SaveLoadManager.Instance.SaveAs());
            // Opening at the anchor's worldBound places the menu against the button that was
            // clicked.
            menu.DropDown(anchor.worldBound, anchor);
        }

        private static void ShowDwgMenu(VisualElement anchor)
        {
            var menu = new GenericDropdownMenu();
            menu.AddItem("Import DWG Drawing...", false,
                () => DwgImportManager.Instance.ImportFromDialog());
            menu.AddItem("Clear DWG Drawing", false,
                () => DwgImportManager.Instance.ClearDrawing());
            menu.DropDown(anchor.worldBound, anchor);
        }

        private void WireCameraToggle()
        {
            CADCameraController cam = UnityEngine.Object.FindFirstObjectByType<CADCameraController>();
            // Without a camera controller, the toggle stays visible but changes nothing.
            if (cam == null)
            {
                Debug.LogWarning("[TopBar] CADCameraController not found; 2D/3D toggle unconnected.");
                return;
            }

            // The handlers sync in both directions, with the toggle on meaning 3D.
            // SetValueWithoutNotify on camera changes keeps an update from feeding back into
            // SwitchMode. The last line matches the toggle to the camera's starting mode.
            _viewToggle.OnValueChanged += isOn => cam.SwitchMode(isOn ? CADViewMode.View3D : CADViewMode.View2D);
            cam.OnModeChanged += mode => _viewToggle.SetValueWithoutNotify(mode == CADViewMode.View3D);
            _viewToggle.SetValueWithoutNotify(cam.CurrentMode == CADViewMode.View3D);
        }
    }
}
