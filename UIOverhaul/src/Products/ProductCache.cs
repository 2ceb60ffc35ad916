/*
 * Fetches the product catalog as a JSON list once per run and indexes it by code. Only the first
 * EnsureLoaded call starts LoadCoroutine, which downloads products.json under the base url and
 * passes the text to Apply. Apply parses it and fills the product list and the code lookup; only
 * after that does IsLoaded turn true and OnLoaded fire. If the fetch or the parse fails, the cache
 * stays empty and unloaded for the run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UIOverhaul.Utilities;
using UnityEngine.Networking;

namespace UIOverhaul.Products
{
    /// <summary>
    /// The catalog feed, fetched once per run.
    /// </summary>
    public class ProductCache : MonoBehaviour
    {
        private const string DefaultBaseUrl = "https://catalog.example";

        private static ProductCache _instance;
        public static ProductCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[ProductCache]");
                    _instance = go.AddComponent<ProductCache>();
                }
                return _instance;
            }
        }

        // Callers test this before Instance so a lookup never creates the cache as a side effect.
        public static bool Exists => _instance != null;

        public event Action OnLoaded;

        private readonly List<Product> _products = new List<Product>();
        /// <summary>
        /// Codes match regardless of case: "abc-1" finds an entry listed as "ABC-1".
        /// </summary>
        private readonly Dictionary<string, Product> _byCode = new Dictionary<string, Product>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set before the fetch and never reset, so a failed load is not retried in the same run.
        /// </summary>
        private bool _loadStarted;

        public IReadOnlyList<Product> Products => _products;
        public bool IsLoaded { get; private set; }

        private static string BaseUrl => BaseUrlSetting.Read("catalog_base_url", DefaultBaseUrl);

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
        }

        public void EnsureLoaded()
        {
            // Both AppShell and the catalog overlay call this; only the first call fetches.
            if (_loadStarted) return;
            _loadStarted = true;
            StartCoroutine(LoadCoroutine());
        }

        public Product FindByCode(string code)
        {
            // The dictionary lookup throws on a null key, so an empty or null code returns null
            // here, as an unknown code does.
            if (string.IsNullOrEmpty(code)) return null;
            _byCode.TryGetValue(code, out Product p);
            return p;
        }

        private IEnumerator LoadCoroutine()
        {
            // TrimEnd leaves exactly one slash before the file name whether or not the base ends
            // with one.
            string url = BaseUrl.TrimEnd('/') + "/products.json";
            string json = null;
            using (var req = UnityWebRequest.Get(url))
            {
                req.timeout = 15;
                yield return req.SendWebRequest();
                if (req.result == UnityWebRequest.Result.Success)
                    json = req.downloadHandler.text;
                else
                    Debug.LogWarning("[ProductCache] feed fetch failed: " + req.error);
            }

            if (json == null || !Apply(json))
            {
                Debug.LogWarning("[ProductCache] no catalog available.");
                yield break;
            }

            // Set only after Apply has succeeded, so an OnLoaded listener sees the full catalog.
            IsLoaded = true;
            OnLoaded?.Invoke();
        }

        private bool Apply(string json)
        {
            List<Product> parsed;
            try
            {
                parsed = JsonConvert.DeserializeObject<List<Product>>(json);
            }
            catch (JsonException e)
            {
                Debug.LogWarning("[ProductCache] feed parse error: " + e.Message);
                return false;
            }
            // A feed holding only the JSON literal null deserializes to null and counts as a
            // failure.
            if (parsed == null) return false;

            // The collections are cleared only after a successful parse, so a bad feed never wipes
            // a catalog already held.
            _products.Clear();
            _byCode.Clear();
            foreach (var p in parsed)
            {
                // Null entries and entries without a code are left out of both collections.
                if (p == null || string.IsNullOrEmpty(p.code)) continue;
                // The list keeps every entry, duplicates included, while the lookup holds one
                // entry per code.
                _products.Add(p);
                // A duplicated code keeps its first entry, the one the catalog lists first.
                if (!_byCode.ContainsKey(p.code)) _byCode[p.code] = p;
            }
            return true;
        }
    }
}
