/*
 * Finds a method's persistent property name from its encoder or decoder attribute, including
 * inherited attributes. It returns null when the method has neither.
 */
using System.Linq;
using System.Reflection;

using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
	public static class CommonHelpers
	{
		public static string PersistentVariableName(this MethodBase methodBase)
		{
            foreach (object sc in methodBase.GetCustomAttributes(true))
			{
				if (sc is PropertyEncoderAttribute)
                {
					// An encoder can list several names; the last one is used. An empty list makes
					// Last throw.
					return ((PropertyEncoderAttribute)sc).PropertyNames.Last();
				}
				if (sc is PropertyDecoderAttribute)
				{
					return ((PropertyDecoderAttribute)sc).PropertyName;
				}
			}
			return null;
		}
	}
}
