/*
 * Keeps one bar on a GameObject that survives scene loads, made on first use of Instance; Awake
 * builds the UI Toolkit tree and hides it. Show resets the fill to zero with a new message,
 * SetProgress moves the fill, and Hide sets the root to not display. Once an AppShell is found,
 * its theme classes are copied onto the root and followed through OnThemeChanged until the bar is
 * destroyed.
 */
using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI
{
    /// <summary>
    /// A progress strip for long jobs (downloads, exports). It is not modal: the root lets the
    /// pointer through, so the app stays usable while it shows.
    /// </summary>
    public class GlobalLoadingBar : MonoBehaviour
    {
        private static GlobalLoadingBar _instance;
        public static GlobalLoadingBar Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[GlobalLoadingBar]");
                    DontDestroyOnLoad(go);
                    // AddComponent runs Awake at once, so the UI is built and hidden before
                    // Instance returns, and callers can Show straight away.
                    _instance = go.AddComponent<GlobalLoadingBar>();
                }
                return _instance;
            }
        }

        private UIDocument _doc;
        private VisualElement _root;
        private Label _label;
        private VisualElement _fill;
        private AppShell _shell;

        private void Awake()
        {
            // A second bar destroys its own object and returns before BuildUI, so only the first
            // one ever draws.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            BuildUI();
            Hide();
        }

        private void OnDestroy()
        {
            // Unhooks from the shell so a later theme change does not call SyncTheme on a
            // destroyed bar.
            if (_shell != null) _shell.OnThemeChanged -= SyncTheme;
            if (_instance == this) _instance = null;
        }

        /// <summary>Shows the bar empty with a message.</summary>
        public void Show(string message)
        {
            _label.text = message ?? "";
            SetFill(0f);
            // Found, not made, as in ErrorDialog: a download may run before the shell exists.
            if (_shell == null && (_shell = FindFirstObjectByType<AppShell>()) != null)
            {
                SyncTheme(_shell.CurrentTheme);
                _shell.OnThemeChanged += SyncTheme;
            }
            _root.style.display = DisplayStyle.Flex;
        }

        /// <summary>Value in 0..1; a null message keeps the current one.</summary>
        public void SetProgress(float value, string message = null)
        {
            if (message != null) _label.text = message;
            SetFill(value);
            // Showing here too lets a job report progress without calling Show first; the label
            // then keeps whatever text it had.
            _root.style.display = DisplayStyle.Flex;
        }

        public void Hide()
        {
            _root.style.display = DisplayStyle.None;
        }

        private void SyncTheme(ShellTheme theme)
        {
            // Both classes are set each time, so switching theme also removes the old one.
            _root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            _root.EnableInClassList("theme-dark", theme == ShellTheme.Dark);
        }

        private void SetFill(float value)
        {
            // Clamped to 0..1 before scaling: 0.37 gives 37%, 1.5 gives 100% and -0.2 gives 0%.
            _fill.style.width = Length.Percent(Mathf.Clamp01(value) * 100f);
        }

        private void BuildUI()
        {
            _doc = gameObject.AddComponent<UIDocument>();
            var panelSettings = Resources.Load<PanelSettings>("DefaultPanelSettings");
            if (panelSettings != null)
                _doc.panelSettings = panelSettings;
            // Above the shell (10), below the dialogs (350+), which may report what went wrong.
            _doc.sortingOrder = 300;

            _root = _doc.rootVisualElement;
            _root.pickingMode = PickingMode.Ignore;
            var uss = Resources.Load<StyleSheet>("AppShell");
            if (uss != null) _root.styleSheets.Add(uss);

            var bar = new VisualElement();
            bar.AddToClassList("loading-bar");
            // The bar ignores the pointer as well; otherwise its own area would catch clicks meant
            // for the workspace.
            bar.pickingMode = PickingMode.Ignore;
            _root.Add(bar);

            _label = new Label();
            _label.AddToClassList("loading-bar-label");
            bar.Add(_label);

            var track = new VisualElement();
            track.AddToClassList("loading-bar-track");
            bar.Add(track);

            _fill = new VisualElement();
            _fill.AddToClassList("loading-bar-fill");
            // The fill's width is a percentage of the track, so the track's width is the bar's
            // full length.
            track.Add(_fill);
        }
    }
}
