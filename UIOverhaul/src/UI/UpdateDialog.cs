/*
 * Shows a modal update prompt from a lazily created singleton that keeps its own UI document,
 * drawn at sorting order 350. Show fills the title, notes and buttons from the update info,
 * registers with OverlayManager and displays the root, while Close hides it and unregisters. For a
 * mandatory update only the Update button is built, and Escape, backdrop clicks and Dismiss all do
 * nothing. The root's theme classes follow AppShell's theme through a subscription made in Awake
 * and removed in OnDestroy.
 */
using System;
using UIOverhaul.Updates;
using UnityEngine;
using UnityEngine.UIElements;
using UIOverhaul.Settings;
using UIOverhaul.UI.Shell;

namespace UIOverhaul.UI
{
    public class UpdateDialog : MonoBehaviour, IDismissable
    {
        private static UpdateDialog _instance;

        private UIDocument _doc;
        private VisualElement _root;
        private VisualElement _backdrop;
        private VisualElement _panel;
        private Label _titleLabel;
        private TextField _notesField;
        private VisualElement _buttonRow;

        private bool _isVisible;
        private bool _mandatory;

        public static UpdateDialog Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The object survives scene loads, and AddComponent runs Awake at once, so
                    // _instance is already set when the assignment below repeats it.
                    var go = new GameObject("[UpdateDialog]");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<UpdateDialog>();
                }
                return _instance;
            }
        }

        private void Awake()
        {
            // A second component destroys its own GameObject before building any UI, so only the
            // first instance owns a document.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            SetupUIDocument();
            BuildUI();
            // Reading AppShell.Instance here creates a shell if none exists yet.
            SyncTheme(AppShell.Instance.CurrentTheme);
            AppShell.Instance.OnThemeChanged += SyncTheme;
            // The dialog starts hidden and only ShowInternal switches the root back to Flex.
            HideInternal();
        }

        private void OnDestroy()
        {
            // AppShell may already be gone during teardown; the Exists check avoids recreating it
            // through its Instance getter just to unsubscribe.
            if (AppShell.Exists)
                AppShell.Instance.OnThemeChanged -= SyncTheme;
            if (_instance == this)
                _instance = null;
        }

        private void Update()
        {
            if (!_isVisible) return;

            // Escape closes only optional updates; a mandatory prompt stays until its Update
            // button is pressed.
            if (!_mandatory && Input.GetKeyDown(KeyCode.Escape))
            {
                Close();
            }
        }

        public static void Show(Updates.UpdateInfo info)
        {
            Instance.ShowInternal(info);
        }

        void IDismissable.Dismiss()
        {
            if (_mandatory) return;
            Close();
        }

        private void ShowInternal(Updates.UpdateInfo info)
        {
            // A null info leaves all state unchanged; otherwise _mandatory must be set here,
            // before the buttons and close paths read it.
            if (info == null) return;
            _mandatory = info.Mandatory;

            _titleLabel.text = $"Update available — v{info.Version}";
            _notesField.value = string.IsNullOrEmpty(info.Notes) ? "A new version is available." : info.Notes;

            BuildButtons(info);

            // Registration is paired with the Unregister in Close, so every closing path goes
            // through Close rather than HideInternal alone.
            OverlayManager.Instance.Register(this);
            _isVisible = true;
            _root.style.display = DisplayStyle.Flex;
        }

        private void Close()
        {
            HideInternal();
            OverlayManager.Instance.Unregister(this);
        }

        private void HideInternal()
        {
            _isVisible = false;
            _root.style.display = DisplayStyle.None;
        }

        private void SyncTheme(ShellTheme theme)
        {
            _root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            _root.EnableInClassList("theme-dark", theme == ShellTheme.Dark);
        }

        // ── UI construction ─────────────────────────────────────────────

        private void SetupUIDocument()
        {
            _doc = gameObject.AddComponent<UIDocument>();
            var panelSettings = Resources.Load<PanelSettings>("DefaultPanelSettings");
            if (panelSettings != null)
                _doc.panelSettings = panelSettings;
            // A higher sorting order draws this document above documents with lower values.
            _doc.sortingOrder = 350;
        }

        private void BuildUI()
        {
            _root = _doc.rootVisualElement;
            _root.pickingMode = PickingMode.Position;

            var uss = Resources.Load<StyleSheet>("AppShell");
            if (uss != null) _root.styleSheets.Add(uss);

            _backdrop = new VisualElement();
            _backdrop.AddToClassList("error-dialog-backdrop");
            // A click inside the panel bubbles up with the panel or a child as its target, so only
            // clicks on the bare backdrop close the dialog.
            _backdrop.RegisterCallback<ClickEvent>(evt =>
            {
                if (evt.target == _backdrop && !_mandatory) Close();
            });
            _root.Add(_backdrop);

            _panel = new VisualElement();
            _panel.AddToClassList("error-dialog-panel");
            _panel.pickingMode = PickingMode.Position;
            _backdrop.Add(_panel);

            _titleLabel = new Label("Update available");
            _titleLabel.AddToClassList("error-dialog-title");
            _panel.Add(_titleLabel);

            _notesField = new TextField { multiline = true, isReadOnly = true };
            _notesField.AddToClassList("error-dialog-message");
            _panel.Add(_notesField);

            _buttonRow = new VisualElement();
            _buttonRow.AddToClassList("error-dialog-buttons");
            _panel.Add(_buttonRow);
        }

        private void BuildButtons(Updates.UpdateInfo info)
        {
            // Clearing drops the buttons from an earlier Show, so repeated prompts don't stack
            // buttons, and each new callback captures this call's info.
            _buttonRow.Clear();

            if (!info.Mandatory)
            {
                var skipBtn = new Button(() =>
                {
                    // The skipped version is stored before closing.
                    SettingsService.Instance.SetSkippedVersion(info.Version);
                    Close();
                })
                { text = "Skip this version" };
                skipBtn.AddToClassList("error-dialog-btn");
                skipBtn.AddToClassList("error-dialog-btn--secondary");
                _buttonRow.Add(skipBtn);

                var laterBtn = new Button(() => Close()) { text = "Later" };
                laterBtn.AddToClassList("error-dialog-btn");
                laterBtn.AddToClassList("error-dialog-btn--secondary");
                _buttonRow.Add(laterBtn);
            }

            var updateBtn = new Button(() =>
            {
                // The download is started and the dialog closes at once without waiting for the
                // result.
                Updates.UpdateService.Instance.BeginDownloadAndApply(info);
                Close();
            })
            { text = "Update" };
            updateBtn.AddToClassList("error-dialog-btn");
            updateBtn.AddToClassList("error-dialog-btn--primary");
            _buttonRow.Add(updateBtn);
        }
    }
}
