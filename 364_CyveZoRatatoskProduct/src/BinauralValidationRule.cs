/*
 * Wraps a reflected validation method so it can be run against a communication device.
 * IsValidationRule admits only public static methods that carry BinauralValidationRuleAttribute,
 * take one CommunicationDevice and return BinauralValidationResult. Validate invokes such a method
 * and hands back its result.
 */
using System;
using System.Linq;
using System.Reflection;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Product
{
    public class BinauralValidationRule
    {
        private readonly MethodInfo method;

        internal BinauralValidationRule(MethodInfo mi)
        {
            method = mi;
        }

        internal BinauralValidationResult Validate(CommunicationDevice communicationDevice)
        {
            
            try
            {
                // The target is null because rules are static; any exception, including one thrown
                // by the rule itself, becomes a result whose Error setter marks it invalid.
                return method.Invoke(null, new object[] { communicationDevice }) as BinauralValidationResult;
            }
            catch (Exception e)
            {
                return new BinauralValidationResult {Error = e};
            }
        }

        internal static bool IsValidationRule(MethodInfo mi)
        {
            if (mi.ReturnType != typeof (BinauralValidationResult) || !mi.IsStatic || !mi.IsPublic ||
                !mi.GetCustomAttributes(typeof (BinauralValidationRuleAttribute), false).Any())
            {
                return false;
            }
            var parameters = mi.GetParameters();
            return parameters.Length == 1 && parameters[0].ParameterType == typeof (CommunicationDevice);
        }
    }
}
