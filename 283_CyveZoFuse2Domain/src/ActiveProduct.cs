namespace CyveZo.Fuse2.Domain
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    using CyveZo.Fuse3.DomainSupport;
    using CyveZo.Fuse3.DomainSupport.Interfaces;
    using CyveZo.Fuse3.Shared.Common;
    using CyveZo.XPlatform.BleIdentifier;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;
    using CyveZo.XPlatform.FittingRules.Interfaces;
    using Interfaces;

    #endregion

    /// <summary>
    /// The product fitted on one ear: the catalog product, its features and programs, and the
    /// values read from or sent to the device.
    /// </summary>
    [Serializable()]
    public class ActiveProduct : IActiveProduct
    {
        #region Constants

        private const string SatisfyEnabledFeatureId = "Satisfy.Enabled";
        private const string FrequencyLoweringFeatureId = "FrequencyLowering";
        private const short SpeechWeightedOffsetsStartFrequency = 2000;

        #endregion

        #region Variables declaration section

        [NonSerialized()] private ISession _Session;
        private DeviceConfiguration _CurrentConfig;

        #endregion

        public ActiveProduct()
        {
            Features = new List<Feature>();
            SupportedEnvironments = new List<DomainEnvironment>();
            AllPrograms = new List<IProgram>();
            AvailablePrograms = new List<Program>();
            AccessoryPrograms = new List<Program>();
            Accessories = new FuseAccessoriesCollection();
            State = ActiveProductState.None;
        }

        public ActiveProduct(ISession session, IProduct product, EarSide side) : this()
        {
            EarSide = side;
            InitializeMembers(session, product, (product as Product)?.SupportedEnvironments);
        }

        /// <summary>
        /// Joins the product to its session and catalog product; the supported environments are
        /// replaced only when given.
        /// </summary>
        public void InitializeMembers(ISession session, IProduct product, IEnumerable<DomainEnvironment> environments)
        {
            _Session = session;
            ProductStore = product;
            _CurrentConfig = product?.CurrentDeviceConfig ?? _CurrentConfig;
            if (environments != null)
            {
                SupportedEnvironments = environments.ToList();
            }
        }

        #region Product

        [XmlIgnore()]
        public IProduct ProductStore { get; private set; }

        [XmlAttribute("EarSide")]
        public EarSide EarSide { get; set; }

        [XmlIgnore()]
        public ActiveProductState State { get; private set; }

        public bool IsConnected => State == ActiveProductState.Connected;

        public bool IsWireless => ProductStore?.IsWireless == true;

        public bool IsRechargeable => (ProductStore as Product)?.IsRechargeable == true;

        public bool HasTsg => (ProductStore as Product)?.IsTSGSupported == true;

        public bool IsDetectableReceiverSupported => ProductStore?.IsDetectableReceiverSupported == true;

        public bool IsMaRIEReceiverSupported => ProductStore?.IsMaRIEReceiverSupported == true;

        public string ID => ProductStore?.ProductID;

        public string Name => ProductStore?.ModelName;

        public bool CanBeReconfigured => (ProductStore as Product)?.CanBeReconfigured() == true;

        public DeviceConfiguration CurrentConfig => _CurrentConfig;

        public int Options { get; set; }

        public string DeviceIDWithVersion { get; set; }

        public string RawDFSData { get; set; }

        public string SerialNumber { get; set; }

        public string NetworkAddress { get; set; }

        public string OtherNetworkAddress { get; set; }

        public byte[] BleDeviceIdentity { get; set; }

        public string CurrentCDIName { get; set; }

        public int PrivateLabel { get; set; }

        public string FirmwareVersion { get; set; }

        public FirmwareUpdateData FirmwareUpdateData { get; set; }

        public bool? BimodalPairingEnabled { get; set; }

        public string FittingSessionKey { get; set; }

        public string ConnectionAuthenticationToken { get; set; }

        public void SetConnectionStatus(ActiveProductState state)
        {
            State = state;
        }

        public void SetCurrentConfig(DeviceConfiguration currentConfig)
        {
            _CurrentConfig = currentConfig;
        }

        public DeviceOptions DeviceOptions => (DeviceOptions)Options;

        public List<CalibrationData> UICalibrationData { get; set; }

        public bool HasConfigurableButtonEvents()
        {
            return HasDeviceOption(DeviceOptions.PushButton) || ProductStore?.IsMultiButtonDevice == true;
        }

        public bool HasDeviceOption(DeviceOptions deviceOption)
        {
            return deviceOption != DeviceOptions.None && ((DeviceOptions)Options & deviceOption) == deviceOption;
        }

        public Version GetFirmwareVersion()
        {
            return Version.TryParse(FirmwareVersion, out Version version) ? version : null;
        }

        public string GetDisplayFirmwareVersion()
        {
            Version version = GetFirmwareVersion();
            return version == null ? FirmwareVersion : version.ToString(Math.Min(3, version.ToString().Split('.').Length));
        }

        #endregion

        #region Features and programs

        [XmlArray("Features")]
        [XmlArrayItem("Feature")]
        public List<Feature> Features { get; set; }

        [XmlIgnore()]
        public List<DomainEnvironment> SupportedEnvironments { get; set; }

        [XmlIgnore()]
        public List<IProgram> AllPrograms { get; private set; }

        [XmlIgnore()]
        public List<Program> AvailablePrograms { get; set; }

        [XmlIgnore()]
        public List<Program> AccessoryPrograms { get; set; }

        [XmlIgnore()]
        public FuseAccessoriesCollection Accessories { get; set; }

        public int MaximumPrograms { get; set; }

        public bool VCEnabled { get; set; }

        public bool PBEnabled { get; set; }

        public List<LedFeature> LedFeatures { get; set; }

        public bool IsFeatureAvailableAndOn(string featureId)
        {
            return Features?.FirstOrDefault(f => f.FeatureID == featureId && f.FeatureValue is bool isOn && isOn) != null;
        }

        public void RemoveInstrumentFeature(string featureId)
        {
            Features?.RemoveAll(f => f.FeatureID == featureId);
        }

        IEnumerable<IProgram> IActiveProduct.AvailablePrograms => AvailablePrograms;

        public bool HasFeature(string featureId)
        {
            return Features?.Any(f => f.FeatureID == featureId) == true;
        }

        public void FilterFeaturesByMajorVersion(int currentMajorFWVersion)
        {
            Features?.RemoveAll(f => f.MinimumMajorVersion > currentMajorFWVersion);
            AllPrograms.ForEach(p => p.Features?.RemoveAll(f => f.MinimumMajorVersion > currentMajorFWVersion));
        }

        public bool SupportsMultipleCompressionModes => SupportsMultipleCompressionModesInCurrentConfiguration;

        public bool SupportsMultipleCompressionModesInCurrentConfiguration => SupportsMultipleCompressionModesInGivenConfiguration(CurrentConfig);

        public bool SupportsMultipleCompressionModesInGivenConfiguration(DeviceConfiguration config)
        {
            if (!(ProductStore is Product product))
            {
                return false;
            }

            return product.GetDeviceCalibration(config) != null && product.CanShowCompressionLimitModes();
        }

        public string RecommendedFrequencyLoweringValue =>
            (Features?.FirstOrDefault(f => f.FeatureID == FrequencyLoweringFeatureId)?.FeatureValue as FeatureValue)?.FeatureValueId;

        public RftRestriction CanMakeRemoteFineTuningSession()
        {
            RftRestriction restriction = RftRestriction.None;
            foreach (Program program in AllPrograms.OfType<Program>())
            {
                restriction = program.CanMakeRemoteFineTuningSession(restriction);
            }

            return restriction;
        }

        public void SerializeRftFeatures()
        {
            AllPrograms.ForEach(p => p.SerializeRftFeatures());
        }

        #endregion

        #region Satisfy

        public bool IsSatisfyAvailable => HasFeature(SatisfyEnabledFeatureId);

        public bool IsSatisfyEnabled
        {
            get => Features?.FirstOrDefault(f => f.FeatureID == SatisfyEnabledFeatureId)?.FeatureValue is bool isEnabled && isEnabled;
            set
            {
                var feature = Features?.FirstOrDefault(f => f.FeatureID == SatisfyEnabledFeatureId);
                if (feature != null)
                {
                    feature.FeatureValue = value;
                }
            }
        }

        public short SatisfyPerDay { get; set; }

        public SatisfyDirection SatisfyDirection { get; set; }

        public short SatisfyGainPercentage { get; set; }

        public short SatisfyDurationPeriod { get; set; }

        public ObjectName SatisfyDurationPeriodText => new ObjectName(0, SatisfyDurationPeriod.ToString());

        #endregion

        #region Fitting

        [XmlIgnore()]
        public IFittingRule FittingRule { get; set; }

        public CouplerTypes CouplerType { get; set; }

        public StimulusTypes StimulusType { get; set; }

        public DFSSource SourceDFS { get; set; }

        public double MinimumGainLimit { get; set; }

        [XmlIgnore()]
        public CurveCollection MaximumGains { get; set; }

        [XmlIgnore()]
        public CurveCollection RemOffsets { get; set; }

        [XmlIgnore()]
        public CurveCollection ProductTargetOffsets { get; set; }

        [XmlIgnore()]
        public CurveCollection SpeechWeightedOffsets { get; private set; }

        [XmlIgnore()]
        public DomainCurve MaxMPOValues { get; set; }

        [XmlIgnore()]
        public DomainCurve CorfigCorrection { get; set; }

        [XmlIgnore()]
        public DomainCurve CouplerCorfig { get; set; }

        [XmlIgnore()]
        public DomainCurve TwoccCouplerCorfig { get; set; }

        [XmlIgnore()]
        public DomainCurve RecommendedFirstFitGainOffset { get; set; }

        [XmlIgnore()]
        public DomainCurve VentOffsets { get; set; }

        [XmlIgnore()]
        public DomainCurve Coupler2ccOffsets { get; set; }

        /// <summary>
        /// The speech weighted offsets with their sign turned, to take them off an output curve.
        /// </summary>
        [XmlIgnore()]
        public CurveCollection SpeechWeightedOffsetsOutput
        {
            get
            {
                if (SpeechWeightedOffsets == null)
                {
                    return null;
                }

                var output = new CurveCollection();
                foreach (IDomainCurve offset in SpeechWeightedOffsets.Where(c => c != null))
                {
                    var transposed = new DomainCurve(offset.CurveType, offset.SoundInputLevel);
                    transposed.Subtract(offset);
                    output.Add(transposed);
                }

                return output;
            }
        }

        public short[] GainFrequencies =>
            (MaximumGains?.FirstOrDefault(c => c != null)?.AssignedFrequencies ?? MaxMPOValues?.AssignedFrequencies)?.Select(f => (short)f).ToArray() ?? new short[0];

        [XmlIgnore()]
        public DomainCurve MSGClampingCurve
        {
            get
            {
                var clamping = (MaximumGains?.GetCurveByInputLevel(InputLevel.Medium) ?? MaximumGains?.FirstOrDefault(c => c != null))?.Clone() as DomainCurve;
                if (clamping != null && CouplerType == CouplerTypes._2CC)
                {
                    clamping.Add(Coupler2ccOffsets);
                }

                return clamping;
            }
        }

        public CurveCollection GetDisplayMaximumGains(bool addOffset = true)
        {
            var gains = MaximumGains?.Clone() as CurveCollection;
            if (gains != null && addOffset && CouplerType == CouplerTypes._2CC && Coupler2ccOffsets != null)
            {
                foreach (IDomainCurve gain in gains.Where(c => c != null))
                {
                    gain.Add(Coupler2ccOffsets);
                }
            }

            return gains;
        }

        public void ApplySpeechWeightedOffsets(CurveCollection curve)
        {
            if (curve == null || SpeechWeightedOffsets == null)
            {
                return;
            }

            foreach (IDomainCurve target in curve.Where(c => c != null))
            {
                IDomainCurve offset = SpeechWeightedOffsets.GetCurveByInputLevel(target.SoundInputLevel);
                if (offset == null)
                {
                    continue;
                }

                foreach (IPoint point in target.CurvePoints.Where(p => p.Frequency > SpeechWeightedOffsetsStartFrequency))
                {
                    IPoint offsetPoint = offset.CurvePoints.FirstOrDefault(p => p.Frequency == point.Frequency);
                    if (offsetPoint != null)
                    {
                        point.Intensity += offsetPoint.Intensity;
                    }
                }
            }
        }

        public void ApplySpeechWeightedOffsetsToMsg(ref DomainCurve msgCurve)
        {
            IDomainCurve offset = SpeechWeightedOffsets?.GetCurveByInputLevel(InputLevel.Medium);
            if (msgCurve != null && offset != null)
            {
                msgCurve.Add(offset);
            }
        }

        /// <summary>
        /// The speech weighted offsets are the product's target offsets of the speech input levels.
        /// </summary>
        public void ProcessProductTargetOffsets()
        {
            if (ProductTargetOffsets == null)
            {
                SpeechWeightedOffsets = null;
                return;
            }

            SpeechWeightedOffsets = ProductTargetOffsets.Clone() as CurveCollection;
        }

        #endregion

        #region Physical properties

        public VentFeatureValue VentFeatureValue { get; set; }

        public FeatureValue DomeValue { get; set; }

        public TubeFeatureValue TubeFeatureValue { get; set; }

        public string BandsQuantityValue { get; set; }

        public string MaxGainValue { get; set; }

        public string MaxOutputValue { get; set; }

        /// <summary>
        /// The vent selection decides the vent offsets: a vent value with no offsets clears them.
        /// </summary>
        public void ProcessVentFeatureValue()
        {
            if (VentFeatureValue == null)
            {
                return;
            }

            Feature ventFeature = Features?.FirstOrDefault(f => f.FeatureValue is VentFeatureValue);
            if (ventFeature != null)
            {
                ventFeature.FeatureValue = VentFeatureValue;
            }
        }

        #endregion

        #region Accessories and options

        public LedLightPattern LEDLightPattern { get; set; }

        public CrosBiCrosModes CrosBiCrosMode { get; set; }

        public AccelerometerOptions AccelerometerOptions { get; set; }

        public bool IsAccelerometerEnabled()
        {
            return (AccelerometerOptions & (AccelerometerOptions.ProgramChangeEnabled | AccelerometerOptions.CallControlEnabled)) != AccelerometerOptions.None;
        }

        public bool HandsFreeEnabled { get; set; }

        public bool BleAudioEnabled { get; set; }

        public bool IsFlexDevice { get; set; }

        public string[] StreamerNames { get; set; }

        public string[] GetStreamersNames()
        {
            return StreamerNames;
        }

        public void SetStreamersNameArray(string[] streamerNames)
        {
            StreamerNames = streamerNames;
        }

        public CallanoTypes CallanoType { get; set; }

        public string CallanoDeviceName { get; set; }

        public string CallanoPairingInfo { get; set; }

        public string CallanoModifiedOwnId { get; set; }

        #endregion
    }
}
