/*
 * Loads an XML file of key/value settings that sits next to the executing assembly, exposes its
 * entries as typed properties, and writes the model back to the same file. Deserialize must run
 * before any property is read or set, because GetProperty and SetProperty work on the
 * _Configuration field that it fills. Until then, those calls hit a null reference, which is
 * logged: getters return an empty string or their default, and setters do nothing. Setters change
 * only the in-memory model until Serialize is called. Failures while loading, saving or looking up
 * are logged and swallowed, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;

namespace CyveZo.Fuse2.Notifications.Support
{
    public class ConfigHelper
    {
        /// <summary>
        /// Combined with the directory of the executing assembly to form the path used for both
        /// reading and writing.
        /// </summary>
        private const string Fuse2ConfigFileName = "CyveZo.Fuse2.Config.dll.config";
        private Configuration _Configuration;
        private ICyveZoLogger _Logger;

        private string _Fuse2ConfigFullPath;

        private string Fuse2ConfigFullPath
        {
            get
            {
                // The path is built on first use and then cached. Converting Location through a
                // Uri and its LocalPath gives a plain file-system path.
                if (string.IsNullOrEmpty(_Fuse2ConfigFullPath))
                {
                    string assemblyPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().Location).LocalPath);
                    _Logger.Log("AssemblyPath: " + assemblyPath, Category.Debug);
                    _Fuse2ConfigFullPath = Path.Combine(assemblyPath, Fuse2ConfigFileName);
                }
                return _Fuse2ConfigFullPath;
            }
        }

        /// <summary>
        /// Used only by Serialize. Deserialize creates its own serializer.
        /// </summary>
        private XmlSerializer _Serializer = new XmlSerializer(typeof(Configuration));

        public ConfigHelper(ICyveZoLogger logger)
        {
            _Logger = logger;
        }

        /// <summary>
        /// Matches keys with ordinal, case-sensitive equality. If several entries share a key, Find
        /// returns the first. A missing key logs a warning and yields an empty string. A matching
        /// entry with no value attribute yields null.
        /// </summary>
        private string GetProperty(string propertyName)
        {
            string returnValue = string.Empty;
            try
            {
                if (_Configuration.Appsettings.Settings.Exists(i => i.Key == propertyName))
                {
                    returnValue = _Configuration.Appsettings.Settings.Find(i => i.Key == propertyName).Value;
                }
                else
                {
                    _Logger.Log("Key not found in config: " + propertyName, Category.Warn);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Updates the first entry with a matching key, or appends a new entry. Nothing is saved to
        /// disk until Serialize runs.
        /// </summary>
        private void SetProperty(string propertyName, string propertyValue)
        {
            try
            {
                if (_Configuration.Appsettings.Settings.Exists(i => i.Key == propertyName))
                {
                    _Configuration.Appsettings.Settings.Find(i => i.Key == propertyName).Value = propertyValue;
                }
                else
                {
                    _Configuration.Appsettings.Settings.Add(new AppSetting { Key = propertyName, Value = propertyValue });
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        public void Serialize()
        {
            try
            {
                // StreamWriter replaces any existing file, so the whole model is written each
                // time, including entries added by SetProperty.
                using (TextWriter writer = new StreamWriter(Fuse2ConfigFullPath))
                {
                    _Serializer.Serialize(writer, _Configuration);
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        public void Deserialize()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
                // DTD processing is prohibited and no resolver is set, so the reader fetches no
                // external entities or DTDs while parsing.
                using (XmlReader reader = new XmlTextReader(Fuse2ConfigFullPath) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
                {
                    // If parsing fails, the exception is logged and _Configuration keeps its
                    // earlier value, which is null when nothing was loaded before.
                    _Configuration = (Configuration)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// If set it means the Version Management cycle has performed all steps for installing next software version.
        /// </summary>
        public bool InstallReadyFlag
        {
            get
            {
                string returnString = GetProperty("ReadyToInstall");
                bool returnBool = false;
                // A missing key gives an empty string, which fails to parse. The getter then logs
                // a warning and returns false. Parsing ignores case, so both "true" and "True"
                // read as true.
                if (!bool.TryParse(returnString, out returnBool))
                {
                    _Logger.Log("Invalid ReadyToInstall value in .config file", Category.Warn);
                }

                return returnBool;
            }
            // Stored as "True" or "False", which the getter parses back.
            internal set { SetProperty("ReadyToInstall", value ? bool.TrueString : bool.FalseString); }
        }

        /// <summary>
        /// The devops EventId of the new software zip package
        /// </summary>
        public string DevOpsEventId
        {
            get { return GetProperty("DevOpsEventId"); }
            internal set { SetProperty("DevOpsEventId", value); }
        }

        /// <summary>
        /// DevOps Updated software Product Version (using string for not to have troubles in parsing on V2 side...)
        /// </summary>
        public string DevOpsUpdatedProductVersion
        {
            get { return GetProperty("DevOpsUpdatedProductVersion"); }
            internal set { SetProperty("DevOpsUpdatedProductVersion", value); }
        }

        /// <summary>
        /// DevOps software zip file name.
        /// </summary>
        public string DevOpsZipName
        {
            get { return GetProperty("DevOpsZipName"); }
            internal set { SetProperty("DevOpsZipName", value); }
        }

        /// <summary>
        /// DevOps software zip file length
        /// </summary>
        public long DevOpsZipLength
        {
            get
            {
                string stringValue = GetProperty("DevOpsZipLength");
                long returnValue = 0;
                // Both an empty value and a non-numeric value log a warning and return 0.
                if (string.IsNullOrEmpty(stringValue) || !long.TryParse(stringValue, out returnValue))
                {
                    _Logger.Log("Invalid zip Length in config", Category.Warn);
                }

                return returnValue;
            }
            internal set { SetProperty("DevOpsZipLength", value.ToString()); }
        }

        /// <summary>
        /// DevOps Software update display name.
        /// </summary>
        public string DevOpsUpdateDisplayName
        {
            get { return GetProperty("DevOpsUpdateDisplayName"); }
            internal set { SetProperty("DevOpsUpdateDisplayName", value); }
        }

        /// <summary>
        /// DevOps Software Updated Releaste Date
        /// </summary>
        public DateTime DevOpsUpdateReleaseDate
        {
            get
            {
                DateTime returnValue;
                string stringValue = GetProperty("DevOpsUpdateReleaseDate");
                // The value is stored as a tick count. For example, "621355968000000000" reads
                // back as 1970-01-01 00:00 UTC.
                long numTicks = 0;
                if (long.TryParse(stringValue, out numTicks))
                {
                    returnValue = new DateTime(numTicks, DateTimeKind.Utc);
                }
                else
                {
                    // A missing or unparsable value yields MinValue, with no warning logged.
                    returnValue = DateTime.MinValue;
                }

                return returnValue;
            }
            // Only the Ticks are stored, so the value's Kind is dropped. The getter always reads
            // the result back as UTC.
            internal set { SetProperty("DevOpsUpdateReleaseDate", value.Ticks.ToString()); }
        }

        /// <summary>
        /// DevOps Updated Market Db Version
        /// </summary>	
        public string DevOpsUpdatedMarketDbVersion
        {
            get { return GetProperty("DevOpsUpdatedMarketDbVersion"); }
            internal set { SetProperty("DevOpsUpdatedMarketDbVersion", value); }
        }

        /// <summary>
        /// DevOps Market Db file name.
        /// </summary>	
        public string DevOpsMarketDb
        {
            get { return GetProperty("DevOpsMarketDb"); }
            internal set { SetProperty("DevOpsMarketDb", value); }
        }

        /// <summary>
        /// The devops Market DB EventId of the new software zip package
        /// </summary>	
        public string DevOpsMarketEventId
        {
            get { return GetProperty("DevOpsMarketEventId"); }
            internal set { SetProperty("DevOpsMarketEventId", value); }
        }

        /// <summary>
        /// DevOps Market Db version using string for not to have troubles in parsing on V2 side...)
        /// </summary>	
        public string DevOpsMarketDbVersion
        {
            get { return GetProperty("DevOpsMarketDbVersion"); }
            internal set { SetProperty("DevOpsMarketDbVersion", value); }
        }
    }

    /// <summary>
    /// Maps a document shaped like configuration, then appSettings, then add elements that carry
    /// key and value attributes.
    /// </summary>
    [XmlRoot(ElementName = "configuration")]
    public class Configuration
    {
        /// <summary>
        /// If the appSettings element is absent, this stays null. Every lookup or update then
        /// throws, and the exception is logged.
        /// </summary>
        [XmlElement("appSettings")]
        public AppSettings Appsettings;
    }

    public class AppSettings
    {
        /// <summary>
        /// Each add element becomes one entry, kept in document order. Duplicate keys are kept as
        /// separate entries.
        /// </summary>
        [XmlElement("add")]
        public List<AppSetting> Settings = new List<AppSetting>();
    }

    public class AppSetting
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }
}
