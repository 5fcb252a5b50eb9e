/*
 * Maps an imported short key to the property name and type used to build an
 * AlgorithmBlackboardProperty. A null ParameterType makes ImportDataConverter skip the key.
 */
using System;

namespace CyveZo.Algorithm.Core
{
    public class ImportParameter
    {
        public ImportParameter(string shortName, string parameterName, Type parameterType)
        {
            ShortName = shortName;
            ParameterName = parameterName;
            ParameterType = parameterType;
        }

        public string ShortName { get; set; }
        public string ParameterName { get; set; }
        public Type ParameterType { get; set; }
    }
}
