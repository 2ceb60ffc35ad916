/*
 * Runs a modal dialog that imports a satellite photo as a scene reference. A lazily created
 * singleton that survives scene loads builds its UI Toolkit tree once, then shows or hides it.
 * Show resets the controls and starts an InteractiveMapController; Update binds that controller's
 * texture to the map image, and pointer and wheel input on the image is sent back to the
 * controller. Search geocodes text through SatelliteMapService and moves the map. Add fetches an
 * image at the map's centre and zoom, saves it as a PNG and hands it to ReferenceImageManager, and
 * Close tears the map down.
 */
using System;
using System.IO;
using UIElements = UnityEngine.UIElements;
using UnityEngine;
using UIOverhaul.Tools;
using UIOverhaul.UI.Shell;
using UIOverhaul.Reference;
using VoltstroStudios.UnityWebBrowser.Shared.Events;

namespace UIOverhaul.UI
{
    /// <summary>
    /// "Import from Satellite" flow using a live world map. Search an address (or "lat,lng")
    /// to navigate, or pan/zoom the map by dragging and the scroll wheel. On confirm the panel
    /// fetches a satellite image at the current view via <see cref="SatelliteMapService"/>, writes
    /// it to <c>persistentDataPath/ReferenceImages</c> and hands the file to the standard reference loader.
    /// </summary>
    public class SatelliteImportPanel : MonoBehaviour, IDismissable
    {
        /// <summary>
        /// Set by Awake and cleared by OnDestroy, so Instance rebuilds the panel if its GameObject
        /// is ever destroyed.
        /// </summary>
        private static SatelliteImportPanel _instance;
        public static SatelliteImportPanel Instance
        {
            get
            {
                if (_instance == null)
                {
                    // AddComponent runs Awake at once, so the UI is built and hidden before
                    // Instance returns.
                    var go = new GameObject("[SatelliteImportPanel]");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<SatelliteImportPanel>();
                }
                return _instance;
            }
        }

        // Zoom settings for navigation and capture.
        const int DefaultZoom = 17;
        /// <summary>
        /// Bounds for the zoom sent with a capture; Apply rounds the map's zoom and clamps it to
        /// this range.
        /// </summary>
        const int MinZoom = 3;
        const int MaxZoom = 21;

        // Live map texture bound to the image element. The in-panel view is 820x512.
        const int MapTextureWidth = 1024;
        /// <summary>
        /// 1024x640 and the 820x512 view share roughly a 1.6 aspect ratio, so StretchToFill scales
        /// both axes by about 0.8 with little distortion.
        /// </summary>
        const int MapTextureHeight = 640;
        const float MapViewWidth = 820f;
        const float MapViewHeight = 512f;

        // Default view when the panel opens (Istanbul) before the player searches.
        const double DefaultLat = 41.0082;
        const double DefaultLng = 28.9784;

        UIElements.UIDocument _doc;
        UIElements.VisualElement _root;
        UIElements.TextField _addressInput;
        UIElements.Button _searchBtn;
        UIElements.Image _mapImage;
        UIElements.Label _status;
        UIElements.Button _addBtn;

        bool _isVisible;
        /// <summary>
        /// Also stops OnViewChanged from overwriting the capture status, and makes OnSearch and
        /// Apply return early.
        /// </summary>
        bool _busy; // a capture is in flight - block double actions
        /// <summary>
        /// Reset by ResetState and ShutdownMap so each new map session binds its own texture again.
        /// </summary>
        bool _textureBound;
        /// <summary>
        /// Null while the panel is closed; the stale-reply checks in OnSearch and Apply compare
        /// their captured map against this field.
        /// </summary>
        InteractiveMapController _map;
        GameObject _mapHost;

        #region Lifecycle

        void Awake()
        {
            // A second panel added by other means destroys itself so only one instance stays
            // registered for theme events.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            SetupUIDocument();
            BuildUI();
            SyncTheme(AppShell.Instance.CurrentTheme);
            AppShell.Instance.OnThemeChanged += SyncTheme;
            // Starts hidden; only Show makes the root visible.
            HideInternal();
        }

        void OnDestroy()
        {
            // The Exists check keeps teardown from creating an AppShell just to unsubscribe.
            if (AppShell.Exists) AppShell.Instance.OnThemeChanged -= SyncTheme;
            if (_instance == this) _instance = null;
        }

        void Update()
        {
            // Nothing is polled while hidden, so Escape only cancels an open panel.
            if (!_isVisible) return;

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Cancel();
                return;
            }

