/*
 * Reads and writes a pair as "(first; second)". The first value is written with its own ToString
 * and parsed through a property info for its type. The second value goes both ways through the
 * value serializer registered or created for its type.
 */
using CyveZo.Ratatosk.Core.Properties;
using CyveZo.Ratatosk.PropertyInfos;

using System;
using System.Globalization;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// A string serializer for pairs.
    /// </summary>
    /// <typeparam name="T">
    /// The type param of the first value.
    /// </typeparam>
    /// <typeparam name="S">
    /// The type param of the second value.
    /// </typeparam>
    public class PairSerializer<T, S> : ValueSerializer, IStringSerializer<Pair<T, S>>
    {
        public string ToString(Pair<T, S> instance)
        {
            // Only the second value passes through CreateSerializer, so an enum or a registered
            // type gets its own format there; the first is formatted under the invariant culture.
            return string.Format(CultureInfo.InvariantCulture, "({0}; {1})", instance.First, CreateSerializer(typeof(S)).Serialize(instance.Second));
        }

        public Pair<T, S> FromString(string text)
        {
            if (string.IsNullOrEmpty(text)) throw new ArgumentException("text");

            var trimmedText = text.Trim();
            if (!trimmedText.StartsWith("(") || !trimmedText.EndsWith(")"))
                throw new FormatException(Resources.TuplesMustStartEndWithBracket);

            // All spaces are removed before splitting, so "(1; 2)" gives "1" and "2"; a value that
            // holds a semicolon or a space cannot be kept intact.
            var vals = trimmedText.Substring(1, trimmedText.Length - 2).Replace(" ", "").Split(';');

            if (vals.Length != 2)
                throw new FormatException(Resources.TupleValuesMustUseSemiColon);

            var t = (T)FeaturePropertyInfo.CreatePropertyInfo(typeof(T), null).Parse(vals[0].Trim());

            var ser = CreateSerializer(typeof(S));
            if (ser == null)
                throw new InvalidOperationException(string.Format("Could not create serializer for type {0}", typeof(S)));
            var val = ser.Deserialize(vals[1].Trim());

            // The numeric serializers return null for empty text, so "(1;)" with an int second
            // value ends here instead of failing in the cast below.
            if (val == null && typeof(S).IsValueType)
                throw new InvalidOperationException(string.Format("Cannot convert null to value type {0}", typeof(S)));

            var s = (S)val;

            return new Pair<T, S>(t, s);
        }

        // from ValueSerializer
        public override string Serialize(object value)
        {
            return ToString((Pair<T, S>)value);
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }
    }
}
