using System;
using System.Linq;
using System.Reflection;

namespace CyveZo.XPlatform.BleIdentifier.Helpers
{
    /// <summary>
    /// The attribute helper.
    /// </summary>
    internal static class AttributeHelper
    {
        /// <summary>
        /// Gets the <see cref="Attribute"/> associated to the corresponding <see cref="Enum"/> value.
        /// </summary>
        /// <returns>The <see cref="Attribute"/>.</returns>
        /// <param name="value">The <see cref="Enum"/> value.</param>
        /// <typeparam name="T">The <see cref="Attribute"/> type.</typeparam>
        internal static T GetAttribute<T>(this Enum value) where T : Attribute
        {
            var type = value.GetType();
            // Attributes sit on the enum's named field, so the value is first mapped to its member
            // name. A value with no named member has no field to read.
            var name = Enum.GetName(type, value);

            return type.GetTypeInfo()
                .GetDeclaredField(name)
                .GetCustomAttributes(false)
                .OfType<T>()
                .SingleOrDefault();
        }
    }
}
