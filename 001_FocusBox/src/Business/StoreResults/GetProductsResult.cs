/*
 * Store call result carrying the product list the store returned.
 */
using System.Collections.Generic;

namespace FocusBox.Store.StoreResults
{
    public class GetProductsResult : StoreResult
    {
        public ICollection<ProductStore> Products { get; set; }
    }
}
