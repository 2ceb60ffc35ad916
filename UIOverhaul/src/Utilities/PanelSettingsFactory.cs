/*
 * Gives each caller its own PanelSettings, copied from the DefaultPanelSettings resource when
 * present, then applies the given sorting order and the user's UI scale.
 */
using UIOverhaul.Settings;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.Utilities
{
    public static class PanelSettingsFactory
    {
        private const string DefaultResourcePath = "DefaultPanelSettings";

        public static PanelSettings CreateOwned(int sortingOrder)
        {
            var source = Resources.Load<PanelSettings>(DefaultResourcePath);

            PanelSettings ps;
            if (source != null)
            {
                // Setting sortingOrder and scale below on a copy leaves the shared asset
                // unchanged.
                ps = Object.Instantiate(source);
            }
            else
            {
                // The fallback scales with screen width only (match 0) against a 1200×800
                // reference.
                ps = ScriptableObject.CreateInstance<PanelSettings>();
                ps.scaleMode = PanelScaleMode.ScaleWithScreenSize;
                ps.referenceResolution = new Vector2Int(1200, 800);
                ps.referenceDpi = 96f;
                ps.fallbackDpi = 96f;
                ps.match = 0f;
            }

            ps.sortingOrder = sortingOrder;
            ps.scale = SettingsService.Instance.UiScale;
            return ps;
        }
    }
}
