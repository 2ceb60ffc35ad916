using System;
using System.Collections.Generic;
using UIOverhaul.Products;
using UIOverhaul.Safezone;
using UIOverhaul.Selection;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    // The catalog beside the tool bar: the feed's products with image, name, code and price.
    // A click places the product; the overlay stays open so several can be placed in a row.
    public class ProductCatalogOverlay : ModalWindow<ProductCatalogOverlay>
    {
        // Grid step, in metres, when looking for free ground.
        private const float Step = 1f;

        private ScrollView _list;

        protected override bool Modal => false;
        protected override string Title => "Product Catalog";

        protected override void Build(VisualElement frame)
        {
            frame.AddToClassList("catalog-overlay");
            frame.style.position = Position.Absolute;
            frame.style.left = 64f;
            frame.style.top = 56f;
            _list = new ScrollView(ScrollViewMode.Vertical) { name = "catalog-list" };
            frame.Add(_list);
            AddButton(AddButtonRow(frame), "Close", Close);
            ProductCache.Instance.OnLoaded += Render;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (ProductCache.Exists) ProductCache.Instance.OnLoaded -= Render;
        }

        public void Toggle()
        {
            if (IsVisible) { Close(); return; }
            // Normally warmed at sign-in; a catalog opened before that still gets its feed.
            ProductCache.Instance.EnsureLoaded();
            Render();
            Open();
        }

        private void Render()
        {
            var list = _list.contentContainer;
            list.Clear();
            var cache = ProductCache.Instance;
            int shown = 0;
            foreach (var p in cache.Products)
            {
                list.Add(BuildRow(p));
                shown++;
            }
            if (shown == 0)
                list.Add(new Label(!cache.IsLoaded ? "Loading catalog..." : "The catalog is empty."));
        }

        private static VisualElement BuildRow(Product p)
        {
            var row = new VisualElement { name = "catalog-row" };
            row.AddToClassList("catalog-row");
            var thumb = new Image { scaleMode = ScaleMode.ScaleToFit, pickingMode = PickingMode.Ignore };
            thumb.AddToClassList("catalog-thumb");
            row.Add(thumb);
            if (!string.IsNullOrEmpty(p.featured_image))
            {
                // Relative paths are joined to the catalog host by the same rule as the product list.
                string url = p.featured_image.StartsWith("http")
                    ? p.featured_image
                    : "https://catalog.example" + (p.featured_image.StartsWith("/") ? "" : "/") + p.featured_image;
                ImageCache.Instance.RequestSprite(url, sprite =>
                {
                    if (sprite != null && thumb.parent != null) thumb.sprite = sprite;
                });
            }
            row.Add(new Label(string.IsNullOrEmpty(p.list_name) ? p.name ?? p.code : p.list_name));
            row.Add(new Label(p.code));
            var price = p.GetDisplayPrice();
            if (price.HasPrice) row.Add(new Label(DisplayPrice.Format(price.Currency, price.Amount)));
            string code = p.code;
            row.RegisterCallback<ClickEvent>(_ => PlaceInView(code));
            return row;
        }

        // Used by the environment panel too: both place at the middle of the view, then step
        // outward over a grid until the new footprint (safezone, else box) clears every other
        // one, so a new object does not start out colliding with an earlier one.
        internal static SceneObject PlaceInView(string code)
        {
            Vector3 centre = Vector3.zero;
            var cam = Camera.main;
            if (cam != null)
            {
                var ray = cam.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
                if (new Plane(Vector3.up, Vector3.zero).Raycast(ray, out float d)) centre = ray.GetPoint(d);
                centre.y = 0f;
            }
            var obj = SceneObjectFactory.Place(code, centre);
            Rect own = Footprint(obj);
            var others = new List<Rect>();
            foreach (var o in SceneObjectRegistry.All)
                if (o != null && o != obj) others.Add(Footprint(o));

            for (int ring = 0; ring < 30; ring++)
                for (int dx = -ring; dx <= ring; dx++)
                    for (int dz = -ring; dz <= ring; dz++)
                    {
                        if (Math.Max(Math.Abs(dx), Math.Abs(dz)) != ring) continue;
                        var r = new Rect(own.x + dx * Step, own.y + dz * Step, own.width, own.height);
                        if (others.Exists(o => o.Overlaps(r))) continue;
                        if (ring > 0)
                        {
                            obj.transform.position = centre + new Vector3(dx * Step, 0f, dz * Step);
                            // Registration checked the object where it was made.
                            if (SafezoneManager.Instance.GetWorldPolygon(obj) != null)
                            {
                                SafezoneManager.Instance.RecheckCollisions();
                                SafezoneManager.Instance.RecheckGroundCoverage();
                            }
                        }
                        return obj;
                    }
            return obj;
        }

        // Ground rectangle (x, z) an object claims.
        private static Rect Footprint(SceneObject o)
        {
            var poly = SafezoneManager.Instance.GetWorldPolygon(o);
            if (poly == null || poly.Count == 0)
            {
                var b = o.Bounds;
                return new Rect(b.min.x, b.min.z, b.size.x, b.size.z);
            }
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (var p in poly)
            {
                minX = Math.Min(minX, p.x); maxX = Math.Max(maxX, p.x);
                minY = Math.Min(minY, p.y); maxY = Math.Max(maxY, p.y);
            }
            return new Rect((float)minX, (float)minY, (float)(maxX - minX), (float)(maxY - minY));
        }
    }
}
