/*
 * Base for the store results; IsSuccess is true exactly when Exception is null.
 */
using System;

namespace FocusBox.Store.StoreResults
{
    public abstract class StoreResult
    {
        public Exception Exception { get; set; }

        public bool IsSuccess => Exception == null;
    }
}
