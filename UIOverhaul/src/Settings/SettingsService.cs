using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.Settings
{
    /// <summary>
    /// The user's settings, kept in PlayerPrefs. Values are read from PlayerPrefs on each access
    /// rather than cached, so nothing here can drift from what is stored.
    /// </summary>
    public class SettingsService
    {
        private const string UiScaleKey = "settings.uiScale";
        private const string SkippedVersionKey = "settings.skippedVersion";
        private const string OriginMarkerKey = "settings.showOriginMarker";

        private static SettingsService _instance;
        // A plain object, not a MonoBehaviour: it holds no scene state and must be usable before
        // any GameObject exists (PanelSettingsFactory runs inside AppShell.Awake).
        public static SettingsService Instance => _instance ?? (_instance = new SettingsService());

        public float UiScale
        {
            get => PlayerPrefs.GetFloat(UiScaleKey, 1f);
            set
            {
                PlayerPrefs.SetFloat(UiScaleKey, value);
                PlayerPrefs.Save();
                ApplyUiScale();
            }
        }

        public bool ShowOriginMarker
        {
            get => PlayerPrefs.GetInt(OriginMarkerKey, 1) != 0;
            set
            {
                PlayerPrefs.SetInt(OriginMarkerKey, value ? 1 : 0);
                PlayerPrefs.Save();
                OriginMarkerController.Refresh();
            }
        }

        public string GetSkippedVersion() => PlayerPrefs.GetString(SkippedVersionKey, string.Empty);

        public void SetSkippedVersion(string version)
        {
            PlayerPrefs.SetString(SkippedVersionKey, version ?? string.Empty);
            PlayerPrefs.Save();
        }

        public void ApplyAll()
        {
            ApplyUiScale();
            OriginMarkerController.Refresh();
        }

        // Panels made later read UiScale in PanelSettingsFactory; this reaches the ones already
        // built, so a change in the settings overlay shows at once.
        private void ApplyUiScale()
        {
            float scale = UiScale;
            foreach (var ps in Resources.FindObjectsOfTypeAll<PanelSettings>())
                ps.scale = scale;
        }
    }
}
