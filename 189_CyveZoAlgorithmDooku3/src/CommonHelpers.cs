using System.Linq;
using System.Reflection;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    public static class CommonHelpers
    {
        /// <summary>
        /// The blackboard property an encoder or decoder method is bound to by its attribute: the
        /// persistent variable of that property carries its name. Null for a method with neither.
        /// </summary>
        public static string PersistentVariableName(MethodBase methodBase)
        {
            foreach (object attribute in methodBase.GetCustomAttributes(true))
            {
                if (attribute is PropertyEncoderAttribute)
                {
                    return ((PropertyEncoderAttribute)attribute).PropertyNames.Last();
                }
                if (attribute is PropertyDecoderAttribute)
                {
                    return ((PropertyDecoderAttribute)attribute).PropertyName;
                }
            }
            return null;
        }
    }
}
