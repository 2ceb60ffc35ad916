/*
 * Shows a modal window with one button per UI scale and a sliding toggle for the origin marker.
 * Build creates the controls once. Show calls Refresh before Open, so the highlighted scale and
 * the toggle match the stored values. A scale click stores the value and then calls Refresh to
 * move the highlight.
 */
using System.Globalization;
using UIOverhaul.UI;
using UIOverhaul.UI.Shell;
using UnityEngine.UIElements;

namespace UIOverhaul.Settings
{
    // The settings the program keeps between runs; each change is saved and applied at once
    // through SettingsService.
    public class SettingsOverlay : ModalWindow<SettingsOverlay>
    {
        private static readonly float[] Scales = { 0.9f, 1f, 1.25f, 1.5f };

        private readonly Button[] _scaleButtons = new Button[Scales.Length];
        private SlidingToggle _originToggle;

        protected override string Title => "Settings";

        protected override void Build(VisualElement frame)
        {
            AddMessage(frame, "UI scale");
            var scaleRow = AddButtonRow(frame);
            for (int i = 0; i < Scales.Length; i++)
            {
                float s = Scales[i];
                // Each lambda captures its own copy s, so the 125% button writes 1.25 and not the
                // last value of the loop; the labels read 90%, 100%, 125% and 150%.
                _scaleButtons[i] = AddButton(scaleRow, (s * 100f).ToString("0", CultureInfo.InvariantCulture) + "%", () =>
                {
                    SettingsService.Instance.UiScale = s;
                    Refresh();
                });
            }

            AddMessage(frame, "Origin marker");
            _originToggle = new SlidingToggle("Hidden", "Shown") { name = "settings-origin-marker" };
            _originToggle.OnValueChanged += on => SettingsService.Instance.ShowOriginMarker = on;
            frame.Add(_originToggle);

            AddButton(AddButtonRow(frame), "Close", Close, true);
        }

        public void Show()
        {
            Refresh();
            Open();
        }

        private void Refresh()
        {
            float current = SettingsService.Instance.UiScale;
            for (int i = 0; i < Scales.Length; i++)
            {
                // The stored float is compared with Approximately rather than ==; a stored value
                // that matches no entry, such as 1.1, leaves every button secondary.
                bool active = UnityEngine.Mathf.Approximately(Scales[i], current);
                _scaleButtons[i].EnableInClassList("error-dialog-btn--primary", active);
                _scaleButtons[i].EnableInClassList("error-dialog-btn--secondary", !active);
            }
            // The value is set without notifying, so bringing the toggle in line does not write
            // the setting back.
            _originToggle.SetValueWithoutNotify(SettingsService.Instance.ShowOriginMarker);
        }
    }
}
