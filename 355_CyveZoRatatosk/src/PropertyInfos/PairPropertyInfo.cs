/*
 * Describes a pair of struct values written as text in the form "(first, second)". Each half is
 * parsed by the descriptor that the factory picks for its type, and validation returns the pair
 * unchanged.
 */
using System;

namespace CyveZo.Ratatosk.PropertyInfos
{
    internal class PairPropertyInfo<TFirst, TSecond> : FeaturePropertyInfo<Pair<TFirst, TSecond>>
        where TFirst : struct
        where TSecond : struct
    {
        protected override Pair<TFirst, TSecond> ValidateValue(Pair<TFirst, TSecond> value)
        {
            return value;
        }

        internal override Pair<TFirst, TSecond> TypedParse(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("value");
            }
            // Surrounding whitespace is allowed, but the brackets must be the outermost
            // characters.
            var entry = value.Trim();
            if (!entry.StartsWith("(") ||
                !entry.EndsWith(")"))
            {
                throw new FormatException("Must start and end with a bracket.");
            }
            // Empty pieces are dropped, so "(1,,2)" still yields two items.
            var items =
                entry.Substring(1, entry.Length - 2).Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            // A comma inside either value, such as in a nested pair, gives more than two pieces
            // and is rejected.
            if (items.Length != 2)
            {
                throw new FormatException("Must consist of a pair of values separated by a comma.");
            }
            // Example: for an int and double pair, "(3, 4.5)" splits into "3" and " 4.5", which
            // are trimmed and parsed with the invariant culture into 3 and 4.5.
            var first = (TFirst)FeaturePropertyInfo.CreatePropertyInfo(typeof(TFirst), null).Parse(items[0].Trim());
            var second = (TSecond)FeaturePropertyInfo.CreatePropertyInfo(typeof(TSecond), null).Parse(items[1].Trim());
            return new Pair<TFirst, TSecond>(first, second);            
        }
    }
}