            // Bind the live texture once the map has created it.
            if (_map != null && _map.Texture != null)
            {
                // The controller creates its texture some time after StartClient, so binding waits
                // until Texture is non-null.
                if (!_textureBound)
                {
                    _mapImage.image = _map.Texture;
                    // A rect with y = 1 and height = -1 makes v run from 1 down to 0, flipping the
                    // image vertically.
                    _mapImage.uv = new Rect(0, 1, 1, -1); // our readback is bottom-up
                    _textureBound = true;
                }
                // The Image element is not told when the texture's pixels change, so it is marked
                // for repaint every visible frame.
                _mapImage.MarkDirtyRepaint(); // the texture pixels change as the map pans
            }
        }
        #endregion

        #region Show / Hide / Cancel

        public void Show()
        {
            // Must run before StartMap: it clears the image binding and the bound flag left by any
            // earlier session.
            ResetState();
            OverlayManager.Instance.Register(this);
            _isVisible = true;
            _root.style.display = UIElements.DisplayStyle.Flex;
            // Kept true for as long as the panel is open and cleared again in Close.
            ToolManager.Instance.UITextFieldHasFocus = true;
            StartMap();
            _addressInput.Focus();
        }

        /// <summary>
        /// Overlay dismissal takes the same path as the Cancel button, Escape and a backdrop click.
        /// </summary>
        void IDismissable.Dismiss() => Cancel();

        /// <summary>
        /// Cancelling while a capture is in flight nulls the map in Close, so the late reply is
        /// dropped and _busy stays set until the next Show resets it.
        /// </summary>
        void Cancel() => Close();
        #endregion

        #region Live map

        /// <summary>
        /// Brings up the live browser map centred on the default location. The controller hosts its own
        /// browser and texture.
        /// </summary>
        void StartMap()
        {
            // Parented to the panel so it follows the panel's lifetime; ShutdownMap destroys it on
            // close.
            _mapHost = new GameObject("[InteractiveMap]");
            _mapHost.transform.SetParent(transform, false);
            _map = _mapHost.AddComponent<InteractiveMapController>();
            // Both handlers are removed in ShutdownMap before the controller is shut down.
            _map.OnViewChanged += OnViewChanged;
            _map.OnReady += OnMapReady;
            _map.StartClient(DefaultLat, DefaultLng, DefaultZoom, MapTextureWidth, MapTextureHeight);
            SetStatus("Loading live map...");
        }

        void OnMapReady()
        {
            if (!_isVisible) return;
            // Add stays disabled from ResetState until the map reports it is ready.
            _addBtn.SetEnabled(true);
            SetStatus("Search, drag to pan, scroll to zoom — then add the centred area.");
        }

        void OnViewChanged()
        {
            if (!_isVisible || _busy) return;
            // The format prints at most five decimals and drops trailing zeros, so 41.00820 shows
            // as 41.0082.
            SetStatus($"Centre {_map.Lat:0.#####}, {_map.Lng:0.#####} · zoom {Mathf.RoundToInt(_map.Zoom)}");
        }

        /// <summary>Geocodes whatever is in the box and flies the map there.</summary>
        void OnSearch()
        {
            if (_busy || _map == null) return;
            // A null value becomes empty, and whitespace-only input trims to empty and is rejected
            // below.
            string query = (_addressInput.value ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(query))
            {
                SetStatus("Type an address or \"lat,lng\" to search.");
                return;
            }
            SetStatus("Looking up address...");
            // The map moves only when geocoding succeeds, and it jumps to DefaultZoom whatever the
            // current zoom is. An answer that arrives after this map was closed is dropped.
            var map = _map;
            SatelliteMapService.Instance.Geocode(query,
                geo => { if (map != _map) return; SetStatus(geo.FormattedAddress); map.NavigateTo(geo.Lat, geo.Lng, DefaultZoom); },
                ShowError);
        }
        #endregion

        #region Map interaction

        /// <summary>
        /// Passed with each local position so the controller can relate it to the displayed image
        /// size rather than the texture size.
        /// </summary>
        Vector2 MapSize => _mapImage.contentRect.size;

        void OnMapPointerDown(UIElements.PointerDownEvent evt)
        {
            // Capturing the pointer keeps move and up events coming to the image when a drag
            // leaves its bounds.
            UIElements.PointerCaptureHelper.CapturePointer(_mapImage, evt.pointerId);
            _map?.ForwardButton(evt.localPosition, MapSize, ToButton(evt.button), true);
            // Stops the press from bubbling up to the backdrop's click handler.
            evt.StopPropagation();
        }

