/*
 * Turns any object into an object-keyed dictionary by round-tripping it through Newtonsoft JSON,
 * and merges one dictionary into another so that the outer entries win. ToDictionary returns null
 * instead of throwing, both for null input and for failed conversion, so callers must null-check
 * the result. MergeDictionary changes its receiver in place and does nothing if either dictionary
 * is null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CyveZo.Fuse3.Logging.Interfaces.Extensions
{
    /// <summary>
    /// Common extensions of Dictionary
    /// </summary>
    public static class DictionaryExtensions
    {
        #region Methods

        /// <summary>
        /// Convert json object to dictionary
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static IDictionary<object, TValue> ToDictionary<TValue>(this object obj)
        {
            IDictionary<object, TValue> resultDictionary = null;
            if (obj != null)
            {
                try
                {
                    string json = JsonConvert.SerializeObject(obj);
                    // Only a JSON object can become a dictionary; a value that serialises to an
                    // array or a scalar, such as an int, throws here and ends up in the catch.
                    resultDictionary = JsonConvert.DeserializeObject<Dictionary<object, TValue>>(json);
                }
                catch
                {
                    resultDictionary = null;
                }
            }
            return resultDictionary;
        }

        /// <summary>
        /// Merge Dictionary
        /// </summary>
        /// <param name="innerDictionary"></param>
        /// <param name="outerDictionary"></param>
        public static void MergeDictionary(
            this IDictionary<object, object> innerDictionary,
            IDictionary<object, object> outerDictionary)
        {
            if (innerDictionary != null && outerDictionary != null)
            {
                foreach (var outerDictionaryItem in outerDictionary)
                {
                    // Null keys are skipped, since Dictionary<,> throws on a null key.
                    if (outerDictionaryItem.Key != null)
                    {
                        // Either branch leaves the outer value stored: for example, inner {a:1}
                        // merged with outer {a:2, b:3} gives {a:2, b:3}.
                        if (!innerDictionary.ContainsKey(outerDictionaryItem.Key))
                        {
                            innerDictionary.Add(outerDictionaryItem.Key, outerDictionaryItem.Value);
                        }
                        else
                        {
                            // If the inner dictionary already has the key, overwrite its value
                            innerDictionary[outerDictionaryItem.Key] = outerDictionaryItem.Value;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
