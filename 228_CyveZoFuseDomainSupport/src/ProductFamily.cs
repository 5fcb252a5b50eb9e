/*
 * Serializable group of products with a name, private-label flag, bitmap path and market index.
 * Visibility is computed from the products, and products are found by ID through the indexer.
 * Products can be changed in place but the list itself is never replaced from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace CyveZo.Fuse.DomainSupport
{
    [Serializable]
    public class ProductFamily : DomainBase
    {
        public static class ProductFamilyPropertyNameKeys
        {
            #region Public Fields

            public const string IsVisible = "IsVisible";

            #endregion Public Fields
        }
        #region Constructor
        public ProductFamily()
        {
            this.BitmapPath = string.Empty;
            Products = new List<Product>();
        }
        #endregion
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public bool IsPrivateLabel { get; set; }

        public List<Product> Products { get; private set; }

        /// <summary>
        /// Marked XmlIgnore, so XML serialization neither writes nor reads it; after deserializing
        /// it keeps the empty string set by the constructor.
        /// </summary>
        [XmlIgnore]
        public string BitmapPath { get; set; }
        public long MarketFamilyIndex { get; set; }

        /// <summary>
        /// True when at least one product is visible; a family with no products counts as hidden.
        /// </summary>
        public bool IsVisible { get => Products.Any(p => p.IsVisible); }

        public Product this[string key]
        {
            get
            {
                // Returns null when no product has this ID; SingleOrDefault throws
                // InvalidOperationException if two or more products share it.
                return Products.SingleOrDefault(p => p.ProductID == key);
            }
        }

        public override string ToString()
        {
            return Name;
        }

        
    }
}
