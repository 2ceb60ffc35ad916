using UnityEngine;

namespace UIOverhaul.Utilities
{
    /// <summary>
    /// A service's base URL, read as UpdateService reads update_base_url: a Resources text asset,
    /// trimmed, else the caller's default. Not cached, since each use is one request.
    /// </summary>
    public static class BaseUrlSetting
    {
        public static string Read(string assetName, string defaultUrl)
        {
            var asset = Resources.Load<TextAsset>(assetName);
            return asset != null && !string.IsNullOrWhiteSpace(asset.text) ? asset.text.Trim() : defaultUrl;
        }
    }
}
