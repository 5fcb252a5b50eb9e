using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Support
{
    /// <summary>
    /// Copies of the domain's objects.
    /// </summary>
    public static class Utils
    {
        private static readonly MethodInfo _MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// A deep copy: the object's own Clone where it has one, else a copy of its fields.
        /// </summary>
        public static object Clone(object source)
        {
            return source is ICloneable cloneable ? cloneable.Clone() : CloneInstance(source);
        }

        /// <summary>
        /// A copy of the object's fields, each copied deeply in turn (an ICloneable through its own
        /// Clone); fields marked [CloneIgnore] and event handlers are left empty in the copy.
        /// </summary>
        public static object CloneInstance(object source)
        {
            return CloneInstance(source, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        private static object CloneInstance(object source, Dictionary<object, object> copies)
        {
            if (source == null)
            {
                return null;
            }

            object copy;
            if (copies.TryGetValue(source, out copy))
            {
                return copy;
            }

            copy = _MemberwiseClone.Invoke(source, null);
            copies[source] = copy;
            if (copy is Array array)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(CopyValue(array.GetValue(i), copies), i);
                }

                return copy;
            }

            for (Type type = source.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(CloneIgnoreAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        field.SetValue(copy, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                    }
                    else if (!field.FieldType.IsValueType || !field.FieldType.IsPrimitive)
                    {
                        field.SetValue(copy, CopyValue(field.GetValue(source), copies));
                    }
                }
            }

            return copy;
        }

        private static object CopyValue(object value, Dictionary<object, object> copies)
        {
            if (value == null || value is string || value is Type || value is Delegate || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value is Delegate ? null : value;
            }

            if (value is ICloneable cloneable && !(value is Array))
            {
                object copy;
                if (!copies.TryGetValue(value, out copy))
                {
                    copy = cloneable.Clone();
                    copies[value] = copy;
                }

                return copy;
            }

            return CloneInstance(value, copies);
        }

        /// <summary>
        /// The array's values joined as "1, 2, 3" (an EVFT feature's value as the fitting data
        /// keeps it); null gives null.
        /// </summary>
        public static string ConvertArrayToString(Array values)
        {
            return values == null ? null : string.Join(", ", values.Cast<object>());
        }

        /// <summary>
        /// Splits text written by ConvertArrayToString back into its values.
        /// </summary>
        public static string[] ConvertStringToArray(string value)
        {
            return value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).ToArray();
        }

        /// <summary>
        /// Two ids kept in one value (as the instrument's fitting data keeps a program's rule and
        /// its base rule): the first in the high 32 bits, the second in the low.
        /// </summary>
        public static long Combine(int first, int second)
        {
            return ((long)first << 32) | (uint)second;
        }

        /// <summary>
        /// The two ids Combine kept in one value, the first first.
        /// </summary>
        public static IEnumerable<int> Split(long value)
        {
            return new[] { (int)(value >> 32), (int)(value & 0xFFFFFFFF) };
        }
    }
}
