/*
 * Event data and delegate used to announce that product visibility changed; the product list may
 * be null.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse.DomainSupport
{
    public class ProductVisibilityChangedEventArgs : EventArgs
    {
        public ProductVisibilityChangedEventArgs(List<Product> products = null)
        { Products = products; }

        public List<Product> Products { get; set; }
    }

    public delegate void ProductVisibilityChangedEventHandler(ProductVisibilityChangedEventArgs e);
}
