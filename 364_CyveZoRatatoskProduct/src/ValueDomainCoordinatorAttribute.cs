using System;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Used for declaring declarative value domain coordinators. The methods decorated
    /// with this attribute must return an IEnumerable of strings, and must be static.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class ValueDomainCoordinatorAttribute : Attribute
    {
        /// <summary>
        /// The name of the property whose value domain should be coordinated.
        /// </summary>
        public string PropertyName { get; private set; }

        /// <summary>
        /// The properties that drives the value domain coordination. At least one must be specified.
        /// </summary>
        public string[] DependentProperties { get; private set; }

        /// <summary>
        /// Constructs a new instance of <see cref="ValueDomainCoordinatorAttribute"/>.
        /// </summary>
        /// <param name="properties">An array with names of properties driving this value domain coordination,
        /// and the first element in the array must be the one that the value domain should be controlled for.
        /// That is the ordering of the properties matters for the method attributed.</param>
        public ValueDomainCoordinatorAttribute(params string[] properties)
        {
            // For example, ("A", "B", "C") coordinates A from B and C. A single name is rejected
            // because at least one driving property is required.
            if (properties == null || properties.Length < 2 || properties.Any(string.IsNullOrEmpty))
                throw new ArgumentException("A ValueDomainCoordinator must specify at least two parameters and none of these must be empty.");

            PropertyName = properties[0];
            DependentProperties = properties.Skip(1).ToArray();
        }
    }
}
