/*
 * Defines the in-memory model of global fitting data read from XML through XmlSerializer
 * attributes, along with name constants and the data-access interfaces. FuseGlobals holds lists of
 * cables, batteries, form factors, calibrations, vent offsets, environments and marketing
 * features. Its list lookups use FirstOrDefault and return null on no match or when the list is
 * null. After deserialization, separate Initialize methods fill in derived state: localized names
 * from a string service, missing vent info-space bytes from a fixed id table, and a dictionary of
 * converted vent offset curves keyed by RatatoskID that GetVentOffsetCurve reads. The static
 * classes hold registry, folder, XML and file names, and IDataAccessLayer declares the loading
 * operations, mostly over untyped object arguments.
 */
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.MultiMedia.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.DataAccessLayer.SPDDataModels;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Steganography;
using Microsoft.Win32;
using Newtonsoft.Json;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Encryption;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.MultiMedia;

using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml;
using System.Text;
using System.Numerics;

#region CyveZo.Fuse2.DataAccessLayer.DataModels (FuseGlobals.cs)
namespace CyveZo.Fuse2.DataAccessLayer.DataModels
{
    /// <summary>
    /// Root of the global data document; the XmlArray and XmlArrayItem names below must match the
    /// element names in the data files, not the property names.
    /// </summary>
    [Serializable]
    [XmlRoot]
    public class FuseGlobals
    {
        [XmlArray("DeviceCalibrations")]
        [XmlArrayItem("DeviceCalibration")]
        public List<DeviceCalibrationData> DeviceCalibrations { get; set; }
        [XmlArray("FormFactorBases")]
        [XmlArrayItem("FormFactorBase")]
        public List<FormFactorBase> FormFactorBases { get; set; }
        [XmlArray("Batteries")]
        [XmlArrayItem("Battery")]
        public List<Battery> Batteries { get; set; }
        [XmlArray("Cables")]
        [XmlArrayItem("Cable")]
        public List<Cable> Cables { get; set; }
        [XmlArray("DomeSizes")]
        [XmlArrayItem("FeatureValue")]
        public List<FeatureValue> DomeSizes { get; set; }
        [XmlArray("VentOffsets")]
        [XmlArrayItem(("VentOffsetCurve"))]
        public List<VentOffsetCurve> VentOffsets { get; set; }
        [XmlArray("FormFactorTypes")]
        [XmlArrayItem("FormFactorType")]
        public List<FormFactorType> FormFactorTypes { get; set; }
        [XmlArray("MarketingFeatures")]
        [XmlArrayItem("MarketingFeature")]
        public List<MarketingFeature> MarketingFeatures { get; set; }
        /// <summary>
        /// The XML element name keeps the spelling "Weigthed" here, so renaming the property is
        /// harmless but changing this string changes which element is read.
        /// </summary>
        [XmlArray("SpeechWeigthedNoiseOffsets")]
        [XmlArrayItem("SoundInputLevel")]
        public List<SoundInputLevel> SpeechWeigthedNoiseOffsets { get; set; }
        /// <summary>
        /// The property name and the XML element name differ: this list is read from
        /// "SpeechWeightedNoiseOffsetsOutput" even though the property is called
        /// SpeechWeigthedNoiseOutputOffsets.
        /// </summary>
        [XmlArray("SpeechWeightedNoiseOffsetsOutput")]
        [XmlArrayItem("SoundInputLevel")]
        public List<SoundInputLevel> SpeechWeigthedNoiseOutputOffsets { get; set; }
        [XmlArray("Environments")]
        [XmlArrayItem("Environment")]
        public List<DomainEnvironment> Environments { get; set; }
        [XmlArray("LedFeatures")]
        [XmlArrayItem("LedFeature")]
        public List<LedFeature> LedFeatures { get; set; }
        [XmlElement("FactoryDefaults")]
        public FactoryDefaults FactorySettingDefaults { get; set; }
        [XmlElement("ProductFeatures")]
        public ProductFeatures ProductFeatures { get; set; }
        [XmlElement("ProgramFeatures")]
        public ProgramFeatures ProgramFeatures { get; set; }
        [XmlArray("SpeechFeatures")]
        [XmlArrayItem("FeatureId")]
        public List<FeatureId> SpeechFeatureIds { get; set; }
        [XmlArray("ComfortFeatures")]
        [XmlArrayItem("FeatureId")]
        public List<FeatureId> ComfortFeatureIds { get; set; }
        /// <summary>
        /// This is not serialized. It stays null until InitializeVentOffsetsByRatatoskIds builds
        /// it, and only that method sets it.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, DomainCurve> VentOffsetsByRatatoskID { get; private set; }
        /// <summary>
        /// Creates empty collections so lookups and foreach loops work on an instance that was
        /// never filled from XML.
        /// </summary>
        public FuseGlobals()
        {
            DeviceCalibrations = new List<DeviceCalibrationData>();
            FormFactorBases = new List<FormFactorBase>();
            Batteries = new List<Battery>();
            Cables = new List<Cable>();
            DomeSizes = new List<FeatureValue>();
            VentOffsets = new List<VentOffsetCurve>();
            FormFactorTypes = new List<FormFactorType>();
            Environments = new List<DomainEnvironment>();
            MarketingFeatures = new List<MarketingFeature>();
            ProductFeatures = new ProductFeatures();
            ProgramFeatures = new ProgramFeatures();
            FactorySettingDefaults = new FactoryDefaults();
            LedFeatures = new List<LedFeature>();
            SpeechFeatureIds = new List<FeatureId>();
            ComfortFeatureIds = new List<FeatureId>();
        }
        /// <summary>
        /// Returns the first cable of the given type, or null if there is none.
        /// </summary>
        public Cable GetCable(CableType cableType)
        {
            Cable matchEntry = null;
            if (Cables != null)
            {
                matchEntry = Cables.FirstOrDefault(c => c.Type == cableType);
            }
            return matchEntry;
        }
        /// <summary>
        /// Looks up a battery only by size and returns the first match, or null.
        /// </summary>
        public Battery GetBattery(BatterySize size)
        {
            Battery retval = null;
            if (Batteries != null)
            {
                retval = Batteries.FirstOrDefault(b => b.Size == size);
            }
            return retval;
        }
        /// <summary>
        /// Returns a battery only when a form factor exists for this form factor, platform and size
        /// and a battery of that form factor's size is listed; otherwise it returns null.
        /// </summary>
        public Battery GetBattery(FormFactor formfactor, HardwarePlatform hwPlatform, BatterySize batterySize)
        {
            Battery retval = null;
            var formfactorType = GetFormFactor(formfactor, hwPlatform, batterySize);
            // Fallback used only for the two Ricston form factors. When no entry matches Size10A,
            // the form factor is retried with Size675 and the requested size is switched to match.
            // For example, Ricston_A with Size10A but only a Size675 entry ends up returning the
            // Size675 battery.
            if ((formfactorType == null) && ((formfactor == FormFactor.Ricston_A) || (formfactor == FormFactor.Ricston_B)))
            {
                if (batterySize == BatterySize.Size10A)
                {
                    formfactorType = GetFormFactor(formfactor, hwPlatform, BatterySize.Size675);
                    if (formfactorType != null)
                        batterySize = BatterySize.Size675;
                }
            }
            if ((formfactorType != null) && (Batteries != null))
            {
                // Because GetFormFactor already matched BatteryType to batterySize, both
                // conditions pick batteries whose Size equals the requested (or fallback) size.
                retval = Batteries.FirstOrDefault(b => (b.Size == formfactorType.BatteryType) && (formfactorType.BatteryType == batterySize));
            }
            return retval;
        }
        /// <summary>
        /// Returns the first calibration whose Type equals the given configuration, or null.
        /// </summary>
        public DeviceCalibrationData GetDeviceCalibration(DeviceConfiguration config)
        {
            DeviceCalibrationData entry = null;
            if (DeviceCalibrations != null)
            {
                entry = DeviceCalibrations.FirstOrDefault(dc => dc.Type == config);
            }
            return entry;
        }
        /// <summary>
        /// All three keys must match, so there is no partial match. The first matching entry in
        /// list order wins.
        /// </summary>
        public FormFactorType GetFormFactor(FormFactor formfactor, HardwarePlatform hwPlatform, BatterySize batterySize)
        {
            FormFactorType retval = null;
            if (FormFactorTypes != null)
            {
                retval = FormFactorTypes.FirstOrDefault(ff => (ff.Type == formfactor) && ff.HwPlatform == hwPlatform && ff.BatteryType == batterySize);
            }
            return retval;
        }
        /// <summary>
        /// Does nothing when the string manager is null. Otherwise each environment's offsets are
        /// deserialized and its name, description and remote-control app names are resolved through
        /// the string service.
        /// </summary>
        public void IntializeDomainEnvironmentStrings(IStringServiceManager strServiceManager)
        {
            if (strServiceManager != null)
            {
                foreach (DomainEnvironment domainEnvironment in Environments)
                {
                    // Offsets are deserialized on every call, so calling this method again repeats
                    // the work for each environment.
                    domainEnvironment.DeSerializeEnvironmentOffsets((ILogger)CyveZoLogger.Instance);
                    domainEnvironment.EnvironmentName = strServiceManager.GetString(domainEnvironment.StringId);
                    domainEnvironment.EnvironmentDescription = strServiceManager.GetString(domainEnvironment.DescriptionId);

                    // Initializing Remote Control App name
                    if (!String.IsNullOrEmpty(domainEnvironment.RemoteControlAppStringId))
                    {
                        // The id field may hold several ids separated by semicolons, and each one
                        // is resolved separately.
                        domainEnvironment.RemoteControlAppName = GetDeliminatedName(strServiceManager, domainEnvironment.RemoteControlAppStringId);
                    }
                }
            }

        }


