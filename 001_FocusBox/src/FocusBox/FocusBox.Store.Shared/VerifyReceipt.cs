/*
 * Holds the receipt data that DordaliaStoreClient posts as JSON for verification. It also defines
 * the response shape whose ResultToken is checked against the local hash.
 */
using System;

namespace FocusBox.Store
{
    public class VerifyReceipt
    {
        public DateTime TransactionDateUtc { get; set; }

        public string PurchaseToken { get; set; }

        public string ExternalState { get; set; }

        public string ProductKey { get; set; }

        public StoreType StoreType { get; set; }

        public DateTime? StartLifeTimeDateUtc { get; set; }

        public DateTime? EndLifeTimeDateUtc { get; set; }

        public bool IsTrialPeriod { get; set; }

        public string Region { get; set; }

        public string TransactionId { get; set; }

        public long? ProductId { get; set; }
    }

    /// <summary>
    /// ResultToken is the only field read from the verification response.
    /// </summary>
    public class VerifyReceiptResponseDto
    {
        public string ResultToken { get; set; }
    }
}
