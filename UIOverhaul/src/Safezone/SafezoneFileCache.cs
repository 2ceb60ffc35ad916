using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace UIOverhaul.Safezone
{
    /// <summary>
    /// The safezones of products that ship none, kept as files in persistentDataPath: per code a
    /// v2 JSON as DwgSafezoneParser writes it, made from the product's drawing ({code}.dwg) in
    /// the same folder the first time it is asked for, so each drawing is parsed once.
    /// </summary>
    public class SafezoneFileCache
    {
        private static SafezoneFileCache _instance;
        public static SafezoneFileCache Instance => _instance ?? (_instance = new SafezoneFileCache());

        // Read on each use: tests and a changed data path must not see another folder's files.
        public static string Folder => Path.Combine(Application.persistentDataPath, "SafezoneCache");

        private class Entry
        {
            public List<Vector2> PolygonMm;
            public Vector2? BoundsMinMm;
            public Vector2? BoundsMaxMm;
            public bool Reliable;
        }

        /// <summary>The polygon in metres, centred as DwgSafezoneParser.TryParse centres it.</summary>
        public List<Vector2> GetPolygon(string productCode)
        {
            var e = Load(productCode);
            if (e == null) return null;
            Vector2 center;
            if (e.BoundsMinMm.HasValue)
                center = (e.BoundsMinMm.Value + e.BoundsMaxMm.Value) * 0.5f;
            else
            {
                center = Vector2.zero;
                foreach (var p in e.PolygonMm) center += p;
                center /= e.PolygonMm.Count;
            }
            var result = new List<Vector2>(e.PolygonMm.Count);
            foreach (var p in e.PolygonMm) result.Add((p - center) * 0.001f);
            return result;
        }

        /// <summary>The polygon turned and placed onto the model's bounds (SafezoneAligner).</summary>
        public List<Vector2> GetAlignedPolygon(string productCode, Bounds modelBounds, Vector3 modelPosition)
        {
            var e = Load(productCode);
            if (e == null) return null;
            if (!e.BoundsMinMm.HasValue) return GetPolygon(productCode);
            return SafezoneAligner.Align(e.PolygonMm, e.BoundsMinMm.Value, e.BoundsMaxMm.Value,
                modelBounds, modelPosition, e.Reliable);
        }

        private static Entry Load(string productCode)
        {
            if (string.IsNullOrEmpty(productCode)) return null;
            string jsonPath = Path.Combine(Folder, productCode + ".json");
            string dwgPath = Path.Combine(Folder, productCode + ".dwg");
            try
            {
                if (!File.Exists(jsonPath))
                {
                    if (!File.Exists(dwgPath) || !DwgSafezoneParser.TryParse(dwgPath, out _, out var json))
                        return null;
                    File.WriteAllText(jsonPath, json);
                }
                var o = JObject.Parse(File.ReadAllText(jsonPath));
                var e = new Entry
                {
                    PolygonMm = new List<Vector2>(),
                    BoundsMinMm = ToVector(o["modelBoundsMinMm"]),
                    BoundsMaxMm = ToVector(o["modelBoundsMaxMm"]),
                    Reliable = o.Value<bool?>("modelBoundsReliable") ?? false,
                };
                if (o["polygonMm"] is JArray pts)
                    foreach (var p in pts)
                        if (ToVector(p) is Vector2 v) e.PolygonMm.Add(v);
                if (!e.BoundsMinMm.HasValue || !e.BoundsMaxMm.HasValue) e.BoundsMinMm = e.BoundsMaxMm = null;
                return e.PolygonMm.Count >= 3 ? e : null;
            }
            catch (System.Exception ex)
            {
                // A broken cache file is the same as none: the product falls back to its bounds.
                Debug.LogWarning($"[SafezoneFileCache] '{productCode}': {ex.Message}");
                return null;
            }
        }

        private static Vector2? ToVector(JToken t)
        {
            if (!(t is JArray a) || a.Count < 2) return null;
            return new Vector2(a[0].Value<float>(), a[1].Value<float>());
        }
    }
}
