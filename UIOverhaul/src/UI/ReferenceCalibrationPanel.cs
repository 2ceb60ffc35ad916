/*
 * Runs a modal UI Toolkit dialog that loads an image from disk, fits it into a fixed stage, and
 * turns a user-chosen span plus a typed length into a world width and height. ImportFlow goes
 * through the file picker callback and RecalibrateFlow uses the active image path; both reach
 * ShowForPath, which loads the texture, computes the display scale, places the handles and
 * registers with OverlayManager. Handle positions are kept in display space and divided by the
 * display scale to get image pixels. Apply hands the result to ReferenceImageManager. Apply and
 * Cancel both end in Close, which hides the dialog, unregisters it and destroys the owned texture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TriLibCore.SFB;
using UIOverhaul.Reference;
using UIOverhaul.Tools;
using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI
{
    /// <summary>
    /// Modal calibration flow: picks an image, shows it in a constrained
    /// centre stage, lets the user drag two handles over a line of known
    /// length in the image, then converts the selected span into the real
    /// width/height the image should occupy in the world.
    ///
    /// <see cref="Instance"/> self-initializes on first touch and parents under
    /// DontDestroyOnLoad.
    /// </summary>
    public class ReferenceCalibrationPanel : MonoBehaviour, IDismissable
    {
        /// <summary>
        /// Singleton slot: Instance fills it lazily, Awake destroys any second copy, and OnDestroy
        /// clears it only when it holds this object.
        /// </summary>
        private static ReferenceCalibrationPanel _instance;

        /// <summary>
        /// Shared by the drawn line and the handle borders so both use the same colour.
        /// </summary>
        private static readonly Color LineColor = new Color(0f, 0.78f, 1f, 1f);

        /// <summary>
        /// Bounding box for the displayed image; ShowForPath scales the image to fit inside it
        /// while keeping its aspect ratio.
        /// </summary>
        private const float StageW = 660f;
        private const float StageH = 460f;
        /// <summary>
        /// Handle diameter; PositionHandle shifts by half of it so the handle's centre sits on the
        /// stored point.
        /// </summary>
        private const float HandleSize = 16f;

        private UIDocument _doc;
        private VisualElement _root;

        private Image _imageArea;
        private VisualElement _line;
        private VisualElement _handle0;
        private VisualElement _handle1;
        private Label _instruction;
        private Label _spanLabel;
        private TextField _input;

        private bool _isVisible;

        /// <summary>
        /// Texture owned by this panel; DisposeTexture destroys it when a new image replaces it and
        /// on Close.
        /// </summary>
        private Texture2D _tex;
        private string _path;
        /// <summary>
        /// _texW/_texH are the source pixel size, _dispW/_dispH the on-stage size, and
        /// _displayScale is display pixels per image pixel.
        /// </summary>
        private float _texW;
        private float _texH;
        private float _dispW;
        private float _dispH;
        private float _displayScale;
        /// <summary>
        /// Handle centres in _imageArea local coordinates, which the line painter uses directly.
        /// </summary>
        private Vector2 _h0;
        private Vector2 _h1;
        /// <summary>
        /// The handle that currently holds pointer capture, or null when nothing is being dragged.
        /// </summary>
        private VisualElement _dragging;

        /// <summary>
        /// Chosen by the entry point, and read in Apply to resize the active image instead of
        /// adding a new one.
        /// </summary>
        private bool _recalibrate;

        public static ReferenceCalibrationPanel Instance
        {
            get
            {
                if (_instance == null)
                {
                    // AddComponent runs Awake at once, so _instance is set and the UI is built
                    // before the getter returns.
                    GameObject go = new GameObject("[ReferenceCalibrationPanel]");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<ReferenceCalibrationPanel>();
                }

                return _instance;
            }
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

            // Awake needs AppShell.Instance here to read the current theme and subscribe;
            // OnDestroy unsubscribes only when AppShell still exists.
            SyncTheme(AppShell.Instance.CurrentTheme);
            AppShell.Instance.OnThemeChanged += SyncTheme;

            // The dialog starts hidden until ShowForPath displays it.
            HideInternal();
        }

        private void OnDestroy()
        {
            if (AppShell.Exists)
            {
                AppShell.Instance.OnThemeChanged -= SyncTheme;
            }

            if (_instance == this)
            {
                _instance = null;
            }
        }

        private void Update()
        {
            if (!_isVisible)
            {
                return;
            }

            // Escape cancels only while the dialog is shown.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Cancel();
            }
        }

        // ==================== Flow entry points ====================

        /// <summary>
        /// Opens the native file picker and, on a valid image, calibrates it.
        /// </summary>
        public void ImportFlow()
        {
            ExtensionFilter[] filters = new[]
            {
                new ExtensionFilter("Image Files", "jpg", "jpeg", "png")
            };

            // The picker allows a single selection and reports asynchronously through
            // OnFileSelected.
            StandaloneFileBrowser.OpenFilePanelAsync("Import Reference Image", null, filters, false, OnFileSelected);
        }

        /// <summary>
        /// Re-opens the calibration stage on the currently active reference
        /// image, replacing its existing size instead of importing another.
        /// </summary>
        public void RecalibrateFlow()
        {
            string activePath = ReferenceImageManager.Instance.ActiveImagePath;
            // Without an active image nothing opens.
            if (!string.IsNullOrEmpty(activePath))
            {
                ShowForPath(activePath, true);
            }
        }

        private void OnFileSelected(IList<ItemWithStream> files)
        {
            if (files == null || files.Count == 0)
            {
                return;
            }

            // Only the first selected item is used, and its Name serves as the file path.
            string path = files[0].Name;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            ShowForPath(path, false);
        }

        private void ShowForPath(string path, bool recalibrate)
        {
            _recalibrate = recalibrate;

            Texture2D tex;
            // On a load failure the current texture and the panel's visibility are left as they
            // were, and only the error dialog appears.
            if (!TryLoadTexture(path, out tex))
            {
                ErrorDialog.Show("Reference Image", "Could not read image:\n" + path);
                return;
            }

            // Frees the previous texture before the new one takes its place.
            DisposeTexture();

            _tex = tex;
            _path = path;
            _texW = tex.width;
            _texH = tex.height;

            // The smaller ratio ensures both sides fit. A 3000×1000 image gives min(0.22, 0.46) =
            // 0.22 and shows at 660×220. A 1320×920 image gives 0.5 and fills the stage at
            // 660×460.
            _displayScale = Mathf.Min(StageW / _texW, StageH / _texH);
            _dispW = _texW * _displayScale;
            _dispH = _texH * _displayScale;

            _imageArea.image = _tex;
            _imageArea.style.width = _dispW;
            _imageArea.style.height = _dispH;

            // The line element covers the whole image, so the points it paints share the handles'
            // coordinate space.
            _line.style.width = _dispW;
            _line.style.height = _dispH;

            // Handles start at 30% and 70% of the width on the vertical centre line.
            _h0 = new Vector2(_dispW * 0.3f, _dispH * 0.5f);
            _h1 = new Vector2(_dispW * 0.7f, _dispH * 0.5f);
            PositionHandle(_handle0, _h0);
            PositionHandle(_handle1, _h1);
            RefreshLineAndSpan();

            // Clears any previous entry without raising change events.
            _input.SetValueWithoutNotify(string.Empty);
            _instruction.text = "Drag the two points onto a feature whose real length you know, then enter that length in metres.";

            // Registering lets OverlayManager close the dialog through IDismissable.Dismiss, which
            // routes to Cancel.
            OverlayManager.Instance.Register(this);
            _isVisible = true;
            _root.style.display = DisplayStyle.Flex;
        }

        void IDismissable.Dismiss()
        {
            Cancel();
        }

        // ==================== Apply / Cancel ====================

        private void Cancel()
        {
            Close();
        }

        private void Apply()
        {
            // Converts the display distance to source pixels. With handles 200 display pixels
            // apart at scale 0.5, the span is 400 image pixels. The Max guard prevents a division
            // by zero.
            float pixelSpan = Vector2.Distance(_h0, _h1) / Mathf.Max(_displayScale, 0.000001f);
            // A span under one image pixel is rejected and the dialog stays open.
            if (pixelSpan < 1f)
            {
                _instruction.text = "Place the two points further apart, then try again.";
                return;
            }

            float realDistance;
            // Turning commas into dots lets "2,5" parse as 2.5 under the invariant culture. Null
            // or blank input fails to parse.
            string raw = (_input.value ?? string.Empty).Trim().Replace(',', '.');
            // Zero and negative values are rejected like unparsable text, and the field is focused
            // with its text selected for correction.
            if (!float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out realDistance) || realDistance <= 0f)
            {
                _instruction.text = "Enter a positive real-world distance in metres.";
                _input.Focus();
                _input.SelectAll();
                return;
            }

            // Metres per image pixel. For example, 2 m over 400 pixels is 0.005, so a 3000×1000
            // image becomes 15×5 m.
            float scale = realDistance / pixelSpan;
            float worldW = _texW * scale;
            float worldH = _texH * scale;

            if (_recalibrate)
            {
                ReferenceImageManager.Instance.SetActiveSize(worldW, worldH);
            }
            else
            {
                ReferenceImageManager.Instance.AddImage(_path, worldW, worldH);
            }

            Close();
        }

        // ==================== Close / dispose ====================

        private void Close()
        {
            // Closing also clears the text-field focus flag set by the input's FocusIn callback,
            // whether or not a FocusOut arrives. It drops any drag in progress and destroys the
            // texture.
            HideInternal();
            OverlayManager.Instance.Unregister(this);
            ToolManager.Instance.UITextFieldHasFocus = false;
            _dragging = null;
            DisposeTexture();
        }

        private void HideInternal()
        {
            _isVisible = false;
            _root.style.display = DisplayStyle.None;
        }

        private void DisposeTexture()
        {
            // The image reference is cleared before the texture is destroyed so the element never
            // points at a destroyed texture.
            if (_imageArea != null)
            {
                _imageArea.image = null;
            }

            if (_tex != null)
            {
                Destroy(_tex);
                _tex = null;
            }
        }

        // ==================== Handle dragging ====================

        private void PositionHandle(VisualElement handle, Vector2 centre)
        {
            handle.style.left = centre.x - (HandleSize * 0.5f);
            handle.style.top = centre.y - (HandleSize * 0.5f);
        }

        private void BeginDrag(VisualElement handle, PointerDownEvent evt)
        {
            _dragging = handle;
            // Capture keeps move and up events coming to this handle even when the pointer leaves
            // its small circle. StopPropagation keeps the press from bubbling to ancestors.
            handle.CapturePointer(evt.pointerId);
            evt.StopPropagation();
        }

        private void DragMove(VisualElement handle, PointerMoveEvent evt)
        {
            // Moves without a press on this handle, such as plain hovering, are ignored.
            if (_dragging != handle)
            {
                return;
            }

            // The event position is in panel space. Converting it to image-local space matches
            // _h0/_h1, and clamping keeps the handle on the image.
            Vector2 pos = _imageArea.WorldToLocal(evt.position);
            pos.x = Mathf.Clamp(pos.x, 0f, _dispW);
            pos.y = Mathf.Clamp(pos.y, 0f, _dispH);

            if (handle == _handle0)
            {
                _h0 = pos;
            }
            else
            {
                _h1 = pos;
            }

            PositionHandle(handle, pos);
            RefreshLineAndSpan();
        }

        private void EndDrag(VisualElement handle, PointerUpEvent evt)
        {
            if (_dragging != handle)
            {
                return;
            }

            handle.ReleasePointer(evt.pointerId);
            _dragging = null;
        }

        // ==================== Line / span ====================

        private void RefreshLineAndSpan()
        {
            // Requests a repaint so OnGenerateLine redraws the line between the updated points.
            _line.MarkDirtyRepaint();

            float pixelSpan = Vector2.Distance(_h0, _h1) / Mathf.Max(_displayScale, 0.000001f);
            // The span is shown rounded to whole image pixels.
            _spanLabel.text = string.Format("Selected span: {0:0} image pixels", pixelSpan);
        }

        // ==================== UI construction ====================

        private void SetupUIDocument()
        {
            _doc = gameObject.AddComponent<UIDocument>();

            // Shared panel settings are applied only when the resource exists.
            PanelSettings ps = Resources.Load<PanelSettings>("DefaultPanelSettings");
            if (ps != null)
            {
                _doc.panelSettings = ps;
            }

            // Sorting order places this document above UI documents with a lower order.
            _doc.sortingOrder = 205;
        }

        private void BuildUI()
        {
            _root = _doc.rootVisualElement;

            _root.pickingMode = PickingMode.Position;

            StyleSheet shellSheet = Resources.Load<StyleSheet>("AppShell");
            if (shellSheet != null)
            {
                _root.styleSheets.Add(shellSheet);
            }

            // Reuse the shared error-dialog backdrop/panel/button classes so
            // this modal looks and behaves the same way.
            VisualElement backdrop = new VisualElement();
            backdrop.AddToClassList("error-dialog-backdrop");
            // Only clicks that land on the backdrop itself, outside the panel, cancel the dialog.
            backdrop.RegisterCallback<ClickEvent>(evt =>
            {
                if (evt.target == backdrop)
                {
                    Cancel();
                }
            });
            _root.Add(backdrop);

            VisualElement panel = new VisualElement();
            panel.AddToClassList("error-dialog-panel");
            panel.pickingMode = PickingMode.Position;
            // Overrides the error-dialog width limits so the panel can widen to hold the stage.
            panel.style.width = StyleKeyword.Auto;
            panel.style.maxWidth = StyleKeyword.None;
            backdrop.Add(panel);

            Label title = new Label("Calibrate Reference Image");
            title.AddToClassList("error-dialog-title");
            panel.Add(title);

            _instruction = new Label();
            _instruction.AddToClassList("error-dialog-message");
            panel.Add(_instruction);

            VisualElement stage = new VisualElement();
            stage.style.width = StageW;
            stage.style.height = StageH;
            stage.style.alignItems = Align.Center;
            stage.style.justifyContent = Justify.Center;
            stage.style.marginTop = 6f;
            stage.style.marginBottom = 6f;
            stage.style.backgroundColor = new Color(0f, 0f, 0f, 0.25f);
            panel.Add(stage);

            // The image ignores picking itself, but its child handles still receive pointer
            // events.
            _imageArea = new Image
            {
                scaleMode = ScaleMode.StretchToFill,
                pickingMode = PickingMode.Ignore,
            };
            stage.Add(_imageArea);

            // The line ignores picking so it never blocks presses on the handles beneath it in hit
            // order.
            _line = new VisualElement
            {
                pickingMode = PickingMode.Ignore,
            };

            _line.style.position = Position.Absolute;
            _line.style.left = 0f;
            _line.style.top = 0f;
            _line.generateVisualContent += OnGenerateLine;
            _imageArea.Add(_line);

            // Handles are added after the line, so they draw on top of it.
            _handle0 = MakeHandle();
            _handle1 = MakeHandle();
            _imageArea.Add(_handle0);
            _imageArea.Add(_handle1);

            _spanLabel = new Label();
            _spanLabel.AddToClassList("error-dialog-message");
            panel.Add(_spanLabel);

            VisualElement inputRow = new VisualElement();
            inputRow.style.flexDirection = FlexDirection.Row;
            inputRow.style.alignItems = Align.Center;

            Label distanceLabel = new Label("Real distance (m):");
            distanceLabel.style.marginRight = 8f;
            inputRow.Add(distanceLabel);

            _input = new TextField();
            _input.style.flexGrow = 1f;
            // These callbacks tell ToolManager when the distance field has keyboard focus.
            _input.RegisterCallback<FocusInEvent>(_ => { ToolManager.Instance.UITextFieldHasFocus = true; });
            _input.RegisterCallback<FocusOutEvent>(_ => { ToolManager.Instance.UITextFieldHasFocus = false; });
            inputRow.Add(_input);

            panel.Add(inputRow);

            VisualElement buttons = new VisualElement();
            buttons.AddToClassList("error-dialog-buttons");

            Button cancelBtn = new Button(Cancel) { text = "Cancel" };
            cancelBtn.AddToClassList("error-dialog-btn");
            cancelBtn.AddToClassList("error-dialog-btn--secondary");
            buttons.Add(cancelBtn);

            Button applyBtn = new Button(Apply) { text = "Apply" };
            applyBtn.AddToClassList("error-dialog-btn");
            applyBtn.AddToClassList("error-dialog-btn--primary");
            buttons.Add(applyBtn);

            panel.Add(buttons);
        }

        private VisualElement MakeHandle()
        {
            VisualElement handle = new VisualElement
            {
                pickingMode = PickingMode.Position,
            };

            handle.style.position = Position.Absolute;
            handle.style.width = HandleSize;
            handle.style.height = HandleSize;

            // A corner radius equal to the size rounds the square handle into a circle.
            handle.style.borderTopLeftRadius = HandleSize;
            handle.style.borderTopRightRadius = HandleSize;
            handle.style.borderBottomLeftRadius = HandleSize;
            handle.style.borderBottomRightRadius = HandleSize;

            handle.style.backgroundColor = Color.white;
            float borderWidth = 2f;
            handle.style.borderLeftWidth = borderWidth;
            handle.style.borderRightWidth = borderWidth;
            handle.style.borderTopWidth = borderWidth;
            handle.style.borderBottomWidth = borderWidth;
            Color border = LineColor;
            handle.style.borderLeftColor = border;
            handle.style.borderRightColor = border;
            handle.style.borderTopColor = border;
            handle.style.borderBottomColor = border;

            // Each lambda captures its own handle so the shared drag methods know which one fired.
            handle.RegisterCallback<PointerDownEvent>(evt => BeginDrag(handle, evt));
            handle.RegisterCallback<PointerMoveEvent>(evt => DragMove(handle, evt));
            handle.RegisterCallback<PointerUpEvent>(evt => EndDrag(handle, evt));

            return handle;
        }

        private void OnGenerateLine(MeshGenerationContext ctx)
        {
            // Painter coordinates are the line's local space, which matches _imageArea because the
            // line sits at 0,0 with the image's size.
            var painter = ctx.painter2D;
            painter.lineWidth = 2f;
            painter.strokeColor = LineColor;
            painter.BeginPath();
            painter.MoveTo(_h0);
            painter.LineTo(_h1);
            painter.Stroke();
        }

        // ==================== Theme ====================

        private void SyncTheme(ShellTheme theme)
        {
            // Exactly one theme class is enabled, matching the shell's theme.
            _root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            _root.EnableInClassList("theme-dark", theme == ShellTheme.Dark);
        }

        // ==================== Texture I/O ====================

        /// <summary>
        /// Loads a PNG/JPG from disk into a <see cref="Texture2D"/>, wrapped in
        /// try/catch so a malformed or unreadable file fails soft.
        /// </summary>
        private static bool TryLoadTexture(string path, out Texture2D tex)
        {
            // tex stays null on every failure path.
            tex = null;

            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }

                byte[] data = File.ReadAllBytes(path);
                // A 2×2 placeholder; LoadImage resizes it to the decoded image's dimensions.
                var newTex = new Texture2D(2, 2, TextureFormat.RGBA32, false);

                // A failed decode destroys the placeholder so it is not left alive.
                if (!ImageConversion.LoadImage(newTex, data))
                {
                    Destroy(newTex);
                    return false;
                }

                // Clamp stops edge pixels wrapping onto the opposite side when the texture is
                // sampled.
                newTex.wrapMode = TextureWrapMode.Clamp;
                tex = newTex;
                return true;
            }
            catch (Exception e)
            {
                // Read errors are logged and reported as false, so the caller shows its error
                // dialog.
                Debug.LogWarning("[ReferenceCalibrationPanel] Image read error: " + e.Message);
                return false;
            }
        }
    }
}
