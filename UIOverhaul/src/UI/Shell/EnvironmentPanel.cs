using UIOverhaul.Decoratives;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    // The decoratives (trees, benches, bins) that ship with the program, each with its rendered
    // thumbnail. A click places "dec-<id>": no safezone and no price, but listed with the products.
    public class EnvironmentPanel : ModalWindow<EnvironmentPanel>
    {
        protected override bool Modal => false;
        protected override string Title => "Environment";

        protected override void Build(VisualElement frame)
        {
            frame.AddToClassList("environment-panel");
            frame.style.position = Position.Absolute;
            frame.style.left = 64f;
            frame.style.top = 56f;
            var list = new ScrollView(ScrollViewMode.Vertical) { name = "environment-list" };
            frame.Add(list);
            foreach (var entry in DecorativeManifest.All)
            {
                var row = new VisualElement { name = "environment-row" };
                row.AddToClassList("catalog-row");
                var thumb = new Image { scaleMode = ScaleMode.ScaleToFit, pickingMode = PickingMode.Ignore };
                thumb.AddToClassList("catalog-thumb");
                row.Add(thumb);
                row.Add(new Label(string.IsNullOrEmpty(entry.displayName) ? entry.id : entry.displayName));
                if (!string.IsNullOrEmpty(entry.category)) row.Add(new Label(entry.category));
                string code = SceneObjectFactory.DecorativePrefix + entry.id;
                row.RegisterCallback<ClickEvent>(_ => ProductCatalogOverlay.PlaceInView(code));
                list.contentContainer.Add(row);
                // Rendered once per entry and cached by the renderer, so building early is cheap.
                DecorativeThumbnailRenderer.Instance.Request(entry, tex => { if (tex != null) thumb.image = tex; });
            }
            if (DecorativeManifest.All.Count == 0) list.contentContainer.Add(new Label("No decoratives available."));
            AddButton(AddButtonRow(frame), "Close", Close);
        }

        public void Toggle()
        {
            if (IsVisible) Close();
            else Open();
        }
    }
}
