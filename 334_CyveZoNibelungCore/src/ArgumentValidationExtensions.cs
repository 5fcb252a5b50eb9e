/*
 * Returns the reference unchanged when it is not null, so the check fits inside an assignment;
 * null throws ArgumentNullException naming paramName.
 */
using System;

namespace CyveZo.Nibelung.Core
{
    internal static class ArgumentValidationExtensions
    {
        public static T ThrowIfNull<T>(this T obj, string paramName) where T : class
        {
            if (obj == null)
            {
                throw new ArgumentNullException(paramName);
            }

            return obj;
        }
    }
}