        void OnMapPointerMove(UIElements.PointerMoveEvent evt)
        {
            _map?.ForwardMove(evt.localPosition, MapSize);
        }

        void OnMapPointerUp(UIElements.PointerUpEvent evt)
        {
            _map?.ForwardButton(evt.localPosition, MapSize, ToButton(evt.button), false);
            if (UIElements.PointerCaptureHelper.HasPointerCapture(_mapImage, evt.pointerId))
                UIElements.PointerCaptureHelper.ReleasePointer(_mapImage, evt.pointerId);
            evt.StopPropagation();
        }

        void OnMapWheel(UIElements.WheelEvent evt)
        {
            // Only the vertical wheel delta is forwarded; horizontal scrolling is ignored.
            _map?.ForwardScroll(evt.localMousePosition, MapSize, evt.delta.y);
            evt.StopPropagation();
        }

        static MouseClickType ToButton(int button)
        {
            // UI Toolkit numbers buttons 0 left, 1 right, 2 middle; any other index falls back to
            // Left.
            if (button == 1) return MouseClickType.Right;
            if (button == 2) return MouseClickType.Middle;
            return MouseClickType.Left;
        }
        #endregion

        #region Capture & apply

        void Apply()
        {
            // HasView guards against capturing before the map has reported a position.
            if (_busy || _map == null || !_map.HasView)
            {
                SetStatus("Navigate the map to the area you want first.");
                return;
            }

            // Rounds before clamping: zoom 17.6 becomes 18, 22.3 becomes 21 and 2.4 becomes 3.
            int zoom = Mathf.Clamp(Mathf.RoundToInt(_map.Zoom), MinZoom, MaxZoom);
            double lat = _map.Lat;
            double lng = _map.Lng;

            // Disables both Search and Add until the reply arrives.
            SetBusy(true, "Capturing satellite image...");
            // A capture whose session was cancelled (its map closed) is dropped when it lands.
            var map = _map;
            SatelliteMapService.Instance.FetchSatellite(lat, lng, zoom,
                result =>
                {
                    // The panel still owns a stale result's texture, so it is destroyed before the
                    // reply is dropped.
                    if (map != _map) { Destroy(result.Texture); return; }
                    // Persist the capture as a PNG, then drive the standard loading path.
                    string pngPath = SavePng(result.PngBytes);
                    // Real size is pixels times metres per pixel; for example, 640 px at 0.5 m/px
                    // gives 320 m.
                    float realWidth = (float)(result.Texture.width * result.MetresPerPixel);   // real-world width
                    float realHeight = (float)(result.Texture.height * result.MetresPerPixel); // real-world height
                    if (result.Texture != null) Destroy(result.Texture);
                    // On either failure the panel stays open with the controls re-enabled, so the
                    // player can retry.
                    if (pngPath == null)
                    {
                        SetBusy(false, null);
                        ShowError("Could not save the satellite image to disk.");
                        return;
                    }
                    var go = ReferenceImageManager.Instance.AddImage(pngPath, realWidth, realHeight);
                    if (go == null)
                    {
                        SetBusy(false, null);
                        ShowError("The satellite image was saved but could not be placed in the scene.");
                        return;
                    }
                    // Only a successful placement closes the panel.
                    Close();
                },
                err =>
                {
                    // An error for a closed session is dropped without a dialog.
                    if (map != _map) return;
                    SetBusy(false, null);
                    ShowError(err);
                });
        }

        /// <summary>Writes the fetched PNG bytes to the reference-images folder; returns the path or null.</summary>
        static string SavePng(byte[] bytes)
        {
            try
            {
                // CreateDirectory does nothing if the folder already exists.
                string dir = Path.Combine(Application.persistentDataPath, "ReferenceImages");
                Directory.CreateDirectory(dir);
                // Milliseconds in the timestamp keep two captures within the same second from
                // overwriting each other.
                string path = Path.Combine(dir, $"sat_{DateTime.Now:yyyyMMdd_HHmmss_fff}.png");
                File.WriteAllBytes(path, bytes);
                return path;
            }
            catch (Exception e) { Debug.LogWarning("[SatelliteImportPanel] PNG write error: " + e.Message); return null; }
        }
        #endregion

        #region Close / Reset

