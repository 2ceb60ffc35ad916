/*
 * Shows every placed scene object that has a product code as a row with a thumbnail, a name, a
 * secondary line and a lock button, plus a header with a count and per-currency price totals.
 * Build must run first: it creates the elements, subscribes Render to registry, selection and
 * cache-loaded events, and renders once. Render does nothing until then. Each render clears the
 * rows, filters the registry by the search term, sorts it, numbers repeated codes, recomputes the
 * totals and rebuilds every row. Row clicks and lock changes alter the selection only through
 * SelectionCommand objects run by the command manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UIOverhaul.Commands;
using UIOverhaul.Decoratives;
using UIOverhaul.Products;
using UIOverhaul.Selection;

namespace UIOverhaul.UI.Shell
{
    // Scene Products panel: rich rows fed by SceneObjectRegistry, with text
    // search. Clicking a row selects that exact instance; lock toggles pick-locking.
    public class ProductListPanel
    {
        private VisualElement _root;
        private VisualElement _list;
        private Label _countLabel;
        private Label _totalLabel;
        private TextField _searchField;
        /// <summary>
        /// Trimmed search text, kept between renders so that event-driven rebuilds keep the current
        /// filter; empty means no filter.
        /// </summary>
        private string _searchTerm = string.Empty;

        /// <summary>
        /// Per-row data worked out before any element is built. Ordinal is the 1-based position
        /// among instances whose codes match ignoring case, and ShowOrdinal is set only when that
        /// code occurs more than once in the filtered list.
        /// </summary>
        private class RowEntry
        {
            public SceneObject Object;
            public string Code;
            public int Ordinal;
            public bool ShowOrdinal;
        }

        /// <summary>
        /// Each call adds another root under parent and adds Render to the three events once more,
        /// so a panel instance expects a single call.
        /// </summary>
        public void Build(VisualElement parent)
        {
            _root = new VisualElement { name = "product-list-panel" };
            parent.Add(_root);

            var header = new VisualElement { name = "product-list-header" };
            _root.Add(header);

            var title = new Label("Scene Products");
            title.AddToClassList("product-list-title");
            header.Add(title);

            _totalLabel = new Label(string.Empty);
            _totalLabel.AddToClassList("product-list-total");
            header.Add(_totalLabel);

            _countLabel = new Label("0");
            _countLabel.AddToClassList("product-list-count");
            header.Add(_countLabel);

            _searchField = new TextField { value = string.Empty };
            _searchField.name = "product-list-search";
            _searchField.RegisterValueChangedCallback(e =>
            {
                // A null value becomes empty and surrounding spaces are dropped, so "  ab "
                // filters like "ab" and whitespace-only input shows everything.
                _searchTerm = (e.newValue ?? string.Empty).Trim();
                Render();
            });
            _root.Add(_searchField);

            var scroll = new ScrollView(ScrollViewMode.Vertical) { name = "product-list-scroll" };
            // Rows go into the scroll view's content container, and Render clears only that
            // container, so the header and search field survive every rebuild.
            _list = scroll.contentContainer;
            _root.Add(scroll);

            // Every one of these events triggers a full rebuild of all rows, not an incremental
            // update.
            SceneObjectRegistry.OnChanged += Render;
            SelectionManager.Instance.OnSelectionChanged += Render;
            ProductCache.Instance.OnLoaded += Render;

            Render();
        }

        private void Render()
        {
            // Stops a render before Build has created the list, because the labels would still be
            // null as well.
            if (_list == null) return;

            _list.Clear();

            var entries = BuildRowEntries(SceneObjectRegistry.All, _searchTerm);
            _countLabel.text = entries.Count.ToString();
            // The count reflects the filtered rows but the total is taken over the whole registry,
            // so typing a search never changes the total.
            _totalLabel.text = ComputeTotal(SceneObjectRegistry.All);

            if (entries.Count == 0)
            {
                var empty = new Label(string.IsNullOrEmpty(_searchTerm)
                    ? "No products placed yet."
                    : "No placed products match this search.");
                empty.AddToClassList("product-list-empty");
                _list.Add(empty);
                return;
            }

            foreach (var entry in entries)
                _list.Add(BuildRow(entry));

            // Rows are rebuilt above; reset tap tracking so stale hover state doesn't linger.
            AppShell.Instance?.ResetPointerTracking();
        }

        // Sum of catalog-priced products in the scene, grouped by currency — a
        // $ grand total and a € grand total, joined only when both exist. Items
        // with no catalog price (decoratives, ambients, stale IDs) contribute
        // nothing, and no synthetic conversion is ever applied. Empty string
        // when nothing has a catalog price yet (cache not loaded or lookups miss).
        private static string ComputeTotal(IReadOnlyCollection<SceneObject> all)
        {
            // The cache is checked with Exists before Instance is touched. Without it, no product
            // can be priced, so the header total stays blank.
            if (all == null || !ProductCache.Exists) return string.Empty;

            decimal dollars = 0m, euros = 0m;
            bool hasDollars = false, hasEuros = false;
            foreach (var obj in all)
            {
                if (obj == null || string.IsNullOrEmpty(obj.ProductCode)) continue;
                // Decorative codes are skipped before the cache lookup and never add to either
                // sum.
                if (obj.ProductCode.StartsWith(SceneObjectFactory.DecorativePrefix, StringComparison.OrdinalIgnoreCase)) continue;

                var product = ProductCache.Instance.FindByCode(obj.ProductCode);
                if (product == null) continue;

                DisplayPrice price = product.GetDisplayPrice();
                if (!price.HasPrice) continue;

                // Every currency other than Euro is added to the dollar sum. For example, prices
                // of 10 and 15 in dollars and 5 in euros give the dollar-formatted 25, then " + ",
                // then the euro-formatted 5.
                if (price.Currency == PriceCurrency.Euro) { euros += price.Amount; hasEuros = true; }
                else { dollars += price.Amount; hasDollars = true; }
            }

            if (!hasDollars && !hasEuros) return string.Empty;

            var parts = new List<string>(2);
            if (hasDollars) parts.Add(DisplayPrice.Format(PriceCurrency.Dollar, dollars));
            if (hasEuros) parts.Add(DisplayPrice.Format(PriceCurrency.Euro, euros));
            return string.Join(" + ", parts);
        }

        private static List<RowEntry> BuildRowEntries(IReadOnlyCollection<SceneObject> all, string term)
        {
            var result = new List<RowEntry>();
            if (all == null) return result;

            var instances = new List<SceneObject>();
            foreach (var obj in all)
            {
                // Objects without a code are dropped even when there is no search term, so they
                // never get a row or count.
                if (obj == null || string.IsNullOrEmpty(obj.ProductCode)) continue;
                if (!string.IsNullOrEmpty(term) && !Matches(obj, term)) continue;
                instances.Add(obj);
            }

            // Codes are ordered ignoring case, and equal codes are ordered by Unity instance ID.
            // That keeps the order the same between renders, so each object keeps the same #
            // number.
            instances.Sort((a, b) =>
            {
                int cmp = string.Compare(a.ProductCode, b.ProductCode, StringComparison.OrdinalIgnoreCase);
                return cmp != 0 ? cmp : a.GetInstanceID().CompareTo(b.GetInstanceID());
            });

            // A first pass counts each code so that ShowOrdinal is already known when the first
            // row of a group is made. For example, codes "A", "a", "B" give counts A=2 and B=1, so
            // the rows are A #1, a #2 and B without a number.
            var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var obj in instances)
            {
                counts.TryGetValue(obj.ProductCode, out int c);
                counts[obj.ProductCode] = c + 1;
            }

            var ordinals = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var obj in instances)
            {
                ordinals.TryGetValue(obj.ProductCode, out int k);
                ordinals[obj.ProductCode] = k + 1;
                result.Add(new RowEntry
                {
                    Object = obj,
                    Code = obj.ProductCode,
                    Ordinal = k + 1,
                    ShowOrdinal = counts[obj.ProductCode] > 1
                });
            }
            return result;
        }

        private static bool Matches(SceneObject obj, string term)
        {
            // A substring of the code matches for products and decoratives alike, ignoring case,
            // before any name lookup.
            if (!string.IsNullOrEmpty(obj.ProductCode) &&
                obj.ProductCode.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            if (obj.ProductCode != null && obj.ProductCode.StartsWith(SceneObjectFactory.DecorativePrefix, StringComparison.OrdinalIgnoreCase))
            {
                // Substring strips the "dec-" prefix to get the manifest ID. A
                // decorative matches by code or display name only and never falls through to the
                // product cache.
                var dec = DecorativeManifest.FindById(obj.ProductCode.Substring(SceneObjectFactory.DecorativePrefix.Length));
                return dec != null && !string.IsNullOrEmpty(dec.displayName) &&
                       dec.displayName.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;
            }

            // Non-decorative objects are looked up by name only when the cache exists. Before it
            // loads, only the code can match, and list_name is tried before name.
            if (ProductCache.Exists)
            {
                var product = ProductCache.Instance.FindByCode(obj.ProductCode);
                if (product != null)
                {
                    if (!string.IsNullOrEmpty(product.list_name) &&
                        product.list_name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0)
                        return true;
                    if (!string.IsNullOrEmpty(product.name) &&
                        product.name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0)
                        return true;
                }
            }

            return false;
        }

        private VisualElement BuildRow(RowEntry entry)
        {
            var row = new VisualElement { name = "product-list-row" };
            row.AddToClassList("product-list-row");

            // Selection state is read once while the row is built. It follows later changes only
            // because a selection change triggers a new Render.
            if (entry.Object != null && SelectionManager.Instance.IsSelected(entry.Object))
                row.AddToClassList("product-list-row--selected");

            var thumb = new VisualElement();
            thumb.AddToClassList("product-list-thumb");
            row.Add(thumb);

            // The image is stretched absolutely over the thumb box and ignores picking, so clicks
            // on the thumbnail reach the row's click handler.
            var thumbImage = new Image
            {
                scaleMode = ScaleMode.ScaleAndCrop,
                pickingMode = PickingMode.Ignore
            };
            thumbImage.style.position = Position.Absolute;
            thumbImage.style.left = 0;
            thumbImage.style.right = 0;
            thumbImage.style.top = 0;
            thumbImage.style.bottom = 0;
            thumb.Add(thumbImage);

            // Decoratives: latched placeholder, swap in once the through-camera
            // render lands in the cache. Products: raster thumbnail off the main
            // featured_image from the cloud feed, with the thumb's gray fill as
            // the placeholder until it arrives.
            bool isDecorative = entry.Code.StartsWith(SceneObjectFactory.DecorativePrefix, StringComparison.OrdinalIgnoreCase);
            var dec = isDecorative ? DecorativeManifest.FindById(entry.Code.Substring(SceneObjectFactory.DecorativePrefix.Length)) : null;
            var product = (!isDecorative && ProductCache.Exists)
                ? ProductCache.Instance.FindByCode(entry.Code) : null;
            // A decorative whose ID is not in the manifest gets neither a render request nor an
            // image request, so its thumb stays as the plain placeholder.
            if (isDecorative && dec != null)
            {
                DecorativeThumbnailRenderer.Instance.Request(dec, tex =>
                {
                    if (tex != null && thumbImage.parent != null)
                        thumbImage.image = tex;
                });
            }
            else if (product != null && !string.IsNullOrEmpty(product.featured_image))
            {
                // Values starting with "http" are used as they are. Otherwise the base address is
                // prefixed, adding a slash only when the path lacks one, so "img/a.png" and
                // "/img/a.png" give the same address.
                string url = product.featured_image.StartsWith("http")
                    ? product.featured_image
                    : "https://catalog.example" + (product.featured_image.StartsWith("/") ? "" : "/") + product.featured_image;
                ImageCache.Instance.RequestSprite(url, sprite =>
                {
                    if (sprite != null && thumbImage.parent != null)
                        thumbImage.sprite = sprite;
                });
            }

            var col = new VisualElement();
            col.AddToClassList("product-list-text-col");
            row.Add(col);

            // Display name with a corner # number when this code appears more than
            // once; the secondary line is the product code, or the decorative's
            // category when it has one.
            string name = entry.Code;
            // Name fallback order: decorative display name, then the product's list_name, then its
            // name, and finally the raw code.
            if (isDecorative && dec != null && !string.IsNullOrEmpty(dec.displayName))
                name = dec.displayName;
            else if (product != null && !string.IsNullOrEmpty(product.list_name))
                name = product.list_name;
            else if (product != null && !string.IsNullOrEmpty(product.name))
                name = product.name;

            // Two spaces separate the name from the number, for example "Chair  #2".
            var nameLabel = new Label(entry.ShowOrdinal ? $"{name}  #{entry.Ordinal}" : name);
            nameLabel.AddToClassList("product-list-row-title");
            col.Add(nameLabel);

            // Products always show their code here. Decoratives show their category, or their code
            // when the manifest entry or category is missing.
            var codeLabel = new Label(isDecorative
                ? (dec != null && !string.IsNullOrEmpty(dec.category)
                    ? dec.category
                    : entry.Code
                  )
                : entry.Code
            );
            codeLabel.AddToClassList("product-list-row-code");
            col.Add(codeLabel);

            // Lock toggle: a floating icon-only button at the row's right (not
            // embedded in the text column, mirroring the image thumb on the left).
            // Reflects the object's pick state; toggles IsPickable, deselecting
            // the object when it gets locked while selected.
            var lockBtn = new VisualElement { name = "product-list-row-lock" };
            lockBtn.AddToClassList("product-list-row-lock");
            // The locked class is added when the object cannot be picked, so a missing class means
            // it is selectable.
            if (entry.Object != null && !entry.Object.IsPickable)
                lockBtn.AddToClassList("product-list-row-lock--locked");

            // Same pointer/cursor glyph the mouse-controls menu uses for left-mouse
            // select mode — reads as "toggle pointer mode".
            var lockTex = Resources.Load<Texture2D>("Icons/lucide--mouse-pointer-2");
            // If the icon resource is missing, the button simply has no background image. The
            // click handler still works.
            if (lockTex != null)
                lockBtn.style.backgroundImage = new StyleBackground(lockTex);

            lockBtn.RegisterCallback<ClickEvent>(evt =>
            {
                ToggleLock(entry.Object);
                // Stopping propagation keeps this click from also reaching the row's handler,
                // which would otherwise try to select the object right after locking or unlocking
                // it.
                evt.StopPropagation();
            });
            row.Add(lockBtn);

            // Clicking a row selects only the object it was built for, even when other rows share
            // the same product code.
            row.RegisterCallback<ClickEvent>(_ => SelectInstance(entry.Object));

            return row;
        }

        private static void SelectInstance(SceneObject obj)
        {
            if (obj == null) return;
            if (!obj.IsPickable) return; // locked instance can't be selected

            // The whole selection is replaced by this single object. The command gets both the
            // prior snapshot and the new set.
            var next = new HashSet<SceneObject> { obj };
            CommandManager.Instance.Execute(
                new SelectionCommand(SelectionManager.Instance.GetSelectionSnapshot(), next));
        }

        private void ToggleLock(SceneObject obj)
        {
            if (obj == null) return;

            // The flip happens directly, not through a command. Only the deselection below goes
            // through CommandManager.
            obj.IsPickable = !obj.IsPickable;

            // Locking while selected would leave a floating outline → deselect.
            if (!obj.IsPickable && SelectionManager.Instance.IsSelected(obj))
            {
                var current = SelectionManager.Instance.GetSelectionSnapshot();
                // The new set is copied from the snapshot minus this object, so any other selected
                // objects stay selected.
                var next = new HashSet<SceneObject>(current);
                next.Remove(obj);
                var cmd = new SelectionCommand(current, next);
                // An empty change is not executed, so no command is issued when the object was
                // already absent.
                if (!cmd.IsNoOp()) CommandManager.Instance.Execute(cmd);
            }

            // Rebuilds the rows so the lock button's locked class matches the new IsPickable
            // value.
            Render();
        }
    }
}
