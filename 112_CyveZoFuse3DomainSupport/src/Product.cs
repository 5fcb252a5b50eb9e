/*
 * Models one hearing-instrument product from the catalog. XmlAttribute-mapped properties carry
 * catalog flags, and XmlIgnore-marked properties hold runtime state such as the current
 * DeviceConfiguration, accessories and the CDI driver list. Derived members combine AidType (the
 * form factor), AlgoPackage and CurrentDeviceConfig to answer capability questions. Image lookup
 * first picks a calibration from DevicePowerLevels, then GetTubeType maps the configuration and
 * form factor to a tube type, then tube and hook attachments are chosen for that tube. Equality
 * and hashing use ProductID and CustomerCode only, while IsMatchingProduct also requires the same
 * CurrentDeviceConfig.
 */
using System;
using System.Xml.Serialization;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Json;
using System.Collections.Generic;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using System.Linq;
using Newtonsoft.Json;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Extends SimpleProduct with catalog capability flags, runtime configuration state and the
    /// rules that derive tube types, image paths and legacy and custom-device status from them.
    /// </summary>
    [Serializable]
    public class Product : SimpleProduct, IProduct, IDisposable
    {
        /// <summary>
        /// IsCustomDevice tests AidType against this set by membership. Adding or removing a form
        /// factor here therefore also changes IsLegacyOpenDevice, IsPushToSelectSupported,
        /// GetTubeType, GetDeviceImagePaths and CanBeReconfigured.
        /// </summary>
        private static readonly List<FormFactor> _CustomDevicesSet = new List<FormFactor>()
            { FormFactor.RonlyDemo, FormFactor.InTheCanal, FormFactor.CompletelyInTheCanal, FormFactor.OpenEarBud, FormFactor.OpenEarBudBTE, FormFactor.EarHook, FormFactor.IteBTE }; // Do not change order of the enums
        
        /// <summary>
        /// Substrings that IsLegacyOpenDevice looks for inside ProductID with string.Contains,
        /// which compares ordinally and case-sensitively.
        /// </summary>
        private static class LegacyDeviceIDAlgoIdentifier
        {
            public const string Palpatine1 = ".P14.";
            public const string PalpatinePrime = ".PP1.";
            public const string Palpatine2 = ".P2.";
            /// <summary>
            /// Unlike the others, this value has no trailing dot, so any ProductID containing
            /// ".P22" followed by any character matches. A ProductID containing only ".P2." matches
            /// the previous constant instead.
            /// </summary>
            public const string Palpatine2Extended = ".P22";
            public const string Palpatine3 = ".P3.";
        }

        #region Instance Variables

        /// <summary>
        /// Backing field for SupportedAccessories. IsBTBSupported and IsStreamerSupported read this
        /// field directly rather than the property, so while it is null they return false and
        /// nothing is created.
        /// </summary>
        private List<FuseAccessory> _SupportedAccessories; // list of accessory definitions from Catalog          

        #endregion

        #region Domain Class Attributes
        /// <summary>
        /// XmlSerializer reads and writes the attribute name given here, not the property name.
        /// Changing the string changes which catalog XML attribute is bound.
        /// </summary>
        [XmlAttribute("SupportsEar2Ear")]
        public bool IsE2ESupported { get; set; }
        
        [XmlAttribute("AlternativeMaxGainHandle")]
        public GainHandleOptions GainHandleAlternativeMax { get; set; }
        
        [XmlAttribute("MaxGainHandle")]
        public GainHandleOptions GainHandleMax { get; set; }
        
        [XmlAttribute("MidGainHandle")]
        public GainHandleOptions GainHandleMid { get; set; }
        
        [XmlAttribute("MinGainHandle")]
        public GainHandleOptions GainHandleMin { get; set; }
        /// <summary>
        /// This property has no XmlAttribute, so XmlSerializer handles it as a child element rather
        /// than an attribute. The same holds for AlgoPackage, AlgoPackageName and FrequencySet.
        /// </summary>
        public ClassifierHandleTypes ClassifierHandles { get; set; }
        
        [XmlAttribute("SupportsMultiButton")]
        public bool IsMultiButtonDevice { get; set; }
        
        [XmlAttribute("PushButtonUsedAsVC")]
        public bool IsVCPBAsMultiButtonDevice { get; set; }
        
        [XmlAttribute("SupportsInsitu")]
        public bool IsInSituSupported { get; set; }
        
        [XmlAttribute("SupportsSatisfy")]
        public bool IsSatisfySupported { get; set; }
        
        [XmlAttribute("SupportsEVFT")]
        public bool IsEVFTSupported { get; set; }
        
        [XmlAttribute("SupportsTSG")]
        public bool IsTSGSupported { get; set; }
        
        [XmlAttribute("SupportsTSGNaturalSounds")]
        public bool IsTSGNatualSoundsSupported { get; set; }
        
        [XmlAttribute("HasDualMicroPhone")]
        public bool IsDualMicroPhoneDevices { get; set; }
        
        [XmlAttribute("SupportsMFI")]
        public bool IsMFISupported { get; set; }
        
        [XmlAttribute("SupportsMFI2")]
        public bool IsMFI2Supported { get; set; }
        
        [XmlAttribute("SupportsRFT")]
        public bool IsRFTSupported { get; set; }
        
        [XmlAttribute("SupportsRFU")]
        public bool IsRFUSupported { get; set; }
        
        [XmlAttribute("IsWireless")]
        public bool IsWireless { get; set; }
        
        [XmlAttribute("SupportsPediatricFitting")]
        public bool PediatricSupported { get; set; }
        
        [XmlAttribute("SupportsAutoPhone")]
        public bool IsAutoPhoneSupported { get; set; }
        
        [XmlAttribute("SupportsDisableDAIJump")]
        public bool IsDAIAutoJumpDisabled { get; set; }   
        /// <summary>
        /// Other members compare AlgoPackage with &gt;= (Dooku1, Dooku2, Dooku3), so the declared
        /// order of the enum values decides which packages count as "at least" a given one.
        /// </summary>
        public AlgoPackage AlgoPackage { get; set; }
        public string AlgoPackageName { get; set; }
        
        [XmlAttribute("SupportsLED")]
        public bool IsLedSupported { get; set; }
        
        [XmlAttribute("BatterySize")]
        public BatterySize BatterySize { get; set; }
        
        /// <summary>
        /// Stored under the "FormFactor" attribute. It drives IsCustomDevice,
        /// IsDetectableReceiverSupported and the form-factor branches in GetTubeType.
        /// </summary>
        [XmlAttribute("FormFactor")]
        public FormFactor AidType { get; set; }

        [XmlAttribute("IgnoreFitSoftwareAlgo")]
        public bool IgnoreFitSoftwareAlgo { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, so it is only null if a caller assigns null.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, List<string>> AlgoVersionModelMapping { get; set; } = new Dictionary<string, List<string>>();
        
        [XmlAttribute("DeviceOptions")]
        public int AvailableOptions { get; set; }
        
        /// <summary>
        /// Bit mask read by HasDeviceOption. The constructor sets it to 0, so no option tests true
        /// until the mask is assigned.
        /// </summary>
        [XmlAttribute("DeviceSupportedOptions")]
        public int OptionsOnDevice { get; set; }
        
        [XmlAttribute("SupportsMaRIE")]
        public bool IsMaRIEReceiverSupported { get; set; }
        
        [XmlAttribute("PricePoint")]
        public PricePoint PricePoint { get; set; }
        
        [XmlAttribute("SupportsLongPressDown")]
        public bool IsLongPushSupported { get; set; }
        public FrequencySet FrequencySet { get; set; }
        
        [XmlAttribute("SupportsBimodalPairing")]
        public bool IsBimodalPairingSupported { get; set; }
        
        [XmlAttribute("SupportsDedicatedBimodal")]
        public bool IsDedicatedBimodalSupported { get; set; }
        
        [XmlAttribute("SupportsLEDLightPattern")]
        public bool IsLEDLightPatternSupported { get; set; }
        
        [XmlAttribute("SupportsCrosBiCros")]
        public bool IsCrosBiCrosSupported { get; set; }
        
        [XmlAttribute("SupportsCrosTx")]
        public bool IsCrosTxSupported { get; set; }
        
        [XmlAttribute("SupportsAccelerometer")]
        public bool IsAccelerometerSupported { get; set; }
        
        [XmlAttribute("SupportsMixInStreaming")]
        public bool IsMixInStreamingSupported { get; set; }
        
        [XmlAttribute("SupportsHandsFree")]
        public bool IsHandsFreeSupported { get; set; }
        
        [XmlAttribute("SupportsBleAudio")]
        public bool IsBleAudioSupported { get; set; }
        
        [XmlAttribute("SupportsDNR")]
        public bool IsDNRSupported { get; set; }
        
        [XmlAttribute("SupportsMultipleCommunications")]
        public bool IsMultipleCommunicationsSupported { get; set; }
        
        [XmlAttribute("SupportsFlexDevice")]
        public bool IsFlexDeviceSupported { get; set; }
        
        [XmlAttribute("SupportsAutoStreamingMM")]
        public bool IsAutoStreamingMMSupported { get; set; }
        
        [XmlAttribute("SupportsAutoStreamingTV")]
        public bool IsAutoStreamingTVSupported { get; set; }
        [XmlAttribute("SupportsSyncSoftSwitching")]
        public bool IsSyncSoftSwitchingSupported { get; set; }
        #endregion

        #region Aggregates

        /// <summary>
        /// Newtonsoft.Json cannot create an interface-typed value by itself, so JSON reading of
        /// this property goes through the attached converter.
        /// </summary>
        [XmlIgnore]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<IReceiverDetailsPosition, ReceiverDetailsPosition>))]
        public IReceiverDetailsPosition ReceiverDetailsPosition { get; set; }
        [XmlIgnore]
        public object CatalogObject { get; set; }

        #endregion

        #region Extensions Methods

        /// <summary>
        /// Catalog reference for battery name. This is a copy of the name that is in the catalog. It is
        /// here for the business environment so that it does not have to make a round-trip to get this 
        /// name
        /// </summary>
        [XmlIgnore]
        public ObjectName BatteryName { get; set; }

        /// <summary>
        /// Catalog reference for form factor name. This is a copy of the name that is in the catalog. It is
        /// here for the business environment so that it does not have to make a round-trip to get this 
        /// name
        /// </summary>
        [XmlIgnore]
        public ObjectName FormFactorName { get; set; }

        /// <summary>
        /// Catalog reference for form factor identifier. This is a copy of the identifier that is in the catalog. It is
        /// here for the business environment so that it does not have to make a round-trip to get this 
        /// identifier. The value should be same as AidType
        /// </summary>
        [XmlIgnore]
        public string FormFactorNameId { get; set; }

        /// <summary>
        /// Catalog reference for cable name. This is a copy of the name that is in the catalog. It is
        /// here for the business environment so that it does not have to make a round-trip to get this 
        /// name
        /// </summary>
        [XmlIgnore]
        public ObjectName CableName { get; set; }

        /// <summary>
        /// Catalog reference for cable identifier. This is a copy of the identifier that is in the catalog. It is
        /// here for the business environment so that it does not have to make a round-trip to get this 
        /// identifier.
        /// </summary>
        [XmlIgnore]
        public string CableNameId { get; set; }

        /// <summary>
        /// Returns boolean that determines if the product should be visible to the person
        /// </summary>
        [XmlIgnore]
        public bool IsVisible
        {
            // Only DisplayAlways counts as visible. Every other DisplayMode value yields false.
            get
            {
                return this.DisplayMode == ProductSelectionDisplayMode.DisplayAlways;
            }
        }

        /// <summary>
        /// Does the hearing instrument have a battery that can be recharged
        /// </summary>
        [XmlIgnore]
        public bool IsRechargeable { get; set; }

        /// <summary>
        /// The "concatenated" form factor, meaning the AidType and Open or non-OPen fitting
        /// </summary>
        [XmlIgnore]
        public string FormFactorFull { get; set; }

        /// <summary>
        /// Just the current configuration (e.g. RIC_Packy, RIC_Dome, RIC-Zuffen, etc).
        /// </summary>
        [XmlIgnore]
        public DeviceConfiguration CurrentDeviceConfig { get; set; }

        /// <summary>
        /// The recommended configuration.
        /// </summary>
        [XmlIgnore]
        public DeviceConfiguration RecommendedDeviceConfig { get; set; }


        /// <summary>
        /// The configuration to reconfigure to.
        /// </summary>
        [XmlIgnore]
        public DeviceConfiguration ReconfigureDeviceConfig { get; set; }

        /// <summary>
        /// Recommended receiver.
        /// </summary>
        [XmlIgnore]
        public DeviceConfiguration RecommendedReceiverConfig { get; set; }

        /// <summary>
        /// Get the current calibration for the current configuration
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public IDeviceCalibration CurrentDeviceCalibration
        {
            get
            {
                // Returns the first DevicePowerLevels entry whose DeviceConfig equals
                // CurrentDeviceConfig. It gives null when the list is null or nothing matches, and
                // it is recomputed on every read, which is why it carries JsonIgnore.
                return DevicePowerLevels?.FirstOrDefault(c => { return c.DeviceConfig == CurrentDeviceConfig; });
            }
        }

        [XmlIgnore]
        public List<FuseAccessory> SupportedAccessories
        {
            get
            {
                // Created on first read so callers can add to the list without a null check. A
                // null assigned through the setter is replaced by a new empty list on the next
                // read.
                if (_SupportedAccessories == null)
                {
                    _SupportedAccessories = new List<FuseAccessory>();
                }
                return _SupportedAccessories;
            }
            set
            {
                _SupportedAccessories = value;
            }
        }

        /// <summary>
        /// Returns boolean that determine if the device support Bluetooth Binaural streaming
        /// </summary>
        public Boolean IsBTBSupported
        {
            get
            {
                Boolean isBTBSupport = false;

                // Requires AlgoPackage None, a wireless product and at least one valid BTB
                // accessory. The null-conditional chain yields a nullable bool, and comparing it
                // with true treats null as false. For example, a wireless product on Dooku1
                // returns false whatever accessories it has.
                if ((AlgoPackage == AlgoPackage.None) && (IsWireless))
                {
                    var isTVStreamerSupported = _SupportedAccessories?.Where(accessory => accessory.Type == FuseAccessoryType.BTB)?.Any(accessory => accessory.IsValid);

                    if (isTVStreamerSupported == true)
                    {
                        isBTBSupport = true;
                    }
                }
                return isBTBSupport;
            }
        }

        /// <summary>
        /// Returns boolean that determine if the device support Streaming features like TV Steamer, mini mix
        /// </summary>
        public Boolean IsStreamerSupported
        {
            get
            {
                Boolean isTVStreamerSupport = false;

                if (IsWireless)
                {
                    // Same test as IsBTBSupported but for Streamer accessories, with no
                    // AlgoPackage restriction. Only IsWireless and a valid Streamer entry are
                    // required.
                    var isStreamerSupported = _SupportedAccessories?.Where(accessory => accessory.Type == FuseAccessoryType.Streamer)?.Any(accessory => accessory.IsValid);

                    if (isStreamerSupported == true)
                    {
                        isTVStreamerSupport = true;
                    }
                }
                return isTVStreamerSupport;
            }
        }

        [XmlIgnore]
        public Boolean IsFavorite { get; set; }

        [XmlIgnore]
        public bool IsLegacyOpenDevice
        {
            get
            {
                bool isLegacyOpen = false;

                // Non-legacy products are never legacy-open. For RicZuffen, ProductID must contain
                // one of the identifiers and AidType must be PegBehindTheEar. The three
                // potentiometer and consonant configurations count as open unless the product is
                // custom. For example, legacy with PotentiometerPacky and AidType InTheCanal gives
                // false, because InTheCanal is in the custom set.
                if(IsLegacy)
                {
                    switch (CurrentDeviceConfig)
                    {
                        case DeviceConfiguration.RicZuffen:
                            if ((ProductID.Contains(LegacyDeviceIDAlgoIdentifier.Palpatine1)
                                || ProductID.Contains(LegacyDeviceIDAlgoIdentifier.PalpatinePrime)
                                || ProductID.Contains(LegacyDeviceIDAlgoIdentifier.Palpatine2)
                                || ProductID.Contains(LegacyDeviceIDAlgoIdentifier.Palpatine2Extended)
                                || ProductID.Contains(LegacyDeviceIDAlgoIdentifier.Palpatine3))
                                && AidType == FormFactor.PegBehindTheEar)
                            {
                                isLegacyOpen = true;
                            }
                            break;
                        case DeviceConfiguration.PotentiometerZuffen:
                        case DeviceConfiguration.PotentiometerPacky:
                        case DeviceConfiguration.ConsonantEmphasisZuffen:
                            isLegacyOpen = !IsCustomDevice();
                            break;
                        default:
                            break;
                    }
                }
                return isLegacyOpen;
            }
        }

        [XmlIgnore]
        public TubeAttachments TubeAttachments { get; set; }

        [XmlIgnore]
        public HookAttachments HookAttachments { get; set; }

        [XmlIgnore]
        public string SpdFileName { get; set; }

        /// <summary>
        /// for DooKu3.0 and above pivoting platform. Will return true if we have a detectable receiver or not push to selct receivers.
        /// </summary>
        [XmlIgnore]
        public bool IsPushToSelectSupported => this.AlgoPackage >= AlgoPackage.Dooku3 && (this.IsDetectableReceiverSupported || this.IsCustomDevice());

        /// <summary>
        /// The Get*CDI methods treat this list's order as ascending version order and never sort
        /// it: the last entry is taken as latest and the first as lowest. The constructor starts it
        /// empty, so they return null until drivers are added.
        /// </summary>
        [XmlIgnore]
        public List<StringVersion> CDIDrivers { get; set; }

        /// <summary>
        /// Returns the latest CDI for the given major version
        /// </summary>
        public StringVersion GetLatestCDIForMajorVersion(int majorVersion)
        {
            // Takes the last entry with the requested major version in list order. For example,
            // with entries 2.1, 3.0, 3.4, 4.0 and majorVersion 3, the result is 3.4. With no match
            // the result is null.
            StringVersion cdi = CDIDrivers.LastOrDefault((c) => { return c.Version.Major == majorVersion; });
 
            return cdi;
        }

        /// <summary>
        /// Returns the latest CDI
        /// </summary>
        public StringVersion GetLatestCDI()
        {
            StringVersion cdi = CDIDrivers.LastOrDefault();
 
            return cdi;
        }

        /// <summary>
        /// Returns the first CDI
        /// </summary>
        public StringVersion GetLowestMajorVersionCDI()
        {
            StringVersion cdi = CDIDrivers.FirstOrDefault();

            return cdi;
        }


        /// <summary>
        /// Returns the absolute version of the latest cdi for this hi
        /// </summary>
        public Version GetLatestCDIVersion()
        {
            // Stays null when there is no driver or the latest driver has no Version.
            Version cdiVersion = null;
            StringVersion cdi = GetLatestCDI();
            if (cdi?.Version != null)
            {
                if (cdi.Version.Build >= 0 && cdi.Version.Revision >= 0)
                {
                    cdiVersion = new Version(cdi.Version.Major, cdi.Version.Minor, cdi.Version.Build, cdi.Version.Revision);
                }
                else if (cdi.Version.Build >= 0)
                {
                    cdiVersion = new Version(cdi.Version.Major, cdi.Version.Minor, cdi.Version.Build, 0);
                }
                else
                {
                    cdiVersion = new Version(cdi.Version.Major, cdi.Version.Minor, 0, 0);
                }
            }
            return cdiVersion;
        }

        [XmlIgnore]
        public List<PropertyValue> BandQtyList { get; set; }
        [XmlIgnore]
        public List<PropertyValue> MaxGainList { get; set; }
        [XmlIgnore]
        public List<PropertyValue> MaxOutputList { get; set; }
        [XmlIgnore]
        public string BandQtyDefaultValue { get; set; }
        [XmlIgnore]
        public string MaxGainDefaultValue { get; set; }
        [XmlIgnore]
        public string MaxOutputDefaultValue { get; set; }

        #endregion


        #region Constructors

        public Product()
        {
            // An empty DevicePowerLevels list makes every calibration lookup return null instead
            // of failing.
            DevicePowerLevels = new List<DeviceCalibration>();
            AvailableOptions = 0;
            OptionsOnDevice = 0;
            IsFavorite = false;
            TubeAttachments = TubeAttachments.Default;
            HookAttachments = HookAttachments.Default;

            // With this default, IsExtendedBandwidthDefeatured is true for any AlgoPackage from
            // Dooku1 on, until FrequencySet is changed.
            FrequencySet = CyveZo.XPlatform.Common.FrequencySet.U32;
            CDIDrivers = new List<StringVersion>();
        }

        /// <summary>
        /// Runs the default constructor first, then copies only these seven fields. Every other
        /// member keeps its default, and a null argument leaves all defaults in place.
        /// </summary>
        public Product(SimpleProduct product): this()
        {
            if (product != null)
            {
                ModelName = product.ModelName;
                ProductID = product.ProductID;
                MaxProgramCount = product.MaxProgramCount;
                CustomerCode = product.CustomerCode;
                DisplayMode = product.DisplayMode;
                FamilyName = product.FamilyName;
                IsPrivateLabel = product.IsPrivateLabel;
            }

        }

        public Product(IProduct product): this()
        {
        }

        #endregion



        #region Public Interface
        public bool IsMatchingProduct(IProduct product)
        {
            // Stricter than Equals: besides ProductID (ordinal) and CustomerCode, the current
            // configuration must match. The same model in RicPacky and RicZuffen is therefore
            // equal but not matching. A null product gives false.
            if (product != null
                    && product.ProductID.Equals(this.ProductID, StringComparison.Ordinal)
                        && product.CustomerCode.Equals(this.CustomerCode)
                            && product.CurrentDeviceConfig.Equals(this.CurrentDeviceConfig))
            {
                return true;
            }

            return false;
        }

        public bool IsCustomDevice()
        {
            return _CustomDevicesSet.Contains(AidType);
        }

        public bool IsDooku3SPBTEDevice()
        {
            // Legacy products return false before ProductID is parsed into a BleIdentifier.
            // Otherwise all three must hold: AlgoPackage exactly Dooku3, AidType BehindTheEar and
            // the Trumpet hardware platform. GetTubeType uses this in its RicPacky case.
            if (IsLegacy)
            {
                return false;
            }

            BleIdentifier id = new BleIdentifier(ProductID);
            return (AlgoPackage == AlgoPackage.Dooku3 && AidType == FormFactor.BehindTheEar && id.HWPlatform == HardwarePlatform.Trumpet);
        }

        public Boolean CanShowCompressionLimitModes()
        {
            // Any one condition is enough. For example, a BehindTheEar product with a Rechargeable
            // battery and no RicZuffen calibration returns true.
            return
                    (DevicePowerLevels?.FirstOrDefault(c => { return c.DeviceConfig == DeviceConfiguration.RicZuffen; }) != null)
                        || (AidType == FormFactor.RecieverInTheEar)
                        || (BatterySize == BatterySize.Rechargeable);
        }

        public IDeviceCalibration GetDeviceCalibration(DeviceConfiguration configuration)
        {
            return DevicePowerLevels?.FirstOrDefault(c => { return c.DeviceConfig == configuration; });
        }

        public IUIDeviceImagePaths GetDeviceImagePaths(EarSide earSide = EarSide.None)
        {
            // When no calibration matches CurrentDeviceConfig, both fallbacks take the first
            // DevicePowerLevels entry, so an image is still produced. CurrentDeviceConfig, not
            // that entry's configuration, is what is passed on for tube selection.
            IDeviceCalibration deviceCalibration = CurrentDeviceCalibration ?? GetDeviceCalibration(CurrentDeviceConfig);

            if (deviceCalibration == null && IsCustomDevice())
            {
                deviceCalibration = DevicePowerLevels?.FirstOrDefault();
            }
            if (deviceCalibration == null)
            {
                deviceCalibration = DevicePowerLevels?.FirstOrDefault();
            }

            return GetDeviceImagePaths(deviceCalibration, CurrentDeviceConfig, earSide);
        }


        public IUIDeviceImagePaths GetDeviceImagePaths(IDeviceCalibration deviceCalibration, DeviceConfiguration? configuration,
            EarSide earSide = EarSide.None, bool setTubeAttachment = false)
        {
            // Returns null when either input is null. When none of the three image paths is set,
            // only MainPicturePath is used and no tube or attachment logic runs.
            if (deviceCalibration != null && configuration != null)
            {
                if (deviceCalibration.DeviceImagePath != null
                        || deviceCalibration.DeveloperCommonDeviceImagePath != null
                            || deviceCalibration.DeveloperCommonBrandDeviceImagePath != null)
                {
                    // The tube type decides the attachments. Hooks take the product's
                    // HookAttachments. A custom connector takes both custom-connector flows. Peg,
                    // open-comfort or earmold tubes whose TubeAttachments equal exactly that pair,
                    // and every Receiver tube, fall back to Default. Only after those cases does
                    // setTubeAttachment force HighFlow with Damper; otherwise the product's
                    // TubeAttachments are kept.
                    var tubeType = GetTubeType(configuration);
                    var hookAttachment = HookAttachments.Default;
                    var tubeAttachment = TubeAttachments.Default;

                    if (tubeType == Tubes.Hook || tubeType == Tubes.CustomHook)
                    {
                        hookAttachment = HookAttachments;
                    }
                    else if (tubeType == Tubes.CustomConnector)
                    {
                        tubeAttachment = TubeAttachments.CustomConnector_HighFlow | TubeAttachments.CustomConnector_LowFlow;
                    }
                    else if (
                        ((tubeType == Tubes.UltraLight
                            || tubeType == Tubes.HighFlow
                            || tubeType == Tubes.LowFlow
                            || tubeType == Tubes.ThinTube) && (TubeAttachments == (TubeAttachments.CustomConnector_HighFlow | TubeAttachments.CustomConnector_LowFlow)
                                && (AidType == FormFactor.PegBehindTheEar || AidType == FormFactor.OpenComfortEarHook || AidType == FormFactor.EarMold)))
                        || tubeType == Tubes.Receiver
                        )
                    {
                        tubeAttachment = TubeAttachments.Default;
                    }
                    else if(setTubeAttachment)
                    {
                        tubeAttachment = TubeAttachments.CustomConnector_HighFlow | TubeAttachments.CustomConnector_Damper;
                    }
                    else
                    {
                        tubeAttachment = TubeAttachments;
                    }
                    return new UIDeviceImagePaths(tubeType, hookAttachment, tubeAttachment, earSide,
                                deviceCalibration.DeveloperCommonDeviceImagePath,
                                    deviceCalibration.DeveloperCommonBrandDeviceImagePath,
                                        deviceCalibration.DeviceImagePath);
                }
                return new UIDeviceImagePaths(deviceCalibration.MainPicturePath);
            }
            return null;
        }

        public Tubes GetTubeType(DeviceConfiguration? configuration)
        {
            // A null configuration, an unlisted configuration or an unlisted form factor all give
            // Tubes.Default. For example, RICO with RicPacky gives Hook, because
            // IsDooku3SPBTEDevice requires BehindTheEar. A Dooku3 BehindTheEar on the Trumpet
            // platform gives CustomHook instead.
            Tubes retVal = Tubes.Default;
            if (configuration != null)
            {
                if (AidType == FormFactor.PegBehindTheEar || AidType == FormFactor.OpenComfortEarHook || AidType == FormFactor.EarMold)
                {
                    switch ((DeviceConfiguration)configuration)
                    {
                        case DeviceConfiguration.RicZuffen:
                            retVal = Tubes.CustomConnector;
                            break;
                        case DeviceConfiguration.ConsonantEmphasisPacky:
                            retVal = Tubes.LowFlow;
                            break;
                        case DeviceConfiguration.RicPacky:
                            retVal = Tubes.HighFlow;
                            break;
                        case DeviceConfiguration.CustomConnectorPacky:
                            retVal = Tubes.UltraLight;
                            break;
                        case DeviceConfiguration.CustomConnectorZuffen:
                            // ThinTube here and Receiver below apply only when
                            // IsDetectableReceiverSupported, which needs AlgoPackage Dooku2 or
                            // later. Otherwise the result stays Default.
                            if (IsDetectableReceiverSupported)
                            {
                                retVal = Tubes.ThinTube;
                            }
                            break;
                        case DeviceConfiguration.PotentiometerZuffen:
                            if (IsDetectableReceiverSupported)
                            {
                                retVal = Tubes.Receiver;
                            }
                            break;
                        default:
                            break;
                    }
                }
                else if (AidType == FormFactor.RICO || AidType == FormFactor.RecieverInTheEar ||
                         AidType == FormFactor.BehindTheEar || AidType == FormFactor.MicroReceiverInTheEar)
                {
                    switch ((DeviceConfiguration)configuration)
                    {
                        case DeviceConfiguration.RicZuffen:
                            retVal = Tubes.CustomHook;
                            break;
                        case DeviceConfiguration.ConsonantEmphasisPacky:
                            retVal = Tubes.Hook;
                            break;
                        case DeviceConfiguration.PotentiometerZuffen:
                            retVal = Tubes.Dome;
                            break;
                        case DeviceConfiguration.RicPacky:
                            if (IsDooku3SPBTEDevice())
                            {
                                retVal = Tubes.CustomHook;
                            }
                            else
                            {
                                retVal = Tubes.Hook;
                            }
                            break;
                        case DeviceConfiguration.PotentiometerPacky:
                            retVal = Tubes.Dome;
                            break;
                        case DeviceConfiguration.CustomConnectorPacky:
                            retVal = Tubes.Hook;
                            break;
                        default:
                            break;
                    }
                }
                else if (IsCustomDevice() && HasDeviceOption(DeviceOptions.UseCustomDeviceImage))
                {
                    retVal = Tubes.CustomDevice;
                }
            }
            return retVal;
        }

        public IList<IButtonPositions> GetButtonPositions()
        {
            // Button positions are read from the concrete DeviceCalibration type, so any other
            // IDeviceCalibration implementation, a missing calibration or null positions all yield
            // null.
            IDeviceCalibration deviceCalibration = CurrentDeviceCalibration ?? GetDeviceCalibration(CurrentDeviceConfig);
            if (!(deviceCalibration is DeviceCalibration c) || c.ButtonPositions == null)
            {
                return null;
            }
            
            // Returns a new list, so adding or removing entries does not change the calibration's
            // own list, though the elements are the same objects.
            return new List<IButtonPositions>(c.ButtonPositions.Cast<IButtonPositions>());
        }

        [XmlIgnore]
        public bool IsDetectableReceiverSupported
        {
            get
            {
                // True only for Dooku2 or later combined with one of the three tube-fitted form
                // factors. GetTubeType and IsPushToSelectSupported depend on it.
                return (AlgoPackage >= AlgoPackage.Dooku2
                        && (AidType == FormFactor.PegBehindTheEar
                            || AidType == FormFactor.OpenComfortEarHook
                            || AidType == FormFactor.EarMold));
            }
        }

        [XmlIgnore]
        public bool IsExtendedBandwidthDefeatured
        {
            get
            {
                // Needs AlgoPackage Dooku1 or later and FrequencySet exactly U32, which is the
                // constructor's default.
                return (AlgoPackage >= AlgoPackage.Dooku1)
                        && (this.HasFrequencySet(CyveZo.XPlatform.Common.FrequencySet.U32));
            }
        }

        public bool CanBeReconfigured()
        {
            // Custom devices can never be reconfigured. Others need at least two DevicePowerLevels
            // entries.
            return (!IsCustomDevice() && (DevicePowerLevels != null && DevicePowerLevels.Count > 1));
        }

        public Boolean HasDeviceOption(DeviceOptions options)
        {
            // True when any bit of the argument is set in OptionsOnDevice. Passing several flags
            // combined therefore returns true when only one of them is present, not all of them.
            return ((OptionsOnDevice & (int)options) > 0);
        }

        public override String ToString()
        {
            return ModelName;
        }

        public bool IsOTCDevice() => this.HIClassification == HIClassification.OTC;

        
        /// <summary>
        /// Method to determine if current HI product supports Bimodal Dedicated devices
        /// </summary>
        public bool IsBimodalDedicatedProduct()
        {
            return IsDedicatedBimodalSupported;
        }

        public bool HasFrequencySet(FrequencySet frequencySet)
        {
            return FrequencySet == frequencySet;
        }

        #endregion

        #region IDisposable Support
        private bool _DisposedValue = false;

        /// <summary>
        /// Sets the flag on the first call; later calls find it already set and do nothing further.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._DisposedValue)
            {
                _DisposedValue = true;
            }
        }



        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Equals override

        public List<Receiver> Receivers { get; set; }

        public Receiver DefaultReceiver { get; set; }

        public List<DomainEnvironment> SupportedEnvironments { get; set; }

        /// <summary>
        /// Only ProductID and CustomerCode are compared, so products differing in configuration,
        /// accessories or calibrations are equal here. A non-Product argument or null gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var p = obj as Product;
            return p != null && p.ProductID == ProductID && p.CustomerCode == CustomerCode;
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields Equals compares, so equal products hash alike. Changing
            // ProductID or CustomerCode while the product sits in a hash-based collection makes it
            // unfindable there.
            return HashCode.Combine(ProductID, CustomerCode);
        }
        #endregion
    }
}
