/*
 * Describes converting a product into a target product: the target, a name, a reconfigure state
 * and whether the conversion is quick or full. Type starts as Full and is set from rule text
 * through SetConversionType. Clone copies the members into a new instance without deep-copying the
 * target product.
 */
using System;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainSupport
{
    public enum ProductConversionType
    {
        Quick,
        Full
    }
    public class ProductConversion : ICloneable
    {
        public Product Target { get; set; }
        public ObjectName Name { get; set; }
        public ProductConversionType Type { get; set; }
        public ReconfigureStates ReconfigureState { get; set; }

        public ProductConversion()
            : base()
        {
            Type = ProductConversionType.Full;
        }
        public void SetConversionType(string type)
        {
            // Only the exact, case-sensitive strings "Quick" or "true" select Quick; anything
            // else, including null or "quick", gives Full.
            if (type == ProductConversionType.Quick.ToString() || type == "true") // "true" value for legacy rules
            {
                Type = ProductConversionType.Quick;
            }
            else
            {
                Type = ProductConversionType.Full;
            }
        }

        #region ICloneable Members

        public object Clone()
        {
            // A shallow copy: the clone refers to the same Target product object as this one.
            return new ProductConversion()
            {
                Name = this.Name,
                Type = this.Type,
                ReconfigureState = this.ReconfigureState,
                Target = this.Target
            };

        }

        #endregion
    }
}
