/*
 * Adapts FilterCoefficients to the ValueSerializer and IStringSerializer contracts. The
 * object-based Serialize and Deserialize forward to the typed ToString and FromString, which call
 * the class's own ToString and Parse.
 */
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku1
{
    public class FilterCoefficientsSerializer : ValueSerializer, IStringSerializer<FilterCoefficients>
    {
        public FilterCoefficients FromString(string text)
        {
            return FilterCoefficients.Parse(text);
        }

        public string ToString(FilterCoefficients instance)
        {
            return instance.ToString();
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            return ToString((FilterCoefficients) value);
        }
    }
}
