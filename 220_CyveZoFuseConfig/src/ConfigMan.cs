/*
 * Acts as a lazily created, process-wide configuration hub. It reads appSettings from the config
 * file beside its own assembly, derives counseling media folders, a web-update flag and a version
 * number from them, and loads a data-access assembly by reflection; most public Load/Get members
 * simply forward to that loaded object. The constructor's order matters: the configuration must be
 * open before any GetAppPreference call, counseling runs before the loader so its availability
 * flag can be copied, and the string service exists before ComInterfaces is first read. Every
 * setting value passes through ResolveRelativePath, so values starting with "." forms become
 * absolute paths under the main exe directory.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DataAccessLayerInterface;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.Config
{
    public sealed class ConfigMan : IConfigMan
    {
        /// <summary>
        /// Key names looked up in appSettings through GetAppPreference; other keys such as
        /// "BinPath", "DataPath" and "AllowWebUpdates" are passed as string literals instead.
        /// </summary>
        public class AppPreferences
        {
            public const string HierarchyFile = "HierarchyFile";
            public const string CommonPath = "CommonPath";
            public const string LanguagePath = "LanguagePath";
            public const string AudioFolder = "AudioFolder";
            public const string VideoFolder = "VideoFolder";
            public const string ImagesFolder = "ImagesFolder";
            public const string DefaultLanguage = "DefaultLanguage";
            public const string AssistAppVersionInfo = "AssistAppVersionInfo";
        }

        /// <summary>
        /// Joined with the resolved "DataPath" setting in SetUpCommunciationInterfaces to locate
        /// the XML file that feeds ComInterfaces.
        /// </summary>
        private const string ComInterfaceAnimationsFileName = "ComInterfaceAnimations.xml";

        public string CounselingCommonPath { get; private set; }
        public string CounselingLanguagePath { get; private set; }
        public string CounselingLocalizedAudioPath { get; private set; }
        public string CounselingLocalizedVideoPath { get; private set; }
        public string CounselingLocalizedImagesPath { get; private set; }
        public string CounselingCommonAudioPath { get; private set; }
        public string CounselingCommonVideoPath { get; private set; }
        public string CounselingCommonImagesPath { get; private set; }
        public string CounselingHierarchyFile { get; private set; }
        /// <summary>
        /// Set true only when CommonPath is configured and the hierarchy file exists under it;
        /// while false, the language, audio, video and images paths are never assigned and stay
        /// null.
        /// </summary>
        public bool CounselingResourcesAvailable { get; private set; }
        /// <summary>
        /// True when the key is missing, empty or exactly "1"; any other text, including "true",
        /// yields false.
        /// </summary>
        public bool AllowWebUpdates { get; private set; }
        /// <summary>
        /// Built in InitializeStringService, but the public setter lets a caller replace it;
        /// ComInterfaces uses whichever instance is set at its first read.
        /// </summary>
        public IStringServiceManager StrServiceManager { get; set; }
        /// <summary>
        /// Stays 0 unless the AssistAppVersionInfo setting parses as an integer.
        /// </summary>
        public int AssistAppVersion { get; private set; }

        /// <summary>
        /// Built on first read. When LoadFile fails it returns null, so the field stays null and
        /// every later read tries to load the file again.
        /// </summary>
        public CommunicationInterfaces ComInterfaces
        {
            get
            {
                if (_ComInterfaces == null)
                {
                    SetUpCommunciationInterfaces();
                }

                return _ComInterfaces;
            }
        }

        /// <summary>
        /// Raised synchronously at the end of SetCounselingLocalizedPaths. The call made during
        /// construction happens before the instance is published, so no handler can receive it;
        /// only later language changes reach subscribers.
        /// </summary>
        public event EventHandler PathsChanged;

        private string _DefaultLanguage;
        private string _AudioFolder;
        private string _VideoFolder;
        private string _ImagesFolder;
        /// <summary>
        /// Data-access object created in InitializeDataLoader; most public Load and Get members of
        /// this class delegate straight to it.
        /// </summary>
        IDataAccessLayer _Loader;
        Configuration _ConfApp;
        private CommunicationInterfaces _ComInterfaces;

        // Singleton
        private static ConfigMan _Instance;
        /// <summary>
        /// Creates the instance on first access, which runs every initialization step, so the first
        /// caller pays for reading configuration and loading the data-access assembly.
        /// </summary>
        public static ConfigMan Instance
        {
            get
            {
                if (_Instance == null)
                    _Instance = new ConfigMan();
                return _Instance;
            }
        }

        /// <summary>
        /// Hides the constructor for the singleton class
        /// </summary>
        private ConfigMan()
        {
            // Must run first: every later step reads settings through GetAppPreference, which
            // dereferences _ConfApp.
            InitializeConfiguration();
            InitializeCounseling();
            InitializeWebUpdates();
            // Runs after InitializeCounseling because it copies CounselingResourcesAvailable into
            // the loader.
            InitializeDataLoader();
            InitializeStringService();

            SetAssistAppVersionInfo();
        }

        private void InitializeConfiguration()
        {
            string CodeBase = Assembly.GetExecutingAssembly().CodeBase;
            Uri uri = new Uri(CodeBase);
            string AssemblyPath = uri.LocalPath;
            // OpenExeConfiguration appends ".config" to the path it is given, so settings come
            // from the file beside the assembly holding this class (for example
            // "C:\App\CyveZo.Fuse.Config.dll" reads "C:\App\CyveZo.Fuse.Config.dll.config"),
            // not from the main exe's config.
            _ConfApp = ConfigurationManager.OpenExeConfiguration(AssemblyPath);
        }

        private void InitializeCounseling()
        {
            CounselingResourcesAvailable = false;
            // FixupPath guarantees a trailing separator, or gives null when the key is missing or
            // empty, which the check below treats as "no counseling resources".
            CounselingCommonPath = FixupPath(GetAppPreference(AppPreferences.CommonPath));
            if (string.IsNullOrEmpty(CounselingCommonPath) == false)
            {
                // make sure there is something in the path and it is accessible
                CounselingHierarchyFile = GetAppPreference(AppPreferences.HierarchyFile);
                // Example: CommonPath "C:\Data\Common\" and HierarchyFile "tree.xml" give
                // "C:\Data\Common\tree.xml"; if HierarchyFile is an absolute path, Path.Combine
                // returns it unchanged.
                CounselingHierarchyFile = Path.GetFullPath(Path.Combine(CounselingCommonPath, CounselingHierarchyFile));
                if (File.Exists(CounselingHierarchyFile) == true)
                {
                    CounselingResourcesAvailable = true;
                }
            }
            if (CounselingResourcesAvailable == true)
            {
                // more paths
                CounselingLanguagePath = FixupPath(GetAppPreference(AppPreferences.LanguagePath));

                // file and folder names
                _DefaultLanguage = GetAppPreference(AppPreferences.DefaultLanguage);
                _AudioFolder = GetAppPreference(AppPreferences.AudioFolder);
                _VideoFolder = GetAppPreference(AppPreferences.VideoFolder);
                _ImagesFolder = GetAppPreference(AppPreferences.ImagesFolder);

                // common paths
                CounselingCommonAudioPath = Path.GetFullPath(FixupPath(Path.Combine(CounselingCommonPath, _AudioFolder)));
                CounselingCommonVideoPath = Path.GetFullPath(FixupPath(Path.Combine(CounselingCommonPath, _VideoFolder)));
                CounselingCommonImagesPath = Path.GetFullPath(FixupPath(Path.Combine(CounselingCommonPath, _ImagesFolder)));

                // default counseling paths
                SetCounselingLocalizedPaths(_DefaultLanguage);
                
            }
        }

        private void InitializeWebUpdates()
        {
            string value = GetAppPreference("AllowWebUpdates");
            // Missing or empty counts as allowed, so updates are enabled by default; "0" or "yes"
            // disable them.
            if (string.IsNullOrEmpty(value) == true || value == "1")
            {
                AllowWebUpdates = true;
            }
            else
            {
                AllowWebUpdates = false;
            }
        }

        private void InitializeDataLoader()
        {
            // BinPath, already made absolute by ResolveRelativePath when it starts with ".\" or
            // "..\", names the folder holding the data-access DLL; the type is created by its full
            // name and used through the IDataLoaderGetter interface.
            IDataLoaderGetter getter = (IDataLoaderGetter)Assembly.LoadFrom(Path.Combine(GetAppPreference("BinPath"), "CyveZo.Fuse.DataAccessLayer.dll")).CreateInstance("CyveZo.Fuse.DataAccessLayer.DataLoaderGetter");
            if (_Loader != null)//Added to avoid duplicate call in the event of config load event
            {
                // Clears the path callback on the previous loader so it no longer calls back into
                // this instance once it is replaced below.
                _Loader.GetPath = null;
            }
            _Loader = getter.Loader;
            _Loader.BrandName = GetAppPreference("ProcessName");
            _Loader.MarketFilesPath = GetAppPreference("MarketFilesPath");
            _Loader.MultiMediaFilePath = GetAppPreference("MultiMediaFilePath");

            // The GetPath callback is attached only after this call and the remaining path
            // properties, so the loader has no callback while GetDataFiles runs.
            _Loader.GetDataFiles(GetAppPreference("DataPath"));
            _Loader.MarketingThumbnailsPath = GetAppPreference("MarketingThumbnailsPath");
            _Loader.AnimationsPath = GetAppPreference("AnimationsPath");
            _Loader.ThumbnailsPath = GetAppPreference("ThumbnailsPath");
            _Loader.ImagePath = GetAppPreference("ImagePath");
            _Loader.MarketingFeaturesAvailable = this.CounselingResourcesAvailable;
            // Lets the loader look up any appSettings key on demand, with the same relative-path
            // resolution as GetAppPreference.
            _Loader.GetPath = new GetPathHandler(OnGetPath);
        }

        private void InitializeStringService()
        {
            //Initialize the string services
            StrServiceManager = new StringServiceManager();
            // Reads the setting directly, so the string service gets a language even when
            // counseling resources are unavailable and _DefaultLanguage was never assigned.
            StrServiceManager.Language = GetAppPreference("DefaultLanguage");
            StrServiceManager.SetDataPath(GetAppPreference("StringFilesPath"));
        }

        /// <summary>
        /// Forwards to the loader; like the other forwarding members, it requires the constructor
        /// to have completed InitializeDataLoader.
        /// </summary>
        public void SavePreferences(object sourcepreference)
        {
            _Loader.SavePreferenceData(sourcepreference);
        }

        public string GetAppPreference(string sPrefName)
        {
            // A missing key returns null; a present key returns its value through
            // ResolveRelativePath, which leaves non-path values such as "1" or "" unchanged.
            if (_ConfApp.AppSettings.Settings[sPrefName] != null)
            {
                return ResolveRelativePath(_ConfApp.AppSettings.Settings[sPrefName].Value);
            }
            return null;
        }

        public void LoadPediatricPreferenceData()
        {
            _Loader.LoadPediatricPreferenceData();
        }

        public Boolean LoadPreferenceData()
        {
            return _Loader.LoadPreferenceData();
        }

        public Boolean LoadPreferenceData(object sourcepreference)
        {
            return _Loader.LoadPreferenceData(sourcepreference);
        }

        public bool LoadResponseOffsetData(ref object responseOffset, object product)
        {
            return _Loader.LoadResponseOffsetData(ref responseOffset, product);
        }

        /// <summary>
        /// Target of the GetPathHandler delegate handed to the loader.
        /// </summary>
        private string OnGetPath(string key)
        {
            return GetAppPreference(key);
        }

        /// <summary>
        /// Only "." and ".\" map to the exe folder itself, and only values starting with ".\" or
        /// "..\" are combined with it. Example: exe folder "C:\App\Bin" and "..\Data" give
        /// "C:\App\Data". Forms such as "Data\x" or "./x" are returned as given.
        /// </summary>
        public static string ResolveRelativePath(string sRelativePath)
        {
            if(sRelativePath == "." || sRelativePath == ".\\")
            {
                return GetMainExeDirectory();
            }
            if (sRelativePath.StartsWith(@"..\", StringComparison.OrdinalIgnoreCase) || sRelativePath.StartsWith(@".\", StringComparison.OrdinalIgnoreCase))
            {
                return Path.GetFullPath(Path.Combine(GetMainExeDirectory(), sRelativePath));
            }
            else
            {
                return sRelativePath;
            }
        }

        /// <summary>
        /// Returns the directory containing the main EXE
        /// </summary>
        public static string GetMainExeDirectory()
        {
            // ASSUMPTION
            // EntryAssembly is the one containing the main EXE
            // at this time, we don't have a way to change the entry assembly
            Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();

            if (assembly == null)// check if we have a value
            {
                // likely, we are running in an application domain, so entry assembly is not available
                // as a workaround, we use the executing assembly as a replacement
                // ASSUMPTION- executing assembly is the one that contains the main starting point, or 
                // a DLL referenced by it and otherweise in the same folder
                assembly = System.Reflection.Assembly.GetExecutingAssembly();
            }

            // Same CodeBase-to-local-path conversion as InitializeConfiguration; GetDirectoryName
            // then drops the file name.
            Uri uri = new Uri(assembly.CodeBase);
            string sPath = uri.LocalPath;
            return Path.GetDirectoryName(sPath);
        }

        public void GetDataFilesVersionInfo()
        {
            _Loader.GetDataFilesVersionInfo();
        }

        /// <summary>
        /// Returns the deserialized object with success true, or default(T) with success false when
        /// the file does not exist or any exception occurs while reading or deserializing, since
        /// the catch swallows every error. The finally block closes the reader even after the early
        /// return inside using.
        /// </summary>
        public static T LoadFile<T>(string fileName, out bool success)
        {
            success = false;
            if (File.Exists(fileName) == true)
            {
                StreamReader sr = null;
                try
                {
                    sr = new StreamReader(fileName);
                    XmlSerializer xs = new XmlSerializer(typeof(T));
                    // Prohibiting DTDs makes a document with a DOCTYPE throw, which the catch
                    // turns into a failed load; a null resolver stops resolution of external
                    // resources.
                    XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(sr.BaseStream, readerSettings))
                    {
                        T returnValue = (T)xs.Deserialize(reader);
                        success = true;
                        return returnValue;
                    }
                }
                catch
                {
                    // Do nothing
                }
                finally
                {
                    if (sr != null)
                        sr.Close();
                }
            }
            return default(T);
        }

        /// <summary>
        /// Null or empty input gives null; otherwise a single separator is appended when missing.
        /// Example: "C:\Media" becomes "C:\Media\", while "C:\Media\" is returned unchanged.
        /// </summary>
        private string FixupPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            // trailing slash
            string fixedPath = path;
            string separatorChr = Path.DirectorySeparatorChar.ToString();
            if (path.EndsWith(separatorChr) == false)
            {
                fixedPath = path + separatorChr;
            }
            return fixedPath;
        }

        /// <summary>
        /// Public so the language can be switched after construction. It returns without raising
        /// PathsChanged when no language path is set. If the requested language folder is missing,
        /// it falls back to the default language without checking that folder exists. Example:
        /// LanguagePath "C:\Data\Lang\", language "fr" missing, default "en", AudioFolder "Audio"
        /// give "C:\Data\Lang\en\Audio\".
        /// </summary>
        public void SetCounselingLocalizedPaths(string language)
        {
            if (string.IsNullOrEmpty(CounselingLanguagePath) == true)
                return;

            // check that path exists
            string localizedPath = Path.Combine(CounselingLanguagePath, language);
            localizedPath = FixupPath(localizedPath);
            if (Directory.Exists(localizedPath) == false)
            {
                // Try default language
                localizedPath = Path.Combine(CounselingLanguagePath, _DefaultLanguage);
                localizedPath = FixupPath(localizedPath);
            }

            // Reuses the folder names read in InitializeCounseling, so this method relies on that
            // step having stored them.
            CounselingLocalizedAudioPath = Path.GetFullPath(FixupPath(Path.Combine(localizedPath, _AudioFolder)));
            CounselingLocalizedVideoPath = Path.GetFullPath(FixupPath(Path.Combine(localizedPath, _VideoFolder)));
            CounselingLocalizedImagesPath = Path.GetFullPath(FixupPath(Path.Combine(localizedPath, _ImagesFolder)));

            // event
            if (PathsChanged != null)
            {
                PathsChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Like the members that follow, this forwards unchanged to the loader; ref parameters
        /// allow the loader to replace the caller's object.
        /// </summary>
        public Boolean LoadActiveProductData(ref object activeProductObj)
        {
            return _Loader.LoadActiveProductData(ref activeProductObj);
        }

        public bool LoadProductCatalog(object catalog)
        {
            return _Loader.LoadProductCatalog(catalog);
        }

        public bool LoadProductCatalog(object catalog, string algoPackageName)
        {
            return _Loader.LoadProductCatalog(catalog, algoPackageName);
        }

        public void LoadProgramData(ref object activeProductObj, int index)
        {
            _Loader.LoadProgramData(ref activeProductObj, index);
        }

        public bool LoadTBWCategoryData(ref object activeProductObj)
        {
            return _Loader.LoadTBWCategoryData(ref activeProductObj);
        }

        public void LoadVideoLinks(object productObj)
        {
            _Loader.LoadVideoLinks(productObj);
        }

        public Boolean LoadADLData(ref object activeProductObj)
        {
            return _Loader.LoadADLData(ref activeProductObj);
        }

        public Boolean LoadSpecifications(object productObj)
        {
            return _Loader.LoadSpecifications(productObj);
        }

        public Dictionary<string, Dictionary<string, string>> LoadDefeaturedProductValues(ref object activeProductObj)
        {
            return _Loader.LoadDefeaturedProductValues(ref activeProductObj);
        }

        public Dictionary<string, Dictionary<string, string>> LoadDefeaturedProgramValues(ref object activeProductObj)
        {
            return _Loader.LoadDefeaturedProgramValues(ref activeProductObj);
        }

        /// <summary>
        /// The default null is passed through, leaving the loader to decide what to do without a
        /// product.
        /// </summary>
        public object LoadEnvironmentsAndItsFeaturesFromLatestAlgoPackage(object productObj = null)
        {
            return _Loader.LoadEnvironmentsAndItsFeaturesFromLatestAlgoPackage(productObj);
        }

        public void LoadProgramEnvironmentIncludeExcludeList(ref Dictionary<Int16, List<String>> excludeList, ref Dictionary<Int16, List<String>> includeList)
        {
            _Loader.LoadProgramEnvironmentIncludeExcludeList(ref excludeList, ref includeList);
        }

        public void LoadFittingRangeValues(object productObj, bool isClosed)
        {
            _Loader.LoadFittingRangeValues(productObj, isClosed);
        }

        public object LoadPhysicalPropertiesList(object productObj)
        {
            return _Loader.LoadPhysicalPropertiesList(productObj);
        }

        public void LoadMarketProductData(object catalog)
        {
            _Loader.LoadMarketProductData(catalog);
        }

        public void LoadProductData(object productObj, string xmlEleName, string productProperty)
        {
            _Loader.LoadProductData(productObj, xmlEleName, productProperty);
        }

        public bool LoadMultiMediaFiles()
        {
            return _Loader.LoadMultiMediaFiles();
        }

        public bool LoadMultiMediaFiles(bool isCommon, bool isSpecific)
        {
            return _Loader.LoadMultiMediaFiles(isCommon, isSpecific);
        }

        public XElement GetMSNDLanguageElement(string _LanguageID)
        {
            return _Loader.GetMSNDLanguageElement(_LanguageID);
        }

        public string MapEnumToString(string strEnumValue, string strEnumType, string strFileType, System.Xml.Linq.XElement languageMSND)
        {
            return _Loader.MapEnumToString(strEnumValue, strEnumType, strFileType, languageMSND);
        }

        public List<Enum> GetDimEnums(string sValue, XElement commonSounds)
        {
            return _Loader.GetDimEnums(sValue, commonSounds);
        }

        public List<Enum> GetDimValueEnums(string sValue, XElement commonSounds)
        {
            return _Loader.GetDimValueEnums(sValue, commonSounds);
        }

        public List<String> GetCommonEnvironments(string attrib, string evFilter, XElement commonSounds)
        {
            return _Loader.GetCommonEnvironments(attrib, evFilter, commonSounds);
        }

        public List<long> GetProgramFeaturesByProduct(object productObj)
        {
            return _Loader.GetProgramFeaturesByProduct(productObj);
        }

        public int GetAvailableProgramCount(object productObj)
        {
            return _Loader.GetAvailableProgramCount(productObj);
        }

        /// <summary>
        /// Example: "3" gives 3; a missing value, "3.1" or "abc" leaves 0.
        /// </summary>
        private void SetAssistAppVersionInfo()
        {
            AssistAppVersion = 0;
            string sAssistAppVersionInfo = GetAppPreference(AppPreferences.AssistAppVersionInfo);

            if (string.IsNullOrEmpty(sAssistAppVersionInfo) == false)
            {
                int version;
                if (int.TryParse(sAssistAppVersionInfo, out version))
                {
                    AssistAppVersion = version;
                }
            }
        }

        /// <summary>
        /// Deserializes the interfaces file from DataPath, then fills display strings from the
        /// string service and file paths from the loader's folders. Properties whose ID or file
        /// name is empty keep their deserialized values.
        /// </summary>
        private void SetUpCommunciationInterfaces()
        {
            string sComInterfaceFileName = Path.Combine(GetAppPreference("DataPath"), ComInterfaceAnimationsFileName);

            bool isSuccess = false;
            _ComInterfaces = LoadFile<CommunicationInterfaces>(sComInterfaceFileName, out isSuccess);

            // A failed load leaves _ComInterfaces null and skips all post-processing.
            if (isSuccess && _ComInterfaces != null)
            {
                // Hook up path, strings in Communication Interfaces
                foreach (CommunicationInterface intf in _ComInterfaces.Interfaces)
                {
                    // Display name
                    if (string.IsNullOrEmpty(intf.NameID) == false)
                    {
                        intf.DisplayName = StrServiceManager.GetString(intf.NameID);
                    }

                    // Display text
                    if (string.IsNullOrEmpty(intf.InstructionalTextID) == false)
                    {
                        intf.DisplayText = StrServiceManager.GetString(intf.InstructionalTextID);
                    }

                    // Images
                    if (string.IsNullOrEmpty(intf.ImageName) == false)
                    {
                        // If ImageName is absolute, Path.Combine returns it as is and ImagePath is
                        // ignored.
                        intf.ImagePath = Path.Combine(_Loader.ImagePath, intf.ImageName);
                    }
                }

                // Hook up path, strings in Communciation Animations
                foreach (ConnectionAnimation animation in _ComInterfaces.Animations)
                {
                    // Animation ToolTip to be shown
                    if (string.IsNullOrEmpty(animation.ToolTipID) == false)
                    {
                        animation.ToolTip = StrServiceManager.GetString(animation.ToolTipID);
                    }

                    // Animation's thumbnail
                    if (string.IsNullOrEmpty(animation.ThumbNail) == false)
                    {
                        animation.ThumbNailImageFilePath = Path.Combine(_Loader.ThumbnailsPath, animation.ThumbNail);
                    }

                    // Animation File Path
                    if (string.IsNullOrEmpty(animation.FileName) == false)
                    {
                        // The Uri constructor needs an absolute path here, so AnimationsPath is
                        // expected to be absolute or to have been made absolute by
                        // ResolveRelativePath.
                        animation.AnimationFilePath = new Uri(Path.Combine(_Loader.AnimationsPath, animation.FileName));
                    }
                    
                    // DeviceDisplayText
                    if (string.IsNullOrEmpty(animation.DeviceDisplayTextID) == false)
                    {
                        animation.DeviceDisplayText = StrServiceManager.GetString(animation.DeviceDisplayTextID);
                    }
                }
            }
        }
    }
}
