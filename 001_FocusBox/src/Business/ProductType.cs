/*
 * Separates one-time durable products from subscription products.
 */
namespace FocusBox.Store
{
    public enum ProductType
    {
        Durable,
        Subscription
    }
}
