/*
 * Pairs one store product with an exception; both stay null until assigned.
 */
using System;

namespace FocusBox.Store
{
    public class GetProductDetailsResult
    {
        public Exception Exception { get; set; }
        public ProductStore Product { get; set; }
    }
}
