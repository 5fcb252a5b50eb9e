using System;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// This attribute is placed on the properties in a layout that needs to correlate symbols in firmwares.
    /// When a generic firmware is uploaded to a specific target unit,
    /// this attribute points to the correlating <see cref="LayoutItem.DisplayName"/> to find the actual values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class LayoutCorrelationAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the offset from the start of the <see cref="LayoutItem"/> of the actual start of where the variable is stored.
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Gets or sets the type of <see cref="LayoutItem"/> being correlated with.
        /// </summary>
        public Type LayoutItemType { get; set; }

        /// <summary>
        /// Gets or sets the name of the variable in the <see cref="LayoutItem"/> of <see cref="LayoutItemType"/>.
        /// </summary>
        public string PropertyName { get; set; }        
    }
}
