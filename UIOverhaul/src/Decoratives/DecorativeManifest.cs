using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace UIOverhaul.Decoratives
{
    [Serializable]
    public class DecorativeEntry
    {
        public string id;
        public string displayName;
        public string category;
    }

    /// <summary>
    /// The decoratives the environment panel offers, read once from the program's own Resources:
    /// unlike catalog products they ship with the program and need no feed.
    /// </summary>
    public static class DecorativeManifest
    {
        private const string ResourcePath = "decoratives_manifest";

        private static List<DecorativeEntry> _entries;

        public static IReadOnlyList<DecorativeEntry> All
        {
            get
            {
                // A missing or broken manifest yields an empty list rather than null, so loading
                // is tried only once per run.
                if (_entries == null) _entries = Load();
                return _entries;
            }
        }

        public static DecorativeEntry FindById(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            foreach (var e in All)
            {
                // Ids match ignoring case, and among duplicates the first entry wins.
                if (string.Equals(e.id, id, StringComparison.OrdinalIgnoreCase)) return e;
            }
            return null;
        }

        private static List<DecorativeEntry> Load()
        {
            // Looks for a text asset named decoratives_manifest in any Resources folder; the path
            // takes no extension.
            var asset = Resources.Load<TextAsset>(ResourcePath);
            if (asset == null)
            {
                Debug.LogWarning("[DecorativeManifest] Resources/" + ResourcePath + " not found; no decoratives.");
                return new List<DecorativeEntry>();
            }
            try
            {
                var list = JsonConvert.DeserializeObject<List<DecorativeEntry>>(asset.text) ?? new List<DecorativeEntry>();
                // Entries without an id are dropped, so no caller of All ever sees one.
                list.RemoveAll(e => e == null || string.IsNullOrEmpty(e.id));
                return list;
            }
            catch (JsonException e)
            {
                Debug.LogWarning("[DecorativeManifest] manifest parse error: " + e.Message);
                return new List<DecorativeEntry>();
            }
        }
    }
}
