using System;
using System.Collections.Generic;
using UIOverhaul.Tools;
using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI
{
    // The frame the shell's modals and overlays share, built the way UpdateDialog builds its own:
    // a UIDocument above the shell, the error-dialog-* classes, theme sync with AppShell, one
    // overlay at a time through OverlayManager, Escape and the bare backdrop close it.
    // T is the concrete window, so each keeps its own lazy Instance.
    public abstract class ModalWindow<T> : MonoBehaviour, IDismissable where T : ModalWindow<T>
    {
        private static T _instance;

        // Kept so OnDestroy can unsubscribe without AppShell.Instance, whose getter would build a
        // new shell during teardown.
        private AppShell _shell;
        private VisualElement _root;
        private bool _hasTextField;
        private readonly List<Texture2D> _images = new List<Texture2D>();

        protected Label TitleLabel { get; private set; }
        public bool IsVisible { get; private set; }

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[" + typeof(T).Name + "]");
                    DontDestroyOnLoad(go);
                    // Awake sets the field, as in UpdateDialog.
                    go.AddComponent<T>();
                }
                return _instance;
            }
        }

        // Side overlays (catalog, environment) leave the workspace usable, so they have no
        // backdrop and their root lets the pointer through.
        protected virtual bool Modal => true;
        protected abstract string Title { get; }
        protected abstract void Build(VisualElement frame);

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = (T)this;

            var doc = gameObject.AddComponent<UIDocument>();
            var settings = Resources.Load<PanelSettings>("DefaultPanelSettings");
            if (settings != null) doc.panelSettings = settings;
            // Above the shell (10) and the calibration panels (205), under UpdateDialog (350).
            doc.sortingOrder = 300;

            _root = doc.rootVisualElement;
            _root.pickingMode = Modal ? PickingMode.Position : PickingMode.Ignore;
            var uss = Resources.Load<StyleSheet>("AppShell");
            if (uss != null) _root.styleSheets.Add(uss);

            var frame = new VisualElement();
            frame.AddToClassList("error-dialog-panel");
            frame.pickingMode = PickingMode.Position;
            var pointerArea = frame;
            if (Modal)
            {
                var backdrop = new VisualElement();
                backdrop.AddToClassList("error-dialog-backdrop");
                // Only the bare backdrop closes; clicks bubbling up from the panel have another target.
                backdrop.RegisterCallback<ClickEvent>(evt => { if (evt.target == backdrop) Cancel(); });
                backdrop.Add(frame);
                pointerArea = backdrop;
            }
            _root.Add(pointerArea);

            TitleLabel = new Label(Title);
            TitleLabel.AddToClassList("error-dialog-title");
            frame.Add(TitleLabel);
            Build(frame);

            _shell = AppShell.Instance;
            SyncTheme(_shell.CurrentTheme);
            _shell.OnThemeChanged += SyncTheme;
            // The tools ignore the viewport while the pointer is over a tracked element.
            _shell.RegisterPanelPointerTracking(pointerArea);
            SetVisible(false);
        }

        protected virtual void OnDestroy()
        {
            if (_shell != null) _shell.OnThemeChanged -= SyncTheme;
            if (_instance == this) _instance = null;
        }

        private void Update()
        {
            if (IsVisible && Input.GetKeyDown(KeyCode.Escape)) Cancel();
        }

        void IDismissable.Dismiss() => Cancel();

        // Escape, the backdrop and the overlay manager all end here.
        protected virtual void Cancel() => Close();

        protected void Open()
        {
            // Registering first lets the manager close the previous overlay before this one shows.
            OverlayManager.Instance.Register(this);
            SetVisible(true);
        }

        public void Close()
        {
            if (!IsVisible) return;
            SetVisible(false);
            OverlayManager.Instance.Unregister(this);
            // Closing with a focused field may never deliver FocusOutEvent, which would leave the
            // tool shortcuts blocked.
            if (_hasTextField) ToolManager.Instance.UITextFieldHasFocus = false;
            // A hidden element may never send PointerLeave, which would leave the viewport dead.
            if (_shell != null) _shell.ResetPointerTracking();
        }

        protected void SetVisible(bool visible)
        {
            IsVisible = visible;
            _root.style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
        }

        private void SyncTheme(ShellTheme theme)
        {
            _root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            _root.EnableInClassList("theme-dark", theme == ShellTheme.Dark);
        }

        // Typing into the field must not reach the tool shortcuts.
        protected void TrackFocus(TextField field)
        {
            _hasTextField = true;
            field.RegisterCallback<FocusInEvent>(_ => ToolManager.Instance.UITextFieldHasFocus = true);
            field.RegisterCallback<FocusOutEvent>(_ => ToolManager.Instance.UITextFieldHasFocus = false);
        }

        protected static Label AddMessage(VisualElement parent, string text)
        {
            var label = new Label(text);
            label.AddToClassList("error-dialog-message");
            parent.Add(label);
            return label;
        }

        protected static VisualElement AddButtonRow(VisualElement parent)
        {
            var row = new VisualElement();
            row.AddToClassList("error-dialog-buttons");
            parent.Add(row);
            return row;
        }

        protected static Button AddButton(VisualElement row, string text, Action onClick, bool primary = false)
        {
            var btn = new Button(onClick) { text = text };
            btn.AddToClassList("error-dialog-btn");
            btn.AddToClassList(primary ? "error-dialog-btn--primary" : "error-dialog-btn--secondary");
            row.Add(btn);
            return btn;
        }

        // A gallery image read from disk into parent (nothing when the file is no image); its
        // texture is freed when the list is cleared.
        protected void AddImage(VisualElement parent, string path)
        {
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(System.IO.File.ReadAllBytes(path))) { Destroy(tex); return; }
            _images.Add(tex);
            parent.Add(new Image { image = tex, scaleMode = ScaleMode.ScaleToFit, pickingMode = PickingMode.Ignore });
        }

        protected void ClearImages(ScrollView list)
        {
            list.contentContainer.Clear();
            foreach (var t in _images) Destroy(t);
            _images.Clear();
        }
    }
}
