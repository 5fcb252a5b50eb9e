/*
 * Builds an InstallAnalyticsItem from string pairs by matching each key to a property name through
 * reflection and converting the value to that property's type. Keys that match no property are
 * ignored, and unmatched properties keep their defaults. A value that fails conversion is dropped,
 * except that bool properties fall back to treating "1" as true.
 */
using CyveZo.Fuse3.Analytics.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CyveZo.Fuse3.Analytics.Data.Extensions
{
    /// <summary>
    /// Extension class for analytics.
    /// </summary>
    public static class AnalyticsExtensions
    {
        /// <summary>
        /// Converts list to install analytics item.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns>InstallAnalyticsItem.</returns>
        public static InstallAnalyticsItem ToInstallAnalyticsItem(this IList<KeyValuePair<string,string>> values)
        {
            InstallAnalyticsItem result = new InstallAnalyticsItem();
            var typeAnalyticsItem = typeof(InstallAnalyticsItem);

            if (values != null)
            {
                var listOfProperties = typeAnalyticsItem.GetRuntimeProperties()?.ToList();
                if (listOfProperties != null)
                {
                    foreach (var property in listOfProperties)
                    {
                        if (property != null)
                        {

                            // Only the first pair whose key equals the property name is used,
                            // because the break below ends the scan, so a later duplicate key is
                            // ignored.
                            foreach (var item in values)
                            {
                                // Keys are compared ordinally and case-sensitively, so
                                // "productname" does not fill ProductName.
                                if ((item.Key != null) && (item.Key == property.Name))
                                {
                                    var propInfo = typeAnalyticsItem.GetProperty(item.Key);
                                    if (propInfo != null)
                                    {
                                        try
                                        {
                                            // For example, "True" becomes true for
                                            // AllowWebUpdates, while "1" makes this call throw and
                                            // reaches the fallback below.
                                            propInfo.SetValue(result, Convert.ChangeType(item.Value, propInfo.PropertyType), null);                                            
                                        }
                                        catch (Exception)
                                        {
                                            try
                                            {
                                                if(propInfo.PropertyType == typeof(Boolean))
                                                {
                                                    // Any value but "1", such as "0" or "yes", gives
                                                    // false; for a non-bool property a failed conversion
                                                    // keeps the default.
                                                    propInfo.SetValue(result, item.Value == "1" ? true : false, null);
                                                }

                                            }
                                            catch (Exception)
                                            {

                                            }
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // With null input, every property keeps its default value.
            return result;
        }
    }
}
