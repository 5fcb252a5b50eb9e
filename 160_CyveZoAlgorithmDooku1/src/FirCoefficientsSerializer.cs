/*
 * Adapts FirCoefficients to the ValueSerializer and IStringSerializer contracts. The object-based
 * Serialize and Deserialize forward to the typed ToString and FromString, which call the class's
 * own ToString and Parse.
 */
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku1
{
    public class FirCoefficientsSerializer : ValueSerializer, IStringSerializer<FirCoefficients>
    {
        public FirCoefficients FromString(string text)
        {
            return FirCoefficients.Parse(text);
        }

        public string ToString(FirCoefficients instance)
        {
            return instance.ToString();
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            return ToString((FirCoefficients) value);
        }
    }
}
