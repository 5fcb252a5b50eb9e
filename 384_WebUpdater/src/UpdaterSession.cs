/*
 * Builds one process-wide session on first use. It reads a .dll.config settings file named on the
 * command line, picks the run mode, loads localized strings, sets the thread culture and installs
 * the WPF resource dictionaries. The private constructor runs GetSettings, LoadStringService,
 * SetCulture and SetResources in that order, because each step reads what the earlier ones set.
 * Any failure in those steps shows an error box and shuts the application down. After startup, the
 * install-ready flag is read and written directly in the same config file.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using WebUpdater.Properties;

namespace WebUpdater
{
    class UpdaterSession
    {
        /// <summary>
        /// Created once by the static constructor before the type is first used, and shared by
        /// every caller through Instance.
        /// </summary>
        static readonly UpdaterSession instance;        
        private const string DLL_CONFIG = "dll.config";
        private const string SILENT_ARG = "/silent";
        private const string AUTO_INSTALL_ARG = "/autoinstall";
        /// <summary>
        /// Matched by prefix, and the text after the first '=' becomes the language ID, so
        /// /language=he-IL gives he-IL.
        /// </summary>
        private const string LANGUAGE_ARG = "/language=";

        private const string CONFIG_ADD = "add";
        private const string CONFIG_KEY = "key";
        private const string CONFIG_VALUE = "value";
        private const string CONFIG_BRAND = "Brand";
        private const string CONFIG_PROD_CODE = "ProductCode";
        private const string CONFIG_DEF_LANG = "DefaultLanguage";
        private const string CONFIG_DATA_PATH = "DataPath";
        private const string CONFIG_PROD_VERS = "ProductVersion";
        private const string CONFIG_SERVER_URL = "WebUpdateServerURL";
        private const string CONFIG_PROCESS_NAME = "ProcessName";
        private const string CONFIG_READY_TO_INSTALL = "ReadyToInstall";

        public const string UPDATE_TYPE = "1";

        private bool _SettingsFileFound;
        private bool _AutoInstallArgFound;
        private bool _SilentArgFound;        
        private bool _LanguageFound;
        private bool _HasWebConnection;        
        private AppMode _Mode;               
        private IStringServiceManager _StringService;

        private const string AeroDictionary = "/PresentationFramework.Aero, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35;component/themes/aero.normalcolor.xaml";
        private const string TalrelioRightToLeftDictionary = "/Talrelio.Resources.RightToLeft;component/ResDictionaryBase.xaml";

        static UpdaterSession()
        {
            instance = new UpdaterSession();
        }

        private UpdaterSession()
        {            
            // The order matters: LoadStringService needs LanguageID and DataPath from GetSettings,
            // SetCulture needs the string service, and SetResources reads the IsRightToLeft value
            // that SetCulture sets.
            try
            {
                GetSettings();
                LoadStringService();
                SetCulture();
                SetResources();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Settings Corrupted", MessageBoxButton.OK, MessageBoxImage.Error);
                // Shutdown only asks the application to stop, so the constructor still returns and
                // Instance holds a session whose later properties may be unset.
                App.Current.Shutdown();
            }
        }

        public static UpdaterSession Instance
        {
            get
            {
                return instance;
            }
        }
        
        public string BrandName { get; private set; }
        public string ProductCode { get; private set; }        
        public string LanguageID { get; private set; }        
        public string DataPath { get; private set; }
        public string ProductVersion { get; private set; }
        public string ServerURL { get; private set; }
        public string ConfigName { get; private set;}
        public string ProcessName { get; private set; }

        /// <summary>
        /// Set at the end of GetSettings from the startup check, and the public setter lets other
        /// code replace that result.
        /// </summary>
        public bool HasWebConnection 
        { 
            get
            {
                return _HasWebConnection;
            }
            set
            {
                _HasWebConnection = value;
            }
        }

        public AppMode Mode
        {
            get
            {
                return _Mode;
            }
        }

        public IStringServiceManager StringService
        {
            get
            {
                return _StringService;
            }
        }

        public bool IsRightToLeft { get; private set; }
      
        /// <summary>
        /// Writes the flag into the value attribute of the first add element whose key is
        /// ReadyToInstall, then saves the file. If no such element exists, the file is saved
        /// without any flag change. Any load or save error is swallowed, so callers cannot tell
        /// whether the write happened.
        /// </summary>
        public void SetInstallReadyFlag(bool state)
        {
            try
            {
                XDocument doc = new XDocument();
                doc = XDocument.Load(this.ConfigName);
                var query = doc.Descendants(CONFIG_ADD)
                       .Where(el => el.Attribute(CONFIG_KEY) != null &&
                                    el.Attribute(CONFIG_KEY).Value != null &&
                                    el.Attribute(CONFIG_KEY).Value == CONFIG_READY_TO_INSTALL).ToList();

                XElement readyToInstall = new XElement(CONFIG_VALUE);
                if (query != null && query.Count() > 0)
                {
                    // The new XElement is used only for its name, value, and a bool true is
                    // written as the text true.
                    query[0].SetAttributeValue(readyToInstall.Name, state);
                }
                doc.Save(this.ConfigName);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true only when the first ReadyToInstall add element has a value attribute equal
        /// to true in any letter case. A missing file, element or attribute, or any error, gives
        /// false.
        /// </summary>
        public bool GetInstallReadyFlag()
        {
            try
            {
                XDocument doc = new XDocument();
                doc = XDocument.Load(this.ConfigName);
                var query = doc.Descendants(CONFIG_ADD)
                       .Where(el => el.Attribute(CONFIG_KEY) != null &&
                                    el.Attribute(CONFIG_KEY).Value != null &&                                    
                                    el.Attribute(CONFIG_KEY).Value == CONFIG_READY_TO_INSTALL).ToList();
                
                if (query != null && query.Count() > 0 && query[0].Attribute(CONFIG_VALUE) != null && query[0].Attribute(CONFIG_VALUE).Value != null)
                {
                    // ToUpper makes true, True and TRUE all match, including the lowercase text
                    // written by SetInstallReadyFlag.
                    if (query[0].Attribute(CONFIG_VALUE).Value.ToUpper() == "TRUE")
                        return true;
                    else
                        return false;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Parses the command-line switches, reads the required keys from the config file, then
        /// decides the mode and checks the server. A missing config argument, a missing key (First
        /// throws) or an add element lacking a key or value attribute all raise exceptions, which
        /// the constructor turns into a shutdown.
        /// </summary>
        private void GetSettings()
        {
            var commandLineArgs = Environment.GetCommandLineArgs();
            XDocument doc = new XDocument();

            //An XML file called <AssyName>.dll.config will be passed as an argument
            foreach (var arg in commandLineArgs.ToList())
            {
                // Any argument containing dll.config, in any case, is taken as the config file,
                // and if several match, the last one is kept.
                if (arg.ToLower().Contains(DLL_CONFIG))
                {
                    this.ConfigName = arg;
                    doc = XDocument.Load(ConfigName);
                    _SettingsFileFound = true;
                }
                else if (arg.ToLower() == SILENT_ARG)
                {
                    _SilentArgFound = true;
                }
                else if (arg.ToLower() == AUTO_INSTALL_ARG)
                {
                    _AutoInstallArgFound = true;
                }
                else if (arg.ToLower().StartsWith(LANGUAGE_ARG))
                {
                    _LanguageFound = true;
                }                
            }

            if (_SettingsFileFound)
            {
                //Read in contents
                var keyVals = from add in doc.Descendants("add")
                              select new KeyValuePair<string, string>(add.Attribute("key").Value, add.Attribute("value").Value);

                // The keyVals query is lazy, so each First walks the add elements again, and with
                // duplicate keys the first occurrence is used.
                this.BrandName = keyVals.First(s => s.Key == CONFIG_BRAND).Value;
                this.ProductCode = keyVals.First(s => s.Key == CONFIG_PROD_CODE).Value;

                //Language
                if (_LanguageFound)
                {
                    // This always finds a match, because _LanguageFound was set by the same prefix
                    // test. If several /language= switches appear, the first is used.
                    string lang = commandLineArgs.First(l => l.ToLower().StartsWith(LANGUAGE_ARG));                    
                    this.LanguageID = lang.Substring(lang.IndexOf('=') + 1);
                }
                else
                {
                    this.LanguageID = keyVals.First(s => s.Key == CONFIG_DEF_LANG).Value;
                }
                
                this.DataPath = keyVals.First(s => s.Key == CONFIG_DATA_PATH).Value;
                this.ProductVersion = keyVals.First(s => s.Key == CONFIG_PROD_VERS).Value;
                this.ServerURL = keyVals.First(s => s.Key == CONFIG_SERVER_URL).Value;
                this.ProcessName = keyVals.First(s => s.Key == CONFIG_PROCESS_NAME).Value;
            }
            else
            {
                throw new Exception("Config settings file could not be found.");
            }

            // The product counts as open only when the first process named ProcessName has a
            // non-empty main window title, so a process with no titled window is treated as
            // closed.
            bool productOpen = false;
          
            Process[] productProcess = Process.GetProcessesByName(this.ProcessName);

            if (productProcess.Count() > 0)
            {
                if (productProcess[0].MainWindowTitle != string.Empty)
                {
                    productOpen = true;
                }
            }
       
            // Resulting modes: open with /silent gives SilentDownload, and open without it gives
            // Download. Closed with /autoinstall gives AutoInstall even if /silent is also
            // present, closed with only /silent gives SilentDownload, and anything else gives
            // Install.
            if (productOpen)
            {
                if (_SilentArgFound)
                {
                    _Mode = AppMode.SilentDownload;
                }
                else 
                {
                    _Mode = AppMode.Download;
                }
            }            
            else if (_AutoInstallArgFound)
            {
                _Mode = AppMode.AutoInstall;
            }
            else if (_SilentArgFound)
            {
                _Mode = AppMode.SilentDownload;
            }
            else
            {
                _Mode = AppMode.Install;
            }

            // Makes a blocking request to ServerURL, so startup waits until the server answers or
            // the request fails.
            _HasWebConnection = WebConnected();
        }
        

        /// <summary>
        /// Loads ResDictionaryCore.xaml from the executing assembly's folder as the application
        /// resources, merging a right-to-left dictionary when needed and then the Aero theme.
        /// </summary>
        private void SetResources()
        {
            string fileName = Assembly.GetExecutingAssembly().Location;

            string ResDictionaryCombined = Path.GetDirectoryName(fileName) + "\\ResDictionaryCore.xaml";

            
            ResourceDictionary ResDictionaryCore = new ResourceDictionary();
            ResDictionaryCore.Source = new System.Uri(ResDictionaryCombined, UriKind.RelativeOrAbsolute);       

            // Right-to-left layout is supported only for brand RS. Any other brand with an RTL
            // language throws, which the constructor turns into a shutdown.
            if(this.IsRightToLeft)
            {
                if (this.BrandName == "RS")
                {
                    string ResDictionaryBase = Path.GetDirectoryName(fileName) + "\\WebUpdaterResDictionaryBaseRTL.xaml";

                    ResourceDictionary dic = new ResourceDictionary();
                    dic.Source = new System.Uri(ResDictionaryBase, UriKind.RelativeOrAbsolute);
                    ResDictionaryCore.MergedDictionaries.Add(dic);
                }
                else
                {
                    throw new Exception("Right To Left not supported");                    
                }
            }
            
            var AeroResourceDictionary = Application.LoadComponent(new System.Uri(AeroDictionary, UriKind.RelativeOrAbsolute)) as ResourceDictionary;

            // Because it is added last, WPF searches the Aero theme before the earlier merged RTL
            // dictionary, while keys defined directly in ResDictionaryCore still take precedence
            // over both.
            ResDictionaryCore.MergedDictionaries.Add(AeroResourceDictionary);
            
            // Replaces the whole application resource dictionary rather than adding to the
            // existing one.
            App.Current.Resources = ResDictionaryCore;
        }

        /// <summary>
        /// Initializes the string service based off of the language and datapath from settings file
        /// </summary>
        private void LoadStringService()
        {
            // Language must be set before SetDataPath and the validity check, which together
            // locate the strings file.
            _StringService = new StringServiceManager();
            _StringService.Language = this.LanguageID;
            _StringService.SetDataPath(this.DataPath);

            if (!_StringService.IsServiceValid())
            {
                // The message shows a path built from DataPath and LanguageID, for example C:\Data
                // with de-DE gives C:\Data\de-DE.xlf.
                throw new Exception("Missing or corrupted strings file: " + Path.Combine(DataPath, this.LanguageID + ".xlf"));
            }            
        }

        /// <summary>
        /// Sets the current culture based off of the language from the settings file and checks for
        /// right to left language (e.g. Hebrew / Arabic).         
        /// </summary>
        private void SetCulture()
        {
            // The RTL test uses the configured LanguageID, while the culture is taken from the
            // string service's current culture ID rather than directly from LanguageID.
            this.IsRightToLeft = _StringService.IsRightToLeftLanguage(this.LanguageID);

            CultureInfo ci = new CultureInfo(_StringService.GetCurrentCultureID());
            // Only the current thread's culture and UI culture change here, and other threads keep
            // their own.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        /// <summary>
        /// Returns true only when a request to ServerURL returns a response. An invalid URL, a
        /// network failure or an error status all raise exceptions, which give false.
        /// </summary>
        private bool WebConnected()
        {
            bool conn = false;
            try
            {
                // this request tests to make sure the web update service is up and running. 
                WebResponse resp = WebRequest.Create(new Uri(this.ServerURL)).GetResponse();
                // Closing the response releases its connection, since only the fact of a reply is
                // needed.
                resp.Close();
                conn = true;
            }
            catch (Exception)
            {
                conn = false;
            }

            return conn;
        }
    }
}
