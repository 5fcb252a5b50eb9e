using System;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Each method takes at most one of these, and subclasses do not inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class ForeignEntityEncoderAttribute : Attribute
    {
        #region public properties

        /// <summary>
        /// Gets the Entity names.
        /// </summary>
        public string[] EntityNames { get; private set; }

        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="ForeignEntityEncoderAttribute"/> class.
        /// </summary>
        /// <param name="entityNames">The parameter entityNames.</param>
        public ForeignEntityEncoderAttribute(params string[] entityNames)
        {
            // A null or empty list throws ArgumentNullException, even when the list is only empty.
            if (entityNames == null || entityNames.Length == 0)
                throw new ArgumentNullException("entityNames");

            if (entityNames.Any(p => string.IsNullOrEmpty(p)))
                throw new ArgumentException(Ratatosk.Product.Properties.Resources.PropertyMustHaveName);

            // The names are copied so that later changes to the caller's array do not affect the
            // attribute.
            this.EntityNames = entityNames.ToArray();
        }
    }
}
