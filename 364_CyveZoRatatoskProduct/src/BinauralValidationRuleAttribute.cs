using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Attribute used for marking a firmware file binaural validation method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class BinauralValidationRuleAttribute : System.Attribute
    {
    }
}
