/*
 * Shows one shared text popover beside a UI Toolkit element. The popover, its label and the
 * current target are static, so at most one tooltip shows at a time. Show builds or reuses the
 * popover on the target's panel, sets the text and places it, then schedules a second placement
 * once layout has sized it. Hide only hides the popover and forgets the target.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    public static class TooltipPopover
    {
        private static VisualElement _popover;
        private static Label _label;
        private static VisualElement _currentTarget;

        public static void Show(VisualElement target, string text)
        {
            if (target == null || string.IsNullOrEmpty(text)) return;
            // An element that is not attached to a panel has nowhere to host the popover, so
            // nothing is shown.
            if (target.panel == null) return;

            EnsureCreated(target);

            _label.text = text;
            _currentTarget = target;
            _popover.style.display = DisplayStyle.Flex;
            _popover.BringToFront();
            Reposition(target);

            // The first placement can use a stale or zero size because the new text is not laid
            // out yet. This deferred pass redoes it, unless Hide ran or another Show changed the
            // target in the meantime.
            _popover.schedule.Execute(() =>
            {
                if (_currentTarget != target) return;
                if (_popover.style.display != DisplayStyle.Flex) return;
                Reposition(target);
            }).StartingIn(0);
        }

        public static void Hide()
        {
            if (_popover == null) return;
            _popover.style.display = DisplayStyle.None;
            _currentTarget = null;
        }

        private static void EnsureCreated(VisualElement attachTarget)
        {
            // The popover is reused only while it belongs to the same panel as the target.
            // Otherwise a new one is built and added to that panel's root.
            if (_popover != null && _popover.panel == attachTarget.panel)
                return;

            _popover = new VisualElement { name = "tooltip-popover" };
            // Ignoring picking keeps the popover from taking pointer events away from the elements
            // beneath it.
            _popover.pickingMode = PickingMode.Ignore;
            _popover.style.position = Position.Absolute;
            _popover.style.display = DisplayStyle.None;
            _popover.style.backgroundColor = new StyleColor(new Color(0.10f, 0.12f, 0.15f, 0.96f));
            _popover.style.paddingLeft = 8;
            _popover.style.paddingRight = 8;
            _popover.style.paddingTop = 4;
            _popover.style.paddingBottom = 4;
            _popover.style.borderTopLeftRadius = 4;
            _popover.style.borderTopRightRadius = 4;
            _popover.style.borderBottomLeftRadius = 4;
            _popover.style.borderBottomRightRadius = 4;
            Color border = new Color(1f, 1f, 1f, 0.18f);
            _popover.style.borderTopWidth = 1;
            _popover.style.borderBottomWidth = 1;
            _popover.style.borderLeftWidth = 1;
            _popover.style.borderRightWidth = 1;
            _popover.style.borderTopColor = new StyleColor(border);
            _popover.style.borderBottomColor = new StyleColor(border);
            _popover.style.borderLeftColor = new StyleColor(border);
            _popover.style.borderRightColor = new StyleColor(border);

            _label = new Label { pickingMode = PickingMode.Ignore };
            _label.style.color = new StyleColor(Color.white);
            _label.style.fontSize = 12;
            _label.style.whiteSpace = WhiteSpace.NoWrap;
            _popover.Add(_label);

            attachTarget.panel.visualTree.Add(_popover);
        }

        private static void Reposition(VisualElement target)
        {
            if (_popover == null || target?.panel == null) return;
            var bound = target.worldBound;
            var size = _popover.worldBound;
            var root = target.panel.visualTree.worldBound;

            float x, y;
            // Targets whose top lies within the upper 12% of the root get the popover centred
            // below them. With a 1000-pixel root, a button at y 40 qualifies, while one at y 200
            // gets the popover on its right, centred vertically.
            bool isTopBarTarget = bound.yMin < root.height * 0.12f;
            if (isTopBarTarget)
            {
                x = bound.xMin + (bound.width - size.width) * 0.5f;
                y = bound.yMax + 6;
            }
            else
            {
                x = bound.xMax + 6;
                y = bound.yMin + (bound.height - size.height) * 0.5f;
            }

            // Clamps the popover inside the root with a 4-pixel margin. The right and bottom edges
            // are checked first, so the left or top clamp wins when the popover is larger than the
            // root.
            const float pad = 4;
            if (x + size.width > root.xMax - pad) x = root.xMax - size.width - pad;
            if (x < root.xMin + pad) x = root.xMin + pad;
            if (y + size.height > root.yMax - pad) y = root.yMax - size.height - pad;
            if (y < root.yMin + pad) y = root.yMin + pad;

            _popover.style.left = x;
            _popover.style.top = y;
        }
    }
}
