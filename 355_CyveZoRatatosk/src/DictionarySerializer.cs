/*
 * Converts dictionaries to and from text by treating each entry as a pair. Writing turns the
 * entries into a pair array for the array string serializer. Reading strips the outer braces, cuts
 * the body into pair texts and parses each with the shared pair serializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Core.Properties;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// A string serializer for dictionaries.
    /// </summary>
    /// <typeparam name="T">
    /// The type param of the dictionary keys.
    /// </typeparam>
    /// <typeparam name="S">
    /// The type param of the dictionary values.
    /// </typeparam>
    public class DictionarySerializer<T, S> : ValueSerializer, IStringSerializer<Dictionary<T, S>>
    {
        /// <summary>
        /// Shared by both directions, so keys and values are written and read in the same pair
        /// format.
        /// </summary>
        private readonly PairSerializer<T, S> pairSerializer = new PairSerializer<T, S>();

        public string ToString(Dictionary<T, S> instance)
        {
            return ArrayStringSerializer<Pair<T, S>>.ToString(instance.Select(x => new Pair<T, S> { First = x.Key, Second = x.Value }).ToArray(), pairSerializer);
        }

        public Dictionary<T, S> FromString(string text)
        {
            if (string.IsNullOrEmpty(text)) throw new ArgumentNullException("text");

            if (!text.Trim().StartsWith("{") || !text.Trim().EndsWith("}"))
                throw new FormatException("Must be enclosed in curly braces.");

            // Each ")," becomes ")),", so splitting on ")," leaves every pair with its closing
            // bracket: "(1; 2),(3; 4)" becomes "(1; 2)),(3; 4)" and splits into "(1; 2)" and "(3;
            // 4)". "{}" gives no entries and an empty dictionary, and a repeated key makes
            // ToDictionary throw.
            return
                text.Trim().Substring(1, text.Trim().Length - 2).Replace("),", ")),")
                    .Split(new[] { "),", }, StringSplitOptions.RemoveEmptyEntries).Select(r => pairSerializer.FromString(r))
                    .Select(v => new KeyValuePair<T, S>(v.First, v.Second)).ToDictionary(p => p.Key, p => p.Value);
        }

        // from ValueSerializer
        public override string Serialize(object value)
        {
            return ToString((Dictionary<T, S>)value);
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }
    }
}
