using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Handles serialization of arrays with element type T: "{1,2,3}" for one dimension,
    /// "{{1,2},{3,4}}" for two, each element in the text form of its value serializer.
    /// </summary>
    /// <typeparam name="T">
    /// The element type of the array.
    /// </typeparam>
    public static class ArrayStringSerializer<T>
    {
        public static string ToString(T[] array)
        {
            var serializer = ValueSerializer.CreateSerializer(typeof(T));
            return ToString(array, v => serializer.Serialize(v));
        }

        public static string ToString(T[,] array)
        {
            if (array == null)
            {
                return "{}";
            }
            var rows = Enumerable.Range(0, array.GetLength(0)).Select(i => ToString(ArrayHelper.FetchRow(array, i)));
            return "{" + string.Join(",", rows) + "}";
        }

        public static string ToString(T[] array, IStringSerializer<T> serializer)
        {
            return ToString(array, serializer.ToString);
        }

        public static string ToString(T[,] array, IStringSerializer<T> serializer)
        {
            if (array == null)
            {
                return "{}";
            }
            var rows = Enumerable.Range(0, array.GetLength(0)).Select(i => ToString(ArrayHelper.FetchRow(array, i), serializer));
            return "{" + string.Join(",", rows) + "}";
        }

        /// <summary>
        /// Returns a T[] for one-dimensional text and a T[,] for two-dimensional text.
        /// </summary>
        public static Array FromString(string text)
        {
            var serializer = ValueSerializer.CreateSerializer(typeof(T));
            return FromString(text, s => (T)serializer.Deserialize(s));
        }

        public static T[] FromString(string text, IStringSerializer<T> serializer)
        {
            return (T[])FromString(text, serializer.FromString);
        }

        private static string ToString(T[] array, Func<T, string> toString)
        {
            if (array == null)
            {
                return "{}";
            }
            return "{" + string.Join(",", array.Select(toString)) + "}";
        }

        private static Array FromString(string text, Func<string, T> fromString)
        {
            if (string.IsNullOrEmpty(text)) throw new ArgumentException("text");

            var items = SplitBraces(text);
            if (items.Count > 0 && items[0].StartsWith("{"))
            {
                var rows = items.Select(r => SplitBraces(r).Select(fromString).ToArray()).ToArray();
                var columns = rows[0].Length;
                if (rows.Any(r => r.Length != columns))
                {
                    throw new FormatException(Core.Properties.Resources.ProductOfLengthsMustMatch);
                }
                var matrix = new T[rows.Length, columns];
                for (var i = 0; i < rows.Length; i++)
                {
                    for (var j = 0; j < columns; j++)
                    {
                        matrix[i, j] = rows[i][j];
                    }
                }
                return matrix;
            }
            return items.Select(fromString).ToArray();
        }

        /// <summary>
        /// Splits "{a,b,{c,d}}" into "a", "b" and "{c,d}": only commas outside inner braces and
        /// brackets separate items.
        /// </summary>
        private static List<string> SplitBraces(string text)
        {
            var trimmedText = text.Trim();
            if (!trimmedText.StartsWith("{") || !trimmedText.EndsWith("}"))
                throw new FormatException("Must start and end with curly braces.");

            var inner = trimmedText.Substring(1, trimmedText.Length - 2);
            var items = new List<string>();
            if (inner.Trim().Length == 0)
            {
                return items;
            }
            var depth = 0;
            var start = 0;
            for (var i = 0; i < inner.Length; i++)
            {
                var c = inner[i];
                if (c == '{' || c == '(') depth++;
                else if (c == '}' || c == ')') depth--;
                else if (c == ',' && depth == 0)
                {
                    items.Add(inner.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            // A comma before the closing brace ends the list: it adds no empty item (the DfsModes
            // defaults of 147 and 178 end so).
            var last = inner.Substring(start).Trim();
            if (last.Length != 0)
            {
                items.Add(last);
            }
            return items;
        }
    }
}
