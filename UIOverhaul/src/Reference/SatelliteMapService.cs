/*
 * Resolves a search string to coordinates and downloads a satellite image with its ground scale,
 * reporting results through callbacks. Geocode first tries to read the text as a "lat, lng" pair
 * and answers at once; otherwise it runs a coroutine against the geocoding endpoint.
 * FetchSatellite runs a coroutine that requests a fixed-size static map, decodes it into a texture
 * and pairs it with MetresPerPixel for the latitude and zoom. Both coroutines run on this
 * MonoBehaviour, so destroying its GameObject stops any request in progress. The base URL is
 * looked up again for every request.
 */
using System;
using System.Collections;
using System.Globalization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UIOverhaul.Utilities;
using UnityEngine.Networking;

namespace UIOverhaul.Reference
{
    /// <summary>
    /// Turns an address or "lat, lng" text into coordinates and downloads satellite images
    /// together with their real-world scale.
    /// </summary>
    public class SatelliteMapService : MonoBehaviour
    {
        private const string DefaultBaseUrl = "https://maps.googleapis.com";
        private const string ApiKey = "YOUR_GOOGLE_MAPS_API_KEY";
        /// <summary>
        /// Requested width and height in pixels; with Scale 2 the returned image is 1280×1280,
        /// matching the example in MetresPerPixel.
        /// </summary>
        private const int TileSize = 640;
        private const int Scale = 2;
        /// <summary>
        /// Ground metres per pixel on the equator at zoom 0; MetresPerPixel scales it by latitude,
        /// zoom and Scale.
        /// </summary>
        private const double EquatorMetresPerPixel = 156543.03392;

