/*
 * Runs an embedded web map as an interactive texture and keeps Lat, Lng and Zoom in step with what
 * the page shows. StartClient builds and initialises the browser client once. Update then pumps
 * frames and texture data, applies the requested resolution, raises OnReady the first time the
 * client is ready, and folds reported URL changes into the view properties. The Forward methods
 * rescale element-local pointer input to texture pixels. Shutdown disposes the client and resets
 * the flags so that StartClient can run again.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using VoltstroStudios.UnityWebBrowser.Core;
using VoltstroStudios.UnityWebBrowser.Core.Engines;
using VoltstroStudios.UnityWebBrowser.Communication;
using VoltstroStudios.UnityWebBrowser.Events;
using VoltstroStudios.UnityWebBrowser.Shared;
using VoltstroStudios.UnityWebBrowser.Shared.Core;
using VoltstroStudios.UnityWebBrowser.Shared.Events;

namespace UIOverhaul.Reference
{
    /// <summary>
    /// Embeds a satellite map view as a live-interactive browser surface, so the user can drag, scroll
    /// and search to pick a reference location. Owns its own WebBrowserClient and reads the map's URL back
    /// after the user navigates to track the current view.
    /// </summary>
    public sealed class InteractiveMapController : MonoBehaviour
    {
        private const string SatelliteData = "/data=!3m1!1e3";
        private static readonly Regex ViewRegex = new Regex(@"@(-?\d+(?:\.\d+)?),(-?\d+(?:\.\d+)?),(\d+(?:\.\d+)?)([zm])", RegexOptions.Compiled);

        private WebBrowserClient _client;

        private bool _started;
        private bool _readyFired;
        private int _desiredWidth;
        private int _desiredHeight;

        /// <summary>
        /// HandleUrlChanged writes this and Update consumes it. Only the latest URL is kept, so
        /// several changes between two frames collapse into one ApplyUrl call.
        /// </summary>
        private string _pendingUrl;
        private volatile bool _hasPendingUrl;

        public event Action OnReady;
        public event Action OnViewChanged;

        public bool IsReady => _client != null && !_client.HasDisposed && _client.IsConnected && _client.ReadySignalReceived;
        public Texture2D Texture => _client?.BrowserTexture;

        public bool HasView { get; private set; }
        public double Lat { get; private set; }
        public double Lng { get; private set; }
        public float Zoom { get; private set; }

        public void StartClient(double lat, double lng, int zoom, int width, int height)
        {
            if (_started)
                return;
            // This is set before the try, so after a caught start failure later calls still return
            // early until Shutdown clears it.
            _started = true;

            try
            {
                _desiredWidth = width;
                _desiredHeight = height;
                string url = BuildUrl(lat, lng, zoom);

                _client = new WebBrowserClient(false)
                {
                    engine = BuildEngineConfig(),
                    communicationLayer = ScriptableObject.CreateInstance<TCPCommunicationLayer>(),
                    initialUrl = url
                };

                // The view is taken from the arguments at once, so HasView is true before the page
                // has loaded.
                Lat = lat;
                Lng = lng;
                Zoom = zoom;
                HasView = true;

                _client.OnUrlChanged += HandleUrlChanged;
                _client.Init();
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[InteractiveMapController] Failed to start the map engine: {e.Message}");
            }
        }

        private void Update()
        {
            if (!_started || _client == null || _client.HasDisposed)
                return;

            _client.UpdateFps();
            _client.LoadTextureData();

            // _readyFired limits the resize and OnReady to once per start, and Shutdown clears it.
            // The resolution is only applied after the ready signal.
            if (!_readyFired && IsReady)
            {
                _readyFired = true;
                try
                {
                    _client.Resolution = new VoltstroStudios.UnityWebBrowser.Shared.Resolution((uint)_desiredWidth, (uint)_desiredHeight);
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"[InteractiveMapController] Resize failed: {e.Message}");
                }
                OnReady?.Invoke();
            }

            // The flag is cleared before the URL is read, so a change arriving meanwhile sets it
            // again and is applied on a later frame.
            if (_hasPendingUrl)
            {
                _hasPendingUrl = false;
                ApplyUrl(_pendingUrl);
            }
        }

        private void OnDestroy() => Shutdown();

        public void Shutdown()
        {
            if (_client != null)
            {
                // Unsubscribing first detaches this object before disposal. Any exception from
                // Dispose is swallowed so the flags below are still reset.
                _client.OnUrlChanged -= HandleUrlChanged;
                try
                {
                    _client.Dispose();
                }
                catch
                {
                }
                _client = null;
            }

            _started = false;
            _readyFired = false;
            HasView = false;
        }

        /// <summary>
        /// This needs only a client, not IsReady. The view properties change right away, and
        /// OnViewChanged is not raised for this call.
        /// </summary>
        public void NavigateTo(double lat, double lng, int zoom)
        {
            if (_client == null)
                return;
            _client.LoadUrl(BuildUrl(lat, lng, zoom));
            Lat = lat;
            Lng = lng;
            Zoom = zoom;
            HasView = true;
        }

        public void ForwardMove(Vector2 local, Vector2 elementSize)
        {
            if (!IsReady)
                return;
            _client.SendMouseMove(ToBrowser(local, elementSize));
        }

        public void ForwardButton(Vector2 local, Vector2 elementSize, MouseClickType button, bool down)
        {
            if (!IsReady)
                return;
            _client.SendMouseClick(ToBrowser(local, elementSize), 1, button,
                down ? MouseEventType.Down : MouseEventType.Up);
        }

        public void ForwardScroll(Vector2 local, Vector2 elementSize, float wheelDeltaY)
        {
            if (!IsReady)
                return;
            // Flips the sign and scales the delta: wheelDeltaY 1 sends -120 and 0.5 sends -60.
            // Anything under 1/120 truncates to 0, and then nothing is sent.
            int delta = (int)(-wheelDeltaY * 120f);
            if (delta != 0)
                _client.SendMouseScroll(ToBrowser(local, elementSize), delta);
        }

        /// <summary>
        /// Scales each axis proportionally. For example, local (100, 50) in a 400×200 element over
        /// a 1024×512 texture gives (256, 128). A zero or negative element size maps that axis to
        /// 0.
        /// </summary>
        private Vector2 ToBrowser(Vector2 local, Vector2 elementSize)
        {
            Texture2D tex = _client.BrowserTexture;
            float x = elementSize.x > 0 ? (local.x / elementSize.x) * tex.width : 0;
            float y = elementSize.y > 0 ? (local.y / elementSize.y) * tex.height : 0;
            return new Vector2(x, y);
        }

        private void HandleUrlChanged(string url)
        {
            _pendingUrl = url;
            _hasPendingUrl = true;
        }

        /// <summary>
        /// Reads the map's own URL back into Lat/Lng/Zoom so a drag/scroll inside the map (which happens purely
        /// inside the page, never touching this client explicitly) is still picked up as the new view.
        /// </summary>
        private void ApplyUrl(string url)
        {
            // A URL with no matching segment, or one that fails to parse, leaves the previous view
            // unchanged and raises no event.
            if (string.IsNullOrEmpty(url))
                return;
            Match match = ViewRegex.Match(url);
            if (!match.Success)
                return;

            if (double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                && double.TryParse(match.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double lng)
                && double.TryParse(match.Groups[3].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double scale))
            {
                Lat = lat;
                Lng = lng;
                // A "z" suffix is used as the zoom directly, while an "m" suffix is a distance in
                // metres that MetresToZoom converts.
                Zoom = match.Groups[4].Value == "m" ? MetresToZoom(scale, lat) : (float)scale;
                HasView = true;
                OnViewChanged?.Invoke();
            }
        }

        private static float MetresToZoom(double metres, double lat)
        {
            // Non-positive distances fall back to 17. Otherwise zoom is log2(5.44e7 × cos(lat) /
            // metres). At lat 0 and 1000 m that gives log2(54400) ≈ 15.73, and at lat 60 the
            // halved cosine gives ≈ 14.73.
            if (metres <= 0)
                return 17f;
            return (float)(Math.Log(5.44e7 * Math.Cos(lat * Math.PI / 180d) / metres) / Math.Log(2));
        }

        /// <summary>
        /// The invariant culture keeps a dot as the decimal separator in any locale. SatelliteData
        /// follows the "z" on every built URL, including those from NavigateTo.
        /// </summary>
        private static string BuildUrl(double lat, double lng, int zoom) =>
            string.Format(CultureInfo.InvariantCulture, "https://www.google.com/maps/@{0},{1},{2}z{3}", lat, lng, zoom, SatelliteData);

        private static EngineConfiguration BuildEngineConfig()
        {
            // Only one platform entry is configured, for Windows, with the engine runtime expected
            // under "UWB/".
            EngineConfiguration config = ScriptableObject.CreateInstance<EngineConfiguration>();
            config.engineAppName = "UnityWebBrowser.Engine.Cef";
            config.engineFiles = new[]
            {
                new Engine.EnginePlatformFiles
                {
                    platform = Platform.Windows,
                    engineBaseAppLocation = string.Empty,
                    engineRuntimeLocation = "UWB/"
                }
            };
            return config;
        }
    }
}
