using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Declares an encoder of type <see cref="PropertyEncoder"/>: a public static method that takes the values of
    /// the named properties, in order, and writes them into the device memory.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class PropertyEncoderAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the names of the properties whose values the encoder takes.
        /// </summary>
        public string[] PropertyNames { get; set; }

        public PropertyEncoderAttribute()
        {
            PropertyNames = new string[0];
        }

        public PropertyEncoderAttribute(params string[] propertyNames)
        {
            PropertyNames = propertyNames ?? new string[0];
        }
    }
}
