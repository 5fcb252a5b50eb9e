/*
 * Starts an external web updater process. StartWebUpdater first registers the product with
 * WebUpdateManager, using the product code, version and server URL read from ConfigMan
 * preferences. It then builds the executable path from the BinPath preference and launches the
 * updater with a config file name and the language given at construction. An exception from any of
 * these steps is logged and not rethrown.
 */
using System;
using System.Diagnostics;
using AccessoryUpdater.Presentation.Interfaces;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Support;
using static CyveZo.Fuse.Library.WebUpdateService.WebUpdateService;

namespace AccessoryUpdater.Presentation
{
    public class WebUpdateLauncher : IWebUpdateLauncher
    {
        #region Data Members

        // Constants
        private const string WebUpdateExe = "\\WebUpdater.exe";
        /// <summary>
        /// Passed as the first updater argument, with the language switch appended directly after
        /// it.
        /// </summary>
        private const string AppConfigFile = "CyveZo.Fuse.Config.dll.config";
        private const string BinPathKey = "BinPath";
        private const string ProductCodeKey = "ProductCode";
        private const string ProductVersionKey = "ProductVersion";
        private const string WebUpdateURLKey = "WebUpdateServerURL";
        private const string WEBUPDATE_ARG_LANGUAGE = " /language=";

        private readonly ILogger _Logger;

        private readonly string _Language;

        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        #endregion // Data Members

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WebUpdateLauncher"/> class.
        /// </summary>
        /// <param name="logger">The current logger.</param>
        /// <param name="language">The language passed on to the web updater.</param>
        public WebUpdateLauncher(ILogger logger, string language)
        {
            _Validator.VerifyNonNull(logger);
            // The language is appended verbatim to the updater arguments, so an empty value would
            // leave the switch bare.
            _Validator.VerifyNotNullOrEmpty(language);

            _Logger = logger;
            _Language = language;
        }
        #endregion // Constructor

        #region IWebUpdateLauncher Implementation
        /// <summary>
        /// Starts the web update service.
        /// </summary>
        public void StartWebUpdater()
        {
            _Logger.LogData("Starting the Web Updater and closing the Firmware Updater application.");

            // Registration runs before launch inside the same try, so if registration throws, the
            // updater is not started.
            try
            {
                // Register our application
                RegisterApplicationForUpdates();

                // BinPath is joined by plain concatenation with a leading backslash, so it should
                // carry no trailing separator.
                string updateExe = ConfigMan.Instance.GetAppPreference(BinPathKey) + WebUpdateExe;
                string args = WEBUPDATE_ARG_LANGUAGE + _Language;
                // For example, language "en" gives "CyveZo.Fuse.Config.dll.config /language=en".
                string fullArgList = $"{AppConfigFile}{args}";
                Logger.LogData($"     WebUpdater: {updateExe} {fullArgList}", false);

                // Start the updater
                Process.Start(updateExe, fullArgList);
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the caller gets no indication that the launch
                // failed.
                Logger.LogData($"Error Launching WebUpdater. {ex.Message}", false);
            }
        }

        /// <summary>
        /// A WebUpdateManager is constructed only for its side effects, and the instance is not
        /// kept.
        /// </summary>
        private static void RegisterApplicationForUpdates()
        {
            // Get the data to register
            String productCode = ConfigMan.Instance.GetAppPreference(ProductCodeKey);
            String productVersion = ConfigMan.Instance.GetAppPreference(ProductVersionKey);
            String webUpdateUrl = ConfigMan.Instance.GetAppPreference(WebUpdateURLKey);

            // Register our application
            new WebUpdateManager(productCode, productVersion, webUpdateUrl, LanguageEnum.NoneLanguage);
        }
        #endregion IWebUpdateLauncher Implementation
    }

}
