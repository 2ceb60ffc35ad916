using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI
{
    /// <summary>
    /// Modal message with an OK button, for failures the user has to know about. One dialog
    /// exists; a second Show replaces the text of the first.
    /// </summary>
    public class ErrorDialog : MonoBehaviour
    {
        private static ErrorDialog _instance;

        private UIDocument _doc;
        private VisualElement _root;
        private VisualElement _backdrop;
        private Label _titleLabel;
        private Label _messageLabel;
        private bool _isVisible;
        private AppShell _shell;

        private static ErrorDialog Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[ErrorDialog]");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<ErrorDialog>();
                }
                return _instance;
            }
        }

        public static void Show(string title, string message)
        {
            Instance.ShowInternal(title, message);
        }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            SetupUIDocument();
            BuildUI();
            HideInternal();
        }

        private void OnDestroy()
        {
            if (_shell != null) _shell.OnThemeChanged -= SyncTheme;
            if (_instance == this) _instance = null;
        }

        private void Update()
        {
            if (_isVisible && Input.GetKeyDown(KeyCode.Escape)) Close();
        }

        private void ShowInternal(string title, string message)
        {
            _titleLabel.text = string.IsNullOrEmpty(title) ? "Error" : title;
            _messageLabel.text = message ?? "";
            Debug.LogWarning($"[ErrorDialog] {_titleLabel.text}: {_messageLabel.text}");
            // Found, not made, when first shown: an error may come before the shell exists (or
            // without one), and an error must not build the shell.
            if (_shell == null && (_shell = FindFirstObjectByType<AppShell>()) != null)
            {
                SyncTheme(_shell.CurrentTheme);
                _shell.OnThemeChanged += SyncTheme;
            }
            _isVisible = true;
            _root.style.display = DisplayStyle.Flex;
        }

        private void Close()
        {
            HideInternal();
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

        private void SetupUIDocument()
        {
            _doc = gameObject.AddComponent<UIDocument>();
            var panelSettings = Resources.Load<PanelSettings>("DefaultPanelSettings");
            if (panelSettings != null)
                _doc.panelSettings = panelSettings;
            // Above the shell (10) and the other dialogs (350): an error can arise while any of
            // them is open and must not hide behind it.
            _doc.sortingOrder = 400;
        }

        private void BuildUI()
        {
            _root = _doc.rootVisualElement;
            // The modal root catches pointer input so clicks can't reach the workspace behind it.
            _root.pickingMode = PickingMode.Position;

            var uss = Resources.Load<StyleSheet>("AppShell");
            if (uss != null) _root.styleSheets.Add(uss);

            _backdrop = new VisualElement();
            _backdrop.AddToClassList("error-dialog-backdrop");
            _backdrop.RegisterCallback<ClickEvent>(evt =>
            {
                // Only a click on the bare backdrop closes, not one bubbling up from the panel.
                if (evt.target == _backdrop) Close();
            });
            _root.Add(_backdrop);

            var panel = new VisualElement();
            panel.AddToClassList("error-dialog-panel");
            panel.pickingMode = PickingMode.Position;
            _backdrop.Add(panel);

            _titleLabel = new Label("Error");
            _titleLabel.AddToClassList("error-dialog-title");
            panel.Add(_titleLabel);

            _messageLabel = new Label();
            _messageLabel.AddToClassList("error-dialog-message");
            panel.Add(_messageLabel);

            var buttonRow = new VisualElement();
            buttonRow.AddToClassList("error-dialog-buttons");
            panel.Add(buttonRow);

            var okBtn = new Button(Close) { text = "OK" };
            okBtn.AddToClassList("error-dialog-btn");
            okBtn.AddToClassList("error-dialog-btn--primary");
            buttonRow.Add(okBtn);
        }
    }
}