        private static SatelliteMapService _instance;
        /// <summary>
        /// Lazily creates a host GameObject on first access; AddComponent runs Awake, which
        /// registers the component, so later calls reuse it.
        /// </summary>
        public static SatelliteMapService Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[SatelliteMapService]");
                    _instance = go.AddComponent<SatelliteMapService>();
                }
                return _instance;
            }
        }

        public readonly struct GeoResult
        {
            public readonly double Lat;
            public readonly double Lng;
            public readonly string FormattedAddress;

            public GeoResult(double lat, double lng, string formatted)
            {
                Lat = lat;
                Lng = lng;
                FormattedAddress = formatted;
            }
        }

        public readonly struct SatelliteResult
        {
            /// <summary>
            /// Raw downloaded bytes kept next to the decoded Texture; on success the texture is
            /// handed to the caller and not destroyed here.
            /// </summary>
            public readonly byte[] PngBytes;
            public readonly Texture2D Texture;
            public readonly double MetresPerPixel;

            public SatelliteResult(byte[] bytes, Texture2D tex, double mpp)
            {
                PngBytes = bytes;
                Texture = tex;
                MetresPerPixel = mpp;
            }
        }

        /// <summary>
        /// Evaluated on every access by passing the setting key and the default to
        /// BaseUrlSetting.Read.
        /// </summary>
        private static string BaseUrl => BaseUrlSetting.Read("maps_base_url", DefaultBaseUrl);

        void Awake()
        {
            // A second service destroys its own GameObject so the static instance stays the first
            // one registered.
            if (_instance != null && _instance != this) { Destroy(gameObject); return; }
            _instance = this;
        }

        void OnDestroy()
        {
            if (_instance == this) _instance = null;
        }

        /// <summary>Accepts either "lat, lng" or a free-text address.</summary>
        public void Geocode(string query, Action<GeoResult> onDone, Action<string> onError)
        {
            // A query such as "52.37, 4.89" calls onDone synchronously, before Geocode returns,
            // with the text rebuilt to at most five decimals; anything else goes to the geocoding
            // service and is answered on a later frame.
            if (TryParseLatLng(query, out var lat, out var lng))
            {
                onDone?.Invoke(new GeoResult(lat, lng, string.Format(CultureInfo.InvariantCulture, "{0:0.#####}, {1:0.#####}", lat, lng)));
                return;
            }
            StartCoroutine(GeocodeRoutine(query, onDone, onError));
        }

        private IEnumerator GeocodeRoutine(string address, Action<GeoResult> onDone, Action<string> onError)
        {
            // TrimEnd avoids a double slash when the configured base ends in '/'; EscapeURL
            // encodes spaces and commas in the address.
            string url = BaseUrl.TrimEnd('/') + "/maps/api/geocode/json?address=" + UnityWebRequest.EscapeURL(address) + "&key=" + ApiKey;
            using (var req = UnityWebRequest.Get(url))
            {
                yield return req.SendWebRequest();

                // Transport and HTTP failures end here; a successful response can still carry an
                // error status in its JSON.
                if (req.result != UnityWebRequest.Result.Success)
                {
                    onError?.Invoke("Network error while looking up the address:\n" + req.error);
                    yield break;
                }

                GeoResult result = default;
                // result and ok carry the parsed value past the try block so onDone runs outside
                // it, and an exception thrown by onDone is not reported as an unreadable response.
                bool ok = false;
                try
                {
                    var json = JObject.Parse(req.downloadHandler.text);
                    string status = json["status"]?.ToString();
                    if (status != "OK")
                    {
                        string message = json["error_message"]?.ToString();
                        // ZERO_RESULTS gets its own message; any other non-OK status is shown
                        // together with the service's error_message when one is present.
                        onError?.Invoke(status == "ZERO_RESULTS"
                            ? "No location found for that address."
                            : "Address lookup failed (" + status + ")." + (string.IsNullOrEmpty(message) ? "" : "\n" + message));
                    }
                    else
                    {
                        // Only the first result is used; a missing formatted_address falls back to
                        // the query text.
                        JToken first = json["results"]?.First;
                        JToken location = first?["geometry"]?["location"];
                        double lat = location?["lat"]?.Value<double>() ?? 0d;
                        double lng = location?["lng"]?.Value<double>() ?? 0d;
                        string formatted = first?["formatted_address"]?.ToString() ?? address;
                        result = new GeoResult(lat, lng, formatted);
                        ok = true;
                    }
                }
                catch (Exception e)
                {
                    onError?.Invoke("Could not read the address response:\n" + e.Message);
                }

                if (ok) onDone?.Invoke(result);
            }
        }

        public void FetchSatellite(double lat, double lng, int zoom, Action<SatelliteResult> onDone, Action<string> onError)
        {
            StartCoroutine(FetchSatelliteRoutine(lat, lng, zoom, onDone, onError));
        }

        private IEnumerator FetchSatelliteRoutine(double lat, double lng, int zoom, Action<SatelliteResult> onDone, Action<string> onError)
        {
            // Invariant culture keeps a dot as the decimal separator in the URL even where the
            // system locale uses a comma.
            string center = string.Format(CultureInfo.InvariantCulture, "{0},{1}", lat, lng);
            string url = BaseUrl.TrimEnd('/') + "/maps/api/staticmap"
                + string.Format("?center={0}&zoom={1}&size={2}x{3}", center, zoom, TileSize, TileSize)
                + string.Format("&scale={0}&maptype=satellite&key={1}", Scale, ApiKey);

            using (var req = UnityWebRequest.Get(url))
            {
                yield return req.SendWebRequest();

                if (req.result != UnityWebRequest.Result.Success)
                {
                    onError?.Invoke("Could not download the satellite image:\n" + req.error);
                    yield break;
                }

                byte[] bytes = req.downloadHandler.data;
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
                // An empty body or bytes that do not decode, such as an error page, count as
                // failure, and the unused texture is destroyed.
                if (bytes == null || bytes.Length == 0 || !tex.LoadImage(bytes))
                {
                    Destroy(tex);
                    onError?.Invoke("The satellite service returned an unreadable image. Check the API key, billing and that Maps Static API is enabled.");
                    yield break;
                }

                // The scale comes from the requested latitude and zoom, not from anything in the
                // downloaded image.
                onDone?.Invoke(new SatelliteResult(bytes, tex, MetresPerPixel(lat, zoom)));
            }
        }

        /// <summary>Ground metres covered by one pixel of the downloaded image (scale 2).</summary>
        public static double MetresPerPixel(double lat, int zoom)
        {
            // Example at the equator, zoom 20: 156543.03392 / 1048576 / 2 ≈ 0.0746 m per pixel, so
            // 1280 pixels ≈ 95.5 m. At latitude 60° cos is 0.5, which halves this. The final
            // division accounts for scale 2.
            return EquatorMetresPerPixel * Math.Cos(lat * Math.PI / 180d) / Math.Pow(2d, zoom) / Scale;
        }

        private static bool TryParseLatLng(string text, out double lat, out double lng)
        {
            lat = lng = 0d;
            if (string.IsNullOrWhiteSpace(text)) return false;

            // Exactly two non-empty parts are required, so "52,37, 4,89" written with decimal
            // commas gives four parts and goes to address lookup instead.
            string[] parts = text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2) return false;

            // Float style accepts a sign, a decimal point, an exponent and surrounding white
            // space.
            if (!double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lat) ||
                !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lng))
                return false;

            // Out-of-range values such as "100, 20" return false, so Geocode sends that text to
            // the address service.
            return lat >= -90d && lat <= 90d && lng >= -180d && lng <= 180d;
        }
    }
}