        /// <summary>
        /// A null or empty argument leaves the current list untouched. Otherwise the current
        /// entries are replaced by the given ones in order.
        /// </summary>
        public void AddGlobalMarketingFeatures(List<MarketingFeature> features)
        {
            if (features != null && features.Count > 0)
            {
                MarketingFeatures.Clear();
                foreach (var feature in features)
                {
                    MarketingFeatures.Add(feature);
                }
            }
        }

        /// <summary>
        /// Fills in localized texts and video URIs for each marketing feature, then thins out
        /// repeated FeatureIDs. It does nothing if the string manager or the list is null.
        /// </summary>
        public void InitializeMarketingFeatures(IStringServiceManager strServiceManager, string videoPath)
        {
            if (strServiceManager != null && MarketingFeatures != null)
            {
                foreach (var mktFeature in MarketingFeatures)
                {
                    mktFeature.Name = strServiceManager.GetString(mktFeature.StringID);
                    mktFeature.ExplanationHeader = strServiceManager.GetString(mktFeature.ExplanationHeaderID);
                    mktFeature.ExplanationText = strServiceManager.GetString(mktFeature.ExplanationTextID);
                    // Path.Combine joins the base video folder with the feature's path. An empty
                    // VideoPath leaves VideoSource null, and the Uri constructor requires the
                    // combined result to be an absolute path or URI.
                    mktFeature.VideoSource = (!string.IsNullOrEmpty(mktFeature.VideoPath) ? new Uri(Path.Combine(videoPath, mktFeature.VideoPath)) : null);
                }

                //For each feature id configured more than once, remove one of its entries
                (from p in (from x in MarketingFeatures
                            group x by x.FeatureID into g
                            where g.Count() > 1
                            select g) select p).ToList().ForEach(f =>
                    {
                        // Find returns the first entry with that FeatureID, so the earliest copy
                        // is removed. Since the groups were materialized by ToList, the list is
                        // not changed while it is being grouped. With three copies of one id, two
                        // remain.
                        MarketingFeature removeline = MarketingFeatures.Find(x => x.FeatureID == f.Key);
                        if (removeline != null)
                        {
                            MarketingFeatures.Remove(removeline);
                        }
                    });
            }
        }
        /// <summary>
        /// Resolves a semicolon-separated list of string ids and joins the results with semicolons.
        /// For example, "A; B;" splits into "A", " B" and "", where the empty part is skipped and "
        /// B" is trimmed to "B", giving "textA;textB". It expects a non-null string manager, which
        /// its caller checks.
        /// </summary>
        private string GetDeliminatedName(IStringServiceManager strServiceManager, string value)
        {
            string name = string.Empty;
            if (!String.IsNullOrEmpty(value))
            {
                List<string> values = value.Split(';').ToList();

                foreach (string id in values)
                {
                    if (!String.IsNullOrEmpty(id))
                    {
                        // Each resolved text is followed by a semicolon, so the last one is left
                        // with a trailing separator.
                        name += strServiceManager.GetString(id.Trim(' ')) + ";";
                    }
                }
                // Removes the trailing separator, as well as any leading or trailing semicolons
                // that come from the resolved texts themselves.
                name = name.Trim(';');
            }
            return name;
        }
        /// <summary>
        /// Maps a vent feature value id to its info-space byte using a fixed table. Ids that are
        /// null, empty or not in the table give 255, which the caller treats as unset.
        /// </summary>
        private byte GetRatatoskInfoSpaceValue(string ventFeatureValueId)
        {
            byte value = 255;

            if (!string.IsNullOrEmpty(ventFeatureValueId))
            {
                switch (ventFeatureValueId)
                {
                    case "ComplyTip":
                        value = 127;
                        break;
                    case "None":
                        value = 0;
                        break;
                    case "Earmold_Pressure":
                        value = 1;
                        break;
                    case "Earmold_Small":
                        value = 2;
                        break;
                    case "Earmold_Medium":
                        value = 3;
                        break;
                    case "Earmold_Large":
                        value = 4;
                        break;
                    case "HollowShellMedium":
                        value = 5;
                        break;
                    case "HollowShellLarge":
                        value = 6;
                        break;
                    case "OpenDomeGrey":
                        value = 7;
                        break;
                    case "ClosedDomeGrey":
                        value = 16;
                        break;
                    case "TulipDomeGrey":
                        value = 8;
                        break;
                    case "PowerDomeGrey":
                        value = 9;
                        break;
                    case "EncasedReceiverMold_Pressure":
                        value = 10;
                        break;
                    case "CustomsPressureVent":
                        value = 12;
                        break;
                    case "CustomsSmallVent":
                        value = 13;
                        break;
                    case "CustomsMediumVent":
                        value = 14;
                        break;
                    case "CustomsLargeVent":
                        value = 15;
                        break;
                    case "OpenAllFit":
                        value = 17;
                        break;
                    case "TulipAllFit":
                        value = 18;
                        break;
                    case "VentedAllFit":
                        value = 19;
                        break;
                    case "SleeveAllFit":
                        value = 20;
                        break;
                    case "PowerAllFit":
                        value = 21;
                        break;
                    default:
                        break;
                }
            }
            return value;
        }
        /// <summary>
        /// Walks every form factor's vent feature values, skipping null levels at each depth, and
        /// fills in the info-space byte only where it is still 255. A value set explicitly in the
        /// data is never overwritten, and running the method twice changes nothing more.
        /// </summary>
        public void InitializeVentFeatureValueRatatoskIds()
        {
            if (FormFactorTypes != null)
            {
                foreach (FormFactorType ffType in FormFactorTypes)
                {
                    if (ffType.PhysicalProperty != null)
                    {
                        if (ffType.PhysicalProperty.VentFeatures != null)
                        {
                            foreach (VentFeature feature in ffType.PhysicalProperty.VentFeatures)
                            {
                                if (feature.FeatureValues != null)
                                {
                                    foreach (VentFeatureValue featureValue in feature.FeatureValues)
                                    {
                                        // An id that is not in the table maps back to 255, so such
                                        // values stay unset.
                                        if (featureValue.RatatoskInfoSpaceValue == 255)//default ratatosk value 255 is an invalid value and hence considered as default value
                                        {
                                            featureValue.RatatoskInfoSpaceValue = GetRatatoskInfoSpaceValue(featureValue.FeatureValueId);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the lookup from scratch on each call. Entries whose curve conversion returns
        /// null, or whose RatatoskID is null, are skipped, and for a repeated RatatoskID the first
        /// curve in list order is kept.
        /// </summary>
        public void InitializeVentOffsetsByRatatoskIds()
        {
            VentOffsetsByRatatoskID = new Dictionary<string, DomainCurve>();
            if (VentOffsets != null)
            {
                foreach (VentOffsetCurve offsetEntry in VentOffsets)
                {
                    var curve = CurveConversionHelpers.ConvertToDomainCurve(offsetEntry, (ILogger)CyveZoLogger.Instance);
                    if(curve!=null)
                    if(offsetEntry.RatatoskID!=null)
                    if (!VentOffsetsByRatatoskID.ContainsKey(offsetEntry.RatatoskID))
                    {
                            VentOffsetsByRatatoskID.Add(offsetEntry.RatatoskID, curve);
                    }
                }
            }
        }
        /// <summary>
        /// Returns null before the lookup has been built or when the id is unknown. Once the
        /// dictionary exists, ratatoskId must not be null, because Dictionary.ContainsKey throws on
        /// a null key.
        /// </summary>
        public DomainCurve GetVentOffsetCurve(string ratatoskId)
        {
            DomainCurve retval = null;
            if (VentOffsetsByRatatoskID != null)
            {
                if (VentOffsetsByRatatoskID.ContainsKey(ratatoskId))
                {
                    retval = VentOffsetsByRatatoskID[ratatoskId];
                }
            }
            return retval;
        }
    }
}
#endregion

#region CyveZo.Fuse2.DataAccessLayer.DataModels (PhysicalProperty.cs)
namespace CyveZo.Fuse2.DataAccessLayer.DataModels
{
    /// <summary>
    /// Physical options of a form factor: the vent features whose values
    /// InitializeVentFeatureValueRatatoskIds walks, plus the tube and dome features.
    /// </summary>
    [Serializable]
    public class PhysicalProperty
    {
        [XmlArray("VentFeatures")]
        [XmlArrayItem("VentFeature")]
        public List<VentFeature> VentFeatures { get; set; }
        /// <summary>
        /// Binds the "TubeFeature" element to the TubeFeature type explicitly.
        /// </summary>
        [XmlElement("TubeFeature", typeof(TubeFeature))]
        public TubeFeature Tubes { get; set; }
        [XmlElement("DomeFeature")]
        public Feature DomeFeature { get; set; }
    }
}
#endregion

#region CyveZo.Fuse2.DataAccessLayer.DataModels (VentConfiguration.cs)
namespace CyveZo.Fuse2.DataAccessLayer.DataModels
{
    /// <summary>
    /// A vent type paired with a string id; both are read as XML attributes rather than child
    /// elements.
    /// </summary>
    [Serializable]
    public class VentConfiguration
    {
        [XmlAttribute("VentType")]
        public VentTypes VentType { get; set; }

        [XmlAttribute("StringId")]
        public string StringId { get; set; }
    }
}
#endregion

#region DataAccessLayerAndInterface.cs (DevEncryptionRegistryLocation/MSND/MktXml/MultiMediaConstants)
namespace CyveZo.Fuse2.DataAccessLayer
{
    //class to store static data in memory.
    static internal class DevEncryptionRegistryLocation
    {
        /// <summary>
        /// Subkey path and value name of a registry setting; the hive is chosen by whoever reads
        /// them.
        /// </summary>
        internal const string RegistryPath = @"SOFTWARE\GN CyveZo\Fuse";
        internal const string RegistryKey = "UseDecryptedMarket";
    }
    static internal class MSND
    {
        /// <summary>
        /// Ends with a backslash so that a file or subfolder name can be appended by plain
        /// concatenation.
        /// </summary>
        public const string Folder = @"MSND\";
        public const string Common = "Common";
        public const string XML_MULTI_MEDIA_DATA = "MultiMediaData";
    }
    /// <summary>
    /// Element and attribute names for the market XML, and the file names of the market, preference
    /// and factory market files.
    /// </summary>
    static internal class MktXml
    {
        internal const string EleRoot = "Market";
        internal const string EleFamilies = "Families";
        internal const string EleFamily = "Family";
        internal const string EleProducts = "Products";
        internal const string EleProduct = "Product";

        internal const string AttrIsPL = "IsPL";
        internal const string AttrPartial = "IsPartial";
        internal const string AttrMaxProgramNumber = "MaxProgramNumber";

        internal const string MarketFile = "Market.mkt";
        internal const string MarketPrefFile = "Market.pref";
        internal const string FactoryMarketFile = "FactoryMarket.mkt";
    }
    /// <summary>
    /// Element and attribute names used in the multimedia sound XML, plus the common sounds file
    /// name.
    /// </summary>
    static internal class MultiMediaConstants
    {
        public const string MM_SOUND_ID = "ID";
        public const string MM_SOUND_DIMENSION = "SDM";
        public const string MM_SOUND_DIMENSION_VALUE = "SDMV";
        public const string MM_SOUND_LANGUAGE = "LN";
        public const string MM_AVG_INTENSITY = "AvgIntensity";
        public const string MM_MIN_INTENSITY = "MinIntensity";
        public const string MM_MAX_INTENSITY = "MaxIntensity";
        public const string MM_RELATED_SOUND_ID = "SoundID";
        public const string MM_RELATED_SOUNDS = "RelatedSounds";
        public const string MM_SOUNDS = "Sounds";
        public const string MM_SOUND_DIMENSIONS = "SoundDimensions";
        public const string MM_COMMON_SOUNDS = "CommonSounds.msnd";
        public const string XML_MULTI_MEDIA_DATA = "MultiMediaData";
    }
}
#endregion

#region CyveZo.Fuse2.DataAccessLayerInterface.IDataAccessLayer
namespace CyveZo.Fuse2.DataAccessLayerInterface
{
    /// <summary>
    /// Maps a key to a path string; implementations decide which keys are known.
    /// </summary>
    public delegate string GetPathHandler(string key);

    /// <summary>
    /// Contract for loading market, product, preference and multimedia data. Most loaders take
    /// untyped object or ref object arguments, so callers must pass whatever concrete types the
    /// implementation expects, and the bool results report success.
    /// </summary>
    public interface IDataAccessLayer
    {
        GetPathHandler GetPath { get; set; }

        /// <summary>
        /// Several of these path and flag properties are write-only, so they are configured from
        /// outside and cannot be read back through this interface.
        /// </summary>
        string MultiMediaFilePath { set; }

        string BrandName { set; }

        string MarketFilesPath { set; }

        string MarketingThumbnailsPath { set; }

        string ThumbnailsPath { get; set; }

        string AnimationsPath { get; set; }

        string ImagePath { get; set; }

        bool MarketingFeaturesAvailable { set; }

        bool GetDataFiles(string filePath);

        bool LoadMultiMediaFiles();
        /// <summary>
        /// The flags select whether common sound data, product-specific data, or both are loaded.
        /// </summary>
        bool LoadMultiMediaFiles(bool isCommon,bool isSpecific);
        XElement GetMSNDLanguageElement(string _LanguageID);

        XElement GetMSNDCommonElement();

        string MapEnumToString(string strEnumValue, string strEnumType, string strFileType, XElement languageMSND);

        List<Enum> GetDimEnums(string sValue, XElement commonSounds);

        List<Enum> GetDimValueEnums(string sValue, XElement commonSounds);

        List<string> GetCommonEnvironments(string attrib, string evFilter, XElement commonSounds);

        bool LoadPreferenceData();
        bool LoadPreferenceData(object sourcepreference);

        bool LoadProductCatalog(object catalog);

        bool LoadProductCatalog(object catalog, string algoName);

        bool SavePreferenceData(object sourcepreference);

        /// <summary>
        /// The ref parameters allow an implementation to replace the caller's object as well as
        /// fill it in.
        /// </summary>
        bool LoadActiveProductData(ref object ActiveProductObj);

        bool LoadDAISlotsConfigurationData(ref object productObj);

        bool LoadADLData(ref object productObj);

        bool LoadProgramData(ref object productObj);

        void LoadProgramData(ref object productObj, int index);

        bool LoadFeatureData(ref object productObj);

        bool LoadTBWCategoryData(ref object productObj);

        bool LoadEnvironmentData(ref object productObj);

        bool LoadResponseOffsetData(ref object ResponseOffsetObj, object product);

        bool LoadSpecifications(object productObj);
        List<long> GetProgramFeaturesByProduct(object productObj);

        Dictionary<string, Dictionary<string, string>> LoadDefeaturedProductValues(ref object productObj);

        Dictionary<string, Dictionary<string, string>> LoadDefeaturedProgramValues(ref object productObj);

        void GetDataFilesVersionInfo();

        int GetAvailableProgramCount(object productObj);
        /// <summary>
        /// The product argument is optional and defaults to null.
        /// </summary>
        object LoadEnvironmentsAndItsFeaturesFromLatestAlgoPackage(object productObj=null);
        void LoadProgramEnvironmentIncludeExcludeList(ref Dictionary<short, List<string>> excludeList, ref Dictionary<short, List<string>> includeList);
        void LoadPediatricPreferenceData();
        void LoadFittingRangeValues(object productObj, bool isClosed);
        object LoadPhysicalPropertiesList(object product);
        void LoadVideoLinks(object productObj);
        void LoadMarketProductData(object catalog);
        void LoadProductData(object productObj, string xmlEleName, string productProperty);
    }
}
#endregion

#region DataAccessLayer.cs (loader getter interface)
namespace CyveZo.Fuse2.DataAccessLayerInterface
{
    /// <summary>
    /// Gives access to the data access layer instance through a single read-only property.
    /// </summary>
    public interface IDataLoaderGetter
    {
        IDataAccessLayer Loader { get; }
    }
}
#endregion
