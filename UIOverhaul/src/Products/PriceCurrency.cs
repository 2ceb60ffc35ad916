/*
 * The two currencies a catalog price can be shown in.
 */
namespace UIOverhaul.Products
{
    public enum PriceCurrency
    {
        Dollar,
        Euro
    }
}
