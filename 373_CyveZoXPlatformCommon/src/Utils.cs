using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Small helpers shared by the patient models and fitting rules.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Whole calendar months from <paramref name="from"/> to <paramref name="to"/>; a month counts once its day is reached.
        /// </summary>
        public static int MonthsBetween(DateTime from, DateTime to)
        {
            int months = (to.Year - from.Year) * 12 + to.Month - from.Month;
            if (to.Day < from.Day)
            {
                months--;
            }

            return months;
        }

        /// <summary>
        /// A deep copy of <paramref name="source"/> (its own Clone), or null.
        /// </summary>
        public static object Clone(ICloneable source)
        {
            return source?.Clone();
        }

        /// <summary>
        /// A deep copy of <paramref name="source"/>: its own Clone where it has one, else a copy
        /// made through XML serialization of its type; null for null.
        /// </summary>
        public static object Clone(object source)
        {
            if (source == null)
            {
                return null;
            }
            if (source is ICloneable cloneable)
            {
                return cloneable.Clone();
            }
            var ownClone = source.GetType().GetMethod("Clone", Type.EmptyTypes);
            if (ownClone != null)
            {
                return ownClone.Invoke(source, null);
            }
            var serializer = new System.Xml.Serialization.XmlSerializer(source.GetType());
            using (var stream = new System.IO.MemoryStream())
            {
                serializer.Serialize(stream, source);
                stream.Position = 0;
                return serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// A new list holding a copy of each item that clones itself (other items are shared), or null.
        /// </summary>
        public static object Clone<T>(List<T> source)
        {
            return source?.Select(item => item is ICloneable cloneable ? (T)cloneable.Clone() : item).ToList();
        }

        /// <summary>
        /// A new list of the element-wise sums, as long as the shorter list.
        /// </summary>
        public static List<double> Add(this List<double> source, List<double> other)
        {
            return source.Zip(other, (a, b) => a + b).ToList();
        }

        /// <summary>
        /// A new list of the element-wise differences, as long as the shorter list.
        /// </summary>
        public static List<double> Subtract(this List<double> source, List<double> other)
        {
            return source.Zip(other, (a, b) => a - b).ToList();
        }

        /// <summary>
        /// The array's values joined as "1, 2, 3"; null gives null.
        /// </summary>
        public static string ConvertArrayToString(int[] values)
        {
            return values == null ? null : string.Join(", ", values);
        }

        /// <summary>
        /// Splits text written by <see cref="ConvertArrayToString"/> back into its values.
        /// </summary>
        public static string[] ConvertStringToArray(this string value)
        {
            return value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).ToArray();
        }
    }
}
