/*
 * Reads typed preference values from XML preference files and reports which database service entry
 * has a matching registry key. Both public preference methods build a file path, log whether the
 * file exists, load it with XDocument and pass it to GetPreferenceValue. That method finds the
 * Pref element by ID and converts its DefaultValue according to its Type attribute. A missing file
 * yields null rather than an error. GetNoahDbService works on its own, walking DbServices.xml next
 * to the executing assembly.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Win32;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.FSNotify.Support
{
    public static class PreferenceReader
    {
        /// <summary>
        /// DoNotVerify returns the folder path even if the folder does not exist yet; the path is
        /// computed once, when the class is first used.
        /// </summary>
        private static string _UserAppDataAppended =
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
                Environment.SpecialFolderOption.DoNotVerify);

        private static string _CommonAppDataAppended =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData,
                Environment.SpecialFolderOption.DoNotVerify);

        public static object GetBrandPreferenceValue(Brand brand, string preference, bool isUserPref,
            ICyveZoLogger logger)
        {
            object prefRetVal = null;
            // User preferences come from the per-user application data folder, machine preferences
            // from the all-users one.
            string appDataPath = isUserPref ? _UserAppDataAppended : _CommonAppDataAppended;
            // A null brand gives an empty middle segment, so the file is looked for directly in
            // the chosen folder.
            string prefFilePath = GetPrefFileName(appDataPath, brand?.CommonAppDataPath ?? string.Empty,
                isUserPref);
            if (System.IO.File.Exists(prefFilePath) == true)
            {
                logger?.Log(prefFilePath + " found", XPlatform.Logging.Interfaces.Category.Info);
                var myDoc = XDocument.Load(prefFilePath);
                prefRetVal = GetPreferenceValue(preference, myDoc, logger);
            }
            else
            {
                logger?.Log(prefFilePath + " not found", XPlatform.Logging.Interfaces.Category.Info);
            }

            return prefRetVal;
        }

        public static object GetBrandMarketPreferenceValue(Brand brand, string preference, ICyveZoLogger logger)
        {
            object prefRetVal = null;
            // A null brand gives a null BrandPath, for which GetDirectoryName returns null, so the
            // lookup is skipped and null is returned.
            string brandDir = System.IO.Path.GetDirectoryName(brand?.BrandPath);

            if (string.IsNullOrEmpty(brandDir) == false)
            {
                // For example, BrandPath C:\B\app.exe gives C:\B\Data\Market\market.pref.
                string brandPrefFile = System.IO.Path.Combine(brandDir, @"Data\Market", "market.pref");
                if (System.IO.File.Exists(brandPrefFile) == true)
                {
                    logger?.Log(brandPrefFile + " found", XPlatform.Logging.Interfaces.Category.Info);
                    var myDoc = XDocument.Load(brandPrefFile);
                    prefRetVal = GetPreferenceValue(preference, myDoc, logger);
                }
                else
                {
                    logger?.Log(brandPrefFile + " not found", XPlatform.Logging.Interfaces.Category.Debug);
                }
            }

            return prefRetVal;
        }

        public static string GetNoahDbService()
        {
            string serviceName = string.Empty;
            string serviceDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string servicePath = System.IO.Path.Combine(serviceDirectory, "DbServices.xml");

            if (System.IO.File.Exists(servicePath) == true)
            {
                var myDoc = XDocument.Load(servicePath);
                var services = myDoc.Descendants("Service");
                // Elements are tried in document order, and the first whose key exists under
                // HKEY_LOCAL_MACHINE wins; if none match, the empty string is returned.
                foreach (var service in services)
                {
                    var registryString = service?.Attribute("Name")?.Value?.ToString();
                    if (string.IsNullOrEmpty(registryString) == false)
                    {
                        var valueName = service?.Attribute("RegistryKey")?.Value?.ToString();
                        // The using declaration disposes the key at the end of each iteration,
                        // including when break leaves the loop.
                        using var key = Registry.LocalMachine.OpenSubKey(valueName);
                        if (key != null)
                        {
                            serviceName = registryString;
                            break;
                        }
                    }
                }
            }

            return serviceName;
        }

        private static string GetPrefFileName(string path, string brandPref, bool isUserPref)
        {
            string fileName = isUserPref ? "User.pref" : "Machine2.pref";
            return System.IO.Path.Combine(path, brandPref, fileName);
        }

        private static object GetPreferenceValue(string attributeValue, XDocument xDoc, ICyveZoLogger logger)
        {
            object prefRetVal = null;

            try
            {
                // Only the first Pref with a matching ID is used, and the ID comparison is ordinal
                // and case-sensitive.
                var prefAttribute = xDoc.Descendants("Pref").FirstOrDefault(e =>
                    e?.Attribute("ID")?.Value == attributeValue);

                if (prefAttribute != null)
                {
                    // Type matching is case-sensitive, so any other type name falls to the string
                    // case.
                    switch (prefAttribute.Attribute("Type").Value)
                    {
                        case "Boolean":
                            // The explicit XAttribute conversion throws if DefaultValue is missing
                            // or is not a valid boolean; the catch below logs this and rethrows.
                            prefRetVal = (bool)prefAttribute.Attribute("DefaultValue");
                            break;
                        case "Int":
                            prefRetVal = (int)prefAttribute.Attribute("DefaultValue");
                            break;
                        default:
                            // Unlike the bool and int casts, the string cast yields null when
                            // DefaultValue is missing.
                            prefRetVal = (string)prefAttribute.Attribute("DefaultValue");
                            break;
                    }
                }
            }
            catch (Exception)
            {
                logger?.Log("Error reading preference ID=  " + attributeValue,
                    XPlatform.Logging.Interfaces.Category.Exception);
                // The bare throw keeps the original stack trace after logging.
                throw;
            }


            return prefRetVal;
        }
    }
}
