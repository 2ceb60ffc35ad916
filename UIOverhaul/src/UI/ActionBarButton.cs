using System;
using UnityEngine;

namespace UIOverhaul.UI
{
    /// <summary>
    /// Describes a single button in the SelectionActionBar.
    /// </summary>
    public class ActionBarButton
    {
        /// <summary>Unique identifier for this button (e.g. "Move", "Rotate").</summary>
        public string Id;

        /// <summary>Icon texture displayed on the button.</summary>
        public Texture2D Icon;

        /// <summary>Tooltip text for the button.</summary>
        public string Tooltip;

        /// <summary>Action callback invoked when the button is pressed.</summary>
        public Action Callback;

        /// <summary>True for divider/separator entries.</summary>
        public bool IsDivider;
    }
}
