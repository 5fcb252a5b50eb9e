using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Provides methods for getting description for Enum type
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <param name="value">The value.</param>
        public static string GetDescription(this Enum value)
        {
            // Without a DisplayAttribute the enum name is returned; a null value returns null.
            DisplayAttribute attribute = value?.GetType()
                .GetRuntimeField(value.ToString())
                .GetCustomAttributes(typeof(DisplayAttribute), false)
                .SingleOrDefault() as DisplayAttribute;

            return attribute != null ? attribute.Description : value?.ToString();
        }

        /// <summary>
        /// Gets the enum from description.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <param name="enumType">The enum type.</param>
        /// <exception cref="System.ArgumentException">The value '{ description}' does not match a valid enum name or description.</exception>
        public static int GetEnumFromDescription(string description, Type enumType)
        {
            // Matches Description only, not the enum name, despite the exception text; the cast to
            // int assumes an int-backed enum.
            foreach (var fieldInfo in enumType?.GetFields())
            {
                if (Attribute.GetCustomAttribute(fieldInfo, typeof(DisplayAttribute)) is DisplayAttribute attribute)
                {
                    if (attribute.Description == description)
                        return (int)fieldInfo.GetValue(null);
                }
            }
            throw new ArgumentException($"The value '{description}' does not match a valid enum name or description.");
        }
    }
}
