using System;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Declares a validator: a public static method that takes the values of the named properties, in order, and
    /// throws <see cref="PropertyValidationException"/> when they are not allowed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class PropertyValidatorAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the names of the properties whose values the validator takes.
        /// </summary>
        public string[] PropertyNames { get; set; }

        /// <summary>
        /// Gets or sets the first property name, for a validator of a single property.
        /// </summary>
        public string PropertyName
        {
            get { return PropertyNames.FirstOrDefault(); }
            set { PropertyNames = new[] { value }; }
        }

        public PropertyValidatorAttribute()
        {
            PropertyNames = new string[0];
        }

        public PropertyValidatorAttribute(params string[] propertyNames)
        {
            PropertyNames = propertyNames ?? new string[0];
        }
    }
}
