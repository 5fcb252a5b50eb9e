using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// The adapter is the "Middleware" acting between the actual protocol commands and 
    /// the generic hearing instrument properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AdapterAttribute : Attribute
    {
        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        /// <value>The name of the property.</value>
        public string PropertyName { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdapterAttribute"/> class.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        public AdapterAttribute(string propertyName)
        {
            // Null or empty names are rejected when the attribute is constructed. The exception's
            // parameter-name argument receives the offending value rather than a parameter name.
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("Property name cannot be empty", propertyName);
            }

            PropertyName = propertyName;
        }
    }
}
