/*
 * Describes one purchase record in the client model. It derives the end of the purchase's lifetime
 * from the product type, lifetime unit, count and start time; the other fields are plain settable
 * data.
 */
using System;
using FocusBox.Store;

namespace FocusBox.Store.DordaliaClient
{
    public class PurchaseDto
    {
        public long Id { get; set; }
        public DateTime CreatedAtUtc { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public string ExternalState { get; set; }
        public string ProductName { get; set; }
        public ProductType ProductType { get; set; }
        public string ProductKey { get; set; }
        public long ProductId { get; set; }
        public ProductLifeTime? ProductLifeTime { get; set; }
        public int? ProductLifeTimeValue { get; set; }
        public DateTime? StartLifeTimeDateUtc { get; set; }

        public DateTime? EndLifeTimeDateUtc
        {
            get
            {
                // An end date is computed only for durable or subscription products that have a
                // lifetime unit, a count and a start. Any other product type, or a missing value,
                // yields null.
                if ((ProductType == ProductType.Durable || ProductType == ProductType.Subscription)
                    && ProductLifeTime.HasValue
                    && ProductLifeTimeValue.HasValue
                    && StartLifeTimeDateUtc.HasValue)
                {
                    switch (ProductLifeTime.Value)
                    {
                        case Store.ProductLifeTime.Week:
                            // Weeks become days: a count of 2 adds 14 days to the start.
                            return StartLifeTimeDateUtc.Value.AddDays(ProductLifeTimeValue.Value * 7);
                        case Store.ProductLifeTime.Month:
                            // AddMonths keeps the day of month and clamps to the last day of a
                            // shorter month, so day 31 plus one month can land on day 30.
                            return StartLifeTimeDateUtc.Value.AddMonths(ProductLifeTimeValue.Value);
                        case Store.ProductLifeTime.Year:
                            return StartLifeTimeDateUtc.Value.AddYears(ProductLifeTimeValue.Value);
                        case Store.ProductLifeTime.None:
                            return null;
                        default:
                            // An unrecognised unit value throws instead of returning null.
                            throw new NotSupportedException($"ProductLifeTime: {ProductLifeTime.Value}");
                    }
                }
                return null;
            }
        }
        public PurchaseState State { get; set; }

        public string TransactionId { get; set; }
        public StoreType StoreType { get; set; }
    }
}
