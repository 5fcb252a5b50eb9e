/*
 * Adapts the Parse and ToString methods of ShapingCoefficients to the object-based ValueSerializer
 * interface, so the property system can read and write the text form. Serialize throws
 * InvalidCastException for any other type.
 */
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku1
{
    public class ShapingCoefficientsSerializer : ValueSerializer, IStringSerializer<ShapingCoefficients>
	{
		public new ShapingCoefficients FromString(string text)
		{
			return ShapingCoefficients.Parse(text);
		}

		public new string ToString(ShapingCoefficients instance)
		{
			return instance.ToString();
		}

		public override object Deserialize(string text)
		{
			return this.FromString(text);
		}

		public override string Serialize(object value)
		{
			return this.ToString((ShapingCoefficients)value);
		}
	}
}
