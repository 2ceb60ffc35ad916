using System;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    // A two-state switch with a label on each side (2D | 3D). A click on a side's label picks that
    // side; a click anywhere else on the switch flips it. Listeners hear only real changes.
    public class SlidingToggle : VisualElement
    {
        private readonly Label _left;
        private readonly Label _right;
        private bool _value;

        public event Action<bool> OnValueChanged;

        public SlidingToggle(string leftLabel, string rightLabel)
        {
            AddToClassList("sliding-toggle");
            style.flexDirection = FlexDirection.Row;
            _left = new Label(leftLabel);
            _right = new Label(rightLabel);
            _left.AddToClassList("sliding-toggle-label");
            _right.AddToClassList("sliding-toggle-label");
            Add(_left);
            Add(_right);
            RegisterCallback<ClickEvent>(evt =>
            {
                bool next = evt.target == _left ? false : evt.target == _right ? true : !_value;
                if (next == _value) return;
                SetValueWithoutNotify(next);
                OnValueChanged?.Invoke(next);
            });
            SetValueWithoutNotify(false);
        }

        public void SetValueWithoutNotify(bool newValue)
        {
            _value = newValue;
            EnableInClassList("sliding-toggle--on", newValue);
            _left.EnableInClassList("sliding-toggle-label--active", !newValue);
            _right.EnableInClassList("sliding-toggle-label--active", newValue);
        }
    }
}
