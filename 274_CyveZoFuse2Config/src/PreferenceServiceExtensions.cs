/*
 * Connects the preference service to its settings files and performs a one-off repair of the
 * machine file. InitializePreferences builds the file locations from the entry assembly's company
 * and product names plus configured folders, and rewrites them through UpdatePaths. It then
 * registers the market, machine, user and pediatric providers in that order, followed by a
 * conditional provider if one was stored earlier with SetConditionalPreferenceProvider.
 * CleanOESCouplerPreferenceIfNeeded edits the machine XML file directly, removing the OES coupler
 * choice and recording in a static flag whether the default had to change.
 */
using DRANOZA.Fitting.Preferences;
using DRANOZA.Fitting.Preferences.Implementations;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Config
{
    /// <summary>
    /// Tweaks for settings files
    /// </summary>
    public static class PreferenceServiceExtensions
    {
        /// <summary>
        /// File names joined to folder paths in InitializePreferences; Pediatrics.pref is used for
        /// two locations, one under common application data and one under the configured
        /// DataGlobalPath.
        /// </summary>
        public const string MARKET_PREF_FILE = "Market.pref";
        public const string MACHINE_PREF_FILE = "Machine.pref";
        public const string USER_PREF_FILE = "User.pref";
        public const string PEDIATRICS_PREF = "Pediatrics.pref";

        /// <summary>
        /// Stored process-wide and only picked up by the next InitializePreferences call that
        /// actually registers providers, so it must be set before that call.
        /// </summary>
        private static IConditionalPreferenceProvider? _ConditionalPreferenceProvider;

        /// <summary>
        /// Shared by every preference service in the process; true only after
        /// CleanOESCouplerPreferenceIfNeeded replaced an OES default, until
        /// SetIsPreferenceOESCouplerConvertedToDefault clears it.
        /// </summary>
        private static bool _IsOESCouplerConverted = false;

        public static void SetIsPreferenceOESCouplerConvertedToDefault(
            this IPreferenceService preferenceService)
        {
            _IsOESCouplerConverted = false;
        }

        public static bool GetIsPreferenceOESCouplerConverted(this IPreferenceService preferenceService)
        {
            return _IsOESCouplerConverted;
        }

        public static void CleanOESCouplerPreferenceIfNeeded(
            this IPreferenceService preferenceService,
            IConfigMan configMan)
        {
            // Rebuilds the same Machine.pref location that InitializePreferences and UpdatePaths
            // produce, so the file edited here is the one the machine provider reads.
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            var machinePrefFilePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                versionInfo.CompanyName,
                versionInfo.ProductName,
                MACHINE_PREF_FILE);

            var processName = configMan.GetApplicationPreference("ProcessName");
            var oldProcessName = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
            // Swaps every occurrence of the running executable's name in the path for the
            // configured ProcessName; for example, A.exe with ProcessName B turns
            // .../Company/A/Machine.pref into .../Company/B/Machine.pref.
            machinePrefFilePath = machinePrefFilePath.Replace(oldProcessName, processName);

            if (!File.Exists(machinePrefFilePath))
            {
                CyveZoLogger.Instance.Log($"did not find machinePrefFilePath for OES coupler clean", XPlatform.Logging.Interfaces.Category.Info);
                return;
            }

            var rows = File.ReadLines(machinePrefFilePath);
            // An empty file is skipped here because XDocument.Load would throw on it; malformed
            // but non-empty XML still throws from the next line and is not caught.
            if (rows == null || rows.Count() <= 0)
            {
                CyveZoLogger.Instance.Log($"Could not read machinePrefFilePath for OES coupler clean", XPlatform.Logging.Interfaces.Category.Info);
                return;
            }

            var prefXmlDocument = XDocument.Load(machinePrefFilePath);
            var prefs = prefXmlDocument?.Element("Root")?.Element("Preferences")?.Elements("Pref");
            // Expects Root/Preferences/Pref elements and picks the first one whose ID attribute is
            // CouplerType.
            var couplerPref = prefs?.FirstOrDefault(pref => (string)pref.Attribute("ID") == "CouplerType");

            // Remove "OES" as a valid coupler
            if (prefs != null && couplerPref != null)
            {
                var values = couplerPref.Elements("Values");
                // Only the first child of the Values elements whose ID equals the OES enum name is
                // removed, so a second run finds nothing and leaves both the file and the flag
                // untouched.
                var oesValue = values?.Elements()?.FirstOrDefault(pref => (string)pref.Attribute("ID") == CouplerTypes.Oes.ToString());
                if (oesValue != null)
                {
                    oesValue.Remove();

                    var defaultValue = couplerPref.Attributes("DefaultValue")?.FirstOrDefault()?.Value;
                    // Change the default value to "Illumigear"
                    if (!string.IsNullOrEmpty(defaultValue) && defaultValue == CouplerTypes.Oes.ToString())
                    {
                        // The flag is raised only when the default itself was OES; a file whose
                        // default was already another coupler still loses its OES value but
                        // reports no conversion.
                        couplerPref.Attribute("DefaultValue")?.SetValue(CouplerTypes.Illumigear.ToString());
                        _IsOESCouplerConverted = true;
                        CyveZoLogger.Instance.Log($"OES Coupler default set to '{couplerPref.Attribute("DefaultValue")?.Value}'. Path='{machinePrefFilePath}'", XPlatform.Logging.Interfaces.Category.Info);
                    }
                    else
                    {
                        CyveZoLogger.Instance.Log($"OES Coupler is '{couplerPref.Attribute("DefaultValue")?.Value}'", XPlatform.Logging.Interfaces.Category.Info);
                    }

                    // Saving happens whenever an OES value was removed, whether or not the default
                    // changed.
                    prefXmlDocument?.Save(machinePrefFilePath);
                    CyveZoLogger.Instance.Log($"OES Coupler removed from preferences. Default set to '{couplerPref.Attribute("DefaultValue")?.Value}'. Path='{machinePrefFilePath}'", XPlatform.Logging.Interfaces.Category.Info);
                }
                else
                {
                    CyveZoLogger.Instance.Log($"No OES Coupler preference found to remove. Path='{machinePrefFilePath}'", XPlatform.Logging.Interfaces.Category.Info);
                }
            }
            else
            {
                CyveZoLogger.Instance.Log($"No Coupler preference found to remove. Path='{machinePrefFilePath}'", XPlatform.Logging.Interfaces.Category.Info);
            }
        }

        public static void SetConditionalPreferenceProvider(IConditionalPreferenceProvider? conditionalPreferenceProvider)
        {
            _ConditionalPreferenceProvider = conditionalPreferenceProvider;
        }

        public static void InitializePreferences(this IPreferenceService preferenceService, CyveZo.Fuse3.Configuration.Interfaces.IConfigMan configMan)
        {
            // Does nothing for a null service or one that already has providers, so repeated calls
            // do not register the files twice.
            if (preferenceService != null && !preferenceService.HasProviders)
            {
                var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                // Machine and Pediatrics sit under common application data, shared by all users,
                // while User sits under the per-user application data folder; Market and
                // Pediatrics2 come from configured folders and are not rewritten by UpdatePaths.
                var paths = new PreferenceFilePaths()
                {
                    Market = Path.Combine(configMan.GetApplicationPreference("MarketFilesPath"), MARKET_PREF_FILE),
                    Machine = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        versionInfo.CompanyName,
                        versionInfo.ProductName,
                        MACHINE_PREF_FILE),
                    User = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        versionInfo.CompanyName,
                        versionInfo.ProductName,
                        USER_PREF_FILE),
                    Pediatrics = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        versionInfo.CompanyName,
                        versionInfo.ProductName,
                        PEDIATRICS_PREF),
                    Pediatrics2 = Path.Combine(configMan.GetApplicationPreference("DataGlobalPath"), PEDIATRICS_PREF)
                };

                UpdatePaths(configMan, paths);

                IFileSystem fileSystem = new FileSystem();

                // Providers have an order so they will be checked in the same order
                // as they are added.  The first one found will be accepted.
                // The lower in the order defines where the Set method is looking to persist the value.
                preferenceService.AddPreferenceProvider(FileSystemPreferenceProvider.Create(fileSystem, paths.Market, null, null))
                    .AddPreferenceProvider(FileSystemPreferenceProvider.Create(fileSystem, paths.Machine, PersistedPreferences.Machine, PersistedPreferences.TargetRuleParameters))
                    .AddPreferenceProvider(FileSystemPreferenceProvider.Create(fileSystem, paths.User, PersistedPreferences.User, null))
                    .AddPediatricPreferenceProvider(PediatricPrefFileSystemProvider.Create(fileSystem, paths.Pediatrics, paths.Pediatrics2));

                // Added after all file providers, so it comes last in the order described above.
                if (_ConditionalPreferenceProvider != null)
                {
                    preferenceService.AddConditionalPreferenceProvider(_ConditionalPreferenceProvider);
                }
            }
        }

        /// <summary>
        /// Edits the passed object in place, replacing the entry executable's name in the User,
        /// Machine and Pediatrics paths with the configured ProcessName; if the two names are
        /// equal, the paths stay unchanged.
        /// </summary>
        public static void UpdatePaths(CyveZo.Fuse3.Configuration.Interfaces.IConfigMan configMan, PreferenceFilePaths paths)
        {
            var processName = configMan.GetApplicationPreference("ProcessName");
            var oldProcessName = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);

            paths.User = paths.User.Replace(oldProcessName, processName);
            paths.Machine = paths.Machine.Replace(oldProcessName, processName);
            paths.Pediatrics = paths.Pediatrics.Replace(oldProcessName, processName);
        }
    }
}
