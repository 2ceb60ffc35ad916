/*
 * The picker is a modal built once by the ModalWindow base; each Show call rebuilds its gallery
 * list and stores the caller's callback, and every exit, whether a gallery button, the top-down
 * button, Escape, the backdrop or another overlay dismissing it, funnels through Answer, which
 * closes the window, frees the thumbnails and then reports the choice.
 */
using System;
using System.IO;
using UIOverhaul.Screenshot;
using UnityEngine.UIElements;

namespace UIOverhaul.UI
{
    // Asks ExportManager's PDF export which image goes on the report's cover: a fresh top-down
    // view or one of the gallery's screenshots. Every way out answers exactly once.
    public class PdfImagePicker : ModalWindow<PdfImagePicker>
    {
        public enum ChoiceKind { TopDown, Gallery, Cancelled }

        public class Choice
        {
            public ChoiceKind Kind { get; }
            public string GalleryPath { get; }

            public Choice(ChoiceKind kind, string galleryPath)
            {
                Kind = kind;
                GalleryPath = galleryPath;
            }
        }

        private ScrollView _list;
        private Action<Choice> _onChosen;

        protected override string Title => "PDF Cover Image";

        protected override void Build(VisualElement frame)
        {
            AddMessage(frame, "Choose the image for the report's cover.");
            var row = AddButtonRow(frame);
            // GalleryPath stays null here; only a Gallery choice carries a path.
            AddButton(row, "Top-down view", () => Answer(new Choice(ChoiceKind.TopDown, null)), true);
            _list = new ScrollView(ScrollViewMode.Vertical) { name = "pdf-picker-gallery" };
            frame.Add(_list);
            AddButton(AddButtonRow(frame), "Cancel", Cancel);
        }

        public void Show(Action<Choice> onChosen)
        {
            _onChosen = onChosen;
            // The gallery is listed afresh on each Show, and the previous call's buttons and
            // textures are dropped first.
            ClearImages(_list);
            foreach (string path in ScreenshotGallery.List())
            {
                // Each iteration captures its own path, so a button answers with the full path
                // while showing only the file name.
                var btn = new Button(() => Answer(new Choice(ChoiceKind.Gallery, path))) { text = Path.GetFileName(path) };
                btn.AddToClassList("pdf-picker-item");
                AddImage(btn, path);
                _list.contentContainer.Add(btn);
            }
            Open();
        }

        protected override void Cancel() => Answer(new Choice(ChoiceKind.Cancelled, null));

        private void Answer(Choice choice)
        {
            // Taken before closing so a dismissal during Close can't answer a second time.
            var callback = _onChosen;
            _onChosen = null;
            Close();
            ClearImages(_list);
            callback?.Invoke(choice);
        }
    }
}
