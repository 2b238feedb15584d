/*
 * Describes one purchase as returned by the store service. EndLifeTimeDateUtc is computed from the
 * start date, the lifetime unit and the unit count, and is not set directly.
 */
using System;

namespace FocusBox.Store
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

        /// <summary>
        /// Null unless the product is Durable or Subscription and all three lifetime fields are
        /// set. Week multiplies the count by 7 days, so Week with 2 from 1 March gives 15 March.
        /// Month and Year use calendar arithmetic, so one Month from 31 January ends on the last
        /// day of February. An enum value outside these cases throws NotSupportedException.
        /// </summary>
        public DateTime? EndLifeTimeDateUtc
        {
            get
            {
                if (ProductType == ProductType.Durable || ProductType == ProductType.Subscription)
                {
                    if (ProductLifeTime != null && ProductLifeTimeValue != null && StartLifeTimeDateUtc != null)
                    {
                        switch (ProductLifeTime)
                        {
                            case ProductLifeTime.Week:
                                return StartLifeTimeDateUtc.Value.AddDays(ProductLifeTimeValue.Value * 7);

                            case ProductLifeTime.Month:
                                return StartLifeTimeDateUtc.Value.AddMonths(ProductLifeTimeValue.Value);

                            case ProductLifeTime.Year:
                                return StartLifeTimeDateUtc.Value.AddYears(ProductLifeTimeValue.Value);

                            // None gives no end date, the same result as when a lifetime field is
                            // missing.
                            case ProductLifeTime.None:
                                return null;

                            default:
                                throw new NotSupportedException($"ProductLifeTime: {ProductLifeTime.Value}");
                        }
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
