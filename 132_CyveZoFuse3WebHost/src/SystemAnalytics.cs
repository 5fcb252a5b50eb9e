/*
 * Reports system and installer usage analytics in the background. RunInBackground starts
 * LogSystemAnalyticsAsync at most once per instance. That method checks the EnableAnalytics
 * preference, reads stored connection values through the steganography database service,
 * initializes the shared CyveZoAnalytics instance and tests its connection. Only after a
 * successful test does it forward installer result files found in the temp folder. Product
 * analytics are sent when more than seven days have passed since the stored send time, and that
 * time is then updated in preferences. Setup failures and installer-file failures are caught and
 * logged through the injected logger.
 */
using DRANOZA.Fitting.Preferences;
using DRANOZA.Steganography.Common;
using DRANOZA.Steganography.Extensions;
using DRANOZA.Steganography.Interfaces;
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Fuse3.Analytics.Data.Extensions;
using CyveZo.Fuse3.Analytics.Data.Models;
using CyveZo.Fuse3.Analytics.System.Models;
using CyveZo.Fuse3.Logging.Analytics;
using CyveZo.Fuse3.Logging.Analytics.Common;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Configuration;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Security;
using System.Threading.Tasks;
using Unity;

namespace CyveZo.Fuse3.WebHost
{
    internal class SystemAnalytics
    {
        /// <summary>
        /// Appended to the analytics brand to form the temp-folder search pattern; for example,
        /// brand X gives X*.fad.
        /// </summary>
        private const string INSTALL_ANALYTICS_FILESEARCH = "*.fad";

        private readonly IUnityContainer _Container;
        private readonly IPreferenceService _PreferenceService;
        private readonly ICyveZoLogger _Logger;
        /// <summary>
        /// Guards _HasRun so that concurrent calls to RunInBackground start no more than one task.
        /// </summary>
        private readonly object _Lock;

        /// <summary>
        /// Holds the started task; nothing in this class awaits it.
        /// </summary>
        private Task _LogTask;
        private bool _HasRun;

        internal SystemAnalytics(IUnityContainer container,
                                 IPreferenceService preferenceService,
                                 ICyveZoLogger logger)
        {
            _Container = container;
            _PreferenceService = preferenceService;
            _Logger = logger;
            _Lock = new object();
        }

        /// <summary>
        /// Starts the work without waiting for it. Later calls on the same instance do nothing,
        /// because _HasRun is set inside the lock before the task is created.
        /// </summary>
        internal void RunInBackground()
        {
            lock (_Lock)
            {
                if (!_HasRun)
                {
                    _HasRun = true;
                    _LogTask = LogSystemAnalyticsAsync();
                }
            }
        }

