using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    /// <summary>
    /// Helper for registering themed tooltips on any VisualElement.
    /// Tooltips show on hover and hide when the pointer leaves or the element is detached.
    /// </summary>
    public static class TooltipHelper
    {
        /// <summary>
        /// Every call adds new callbacks and never removes the old ones. Call this once per element
        /// unless you want several tooltips to fire.
        /// </summary>
        public static void RegisterTooltip(VisualElement element, string text)
        {
            element.RegisterCallback<PointerEnterEvent>(_ => TooltipPopover.Show(element, text));
            element.RegisterCallback<PointerLeaveEvent>(_ => TooltipPopover.Hide());
            // Hiding on detach stops a popover from staying on screen after its element has been
            // removed.
            element.RegisterCallback<DetachFromPanelEvent>(_ => TooltipPopover.Hide());
        }
    }
}
