using UIOverhaul.UI;
using UnityEngine.UIElements;

namespace UIOverhaul.AIRender
{
    // The AI render studio's frame. The studio itself is an online service not named here, so the
    // overlay holds no more than its frame and a close button.
    public class AIRenderOverlay : ModalWindow<AIRenderOverlay>
    {
        protected override string Title => "AI Render Studio";

        protected override void Build(VisualElement frame)
        {
            AddButton(AddButtonRow(frame), "Close", Close, true);
        }

        public void Toggle()
        {
            if (IsVisible) Close();
            else Open();
        }
    }
}
