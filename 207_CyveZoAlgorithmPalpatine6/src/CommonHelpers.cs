/*
 * Returns the persisted property name from a method's encoder attribute (its last property name)
 * or decoder attribute. The first matching attribute wins, and null means neither is present. Only
 * the exact attribute types match, not subclasses.
 */
using System.Linq;
using System.Reflection;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
    public static class CommonHelpers
    {
        public static string PersistentVariableName(MethodBase methodBase)
        {
            foreach (var attribute in methodBase.GetCustomAttributes(true))
            {
                if (attribute.GetType() == typeof(PropertyEncoderAttribute))
                    return (attribute as PropertyEncoderAttribute).PropertyNames.Last();

                if (attribute.GetType() == typeof(PropertyDecoderAttribute))
                    return (attribute as PropertyDecoderAttribute).PropertyName;
            }
            return null;
        }
    }
}
