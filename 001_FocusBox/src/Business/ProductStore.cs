/*
 * Holds one product as a store lists it, with its title, description, type and price kept as plain
 * strings.
 */
using System;

namespace FocusBox.Store
{
    public class ProductStore
    {
        public StoreType StoreType { get; set; }
        public string ProductKey { get; set; }
        public string ProductId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string Price { get; set; }
    }
}
