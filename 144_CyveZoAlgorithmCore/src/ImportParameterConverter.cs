/*
 * Parses the text value of an imported pair with the invariant culture and wraps the result in an
 * AlgorithmBlackboardProperty, under the mapping's ParameterName and ParameterType. Arrays are
 * written as braced, comma-separated lists, which GetStrings splits before each item is parsed.
 * Parse failures come out as the exceptions System.Convert throws.
 */
using System.Collections.Generic;
using System.Globalization;

namespace CyveZo.Algorithm.Core
{
    public static class ImportParameterConverter
    {
        public static AlgorithmBlackboardProperty GetInt(KeyValuePair<string, string> kv, ImportParameter par)
        {
            var result = System.Convert.ToInt32(kv.Value, CultureInfo.InvariantCulture);
            return new AlgorithmBlackboardProperty(par.ParameterName, result, par.ParameterType);
        }

        public static AlgorithmBlackboardProperty GetSingle(KeyValuePair<string, string> kv, ImportParameter par)
        {
            // The text is parsed as a float and then widened into the double that Value holds.
            double result = System.Convert.ToSingle(kv.Value, CultureInfo.InvariantCulture.NumberFormat);
            return new AlgorithmBlackboardProperty(par.ParameterName, result, par.ParameterType);
        }

        public static AlgorithmBlackboardProperty GetDouble(KeyValuePair<string, string> kv, ImportParameter par)
        {
            var result = System.Convert.ToDouble(kv.Value, CultureInfo.InvariantCulture.NumberFormat);
            return new AlgorithmBlackboardProperty(par.ParameterName, result, par.ParameterType);
        }

        public static AlgorithmBlackboardProperty GetIntArray(KeyValuePair<string, string> kv, ImportParameter par)
        {
            var values = GetStrings(kv.Value);

            // The result has one element per item in the list, so "{1, 2,3}" gives {1, 2, 3}.
            var result = new int[values.GetLength(0)];
            for (var i = 0; i < values.GetLength(0); i++)
            {
                result[i] = System.Convert.ToInt32(values[i], CultureInfo.InvariantCulture);
            }
            return new AlgorithmBlackboardProperty(par.ParameterName, result, par.ParameterType);
        }

        public static AlgorithmBlackboardProperty GetDoubleArray(KeyValuePair<string, string> kv, ImportParameter par)
        {
            var values = GetStrings(kv.Value);

            var result = new double[values.GetLength(0)];
            for (var i = 0; i < values.GetLength(0); i++)
            {
                result[i] = System.Convert.ToDouble(values[i], CultureInfo.InvariantCulture.NumberFormat);
            }
            return new AlgorithmBlackboardProperty(par.ParameterName, result, par.ParameterType);
        }

        /// <summary>
        /// The text must start with '{' and end with '}', otherwise this throws. "{1, 2,3}" loses
        /// its braces, splits at each comma and trims to "1", "2", "3". "{}" gives a single empty
        /// string, and "{1,,2}" gives an empty middle item.
        /// </summary>
        private static string[] GetStrings(string data)
        {
            if (data.StartsWith("{", System.StringComparison.Ordinal) && data.EndsWith("}", System.StringComparison.Ordinal))
            {
                var inner = data.Remove(0, 1);
                var strValues = inner.Remove(inner.Length - 1, 1).Split(',');
                var values = new string[strValues.GetLength(0)];

                for (var i = 0; i < strValues.GetLength(0); i++)
                {
                    values[i] = strValues[i].Trim();
                }

                return values;
            }

            throw new ImportParameterConverterException($@"Badly formatted array data: {data}");
        }
    }
}