        void Close()
        {
            // Hiding first makes late map events return early through their _isVisible checks
            // while teardown runs.
            HideInternal();
            OverlayManager.Instance.Unregister(this);
            ToolManager.Instance.UITextFieldHasFocus = false;
            ShutdownMap();
        }

        void HideInternal()
        {
            _isVisible = false;
            _root.style.display = UIElements.DisplayStyle.None;
        }

        void ShutdownMap()
        {
            if (_map != null)
            {
                // Unsubscribing before Shutdown keeps events raised during shutdown from reaching
                // the panel.
                _map.OnViewChanged -= OnViewChanged;
                _map.OnReady -= OnMapReady;
                _map.Shutdown();
                _map = null;
            }
            if (_mapHost != null)
            {
                // Destroy is only called in play mode.
                if (Application.isPlaying) Destroy(_mapHost);
                _mapHost = null;
            }
            _mapImage.image = null; // release the binding so the map's texture can be destroyed
            _textureBound = false;
        }

        /// <summary>
        /// Clears everything a previous session may have left, including a _busy flag stranded by
        /// cancelling mid-capture.
        /// </summary>
        void ResetState()
        {
            _busy = false;
            _searchBtn.SetEnabled(true);
            _textureBound = false;
            _addressInput.SetValueWithoutNotify(string.Empty);
            _mapImage.image = null;
            _addBtn.SetEnabled(false);
            SetStatus("Loading live map...");
            // Map started in Show() - see StartMap() which is invoked right after ResetState().
        }

        void SetBusy(bool busy, string status)
        {
            _busy = busy;
            _searchBtn.SetEnabled(!busy);
            if (busy) _addBtn.SetEnabled(false);
            else if (_map != null && _map.IsReady) _addBtn.SetEnabled(true);
            // A null status leaves the current text unchanged; an empty one clears it.
            if (status != null) SetStatus(status);
        }

        void SetStatus(string text) { if (_status != null) _status.text = text; }

        void ShowError(string message)
        {
            // Passing an empty status blanks the status line while the dialog shows the message.
            SetBusy(false, string.Empty);
            ErrorDialog.Show("Satellite Reference", message);
        }
        #endregion

        #region UI build

        void SetupUIDocument()
        {
            _doc = gameObject.AddComponent<UIElements.UIDocument>();
            var settings = Resources.Load<UIElements.PanelSettings>("DefaultPanelSettings");
            if (settings != null) _doc.panelSettings = settings;
            // Draws this document above documents with a lower sortingOrder on the same panel
            // settings.
            _doc.sortingOrder = 205f;
        }

