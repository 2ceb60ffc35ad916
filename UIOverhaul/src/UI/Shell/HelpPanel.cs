/*
 * Supplies the help card's text to KeyToggledPanel, which builds the card once and toggles it with
 * H while the shell is visible and no text field has focus.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    public class HelpPanel : KeyToggledPanel
    {
        protected override KeyCode Key => KeyCode.H;
        protected override string Name => "help-panel";
        protected override string Title => "Help";

        /// <summary>
        /// Called once during Build, between the title and the Close button, so these lines are
        /// fixed for the card's lifetime.
        /// </summary>
        protected override void Fill(VisualElement panel)
        {
            AddLine(panel, "Product Catalog / Environment: click an item to place it in the middle of the view.");
            AddLine(panel, "Select: click an object to select it, empty ground to clear. The bar over the selection flips its safezone or deletes it.");
            AddLine(panel, "Measure: click two points on the ground; the distance shows in the status bar.");
            AddLine(panel, "Create Shape: pick a shape and material. Rectangle: click two corners. Polygon: click each corner, Enter closes it.");
            AddLine(panel, "Reference Image: import and calibrate, then Move / Select Image to drag it; Esc ends.");
            AddLine(panel, "Clicks snap to drawing, area and safezone corners and edges nearby.");
        }
    }
}
