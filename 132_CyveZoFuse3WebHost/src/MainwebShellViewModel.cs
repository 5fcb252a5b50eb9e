/*
 * Prepares process-wide settings for an embedded WebView2 browser and hands service setup to a
 * shared initializer along with the Prism container. Application preferences decide whether a
 * remote debugging port is added to the browser arguments. A user data folder is derived under the
 * common application data path. Both values are passed through environment variables, which
 * WebView2 reads when its environment is created, so they only take effect if set before that.
 * Each setup method logs and swallows its own exceptions.
 */
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.IO;
using System.Threading.Tasks;
using DRANOZA.Web.RCLImplementations;
using Prism.Ioc;

namespace CyveZo.Fuse3.WebHost
{
    public class MainwebShellViewModel 
    {
        #region  Private Fields
        /// <summary>
        /// These are the environment variable names WebView2 reads. WEBVIEW2 serves both as the log
        /// category and as the name of the data subfolder.
        /// </summary>
        private const String WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS = "WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS";
        private const String WEBVIEW2_USER_DATA_FOLDER = "WEBVIEW2_USER_DATA_FOLDER";
        private const String WEBVIEW2 = "WebView2";

        private readonly IConfigMan _ConfigMan;
        private readonly ILogger _Logger;
        private readonly IContainerProvider _Container;

        #endregion
        #region CTor
        public MainwebShellViewModel(IConfigMan configMan, ILogger logger, IContainerProvider containerProvider)
        {
            _ConfigMan = configMan;
            _Logger = logger;
            _Container = containerProvider;
        }
        
        #endregion

        #region Public Methods

        public Task InitializeServicesAsync(IServiceProvider serviceProvider)
        {
            return WebRCLImplementationsInitializer.InitializeRCLServicesAsync(serviceProvider,_Container);
        }

        public void EnableRemoteDebuggingForWebView2()
        {
            try
            {
                // The preference is first parsed as an integer, so "0" disables debugging and any
                // nonzero number enables it. Non-numeric text throws, and the catch below logs it.
                Boolean remoteDebugging = Convert.ToBoolean(Convert.ToInt32(_ConfigMan.GetApplicationPreference("RemoteDebugging:Allow")));
                if (remoteDebugging)
                {
                    // A port that is not an integer leaves the variable untouched and logs
                    // nothing. For example, "9222" produces --remote-debugging-port=9222.
                    if (Int32.TryParse(_ConfigMan.GetApplicationPreference("RemoteDebugging:WebView2Port"), out int webview2RemoteDebuggingPort))
                    {
                        // Any existing value of this variable is overwritten, not appended to.
                        Environment.SetEnvironmentVariable(WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS, $"--remote-debugging-port={webview2RemoteDebuggingPort}");
                        _Logger.Log(WEBVIEW2, $"{WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS} --remote-debugging-port={webview2RemoteDebuggingPort}", Category.Information);
                    }
                }
                else
                {
                    _Logger.Log(WEBVIEW2, "RemoteDebugging Disabled for WebView2", Category.Debug);
                }
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }
        }

        public void SetUserDataFolderForWebView2()
        {
            try
            {
                // The base path is the machine-wide common application data folder, and the
                // WebView2 subfolder is placed inside the returned path.
                string dataPath = new AssemblyInfo(null).GetDataPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), true, true, true, AssemblyInfo.VersionType.MSIX_OFF, true);
                String userDataFolder = Path.Combine(dataPath, WEBVIEW2);
                Environment.SetEnvironmentVariable(WEBVIEW2_USER_DATA_FOLDER, userDataFolder ?? "");
                _Logger.Log(WEBVIEW2, "WEBVIEW2_USER_DATA_FOLDER " + userDataFolder, Category.Information);
            }
            catch (Exception ex)
            {
                // The failure is only logged, and the variable keeps whatever value it had before.
                _Logger.LogException(ex);
            }
        }

        #endregion
    }
}
