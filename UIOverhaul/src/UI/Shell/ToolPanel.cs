/*
 * Builds a column of toolbar buttons inside a given container and keeps their look in step with
 * shared app state. Build adds every button in display order, creates a floating shape submenu
 * beside the toolbar and subscribes to ToolManager, so the active-tool highlight and the submenu
 * follow tool changes. Toggle buttons for products, safezones, units and theme read their
 * manager's current state once at build time, then update through that manager's change event.
 * Clicks never restyle a button directly; the restyling comes back through those events. Build
 * must run once, after the singleton managers exist, because it reads and subscribes to them
 * immediately.
 */
using UIOverhaul.Selection;
using System.Collections.Generic;
using UIOverhaul.Tools;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    public class ToolPanel
    {
        /// <summary>
        /// Maps each tool type to its button so OnToolChanged can move the active class; only the
        /// three buttons made by AddToolButton (Select, Measure, CreateShape) are in it.
        /// </summary>
        private readonly Dictionary<ToolType, Button> _buttons = new();
        /// <summary>
        /// Last tool type passed to OnToolChanged; before the first call it holds the enum's
        /// default value.
        /// </summary>
        private ToolType _activeType;
        /// <summary>
        /// Null until Build runs; OnToolChanged uses null-conditional calls on it.
        /// </summary>
        private ShapeSubmenu _shapeSubmenu;

        /// <summary>
        /// Exposes the submenu so other code can reach it; it reads null before Build.
        /// </summary>
        public ShapeSubmenu ShapeSubmenu => _shapeSubmenu;

        /// <summary>
        /// Children are added in the order of these calls, so reordering the calls reorders the
        /// toolbar.
        /// </summary>
        public void Build(VisualElement container)
        {
            BuildCatalogButton(container);
            AddDivider(container);
            AddToolButton(container, ToolType.Select, "lucide--mouse-pointer-2", "Select");
            AddDivider(container);
            AddToolButton(container, ToolType.Measure, "lucide--ruler", "Measure");
            AddToolButton(container, ToolType.CreateShape, "lucide--shapes", "Create Shape");
            BuildEnvironmentButton(container);
            BuildReferenceImageButton(container);
            AddDivider(container);
            BuildAIRenderButton(container);
            BuildScreenshotButton(container);
            BuildGalleryButton(container);
            BuildExport3DButton(container);
            AddDivider(container);
            BuildProductsToggle(container);
            BuildSafezoneToggle(container);
            BuildUnitToggle(container);

            // Spacer to push theme toggle to the bottom
            var spacer = new VisualElement();
            spacer.style.flexGrow = 1;
            container.Add(spacer);

            BuildThemeToggle(container);

            // Shape submenu floats as a sibling overlay in the container's parent, not inside toolbar
            var shellLayer = container.parent ?? container;
            _shapeSubmenu = new ShapeSubmenu();
            _shapeSubmenu.Build(shellLayer);

            // Subscribes before the manual call below so no tool change is missed from here on.
            ToolManager.Instance.OnToolChanged += OnToolChanged;
            // Applies the current tool right away, so the highlight and the submenu's visibility
            // are correct before any change event fires.
            OnToolChanged(ToolManager.Instance.ActiveToolType);
        }

        /// <summary>
        /// Shared builder for the tools that take part in active-state highlighting; other buttons
        /// use their own builders and are never highlighted.
        /// </summary>
        private void AddToolButton(VisualElement parent, ToolType type, string iconResource, string tooltip)
        {
            // The lambda captures the type argument, so each button switches to its own tool.
            var btn = new Button(() => ToolManager.Instance.SwitchTool(type));
            // Builds an element name from the enum, for example ToolType.CreateShape gives
            // "tool-createshape".
            btn.name = "tool-" + type.ToString().ToLower();
            btn.AddToClassList("tool-btn");

            var icon = new VisualElement();
            icon.AddToClassList("tool-btn-icon");
            var tex = Resources.Load<Texture2D>("Icons/" + iconResource);
            // A missing texture leaves the icon element empty; this builder adds no text fallback.
            if (tex != null) icon.style.backgroundImage = new StyleBackground(tex);
            btn.Add(icon);

            parent.Add(btn);
            // Indexer assignment, so registering the same type twice replaces the earlier button
            // in the map.
            _buttons[type] = btn;

            TooltipHelper.RegisterTooltip(btn, tooltip);
        }

        private void AddDivider(VisualElement parent)
        {
            var div = new VisualElement();
            div.AddToClassList("tool-btn-divider");
            parent.Add(div);
        }

        /// <summary>
        /// Clears the previous button's active class before setting the new one, so at most one
        /// mapped button is highlighted. A type with no button, such as ReferenceMove, only clears
        /// the old highlight.
        /// </summary>
        private void OnToolChanged(ToolType newType)
        {
            if (_buttons.TryGetValue(_activeType, out var prev))
                prev.RemoveFromClassList("tool-btn--active");

            if (_buttons.TryGetValue(newType, out var next))
                next.AddToClassList("tool-btn--active");

            _activeType = newType;

            // The shape submenu is shown only while CreateShape is active and hidden on every
            // other change.
            if (newType == ToolType.CreateShape)
                _shapeSubmenu?.Show();
            else
                _shapeSubmenu?.Hide();
        }

        private void BuildCatalogButton(VisualElement container)
        {
            // Opens or closes the catalog overlay; this button is not in the tool map and is never
            // highlighted.
            var btn = new Button(() => ProductCatalogOverlay.Instance.Toggle());
            btn.name = "tool-catalog";
            btn.AddToClassList("tool-btn");

            var icon = new VisualElement();
            icon.AddToClassList("tool-btn-icon");
            // Tints the loaded icon white, which no other button here does.
            icon.style.unityBackgroundImageTintColor = Color.white;
            var tex = Resources.Load<Texture2D>("Icons/alvobex-mark");
            if (tex != null) icon.style.backgroundImage = new StyleBackground(tex);
            btn.Add(icon);

            container.Add(btn);
            TooltipHelper.RegisterTooltip(btn, "Product Catalog");
        }

        private void BuildEnvironmentButton(VisualElement container)
        {
            var btn = new Button(() => EnvironmentPanel.Instance.Toggle());
            btn.name = "tool-environment";
            btn.AddToClassList("tool-btn");

            var icon = new VisualElement();
            icon.AddToClassList("tool-btn-icon");
            var tex = Resources.Load<Texture2D>("Icons/lucide--tree-pine");
            if (tex != null) icon.style.backgroundImage = new StyleBackground(tex);
            btn.Add(icon);

            container.Add(btn);
            TooltipHelper.RegisterTooltip(btn, "Environment");
        }

        private void BuildReferenceImageButton(VisualElement container)
        {
            // Built without a handler because the click handler below needs a reference to this
            // button as the menu anchor.
            var btn = new Button();
            btn.name = "tool-reference";
            btn.AddToClassList("tool-btn");

            var icon = new VisualElement();
            icon.AddToClassList("tool-btn-icon");
            var tex = Resources.Load<Texture2D>("Icons/reference-image");
            // When the texture is missing, an emoji label filling the icon stands in for the
            // image.
            if (tex != null) icon.style.backgroundImage = new StyleBackground(tex);
            else
            {
                // Fallback: emoji label when the icon texture is missing
                var label = new Label("🗺");
                label.style.fontSize = 18;
                label.style.unityTextAlign = TextAnchor.MiddleCenter;
                label.style.width = Length.Percent(100);
                label.style.height = Length.Percent(100);
                icon.Add(label);
            }
            btn.Add(icon);

            // Each click builds a new menu anchored to this button.
            btn.clicked += () => ShowReferenceImageMenu(btn);

            container.Add(btn);
            TooltipHelper.RegisterTooltip(btn, "Reference Image");
        }

        /// <summary>
        /// Builds a fresh dropdown on every call, so item availability checks run at click time,
        /// not at build time.
        /// </summary>
        private void ShowReferenceImageMenu(VisualElement anchor)
        {
            var menu = new GenericDropdownMenu();
            menu.AddItem("Import & Calibrate Image...", false, () => ReferenceCalibrationPanel.Instance.ImportFlow());
            menu.AddItem("Import from Satellite...", false, () => SatelliteImportPanel.Instance.Show());
            // Moving needs at least one image; otherwise it reports an error instead of switching
            // tools.
            menu.AddItem("Move / Select Image", false, () =>
            {
                if (Reference.ReferenceImageManager.Instance.HasAnyImage)
                    ToolManager.Instance.SwitchTool(ToolType.ReferenceMove);
                else
                    ErrorDialog.Show("Reference Image", "Import a reference image first.");
            });
            // Recalibrating and clearing act on the active image only, so both check HasActive
            // rather than HasAnyImage.
            menu.AddItem("Recalibrate Active Image...", false, () =>
            {
                if (Reference.ReferenceImageManager.Instance.HasActive)
                    ReferenceCalibrationPanel.Instance.RecalibrateFlow();
                else
                    ErrorDialog.Show("Reference Image", "Import a reference image first.");
            });
            menu.AddItem("Clear Active Image", false, () =>
            {
                if (Reference.ReferenceImageManager.Instance.HasActive)
                    Reference.ReferenceImageManager.Instance.RemoveActive();
                else
                    ErrorDialog.Show("Reference Image", "No reference image to clear.");
            });
            // Clear All runs without a guard, even when no images exist.
            menu.AddItem("Clear All Images", false, () => Reference.ReferenceImageManager.Instance.ClearAll());
            // Opens the menu positioned from the button's world-space bounds.
            menu.DropDown(anchor.worldBound, anchor, false);
        }

        private void BuildAIRenderButton(VisualElement container)
        {
            // Toggles the render overlay; the emoji fallback below follows the same pattern as the
            // reference image button.
            var btn = new Button(() => UIOverhaul.AIRender.AIRenderOverlay.Instance.Toggle());
            btn.name = "tool-airender";
            btn.AddToClassList("tool-btn");

            var icon = new VisualElement();
            icon.AddToClassList("tool-btn-icon");
            var tex = Resources.Load<Texture2D>("Icons/ai-render-icon");
            if (tex != null) icon.style.backgroundImage = new StyleBackground(tex);
            else
            {
                var label = new Label("✨");
                label.style.fontSize = 20;
                label.style.unityTextAlign = TextAnchor.MiddleCenter;
                label.style.width = Length.Percent(100);
                label.style.height = Length.Percent(100);
                icon.Add(label);
            }
            btn.Add(icon);

            container.Add(btn);
            TooltipHelper.RegisterTooltip(btn, "AI Render Studio");
        }

        private void BuildScreenshotButton(VisualElement container)
        {
            // Both the screenshot and gallery buttons open the same overlay, through Show and
            // ShowGallery respectively.
            var btn = new Button(() => UIOverhaul.Screenshot.ScreenshotOverlay.Instance.Show());
            btn.name = "tool-screenshot";
            btn.AddToClassList("tool-btn");

            var icon = new VisualElement();
            icon.AddToClassList("tool-btn-icon");
            var tex = Resources.Load<Texture2D>("Icons/screenshot-icon");
            if (tex != null) icon.style.backgroundImage = new StyleBackground(tex);
            else
            {
                var label = new Label("📷");
                label.style.fontSize = 18;
                label.style.unityTextAlign = TextAnchor.MiddleCenter;
                label.style.width = Length.Percent(100);
                label.style.height = Length.Percent(100);
                icon.Add(label);
            }
            btn.Add(icon);

            container.Add(btn);
            TooltipHelper.RegisterTooltip(btn, "Screenshot");
        }

        private void BuildGalleryButton(VisualElement container)
        {
            var btn = new Button(() => UIOverhaul.Screenshot.ScreenshotOverlay.Instance.ShowGallery());
            btn.name = "tool-gallery";
            btn.AddToClassList("tool-btn");

            var icon = new VisualElement();
            icon.AddToClassList("tool-btn-icon");
            var tex = Resources.Load<Texture2D>("Icons/gallery-icon");
            if (tex != null) icon.style.backgroundImage = new StyleBackground(tex);
            else
            {
                var label = new Label("🖼");
                label.style.fontSize = 18;
                label.style.unityTextAlign = TextAnchor.MiddleCenter;
                label.style.width = Length.Percent(100);
                label.style.height = Length.Percent(100);
                icon.Add(label);
            }
            btn.Add(icon);

            container.Add(btn);
            TooltipHelper.RegisterTooltip(btn, "Gallery");
        }

        /// <summary>
        /// Unlike the emoji fallbacks, this button holds either the icon element or a "3D" text
        /// label placed directly on it, never both.
        /// </summary>
        private void BuildExport3DButton(VisualElement container)
        {
            var btn = new Button();
            btn.name = "tool-export3d";
            btn.AddToClassList("tool-btn");

            var icon = new VisualElement();
            icon.AddToClassList("tool-btn-icon");
            var tex = Resources.Load<Texture2D>("Icons/lucide--box");
            if (tex != null)
            {
                icon.style.backgroundImage = new StyleBackground(tex);
            }
            else
            {
                var label = new Label("3D");
                label.AddToClassList("tool-btn-text");
                btn.Add(label);
            }

            // The icon element is attached only when a texture loaded; otherwise it is discarded.
            if (tex != null) btn.Add(icon);

            btn.clicked += () => Show3DExportMenu(btn);

            container.Add(btn);
            TooltipHelper.RegisterTooltip(btn, "3D Export");
        }

        /// <summary>
        /// Offers GLB and FBX export; the menu is rebuilt on each click.
        /// </summary>
        private void Show3DExportMenu(VisualElement anchor)
        {
            var menu = new GenericDropdownMenu();
            menu.AddItem("Export GLB...", false, () => Export.SceneExporter.Instance.ExportGlb());
            menu.AddItem("Export FBX...", false, () => Export.SceneExporter.Instance.ExportFbx());
            menu.DropDown(anchor.worldBound, anchor, false);
        }

        /// <summary>
        /// Kept as fields so the visibility callback can restyle the icon and update the tooltip
        /// after Build returns.
        /// </summary>
        private Button _productsBtn;
        private VisualElement _productsToggleIcon;

        private void BuildProductsToggle(VisualElement container)
        {
            // Flips the global product visibility by reading the registry's current flag; the icon
            // changes only when OnVisibilityChanged fires back.
            _productsBtn = new Button(() =>
            {
                SceneObjectRegistry.SetAllVisible(!SceneObjectRegistry.AreProductsVisible);
            });
            _productsBtn.name = "tool-products";
            _productsBtn.AddToClassList("tool-btn");

            _productsToggleIcon = new VisualElement();
            _productsToggleIcon.AddToClassList("tool-btn-icon");
            var tex = Resources.Load<Texture2D>("Icons/playground-icon");
            if (tex != null) _productsToggleIcon.style.backgroundImage = new StyleBackground(tex);
            _productsBtn.Add(_productsToggleIcon);

            container.Add(_productsBtn);
            // Syncs the visual to the registry's state before subscribing, so the button is
            // correct from the start.
            UpdateProductsVisual(SceneObjectRegistry.AreProductsVisible);
            SceneObjectRegistry.OnVisibilityChanged += UpdateProductsVisual;
        }

        /// <summary>
        /// Dims the icon to 35% opacity while products are hidden, and registers a tooltip naming
        /// the action a click would take.
        /// </summary>
        private void UpdateProductsVisual(bool visible)
        {
            if (_productsToggleIcon != null)
                _productsToggleIcon.style.opacity = visible ? 1f : 0.35f;
            TooltipHelper.RegisterTooltip(_productsBtn,
                visible ? "Hide Scene Products" : "Show Scene Products");
        }
        /// <summary>
        /// Same toggle pattern as the products button, but state lives on the SafezoneManager
        /// singleton instead of a static registry.
        /// </summary>
        private Button _safezoneBtn;
        private VisualElement _safezoneToggleIcon;

        private void BuildSafezoneToggle(VisualElement container)
        {
            _safezoneBtn = new Button(() =>
            {
                var mgr = Safezone.SafezoneManager.Instance;
                // Reads and inverts the manager's current flag, so repeated clicks alternate.
                mgr.SetAllVisible(!mgr.AreSafezonesVisible);
            });
            _safezoneBtn.name = "tool-safezone";
            _safezoneBtn.AddToClassList("tool-btn");

            _safezoneToggleIcon = new VisualElement();
            _safezoneToggleIcon.AddToClassList("tool-btn-icon");

            var tex = Resources.Load<Texture2D>("Icons/safezone-icon");
            if (tex != null)
                _safezoneToggleIcon.style.backgroundImage = new StyleBackground(tex);

            _safezoneBtn.Add(_safezoneToggleIcon);
            container.Add(_safezoneBtn);

            // Initial sync before subscribing, matching the products toggle.
            UpdateSafezoneVisual(Safezone.SafezoneManager.Instance.AreSafezonesVisible);
            Safezone.SafezoneManager.Instance.OnVisibilityChanged += UpdateSafezoneVisual;
        }

        /// <summary>
        /// Full opacity when visible, 0.35 when hidden; the tooltip names the opposite action.
        /// </summary>
        private void UpdateSafezoneVisual(bool visible)
        {
            if (_safezoneToggleIcon != null)
                _safezoneToggleIcon.style.opacity = visible ? 1f : 0.35f;

            TooltipHelper.RegisterTooltip(_safezoneBtn,
                visible ? "Hide Safezones" : "Show Safezones");
        }

        /// <summary>
        /// The two letter labels are kept so UpdateUnitVisual can swap active and inactive classes
        /// between them.
        /// </summary>
        private Button _unitBtn;
        private Label _unitLetterMetric;
        private Label _unitLetterImperial;

        private void BuildUnitToggle(VisualElement container)
        {
            // The click only asks the manager to toggle; the labels restyle through
            // OnUnitsChanged.
            _unitBtn = new Button(() => Units.UnitsManager.Instance.Toggle());
            _unitBtn.name = "tool-unit";
            _unitBtn.AddToClassList("tool-btn");

            var stack = new VisualElement();
            stack.AddToClassList("tool-btn-unit-stack");
            // Ignoring picking on the stack and every label keeps pointer hits on the button
            // itself.
            stack.pickingMode = PickingMode.Ignore;

            _unitLetterMetric = new Label("m");
            _unitLetterMetric.AddToClassList("tool-btn-unit-letter");
            _unitLetterMetric.pickingMode = PickingMode.Ignore;

            var sep = new Label("/");
            sep.AddToClassList("tool-btn-unit-separator");
            sep.pickingMode = PickingMode.Ignore;

            _unitLetterImperial = new Label("ft");
            _unitLetterImperial.AddToClassList("tool-btn-unit-letter");
            _unitLetterImperial.pickingMode = PickingMode.Ignore;

            stack.Add(_unitLetterMetric);
            stack.Add(sep);
            stack.Add(_unitLetterImperial);
            _unitBtn.Add(stack);

            container.Add(_unitBtn);
            // Applies the current unit system before subscribing to later changes.
            UpdateUnitVisual(Units.UnitsManager.Instance.Current);
            Units.UnitsManager.Instance.OnUnitsChanged += UpdateUnitVisual;
        }

        private void UpdateUnitVisual(Units.UnitSystem sys)
        {
            // Any system other than Metric gets the imperial styling and tooltip.
            bool isMetric = sys == Units.UnitSystem.Metric;
            if (_unitLetterMetric != null)
            {
                // Exactly one letter carries the active class and the other the inactive class,
                // for example Metric makes "m" active and "ft" inactive.
                _unitLetterMetric.EnableInClassList("tool-btn-unit-letter--active", isMetric);
                _unitLetterMetric.EnableInClassList("tool-btn-unit-letter--inactive", !isMetric);
            }
            if (_unitLetterImperial != null)
            {
                _unitLetterImperial.EnableInClassList("tool-btn-unit-letter--active", !isMetric);
                _unitLetterImperial.EnableInClassList("tool-btn-unit-letter--inactive", isMetric);
            }
            // The tooltip names both the target system and the current one.
            TooltipHelper.RegisterTooltip(_unitBtn, isMetric
                ? "Switch to Imperial (ft) — Current: Metric (m)"
                : "Switch to Metric (m) — Current: Imperial (ft)");
        }

        private void BuildThemeToggle(VisualElement container)
        {
            // Only asks AppShell to switch; the label updates through OnThemeChanged.
            var btn = new Button(() => AppShell.Instance.ToggleTheme());
            btn.name = "theme-toggle";
            btn.AddToClassList("tool-btn");
            btn.AddToClassList("theme-toggle-btn");

            var label = new Label();
            label.AddToClassList("theme-toggle-label");

            // Local function capturing the label, reused for the initial state and as the
            // theme-change handler.
            void UpdateLabel(ShellTheme theme)
            {
                // Dark shows "☀"; any other theme shows "☾".
                label.text = theme == ShellTheme.Dark ? "☀" : "☾";
                // If the theme is neither Dark nor Light, both icon classes are removed.
                label.EnableInClassList("theme-icon--dark", theme == ShellTheme.Dark);
                label.EnableInClassList("theme-icon--light", theme == ShellTheme.Light);
            }

            btn.Add(label);
            container.Add(btn);
            TooltipHelper.RegisterTooltip(btn, "Toggle Light/Dark Theme");

            // Sets the label for the current theme before subscribing, so it is never blank.
            UpdateLabel(AppShell.Instance.CurrentTheme);
            AppShell.Instance.OnThemeChanged += UpdateLabel;
        }
    }
}
