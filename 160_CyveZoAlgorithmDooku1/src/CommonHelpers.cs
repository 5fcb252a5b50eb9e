using System.Linq;
using System.Reflection;

using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
	/// <summary>
	/// Reflection helpers shared across the platform layer.
	/// </summary>
	public static class CommonHelpers
	{
		/// <summary>
		/// Get the Persistent variable name for calibration/configuration from PropertyEncoder OR PropertyDecoder attributes.
		/// </summary>
		public static string PersistentVariableName(MethodBase methodBase)
		{
			// ReSharper disable once LoopCanBeConvertedToQuery
			foreach (var attr in methodBase.GetCustomAttributes(true))
			{
				// An encoder attribute may list several names, and the last one is taken as the
				// persistent one. The first matching attribute in enumeration order wins. If
				// neither attribute is present, the method returns null.
				if (attr is PropertyEncoderAttribute encoderAttribute)
					return encoderAttribute.PropertyNames.Last();

				if (attr is PropertyDecoderAttribute decoderAttribute)
					return decoderAttribute.PropertyName;
			}

			return null;
		}
	}
}
