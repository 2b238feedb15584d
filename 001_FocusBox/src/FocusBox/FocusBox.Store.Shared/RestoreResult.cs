/*
 * Reports a restore with its success flag, any exception, and the restored and total purchase
 * counts.
 */
using System;

namespace FocusBox.Store
{
    public class RestoreResult
    {
        public Exception Exception { get; set; }

        public bool IsSuccess { get; set; }

        public int RestoredPurchasesCount { get; set; }

        public int TotalPurchasesCount { get; set; }
    }
}
