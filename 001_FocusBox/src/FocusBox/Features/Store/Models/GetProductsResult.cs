/*
 * Holds a product list and an exception; the list starts null, not empty.
 */
using System;
using System.Collections.Generic;

namespace FocusBox.Store
{
    public class GetProductsResult
    {
        public List<ProductStore> Products { get; set; }
        public Exception Exception { get; set; }
    }
}
