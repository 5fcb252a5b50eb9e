/*
 * Runs a WMI query for one class and flattens the results into a single name-to-value dictionary,
 * putting "N/A" in place of null property values. The two overloads differ only in whether every
 * property or a named list is selected and read back.
 */
using System.Collections.Generic;
using System.Management;

namespace Nibelung.CPD.Helpers
{
    internal class WmiHelpers
    {
        private const string NaString = "N/A";


        /// <summary>
        ///     Gets WMI class properties.
        /// </summary>
        /// <param name="wmiClass">Format: Win32_Processor</param>
        /// <returns></returns>
        public static IDictionary<string, object> GetWmiProperties(string wmiClass)
        {
            // When the query returns several instances, each one overwrites the same keys, so only
            // the last instance's values remain. When no instance is returned, the dictionary is
            // empty.
            var wmiProperties = new Dictionary<string, object>();
            using (var mos = new ManagementObjectSearcher("SELECT * FROM " + wmiClass))
            using (var objectCollection = mos.Get())
                foreach (var obj in objectCollection)
                    foreach (var pd in obj.Properties)
                        wmiProperties[pd.Name] = (pd.Value ?? NaString);
            return wmiProperties;
        }

        public static IDictionary<string, object> GetWmiProperties(string wmiClass, params string[] properties)
        {
            var wmiProperties = new Dictionary<string, object>();

            //Join into: "Name,Manufacturer"
            var selectProps = string.Join(",", properties);
            using (var mos = new ManagementObjectSearcher($"SELECT {selectProps} FROM {wmiClass}"))
            using (var objectCollection = mos.Get())
                foreach (var obj in objectCollection)
                    foreach (var prop in properties)
                    {
                        // Looks up each requested name on the result object, so the dictionary
                        // keys are the property names WMI reports for those requests.
                        var pd = obj.Properties[prop];
                        wmiProperties[pd.Name] = (pd.Value ?? NaString);
                    }
            return wmiProperties;
        }
    }
}
