using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    // The bottom bar's message line: tools put their hint or result here (the Move tool's
    // instructions, the Measure tool's distance) and clear it when they leave.
    public class StatusBar
    {
        private const string Idle = "Ready";
        private Label _message;

        public void Build(VisualElement container)
        {
            _message = new Label(Idle) { name = "status-message" };
            _message.AddToClassList("status-message");
            container.Add(_message);
        }

        public void ShowTooltip(string text)
        {
            if (_message != null) _message.text = string.IsNullOrEmpty(text) ? Idle : text;
        }

        public void ClearTooltip() => ShowTooltip(null);
    }
}
