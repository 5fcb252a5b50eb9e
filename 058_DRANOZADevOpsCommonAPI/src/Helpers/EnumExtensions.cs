/*
 * Reads the Display attribute names of enum members through reflection and falls back to the
 * member name when a member has none. GetDisplayName handles a single value. GetDisplayNames lists
 * one or more names per member of a whole enum type. GetValues returns the typed values of an
 * enum.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace DRANOZA.DevOps.Common.API.Helpers
{
    public static class EnumExtensions
    {
        public static string GetDisplayName(this Enum enumValue)
        {
            var memStr = GetDisplayAttribute(enumValue);
            if (memStr == null)
            {
                // A value that matches no named member, such as (UpdateType)7, has no field, so
                // its ToString result "7" is returned.
                return enumValue.ToString();
            }
            else
            {
                return memStr.Name;
            }
        }

        private static DisplayAttribute GetDisplayAttribute(object value)
        {

            Type type = value.GetType();
            if (!type.IsEnum)
            {
                throw new ArgumentException(string.Format("Type {0} is not an enum", type));
            }

            // Get the enum field.
            var field = type.GetField(value.ToString());
            if (field == null)
            {
                return null;
            }

            return field.GetCustomAttribute<DisplayAttribute>();
        }

        public static IEnumerable<T> GetValues<T>()
        {
            // Enum.GetValues throws ArgumentException when T is not an enum type.
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        /// <summary>
        /// Names come in Enum.GetNames order, sorted by value, so UpdateType gives "Unknown",
        /// "WebUpdate", "MarketUpdate".
        /// </summary>
        public static List<string> GetDisplayNames(Type enumType)
        {
            List<string> listOfNames = new List<string>();

            foreach (string value in Enum.GetNames(enumType))
            {
                var attrs = enumType.GetField(value)
                                    .GetCustomAttributes(typeof(DisplayAttribute), true);
                // A member without a Display attribute contributes its own name, so
                // BrandAbbreviation yields its codes unchanged.
                if (attrs.Length == 0)
                {
                    listOfNames.Add(value);
                }
                foreach (DisplayAttribute attr in attrs)
                {
                    listOfNames.Add(attr.Name);
                }
            }

            return listOfNames;
        }
    }
}
