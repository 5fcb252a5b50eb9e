using CyveZo.Ratatosk.Core.Properties;
using CyveZo.Ratatosk.PropertyInfos;
using System;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// A string serializer for triples.
    /// </summary>
    /// <typeparam name="TFirst">
    /// The type param of the first value.
    /// </typeparam>
    /// <typeparam name="TSecond">
    /// The type param of the second value.
    /// </typeparam>
    /// <typeparam name="TThird">
    /// The type param of the third value.
    /// </typeparam>
    public class TripleSerializer<TFirst, TSecond, TThird> : IStringSerializer<Triple<TFirst, TSecond, TThird>>
        where TFirst : struct
        where TSecond : struct
        where TThird : struct
    {
        public Triple<TFirst, TSecond, TThird> FromString(string text)
        {
            if (string.IsNullOrEmpty(text)) throw new ArgumentException("text");

            var trimmedText = text.Trim();
            if (!trimmedText.StartsWith("(") || !trimmedText.EndsWith(")"))
                throw new FormatException(Resources.TuplesMustStartEndWithBracket);

            // As with pairs, all spaces are stripped and exactly three ';'-separated parts are
            // required.
            var vals = trimmedText.Substring(1, trimmedText.Length - 2).Replace(" ", "").Split(';');

            if (vals.Length != 3)
                throw new FormatException(Resources.TupleValuesMustUseSemiColon);

            var t = (TFirst)FeaturePropertyInfo.CreatePropertyInfo(typeof(TFirst), null).Parse(vals[0].Trim());
            var s = (TSecond)FeaturePropertyInfo.CreatePropertyInfo(typeof(TSecond), null).Parse(vals[1].Trim());
            var fourth = (TThird)FeaturePropertyInfo.CreatePropertyInfo(typeof(TThird), null).Parse(vals[2].Trim());

            return new Triple<TFirst, TSecond, TThird> { First = t, Second = s, Third = fourth };
        }

        public string ToString(Triple<TFirst, TSecond, TThird> instance)
        {
            // The current culture is used here, unlike the pair serializer, so numeric text may
            // differ between machines.
            return string.Format("({0}; {1}; {2})", instance.First, instance.Second, instance.Third);
        }
    }
}
