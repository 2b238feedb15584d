/*
 * Records one store transaction by id, product key, status and region, with a UTC transaction time
 * and an optional lifetime-start time.
 */
using System;

namespace FocusBox.Store
{
    public class PurchaseStore
    {
        public string TransactionId { get; set; }
        public string ProductKey { get; set; }
        public string Status { get; set; }
        public string Region { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public DateTime? StartLifeTimeDateUtc { get; set; }
    }
}