        private async Task LogSystemAnalyticsAsync()
        {
            var preference = _PreferenceService.GetPreference("EnableAnalytics");
            // A missing EnableAnalytics preference counts as enabled; only an existing preference
            // whose value is false skips all of the work.
            if (preference is null || _PreferenceService.GetValue<bool>("EnableAnalytics"))
            {
                bool isAzureConnected = false;
                // These are declared outside the try so that the finally block can zero them
                // whether or not setup succeeds.
                byte[] password = null;
                byte[] salt = null;
                byte[] nameValue = null;
                try
                {
                    var steganographyService = _Container.Resolve<ISteganographyService>();

                    var connectionStringString = await steganographyService.SteganographyDatabaseService
                                                                            .GetStringValueAsync(DatabaseSuffix.NoExtension.ToDatabaseKey("AzureEventHubAnalyticsConnectionString"))
                                                                            .ConfigureAwait(false);
                    // A blank stored value becomes null instead of reaching the Base64 decode; a
                    // non-Base64 value throws and is caught below.
                    byte[] connectionStringValue = !string.IsNullOrWhiteSpace(connectionStringString) ?
                                                    Convert.FromBase64String(connectionStringString) : null;

                    var nameString = await steganographyService.SteganographyDatabaseService
                                                                .GetStringValueAsync(DatabaseSuffix.NoExtension.ToDatabaseKey("AzureEventHubAnalyticsName"))
                                                                .ConfigureAwait(false);

                    nameValue = !string.IsNullOrWhiteSpace(nameString) ? Convert.FromBase64String(nameString) : null;

                    // Password and salt are read as raw bytes, unlike the two Base64 string values
                    // above.
                    password = await steganographyService.SteganographyDatabaseService
                                                        .GetValueAsync(DatabaseSuffix.Password.ToDatabaseKey("AzureEventHubAnalytics"))
                                                        .ConfigureAwait(false);

                    salt = await steganographyService.SteganographyDatabaseService
                                                    .GetValueAsync(DatabaseSuffix.Salt.ToDatabaseKey("AzureEventHubAnalytics"))
                                                    .ConfigureAwait(false);

                    // Initialization must come before GetMachineId and the connection test,
                    // because both use the shared instance.
                    await CyveZoAnalytics.Instance
                                          .InitializeAsync(connectionStringValue, nameValue, password, salt, GetLoggerEnvironment())
                                          .ConfigureAwait(false);

                    _Logger.Log(CyveZoAnalytics.Instance.GetMachineId(), Category.Debug);

                    // If any step above throws, isAzureConnected stays false, and everything that
                    // sends data below is skipped.
                    isAzureConnected = await CyveZoAnalytics.Instance
                                                            .TestEventHubConnectionAsync(connectionStringValue, nameValue, password, salt)
                                                            .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _Logger.LogException(ex);
                }
                finally
                {
                    // Zeroes the name, password and salt buffers once they have been handed over,
                    // so their contents are not left in these arrays.
                    if (nameValue is not null)
                        nameValue.AsSpan().Clear();

                    if (password is not null)
                        password.AsSpan().Clear();

                    if (salt is not null)
                        salt.AsSpan().Clear();
                }

                if (isAzureConnected)
                {
                    ProcessInstallerAnalytics();

                    var dateString = _PreferenceService.GetValue<string>("SystemAnalyticsDate");
                    // The stored time is parsed with the invariant culture. An empty or unparsable
                    // value falls back to the minimum date, which forces a send.
                    if (!DateTime.TryParse(dateString, CultureInfo.InvariantCulture,
                                          DateTimeStyles.AssumeLocal,
                                          out DateTime lastLoggedDate))
                    {
                        lastLoggedDate = DateTime.MinValue.ToUniversalTime();
                    }

                    DateTime currentDate = DateTime.Now.ToUniversalTime();
                    // A send happens only when more than seven days have passed; a stored time
                    // eight days ago qualifies, while one six days ago does not.
                    if (lastLoggedDate.AddDays(7) < currentDate)
                    {
                        var items = await GetAdditionalProductsAnalytics().ConfigureAwait(false);

                        await CyveZoAnalytics.Instance
                                              .LogSystemAnalyticsAsync(typeof(AnalyticProducts), items, typeof(AnalyticPnpTypes), (SecureString)null)
                                              .ConfigureAwait(false);

                        // Only an existing SystemAnalyticsDate preference receives the new time,
                        // and it is written in invariant culture to match the parse above.
                        // SavePreferences runs in either case.
                        var pref = _PreferenceService.GetPreference("SystemAnalyticsDate");
                        var value = currentDate.ToString(CultureInfo.InvariantCulture);

                        if (pref != null)
                        {
                            pref.Value = value;
                            pref.EditValue = value;
                        }

                        await _PreferenceService.SavePreferences().ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty list, or a single item carrying the fitting dongle's name and version
        /// when the dongle is reachable and reports a version.
        /// </summary>
        private async Task<IList<ProductAnalyticsItem>> GetAdditionalProductsAnalytics()
        {
            var items = new List<ProductAnalyticsItem>();

            var version = await DeviceCommunicationVersionHelper.GetFittingDongleVersionWithoutInitialization();
            if (version.IsFittingDongleAccessible && version.Version != null)
            {
                ProductAnalyticsItem item = new()
                {
                    Name = "NoahLink Wireless",
                    Version = version.Version.ToString()
                };

                items.Add(item);
            }

            return items;
        }

        private void ProcessInstallerAnalytics()
        {
            try
            {
                string path = Path.GetTempPath();
                string brand = CyveZoAnalytics.Instance.GetBrand();
                // Searches only the top level of the temp folder, matching file names that start
                // with the brand.
                string[] files = Directory.GetFiles(path, brand + INSTALL_ANALYTICS_FILESEARCH, SearchOption.TopDirectoryOnly);
                foreach (string file in files)
                {
                    // A file is deleted only after it has been logged, so empty or unreadable
                    // files stay for a later run. An exception from the search or from Delete ends
                    // the loop and is logged.
                    bool isProcessed = LogInstallerAnalytics(file);
                    if (isProcessed)
                        File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }
        }

        private bool LogInstallerAnalytics(string file)
        {
            bool isComplete = false;

            try
            {
                string filename = Path.GetFileName(file);

                _Logger.Log("Processing " + filename + "...", Category.Debug);

                // Each file is opened as a mapped exe configuration file, so only its appSettings
                // entries are read.
                var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = file };
                var configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                string[] keys = configuration.AppSettings.Settings.AllKeys;
                // When there are no appSettings entries, nothing is logged and false is returned,
                // so the caller keeps the file.
                if (keys.Length > 0)
                {
                    var keyValuePairs = new List<KeyValuePair<string, string>>(keys.Length);
                    for (int i = 0; i < keys.Length; i++)
                    {
                        string key = keys[i];
                        string value = configuration.AppSettings.Settings[key].Value;
                        keyValuePairs.Add(new KeyValuePair<string, string>(key, value));
                    }

                    InstallAnalyticsItem item = keyValuePairs.ToInstallAnalyticsItem();
                    // The event name is the file name without its extension; for example,
                    // BrandSetup.fad gives BrandSetup.
                    item.Name = Path.GetFileNameWithoutExtension(file);
                    var dictionary = new Dictionary<object, object>();
                    // The item is attached to the logged event under the key Install.
                    dictionary.Add("Install", item);

                    CyveZoAnalytics.Instance.Log(item.Name, Category.Debug, dictionary);
                    isComplete = true;
                }
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }

            return isComplete;
        }

        /// <summary>
        /// An empty or missing IxdetorEnvironment setting is treated as production; any other value
        /// selects RDQA.
        /// </summary>
        private LogEnvironment GetLoggerEnvironment()
        {
            LogEnvironment environment;
            string ixdetorEnvironment = ConfigurationLoader.Configuration["IxdetorEnvironment"];

            // The comparison below is exact and case-sensitive: only the lowercase text prd
            // selects Production, so a value such as PRD selects Development.
            if (string.IsNullOrWhiteSpace(ixdetorEnvironment))
                ixdetorEnvironment = "prd";

            //If environment is PRD --> Select Product Data Base
            if (ixdetorEnvironment == "prd")
                environment = LogEnvironment.Production;
            else
                environment = LogEnvironment.Development;

            return environment;
        }
    }
}
