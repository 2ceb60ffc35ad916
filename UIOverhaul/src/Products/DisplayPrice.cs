using System.Globalization;

namespace UIOverhaul.Products
{
    /// <summary>
    /// A catalog price as the UI and the report show it; None stands for a product without one.
    /// </summary>
    public struct DisplayPrice
    {
        public bool HasPrice;
        public PriceCurrency Currency;
        public decimal Amount;

        public static DisplayPrice None => default;

        public DisplayPrice(PriceCurrency currency, decimal amount)
        {
            HasPrice = true;
            Currency = currency;
            Amount = amount;
        }

        // Invariant culture so a report made on a German machine still reads "$1200.50".
        public static string Format(PriceCurrency currency, decimal amount)
        {
            string symbol = currency == PriceCurrency.Euro ? "€" : "$";
            return symbol + amount.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
