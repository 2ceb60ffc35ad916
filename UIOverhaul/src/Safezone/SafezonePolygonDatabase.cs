using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace UIOverhaul.Safezone
{
    /// <summary>
    /// Known safezone polygon data for specific product codes.
    /// Polygons are loaded from JSON files in Resources/Safezones/{productCode}.json.
    ///
    /// Codes without a bundled polygon are resolved through <see cref="SafezoneFileCache"/>;
    /// when <see cref="GetPolygon(string, Bounds?, Vector3?)"/> is given the live object's
    /// bounds and position, the aligned cached polygon is requested.
    /// </summary>
    public static class SafezonePolygonDatabase
    {
        static Dictionary<string, List<Vector2>> _polygons;
        static bool _initialized;

        // Bundled polygons take precedence; otherwise the file cache supplies one
        // (aligned to the model when bounds and position are known).
        public static List<Vector2> GetPolygon(string productCode,
            Bounds? modelBounds = null, Vector3? modelPosition = null)
        {
            // Loading is lazy and runs once; _initialized is set first, so a failed load is not
            // retried.
            if (!_initialized) Initialize();

            if (string.IsNullOrEmpty(productCode)) return null;

            // Bundled data matches by normalised code, e.g. "AB 12" looks up "ab-12", while the
            // file cache gets the raw code.
            if (_polygons.TryGetValue(NormalizeCode(productCode), out var poly))
                return poly;

            // The aligned lookup needs both values; with only one of them the unaligned cache
            // polygon is used.
            if (modelBounds.HasValue && modelPosition.HasValue)
                return SafezoneFileCache.Instance.GetAlignedPolygon(productCode, modelBounds.Value, modelPosition.Value);
            return SafezoneFileCache.Instance.GetPolygon(productCode);
        }

        static string NormalizeCode(string code)
        {
            return code.ToLowerInvariant().Replace(' ', '-');
        }

        static void Initialize()
        {
            _initialized = true;
            _polygons = new Dictionary<string, List<Vector2>>();

            // Load all polygon JSON files from Resources/Safezones/
            var assets = Resources.LoadAll<TextAsset>( "Safezones" );
            foreach ( var asset in assets )
            {
                var normalized = NormalizeCode( asset.name );
                var poly = ParsePolygonJson( asset.text );
                // Files that fail to parse or have fewer than three points are skipped with no
                // entry, so those codes fall through to the file cache.
                if ( poly != null && poly.Count >= 3 )
                {
                    _polygons[ normalized ] = poly;
                    Debug.Log( $"[SafezoneDB] Loaded polygon for '{normalized}': {poly.Count} vertices" );
                }
            }

            if ( _polygons.Count == 0 )
            {
                Debug.LogWarning( "[SafezoneDB] No safezone polygons found in Resources/Safezones/" );
            }
        }

        static List<Vector2> ParsePolygonJson( string json )
        {
            try
            {
                var pts = JsonConvert.DeserializeObject<float[][]>(json);
                if (pts == null) return null;

                var result = new List<Vector2>(pts.Length);
                foreach (var pt in pts)
                {
                    // Entries with fewer than two numbers are dropped, and any extra values past
                    // the second are ignored.
                    if (pt.Length >= 2)
                        result.Add(new Vector2(-pt[0], -pt[1]));
                }
                return result;
            }
            catch (Exception ex)
            {
                Debug.LogError( $"[SafezoneDB] JSON parse error: {ex.Message}" );
                return null;
            }
        }
    }
}
