/*
 * A class attribute holding a non-empty list of property names. A null or empty list throws
 * ArgumentNullException, and any null or empty name throws ArgumentException. PropertyNames
 * returns the stored array itself.
 */
using System;
using System.Linq;

namespace CyveZo.Algorithm.Core
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ModelDataPropertiesAttribute : Attribute
    {
        private readonly string[] _propertyNames;

        public ModelDataPropertiesAttribute(params string[] propertyNames)
        {
            if (propertyNames == null || propertyNames.Length == 0)
            {
                throw new ArgumentNullException(nameof(propertyNames));
            }

            if (propertyNames.Any(string.IsNullOrEmpty))
            {
                throw new ArgumentException(@"The propery must have paramters");
            }

            _propertyNames = propertyNames;
        }

        public string[] PropertyNames => _propertyNames;
    }
}
