// <summary>
//   Defines the PropertyDecoderAttribute type.
// </summary>
namespace CyveZo.Ratatosk.Product
{
    using System;
    using Product.Properties;

    /// <summary>
    /// Attribute declaring a decoder of type <see cref="PropertyDecoder"/>.
    /// </summary>
    /// <remarks>
    /// Applied on a static method with the following arguments:
    /// <list type="bullet">
    /// <item>
    /// <term>arg1</term>
    /// <description>First argument can be any type, but should be compatible with the data layout.</description>
    /// </item>
    /// </list>
    /// Requirements:
    /// <list type="bullet">
    /// <item>
    /// <description>Must be static.</description>
    /// </item>
    /// <item>
    /// <description>Must be public.</description>
    /// </item>
    /// </list>
    /// </remarks>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class PropertyDecoderAttribute : Attribute
    {
        /// <summary>
        /// The name of the property that this decoder will decode for.
        /// </summary>
        private readonly string propertyName;

        /// <summary>
        /// Gets the name of the property that this decoder will decode for.
        /// </summary>
        public string PropertyName
        {
            get
            {
                return this.propertyName;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyDecoderAttribute"/> class.
        /// </summary>
        /// <param name="propertyName">Name of property being decoded.</param>
        public PropertyDecoderAttribute(string propertyName)
        {
            // A decoder must name the property it decodes; null and empty names both throw.
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentException(Resources.PropertyMustHaveName);
            
            this.propertyName = propertyName;
        }
    }
}
