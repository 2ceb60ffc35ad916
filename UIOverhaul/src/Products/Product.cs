using System;

namespace UIOverhaul.Products
{
    /// <summary>
    /// One product of the catalog feed; field names are the feed's own so it deserializes as is.
    /// </summary>
    [Serializable]
    public class Product
    {
        public string code;
        public string name;
        public string list_name;
        public string featured_image;
        // Kept as text: the feed sends a seat count, but some products carry ranges or notes.
        public string capacity;
        // Null when the catalog lists the product without a price; the feed may send it as text.
        public decimal? price;
        public string currency;

        public DisplayPrice GetDisplayPrice()
        {
            if (!price.HasValue) return DisplayPrice.None;
            return new DisplayPrice(ParseCurrency(currency), price.Value);
        }

        // The feed has sent codes ("EUR"), symbols and words; anything not euro is dollars,
        // matching how the totals group currencies.
        private static PriceCurrency ParseCurrency(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return PriceCurrency.Dollar;
            string v = value.Trim();
            return v == "€" || v.StartsWith("EUR", StringComparison.OrdinalIgnoreCase)
                ? PriceCurrency.Euro
                : PriceCurrency.Dollar;
        }
    }
}
