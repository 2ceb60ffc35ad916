using UnityEngine;

namespace UIOverhaul.Safezone
{
    /// <summary>
    /// Remembers, per product code, that the user flipped its safezone, so the next placement of
    /// that product comes flipped as well (most sites put a product the same way round).
    /// </summary>
    public static class SafezoneFlipPreferences
    {
        private const string KeyPrefix = "Safezone.Flipped.";

        public static bool Get(string productCode)
        {
            return !string.IsNullOrEmpty(productCode) && PlayerPrefs.GetInt(KeyPrefix + productCode, 0) != 0;
        }

        public static void Set(string productCode, bool flipped)
        {
            if (string.IsNullOrEmpty(productCode)) return;
            if (flipped) PlayerPrefs.SetInt(KeyPrefix + productCode, 1);
            else PlayerPrefs.DeleteKey(KeyPrefix + productCode);
            PlayerPrefs.Save();
        }
    }
}
