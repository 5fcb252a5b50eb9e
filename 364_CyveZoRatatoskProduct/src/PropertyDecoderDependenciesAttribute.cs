// <summary>
//   Defines the PropertyDecoderDependenciesAttribute type.
// </summary>
namespace CyveZo.Ratatosk.Product
{
    using System;
    using System.Linq;
    using Product.Properties;

    /// <summary>
    /// Attribute declaring the dependencies of a decoder.
    /// </summary>
    /// <remarks>
    /// Applied on a method with the <see cref="PropertyDecoderAttribute"/>, to indicate what the decoder depends on.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class PropertyDecoderDependenciesAttribute : Attribute
    {
        /// <summary>
        /// Gets an array with the names of the properties that this decoder requires to run.
        /// </summary>
        public string[] Dependencies { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyDecoderDependenciesAttribute"/> class.
        /// </summary>
        /// <param name="dependencies">An array with the names of the properties that the decoder depends on.</param>
        public PropertyDecoderDependenciesAttribute(params string[] dependencies)
        {
            // A null array is rejected. So is any array with a null or empty name.
            if (dependencies == null)
                throw new BlackboardException(Resources.DependencyMissing);
            if (dependencies.Any(string.IsNullOrEmpty))
                throw new BlackboardException(Resources.DependencyMissing);

            // The array is stored as given, not copied.
            this.Dependencies = dependencies;
        }
    }
}
