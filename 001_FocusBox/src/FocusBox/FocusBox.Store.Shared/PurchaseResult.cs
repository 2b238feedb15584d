/*
 * Reports a purchase attempt's status, its success flag and any exception.
 */
using System;

namespace FocusBox.Store
{
    public class PurchaseResult
    {
        public PurchaseStatus PurchaseStatus { get; set; }

        public Exception Exception { get; set; }

        public bool IsSuccess { get; set; }
    }
}
