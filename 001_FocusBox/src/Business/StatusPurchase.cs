namespace FocusBox.Store
{
    public static class StatusPurchase
    {
        /// <summary>
        /// The product is owned already: the purchases have to be restored.
        /// </summary>
        public const PurchaseStatus FREE = PurchaseStatus.AlreadyPurchased;
    }
}
