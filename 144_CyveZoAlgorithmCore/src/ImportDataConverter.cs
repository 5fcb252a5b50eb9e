/*
 * Turns one imported key/value text pair into an AlgorithmBlackboardProperty. The key is looked up
 * by ShortName in Mapping, and the entry's ParameterType picks the ImportParameterConverter method
 * that parses the value. Mapping must be set before ToProperty is called.
 */
using System.Collections.Generic;

namespace CyveZo.Algorithm.Core
{
    public class ImportDataConverter
    {
        private List<ImportParameter> _mapping;

        public List<ImportParameter> Mapping
        {
            get { return _mapping; }
            set
            {
                _mapping = value;
            }
        }

        public virtual AlgorithmBlackboardProperty ToProperty(KeyValuePair<string, string> keyValuePair)
        {
            if (Mapping == null)
            {
                throw new ImportParameterConverterException("No parameter mapping has been setup.");
            }

            // List.Find returns the first entry whose ShortName equals the key exactly, case
            // included, so a later entry with the same short name is never used.
            var item = _mapping.Find(p => p.ShortName == keyValuePair.Key);

            if (item == null)
            {
                throw new ImportParameterConverterException(@"Parameter was not found in the mappings table. Imported key = " + keyValuePair.Key);
            }

            // Ignore the parameter in import, if ParameterType is null in the mapping table.
            if (item.ParameterType == null)
            {
                return null;
            }

            // Only int, float, double, int[] and double[] are handled, and only by exact type
            // match. Any other type, int? included, ends in the exception below.
            if (item.ParameterType == typeof(int))
            {
                return ImportParameterConverter.GetInt(keyValuePair, item);
            }

            if (item.ParameterType == typeof(float))
            {
                return ImportParameterConverter.GetSingle(keyValuePair, item);
            }

            if (item.ParameterType == typeof(double))
            {
                return ImportParameterConverter.GetDouble(keyValuePair, item);
            }

            if (item.ParameterType == typeof(int[]))
            {
                return ImportParameterConverter.GetIntArray(keyValuePair, item);
            }

            if (item.ParameterType == typeof(double[]))
            {
                return ImportParameterConverter.GetDoubleArray(keyValuePair, item);
            }


            throw new ImportParameterConverterException(@"An proper converter was not found for imported parameter " + keyValuePair.Key);
        }
    }
}
