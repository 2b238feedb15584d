/*
 * Bundles a purchase record with an exception; both stay null until assigned.
 */
using System;

namespace FocusBox.Store
{
    public class CheckAlreadyBuyResult
    {
        public Exception Exception { get; set; }
        public PurchaseDto Purchase { get; set; }
    }
}