        void BuildUI()
        {
            _root = _doc.rootVisualElement;
            _root.pickingMode = UIElements.PickingMode.Position;

            var appSheet = Resources.Load<UIElements.StyleSheet>("AppShell");
            if (appSheet != null) _root.styleSheets.Add(appSheet);

            var backdrop = new UIElements.VisualElement();
            backdrop.AddToClassList("error-dialog-backdrop");
            // Comparing the target means clicks that bubble up from the dialog panel do not
            // cancel; only a click on the backdrop itself does.
            backdrop.RegisterCallback<UIElements.ClickEvent>(evt => { if (evt.target == backdrop) Cancel(); });
            _root.Add(backdrop);

            var panel = new UIElements.VisualElement();
            panel.AddToClassList("error-dialog-panel");
            panel.pickingMode = UIElements.PickingMode.Position;
            // Clearing the dialog's max width and using auto width lets the panel grow to fit the
            // fixed-size map.
            panel.style.maxWidth = UIElements.StyleKeyword.None;
            panel.style.width = UIElements.StyleKeyword.Auto;
            backdrop.Add(panel);

            var title = new UIElements.Label("Import from Satellite");
            title.AddToClassList("error-dialog-title");
            panel.Add(title);

            var caption = new UIElements.Label(
                "Search or pan to your site, then add the centred area.");
            caption.AddToClassList("satellite-caption");
            panel.Add(caption);

            // Search row: address input + Search.
            var searchRow = new UIElements.VisualElement();
            searchRow.style.flexDirection = UIElements.FlexDirection.Row;
            searchRow.style.alignItems = UIElements.Align.Center;
            searchRow.style.marginTop = 2f;
            _addressInput = new UIElements.TextField();
            _addressInput.style.flexGrow = 1f;
            _addressInput.style.marginRight = 8f;
            // Registered in the trickle-down phase so Enter is handled before the text field acts
            // on it; both keyCode and character are checked to catch Enter either way.
            _addressInput.RegisterCallback<UIElements.KeyDownEvent>(evt =>
            {
                if (evt.keyCode == KeyCode.Return || evt.keyCode == KeyCode.KeypadEnter
                    || evt.character == '\n' || evt.character == '\r')
                {
                    OnSearch();
                    evt.StopPropagation();
                }
            }, UIElements.TrickleDown.TrickleDown);
            searchRow.Add(_addressInput);
            _searchBtn = new UIElements.Button(OnSearch) { text = "Search" };
            _searchBtn.AddToClassList("error-dialog-btn");
            _searchBtn.AddToClassList("error-dialog-btn--primary");
            searchRow.Add(_searchBtn);
            panel.Add(searchRow);

            // The live map: an Image bound to the browser's texture (its UVs are flipped in Update
            // because the readback is bottom-up), with a centre crosshair as the Add target.
            var mapWrap = new UIElements.VisualElement();
            // Fixed to the view size, so the crosshair's absolute offsets below line up with the
            // image.
            mapWrap.style.width = MapViewWidth;
            mapWrap.style.height = MapViewHeight;
            mapWrap.style.marginTop = 6f;
            mapWrap.style.marginBottom = 4f;
            mapWrap.style.backgroundColor = new Color(0f, 0f, 0f, 0.25f);
            panel.Add(mapWrap);

            _mapImage = new UIElements.Image
            {
                scaleMode = ScaleMode.StretchToFill,
                pickingMode = UIElements.PickingMode.Position
            };
            _mapImage.style.width = MapViewWidth;
            _mapImage.style.height = MapViewHeight;
            _mapImage.RegisterCallback<UIElements.PointerDownEvent>(OnMapPointerDown);
            _mapImage.RegisterCallback<UIElements.PointerMoveEvent>(OnMapPointerMove);
            _mapImage.RegisterCallback<UIElements.PointerUpEvent>(OnMapPointerUp);
            _mapImage.RegisterCallback<UIElements.WheelEvent>(OnMapWheel);
            mapWrap.Add(_mapImage);

            // Centre crosshair: marks the point the imported image is centred on - i.e. what gets imported.
            var crosshair = new UIElements.VisualElement();
            // Ignoring picking lets drags and scrolls over the crosshair reach the map image
            // underneath.
            crosshair.pickingMode = UIElements.PickingMode.Ignore;
            crosshair.style.position = UIElements.Position.Absolute;
            crosshair.style.left = 402f; // (820 - 16) / 2
            crosshair.style.top = 248f;  // (512 - 16) / 2
            crosshair.style.width = 16f;
            crosshair.style.height = 16f;
            crosshair.style.borderTopWidth = crosshair.style.borderBottomWidth = 2f;
            crosshair.style.borderLeftWidth = crosshair.style.borderRightWidth = 2f;
            var ring = new Color(1f, 1f, 1f, 0.9f);
            crosshair.style.borderTopColor = crosshair.style.borderBottomColor = ring;
            crosshair.style.borderLeftColor = crosshair.style.borderRightColor = ring;
            crosshair.style.borderTopLeftRadius = crosshair.style.borderTopRightRadius = 8f;
            crosshair.style.borderBottomLeftRadius = crosshair.style.borderBottomRightRadius = 8f;
            mapWrap.Add(crosshair); // painted over the image

            _status = new UIElements.Label();
            _status.AddToClassList("satellite-caption");
            panel.Add(_status);

            // Buttons
            var buttons = new UIElements.VisualElement();
            buttons.AddToClassList("error-dialog-buttons");
            var cancelBtn = new UIElements.Button(Cancel) { text = "Cancel" };
            cancelBtn.AddToClassList("error-dialog-btn");
            cancelBtn.AddToClassList("error-dialog-btn--secondary");
            buttons.Add(cancelBtn);
            // Disabled by ResetState until OnMapReady enables it.
            _addBtn = new UIElements.Button(Apply) { text = "Add to Scene" };
            _addBtn.AddToClassList("error-dialog-btn");
            _addBtn.AddToClassList("error-dialog-btn--primary");
            buttons.Add(_addBtn);
            panel.Add(buttons);
        }
        #endregion

        #region Theme

        void SyncTheme(ShellTheme theme)
        {
            // Each theme sets at most one of the two classes, so stylesheet rules keyed on them
            // never both apply.
            _root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            _root.EnableInClassList("theme-dark", theme == ShellTheme.Dark);
        }
        #endregion
    }
}
