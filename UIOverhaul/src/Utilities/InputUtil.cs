/*
 * Reports whether either Control key is held and supplies "Ctrl" as the label to show for it.
 */
using UnityEngine;

namespace UIOverhaul.Utilities
{
    public static class InputUtil
    {
        private const KeyCode PrimaryLeft  = KeyCode.LeftControl;
        private const KeyCode PrimaryRight = KeyCode.RightControl;

        public static bool IsPrimaryModifierHeld()
        {
            return Input.GetKey(PrimaryLeft) || Input.GetKey(PrimaryRight);
        }

        public static string PrimaryModifierLabel => "Ctrl";
    }
}
