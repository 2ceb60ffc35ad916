/*
 * A modal window with two views. One captures the main camera's current view, saves it to the
 * screenshot gallery and shows the saved file. The other lists every gallery PNG, newest first.
 * Both views share the message label, scroll list and button row built once in Build. Each view
 * sets the title and the Open Gallery button's visibility for itself.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UIOverhaul.UI;
using UnityEngine.UIElements;

namespace UIOverhaul.Screenshot
{
    // Two faces of the gallery: Show captures the current view into it and says so; ShowGallery
    // lists what it holds. The PDF export picks its cover from the same images.
    public class ScreenshotOverlay : ModalWindow<ScreenshotOverlay>
    {
        private Label _message;
        private ScrollView _list;
        private Button _galleryBtn;
        private bool _capturing;

        protected override string Title => "Screenshot";

        protected override void Build(VisualElement frame)
        {
            _message = AddMessage(frame, string.Empty);
            _list = new ScrollView(ScrollViewMode.Vertical) { name = "screenshot-gallery" };
            frame.Add(_list);
            var row = AddButtonRow(frame);
            _galleryBtn = AddButton(row, "Open Gallery", ShowGallery);
            AddButton(row, "Close", Close, true);
        }

        public void Show()
        {
            // A second click while the capture runs would save the same view twice.
            if (_capturing) return;
            StartCoroutine(CaptureRoutine());
        }

        public void ShowGallery()
        {
            var paths = ScreenshotGallery.List();
            // Set here and put back to Title after a capture, because both views share the one
            // title label.
            TitleLabel.text = "Gallery";
            _message.text = paths.Count == 0
                ? "No screenshots yet. Use the Screenshot tool to capture the view."
                : $"{paths.Count} screenshot(s), newest first.";
            Fill(paths);
            // Hidden because this already is the gallery; the capture view shows the button again.
            _galleryBtn.style.display = DisplayStyle.None;
            // Opened only when hidden, so a click from the capture view switches the open window's
            // content in place.
            if (!IsVisible) Open();
        }

        private IEnumerator CaptureRoutine()
        {
            _capturing = true;
            // The overlay itself must not be in the picture.
            Close();
            var capture = SceneScreenshotCapture.Instance;
            yield return capture.CaptureCurrentView();
            // Cleared before the result is checked, so a failed capture does not block the next
            // Show.
            _capturing = false;

            // ResultBytes is null when there is no main camera; the window then stays closed and
            // only the error shows.
            if (capture.ResultBytes == null)
            {
                ErrorDialog.Show("Screenshot", "The view could not be captured.");
                yield break;
            }
            string path = ScreenshotGallery.Save(capture.ResultBytes);
            TitleLabel.text = Title;
            _message.text = "Saved to the gallery: " + Path.GetFileName(path);
            // Only the new file is listed here, not the whole gallery.
            Fill(new[] { path });
            _galleryBtn.style.display = DisplayStyle.Flex;
            Open();
        }

        private void Fill(IEnumerable<string> paths)
        {
            ClearImages(_list);
            foreach (string path in paths)
            {
                var item = new VisualElement();
                item.AddToClassList("screenshot-item");
                AddImage(item, path);
                item.Add(new Label(Path.GetFileName(path)));
                _list.contentContainer.Add(item);
            }
        }
    }
}
