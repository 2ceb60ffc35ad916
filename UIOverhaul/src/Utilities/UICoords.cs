/*
 * Converts screen positions and sizes into a UI Toolkit panel's coordinates, falling back to raw
 * screen values when the element has no panel.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.Utilities
{
    public static class UICoords
    {
        public static Vector2 ScreenToPanel(VisualElement element, Vector2 screenPosBottomLeft)
        {
            if (element?.panel == null)
            {
                return screenPosBottomLeft;
            }

            // Input positions start at the bottom-left while ScreenToPanel expects the top-left,
            // so y is flipped: at a height of 1080, y = 100 becomes 980.
            var uiToolkitScreen = new Vector2(screenPosBottomLeft.x, Screen.height - screenPosBottomLeft.y);
            return RuntimePanelUtils.ScreenToPanel(element.panel, uiToolkitScreen);
        }

        public static float PanelWidth(VisualElement element)
        {
            if (element?.panel == null)
            {
                return Screen.width;
            }

            return RuntimePanelUtils.ScreenToPanel(element.panel, new Vector2(Screen.width, Screen.height)).x;
        }

        public static float PanelHeight(VisualElement element)
        {
            if (element?.panel == null)
            {
                return Screen.height;
            }

            return RuntimePanelUtils.ScreenToPanel(element.panel, new Vector2(Screen.width, Screen.height)).y;
        }
    }
}
