using System;
using UIOverhaul.Auth;
using UIOverhaul.Decoratives;
using UIOverhaul.Products;
using UIOverhaul.Updates;
using UIOverhaul.Utilities;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    /// <summary>
    /// Top-level shell that owns the UI Toolkit document and all panels.
    /// Access via AppShell.Instance from anywhere.
    /// </summary>
    public class AppShell : MonoBehaviour
    {
        private static AppShell _instance;

        [Header("UI Toolkit")]
        [SerializeField] private PanelSettings panelSettings;

        private UIDocument _uiDocument;
        private bool _ownsPanelSettings;
        private bool _isPointerOverPanel;
        private int _pointerOverCount;

        // ── Public properties ──────────────────────────────────────────

        public static AppShell Instance
        {
            get
            {
                if (_instance == null)
                    CreateDefault();
                return _instance;
            }
        }

        /// <summary>True while a shell lives; teardown code checks this instead of Instance,
        /// whose getter would build a new shell.</summary>
        public static bool Exists => _instance != null;

        public TopBar TopBar { get; private set; }
        public ToolPanel ToolPanel { get; private set; }
        public LayerPanel LayerPanel { get; private set; }
        public ProductListPanel ProductListPanel { get; private set; }
        public StatusBar StatusBar { get; private set; }
        public HelpPanel HelpPanel { get; private set; }
        public ShortcutOverlay ShortcutOverlay { get; private set; }

        /// <summary>True when the mouse is over any shell panel (not the viewport).</summary>
        public bool IsPointerOverPanel => _isPointerOverPanel;

        /// <summary>Current color theme.</summary>
        public ShellTheme CurrentTheme => _currentTheme;

        private ShellTheme _currentTheme = ShellTheme.Light;

        /// <summary>Fired when the color theme changes.</summary>
        public event Action<ShellTheme> OnThemeChanged;

        // ── Theme ──────────────────────────────────────────────────────

        /// <summary>Switch between Light and Dark themes.</summary>
        public void SetTheme(ShellTheme theme)
        {
            // Early return also suppresses OnThemeChanged, so listeners fire only on a real
            // change.
            if (_currentTheme == theme) return;

            _currentTheme = theme;
            var root = _uiDocument.rootVisualElement;
            root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            root.EnableInClassList("theme-dark", theme == ShellTheme.Dark);

            // Update camera background to match theme
            var cam = Camera.main;
            if (cam != null)
            {
                // Camera colours are kept equal to the ones used in Awake; change both together.
                cam.backgroundColor = theme == ShellTheme.Light
                    ? new Color(0.85f, 0.85f, 0.85f, 1f)
                    : new Color(0.15f, 0.15f, 0.15f, 1f);
            }

            // Raised last so listeners see the root classes and camera colour already updated.
            OnThemeChanged?.Invoke(theme);
        }

        /// <summary>Toggle between Light and Dark themes.</summary>
        public void ToggleTheme()
        {
            SetTheme(_currentTheme == ShellTheme.Dark ? ShellTheme.Light : ShellTheme.Dark);
        }

        // ── Unity lifecycle ────────────────────────────────────────────

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            // Set before the rest of Awake because the UpdateDialog and other singletons created
            // below read AppShell.Instance back.
            _instance = this;

            // Apply persisted settings before building UI
            UIOverhaul.Settings.SettingsService.Instance.ApplyAll();
            UIOverhaul.Settings.OriginMarkerController.Init();

            // Auto-create PanelSettings if none was assigned in Inspector
            if (panelSettings == null)
            {
                panelSettings = PanelSettingsFactory.CreateOwned(10);
                // Marks the asset as ours so OnDestroy destroys it; an Inspector-assigned asset is
                // left alone.
                _ownsPanelSettings = true;
            }

            _uiDocument = GetComponent<UIDocument>();
            if (_uiDocument == null)
                _uiDocument = gameObject.AddComponent<UIDocument>();

            _uiDocument.panelSettings = panelSettings;

            BuildUI();

            // Set camera background to match default theme (Light)
            var cam = Camera.main;
            if (cam != null)
            {
                cam.backgroundColor = _currentTheme == ShellTheme.Light
                    ? new Color(0.85f, 0.85f, 0.85f, 1f)
                    : new Color(0.15f, 0.15f, 0.15f, 1f);
            }

            // Hide the main app shell until the user authenticates.
            SetShellVisible(false);

            // Show login — wait for authentication before revealing the main UI.
            LoginScreen.Instance.Show();
            // Subscribed after Show; OnAuthenticated unsubscribes itself so the reveal happens
            // only once.
            SessionManager.Instance.OnLoginSuccess += OnAuthenticated;

            // Background update check; failures are logged as warnings.
            UpdateService.Instance.CheckForUpdate(
                info => UpdateDialog.Show(info),
                null,
                e => UnityEngine.Debug.LogWarning($"[UpdateService] check failed: {e}"));
        }

        private void OnAuthenticated()
        {
            SessionManager.Instance.OnLoginSuccess -= OnAuthenticated;
            SetShellVisible(true);

            // Pre-warm caches.
            ProductCache.Instance.EnsureLoaded();
            DecorativeThumbnailRenderer.Instance.WarmAll();
        }

        /// <summary>True once the user has authenticated and the shell is visible.</summary>
        public bool IsShellVisible { get; private set; }

        /// <summary>Show or hide the main app shell and its panels.</summary>
        public void SetShellVisible(bool visible)
        {
            IsShellVisible = visible;
            var root = _uiDocument.rootVisualElement;
            DisplayStyle display = visible ? DisplayStyle.Flex : DisplayStyle.None;
            // Each lookup is null-checked so the call is harmless if a panel has not been built.
            var topBar = root.Q("top-bar");
            if (topBar != null) topBar.style.display = display;
            var leftPanel = root.Q("left-panel");
            if (leftPanel != null) leftPanel.style.display = display;
            var rightPanel = root.Q("right-panel");
            if (rightPanel != null) rightPanel.style.display = display;
            var bottomBar = root.Q("bottom-bar");
            if (bottomBar != null) bottomBar.style.display = display;
        }

        private void OnDestroy()
        {
            // Exists is checked so that shutdown does not create a session just to unsubscribe.
            if (SessionManager.Exists) SessionManager.Instance.OnLoginSuccess -= OnAuthenticated;
            if (_ownsPanelSettings && panelSettings != null)
                Destroy(panelSettings);
            if (_instance == this)
                _instance = null;
        }

        // ── UI construction ────────────────────────────────────────────

        private void BuildUI()
        {
            var root = _uiDocument.rootVisualElement;

            // Load USS
            var uss = Resources.Load<StyleSheet>("AppShell");
            if (uss != null)
            {
                root.styleSheets.Add(uss);
            }
            else
            {
                Debug.LogWarning("[AppShell] USS not found in Resources/AppShell.uss");
            }

            // The root ignores the pointer so clicks on empty areas reach the viewport; only the
            // four panels below pick.
            root.pickingMode = PickingMode.Ignore;

            // Root container fills entire screen
            root.style.position = Position.Absolute;
            root.style.left = 0;
            root.style.top = 0;
            root.style.right = 0;
            root.style.bottom = 0;

            // Default to Light theme
            root.AddToClassList("theme-light");

            // ── Top bar ──
            var topBar = new VisualElement();
            topBar.name = "top-bar";
            topBar.pickingMode = PickingMode.Position;
            RegisterPointerTracking(topBar);
            root.Add(topBar);

            // ── Left panel ──
            var leftPanel = new VisualElement();
            leftPanel.name = "left-panel";
            leftPanel.pickingMode = PickingMode.Position;
            RegisterPointerTracking(leftPanel);
            root.Add(leftPanel);

            // ── Right panel ──
            var rightPanel = new VisualElement();
            rightPanel.name = "right-panel";
            rightPanel.pickingMode = PickingMode.Position;
            RegisterPointerTracking(rightPanel);
            root.Add(rightPanel);

            // ── Bottom bar ──
            var bottomBar = new VisualElement();
            bottomBar.name = "bottom-bar";
            bottomBar.pickingMode = PickingMode.Position;
            RegisterPointerTracking(bottomBar);
            root.Add(bottomBar);

            // ── Instantiate sub-panels ──
            TopBar = new TopBar();
            TopBar.Build(topBar);

            ToolPanel = new ToolPanel();
            ToolPanel.Build(leftPanel);

            LayerPanel = new LayerPanel();
            LayerPanel.Build(rightPanel);

            var areaInfo = new AreaInfoPanel();
            areaInfo.Build(rightPanel);

            var dwgShapeInfo = new DwgShapeInfoPanel();
            dwgShapeInfo.Build(rightPanel);

            var materialSummaryPanel = new MaterialSummaryPanel();
            materialSummaryPanel.Build(rightPanel);

            ProductListPanel = new ProductListPanel();
            ProductListPanel.Build(rightPanel);

            StatusBar = new StatusBar();
            StatusBar.Build(bottomBar);

            HelpPanel = new HelpPanel();
            // Help and shortcut overlays attach to the root so they can lie over the workspace,
            // with the left panel as their anchor.
            HelpPanel.Build(root, leftPanel);

            ShortcutOverlay = new ShortcutOverlay();
            ShortcutOverlay.Build(root, leftPanel);
        }

        /// <summary>
        /// Register an external UI Toolkit element for pointer tracking.
        /// Call this from any sub-panel that is not a direct child of the shell root.
        /// </summary>
        public void RegisterPanelPointerTracking(VisualElement element) => RegisterPointerTracking(element);

        private void RegisterPointerTracking(VisualElement panel)
        {
            // Counted rather than a plain flag because nested or adjacent tracked elements can
            // overlap; leaving one must not clear the flag while another still holds the pointer.
            panel.RegisterCallback<PointerEnterEvent>(_ =>
            {
                _pointerOverCount++;
                _isPointerOverPanel = true;
            });
            panel.RegisterCallback<PointerLeaveEvent>(_ =>
            {
                // Clamped at zero so an unmatched leave, such as one after ResetPointerTracking,
                // cannot make the count negative.
                _pointerOverCount = Mathf.Max(0, _pointerOverCount - 1);
                _isPointerOverPanel = _pointerOverCount > 0;
            });
        }

        public void ResetPointerTracking()
        {
            _pointerOverCount = 0;
            _isPointerOverPanel = false;
        }

        // ── Fallback bootstrap ─────────────────────────────────────────

        private static void CreateDefault()
        {
            var go = new GameObject("[AppShell]");
            // AddComponent runs Awake at once, which sets the instance field before the getter
            // returns it.
            go.AddComponent<AppShell>();
        }
    }

    /// <summary>Available color themes for the app shell.</summary>
    public enum ShellTheme
    {
        Light,
        Dark
    }
}
