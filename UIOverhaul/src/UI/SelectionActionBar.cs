using System.Collections.Generic;
using UIOverhaul.Safezone;
using UIOverhaul.Selection;
using UIOverhaul.UI.Shell;
using UIOverhaul.Utilities;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI
{
    // The buttons that float over the current selection: flip its safezone, delete it. The tools
    // ask IsPointerOverBar so a click on a button never also clicks the ground beneath.
    public class SelectionActionBar : MonoBehaviour
    {
        private VisualElement _bar;
        private AppShell _shell;
        private List<SceneObject> _selection = new List<SceneObject>();

        // Null until EnsureExists has run: tools test it before asking about the pointer.
        public static SelectionActionBar Instance { get; private set; }
        public bool IsPointerOverBar { get; private set; }

        // Called once the shell exists (by the start), since the bar follows the selection from
        // then on.
        public static SelectionActionBar EnsureExists()
        {
            if (Instance == null) new GameObject("[SelectionActionBar]").AddComponent<SelectionActionBar>();
            return Instance;
        }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            var doc = gameObject.AddComponent<UIDocument>();
            var settings = Resources.Load<PanelSettings>("DefaultPanelSettings");
            if (settings != null) doc.panelSettings = settings;
            // Over the shell (10), under the modals, which must cover it.
            doc.sortingOrder = 100;
            var root = doc.rootVisualElement;
            root.pickingMode = PickingMode.Ignore;
            var uss = Resources.Load<StyleSheet>("AppShell");
            if (uss != null) root.styleSheets.Add(uss);

            _bar = new VisualElement { name = "selection-action-bar" };
            _bar.AddToClassList("selection-action-bar");
            _bar.style.position = Position.Absolute;
            _bar.style.flexDirection = FlexDirection.Row;
            _bar.RegisterCallback<PointerEnterEvent>(_ => IsPointerOverBar = true);
            _bar.RegisterCallback<PointerLeaveEvent>(_ => IsPointerOverBar = false);
            root.Add(_bar);

            _shell = AppShell.Instance;
            SyncTheme(_shell.CurrentTheme);
            _shell.OnThemeChanged += SyncTheme;
            SelectionManager.Instance.OnSelectionChanged += Refresh;
            Refresh();
        }

        private void OnDestroy()
        {
            if (_shell != null) _shell.OnThemeChanged -= SyncTheme;
            if (SelectionManager.Exists) SelectionManager.Instance.OnSelectionChanged -= Refresh;
            if (Instance == this) Instance = null;
        }

        // The camera may move every frame, and the bar stays over the objects.
        private void LateUpdate()
        {
            _selection.RemoveAll(o => o == null);
            if (_selection.Count > 0) Reposition();
        }

        private void SyncTheme(ShellTheme theme)
        {
            _bar.parent.EnableInClassList("theme-light", theme == ShellTheme.Light);
            _bar.parent.EnableInClassList("theme-dark", theme == ShellTheme.Dark);
        }

        private void Refresh()
        {
            _selection = new List<SceneObject>(SelectionManager.Instance.GetSelectionSnapshot());
            _selection.RemoveAll(o => o == null);
            _bar.Clear();
            if (_selection.Count == 0)
            {
                _bar.style.display = DisplayStyle.None;
                // A hidden bar sends no PointerLeave.
                IsPointerOverBar = false;
                return;
            }

            foreach (var entry in Buttons())
            {
                if (entry.IsDivider)
                {
                    var div = new VisualElement();
                    div.AddToClassList("selection-action-bar-divider");
                    _bar.Add(div);
                    continue;
                }
                var btn = new Button(entry.Callback) { name = "action-" + entry.Id };
                btn.AddToClassList("selection-action-btn");
                if (entry.Icon != null) btn.style.backgroundImage = new StyleBackground(entry.Icon);
                else btn.text = entry.Tooltip;
                TooltipHelper.RegisterTooltip(btn, entry.Tooltip);
                _bar.Add(btn);
            }
            _bar.style.display = DisplayStyle.Flex;
            Reposition();
        }

        private List<ActionBarButton> Buttons()
        {
            var list = new List<ActionBarButton>();
            // Decoratives have no safezone to flip.
            if (_selection.Exists(o => !SceneObjectFactory.IsDecorative(o.ProductCode)))
            {
                list.Add(new ActionBarButton
                {
                    Id = "flip", Tooltip = "Flip Safezone", Callback = FlipSelection,
                    Icon = Resources.Load<Texture2D>("Icons/lucide--flip-horizontal-2"),
                });
                list.Add(new ActionBarButton { IsDivider = true });
            }
            list.Add(new ActionBarButton
            {
                Id = "delete", Tooltip = "Delete", Callback = DeleteSelection,
                Icon = Resources.Load<Texture2D>("Icons/lucide--trash-2"),
            });
            return list;
        }

        private void FlipSelection()
        {
            var safezones = SafezoneManager.Instance;
            foreach (var obj in _selection)
            {
                if (obj == null || SceneObjectFactory.IsDecorative(obj.ProductCode)) continue;
                safezones.FlipSafezone(obj);
                // Remembered per product, so the next one placed comes the same way round.
                SafezoneFlipPreferences.Set(obj.ProductCode, safezones.IsFlipped(obj));
            }
        }

        private void DeleteSelection()
        {
            var doomed = _selection;
            // Cleared at once rather than when the objects go at the end of the frame, so the bar
            // and the list stop offering them now.
            SelectionManager.Instance.SetSelection(null);
            foreach (var obj in doomed)
                if (obj != null) Destroy(obj.gameObject);
        }

        private void Reposition()
        {
            var cam = Camera.main;
            Bounds b = _selection[0].Bounds;
            foreach (var obj in _selection) b.Encapsulate(obj.Bounds);
            Vector3 screen = cam != null ? cam.WorldToScreenPoint(new Vector3(b.center.x, b.max.y, b.center.z)) : Vector3.back;
            // Behind the camera there is nothing to float over.
            bool inView = screen.z > 0f;
            _bar.style.visibility = inView ? Visibility.Visible : Visibility.Hidden;
            if (!inView) return;
            Vector2 p = UICoords.ScreenToPanel(_bar, screen);
            _bar.style.left = p.x - _bar.worldBound.width * 0.5f;
            _bar.style.top = p.y - _bar.worldBound.height - 12f;
        }
    }
}
