/*
 * Holds the state of one fitting session for up to two hearing instruments, one per ear. It routes
 * session-level changes to the fitting rule manager, bass calculator and observation calculator
 * that it creates. The constructor builds the audiogram stores and helpers, then registers
 * InitializeSessionTask with the background service. That task waits for the configuration task
 * and then loads curve configuration, preferences, the default target rule, real-ear data and
 * speech-weighted offsets in a fixed order. Many getters work out their value on each read from
 * the left and right active products, the audiograms or the preference service. Setters such as
 * TargetRule, SetCouplerType and SetStimulusType pass changes to the fitting rule manager for each
 * ear that has a product, and IsSessionDirty compares the current products with the loaded fitting
 * data.
 */
#region

using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.HostData.FittingDataSerialization;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

#endregion

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal class Session : ISession
    {
        /// <summary>
        /// Cache read by GetObservations and refilled by CalculateObservations. The same dictionary
        /// instance is cleared and refilled in place, so a caller holding it sees later
        /// recalculations.
        /// </summary>
        private Dictionary<long, IObservation> _Observations = new Dictionary<long, IObservation>();
        private bool _CanConnect = true;
        private const string FREQUENT_ENVIRONMENT_BASE = "FrequentEnvironments";
        /// <summary>
        /// Number of numbered frequent-environment preferences that InitializeFrequentEnvironments
        /// probes. With 4, the names read are FrequentEnvironments1 through FrequentEnvironments4.
        /// </summary>
        private const int MAX_FREQUENT_ENVIRONMENTS = 4;
        /// <summary>
        /// Decimal places used when rounding RECD and REUG intensities in
        /// CompareRecdReugWithFittingData. With 1, the values 3.04 and 2.96 both round to 3.0 and
        /// count as equal.
        /// </summary>
        private const int RECD_REUG_COMPARISON_PRECISION = 1;
        /// <summary>
        /// Exact pattern for creation dates read from fitting data, with quoted literal separators
        /// and a literal Z. A value without the three millisecond digits or the trailing Z fails to
        /// parse, and the comparison then treats it as DateTime.MinValue.
        /// </summary>
        private const string DATE_FORMAT = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'";

        private readonly IConfigMan _ConfigMan;
        private readonly IPreferenceService _PreferenceService;

        /// <summary>
        /// Assigned only in InitializeSession. It is the format provider when RECD/REUG creation
        /// dates are parsed, so that parsing does not follow the culture of the machine.
        /// </summary>
        private CultureInfo _EnglishCultureInfo;
        private BassCalculator _BassCalculator;
        private bool _DisplayVentOffsets;
        private bool _UseBoneConduction;
        private bool _UseUCL;
        private IFittingRuleManager _FittingRuleManager;
        private DateTimeOffset? _TimestampHostData;
        private DateTimeOffset? _TimestampSave;
        private FittingMode _Mode;
        private IPatient _Patient;
        private Preference _TargetRulePreference;
        private bool _IsPediatricFitting;
        private bool _IsMonauralToBinaural;
        private Audiograms _Audiograms;
        private Audiograms _HostAudiograms;
        private RulePrefValue _TargetRule;
        private List<PreferenceValue> _FrequentEnvironments;
        private bool? _IsTeleaudiologyFeatureActivated;
        private TeleaudiologyStatus? _TeleaudiologyInitialStatus;
        private TeleaudiologyStatus? _TeleaudiologyStatus;

        public event EventHandler<AudiogramChangeEventArgs> AudiogramChanged;

        public PowerBands CurveConfiguration { get; private set; }

        public IActiveProduct RightActiveProduct { get; set; }

        public IActiveProduct LeftActiveProduct { get; set; }

        public IConfigMan ConfigMan
        {
            get { return _ConfigMan; }
        }

        public BassCalculator BassCalculator
        {
            get { return _BassCalculator; }
        }

        public FuseAccessoriesCollection Accessories { get; set; }

        public bool IsGainClampingVisible { get; private set; }

        public bool UseGainClamping { get; set; }

        public bool IsGainViewVisible { get; set; }

        /// <summary>
        /// The stored flag is returned only while IsDisplayVentOffsetsEnabled holds. Once a coupler
        /// type is chosen, the getter reads false even after true was set, and the stored value
        /// shows again once the coupler returns to NotSpecified.
        /// </summary>
        public bool DisplayVentOffsets
        {
            get { return _DisplayVentOffsets && IsDisplayVentOffsetsEnabled; }
            set
            {
                if (_DisplayVentOffsets != value)
                {
                    _DisplayVentOffsets = value;
                }
            }
        }

        /// <summary>
        /// Enabled only when the patient has no remote service request and no coupler type is
        /// chosen. A null Patient counts as having no request, through the null-conditional.
        /// </summary>
        public bool IsDisplayVentOffsetsEnabled
        {
            get { return Patient?.RemoteServiceRequest == null && CouplerType == CyveZo.XPlatform.Common.CouplerTypes.NotSpecified; }
        }

        public bool IsDFSCalibrationCurveVisible { get; set; }

        public bool IsSpeechBananaVisible { get; set; }

        public bool CanConnect
        {
            get { return _CanConnect; }
            set { _CanConnect = value; }
        }

        public bool CanReadDevice { get; set; }

        public ClientTypeFittingMode ClientFittingMode { get; set; }

        /// <summary>
        /// The getter gates the stored flag on whether either ear's audiogram has bone-conduction
        /// points. Setting true without such data still reads false, and the stored flag takes
        /// effect as soon as the data appears.
        /// </summary>
        public bool UseBoneConduction
        {
            get { return _UseBoneConduction && HasBoneConduction; }
            set { _UseBoneConduction = value; }
        }

        /// <summary>
        /// Gated like UseBoneConduction, but on whether either ear's audiogram has
        /// uncomfortable-level points.
        /// </summary>
        public bool UseUCL
        {
            get { return _UseUCL && HasLoudnessDiscomfort; }
            set { _UseUCL = value; }
        }

        public int PediatricAgeCorrection { get; private set; }

        public FittingSessionToken RightSessionAuthenticationKey { get; set; }

        public FittingSessionToken LeftSessionAuthenticationKey { get; set; }

        public bool IsForcedNoahShutDown { get; set; }

        public IFittingRuleManager FittingRuleManager
        {
            get { return _FittingRuleManager; }
        }

        /// <summary>
        /// Binaural means both ear slots hold a product, whether or not either is connected.
        /// </summary>
        public bool IsBinaural
        {
            get { return RightActiveProduct != null && LeftActiveProduct != null; }
        }

        public bool IsEarToEarEnabled { get; set; }

        public bool IsCompModeSelected { get; set; }

        public EarSide NeedDfsCalibrationSide { get; set; }

        /// <summary>
        /// The value is turned into text and parsed back using the current culture's default
        /// format, which carries no fractional seconds. A stored timestamp is therefore cut to
        /// whole seconds: 10:15:30.789 becomes 10:15:30 with the same offset.
        /// </summary>
        public DateTimeOffset? TimestampHostData
        {
            get { return _TimestampHostData; }
            set
            {
                _TimestampHostData = value;
                if (_TimestampHostData.HasValue)
                {
                    _TimestampHostData = DateTimeOffset.Parse(_TimestampHostData.ToString());
                }
            }
        }

        public DateTimeOffset? TimestampHIDataLeft { get; set; }

        public DateTimeOffset? TimestampHIDataRight { get; set; }

        /// <summary>
        /// Cut to whole seconds by the same text round trip as TimestampHostData.
        /// </summary>
        public DateTimeOffset? TimestampSave
        {
            get { return _TimestampSave; }
            set
            {
                _TimestampSave = value;
                if (_TimestampSave.HasValue)
                {
                    _TimestampSave = DateTimeOffset.Parse(_TimestampSave.ToString());
                }
            }
        }

        public InstrumentStatus RightInstrumentStatus { get; set; }

        public InstrumentStatus LeftInstrumentStatus { get; set; }

        public Dictionary<EarSide, InstrumentConnectionStatus> InstrumentsConnectionStatus { get; set; }

        /// <summary>
        /// With both ears present, programming mode needs each product to be either connected or
        /// Configured, so one offline and unconfigured ear puts the whole session in simulation.
        /// With one ear present, only a live connection counts, so a Configured but disconnected
        /// monaural product gives simulation. Each read overwrites _Mode, so a value given to the
        /// setter is replaced by the next get.
        /// </summary>
        public FittingMode Mode
        {
            get
            {
                if (LeftActiveProduct != null && RightActiveProduct != null)
                {
                    if ((LeftActiveProduct.IsConnected || LeftActiveProduct.State == ActiveProductState.Configured) &&
                        (RightActiveProduct.IsConnected || RightActiveProduct.State == ActiveProductState.Configured))
                    {
                        _Mode = FittingMode.ProgrammingMode;
                    }
                    else
                    {
                        _Mode = FittingMode.SimulationMode;
                    }
                }
                else if ((LeftActiveProduct != null && LeftActiveProduct.IsConnected) || (RightActiveProduct != null && RightActiveProduct.IsConnected))
                {
                    _Mode = FittingMode.ProgrammingMode;
                }
                else
                {
                    _Mode = FittingMode.SimulationMode;
                }
                return _Mode;
            }
            set { _Mode = value; }
        }

        public bool IsNordicMarket { get; set; }

        public bool ReadOnConnect { get; set; }

        public IPatient Patient
        {
            get { return _Patient; }
            set { _Patient = value; }
        }

        /// <summary>
        /// Fetches the TargetRule preference from the preference service on every access and stores
        /// it in _TargetRulePreference before returning it.
        /// </summary>
        public Preference TargetRulePreference
        {
            get
            {
                _TargetRulePreference = GetTargetRulePreference();
                return _TargetRulePreference;
            }
        }

        public bool IsPediatricFitting
        {
            get { return _IsPediatricFitting; }
        }

        public bool IsDetectableReceiverSupported
        {
            get
            {
                // True when either ear's product store supports a detectable receiver. A missing
                // product or store counts as false for that ear.
                return (LeftActiveProduct?.ProductStore?.IsDetectableReceiverSupported ?? false) ||
                       (RightActiveProduct?.ProductStore?.IsDetectableReceiverSupported ?? false);
            }
        }

        public IFittingDataFactory FittingDataFactory { get; set; }

        /// <summary>
        /// Setting null removes the left entry. A non-null value is stored through an as-cast to
        /// Audiogram, so an IAudiogram of another type becomes a null entry and the getter then
        /// returns null. The getter allows a null store, while the setter relies on the store the
        /// constructor creates.
        /// </summary>
        public IAudiogram LeftAudiogram
        {
            get
            {
                if (_Audiograms != null && _Audiograms.ContainsKey(EarSide.Left))
                {
                    return _Audiograms[EarSide.Left];
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    if (!_Audiograms.ContainsKey(EarSide.Left))
                    {
                        _Audiograms.Add(EarSide.Left, value as Audiogram);
                        return;
                    }
                    _Audiograms[EarSide.Left] = value as Audiogram;
                    return;
                }
                _Audiograms.Remove(EarSide.Left);
            }
        }

        public IAudiogram RightAudiogram
        {
            get
            {
                if (_Audiograms != null && _Audiograms.ContainsKey(EarSide.Right))
                {
                    return _Audiograms[EarSide.Right];
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    if (!_Audiograms.ContainsKey(EarSide.Right))
                    {
                        _Audiograms.Add(EarSide.Right, value as Audiogram);
                        return;
                    }
                    _Audiograms[EarSide.Right] = value as Audiogram;
                    return;
                }
                _Audiograms.Remove(EarSide.Right);
            }
        }

        /// <summary>
        /// Unlike LeftAudiogram, a value whose Side does not include the left ear is ignored
        /// without notice. The indexer adds or replaces the entry in one step, and null removes it.
        /// </summary>
        public IAudiogram HostLeftAudiogram
        {
            get
            {
                if (_HostAudiograms != null && _HostAudiograms.ContainsKey(EarSide.Left))
                {
                    return _HostAudiograms[EarSide.Left];
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    if (value.Side.ContainsSide(EarSide.Left))
                    {
                        _HostAudiograms[EarSide.Left] = value as Audiogram;
                    }
                }
                else
                {
                    _HostAudiograms.Remove(EarSide.Left);
                }
            }
        }

        public IAudiogram HostRightAudiogram
        {
            get
            {
                if (_HostAudiograms != null && _HostAudiograms.ContainsKey(EarSide.Right))
                {
                    return _HostAudiograms[EarSide.Right];
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    if (value.Side.ContainsSide(EarSide.Right))
                    {
                        _HostAudiograms[EarSide.Right] = value as Audiogram;
                    }
                }
                else
                {
                    _HostAudiograms.Remove(EarSide.Right);
                }
            }
        }

        public bool IsMonauralToBinaural
        {
            get { return _IsMonauralToBinaural; }
            set { _IsMonauralToBinaural = value; }
        }

        public string Notes { get; set; }

        public string NotesSubject { get; set; }

        public Audiograms Audiograms
        {
            get { return _Audiograms; }
        }

        public Audiograms HostAudiograms
        {
            get { return _HostAudiograms; }
        }

        public List<Audiograms> HostSessionAudiograms { get; set; }

        /// <summary>
        /// A change is detected by ordinal comparison of rule Ids. Assigning a different instance
        /// with the same Id does nothing, and null to null counts as equal. First the stimulus type
        /// is synchronised while the old rule is still known. Then the field is set, so that
        /// SetupTargetRuleInFittingRuleManager and the parameter lookups it triggers read the new
        /// rule. Last, the cached compression curves of both ears are dropped.
        /// </summary>
        public RulePrefValue TargetRule
        {
            get { return _TargetRule; }
            set
            {
                if (string.Compare(_TargetRule?.Id, value?.Id, StringComparison.Ordinal) != 0)
                {
                    SynchronizeStimulusTypeWithFittingRule(_TargetRule, value);
                    _TargetRule = value;
                    SetupTargetRuleInFittingRuleManager(_TargetRule);
                    ClearCompressionCurveStorage(EarSide.Both);
                }
            }
        }

        public Dictionary<AlgoPackage, CurveCollection> SpeechWeightedOffsets { get; set; }

        public Dictionary<AlgoPackage, CurveCollection> SpeechWeightedOutputOffsets { get; set; }

        public CyveZo.XPlatform.Common.CouplerTypes CouplerType { get; set; }

        public CyveZo.XPlatform.Common.CouplerTypes CachedCouplerType { get; set; }

        public StimulusTypes StimulusType { get; set; }

        public TargetPercentage TargetPercentageValue { get; set; }

        public MeasurementMethod AudiogramMeasurementMethod { get; set; }

        public Transducer AudiogramTransducer { get; set; }

        public AudiometricMeasurement AudiogramMeasuredIn { get; set; }

        public Limits Limit { get; set; }

        public MicPositions MicDirection { get; set; }

        public Orientations Orientation { get; set; }

        public Audiograms AudiogramsCorrected { get; }

        public NAL_Gender NAL_NL2ParamGender { get; set; }

        public FittingDepth Depth { get; set; }

        public NAL_Language LanguageOption { get; set; }

        public AidQuantities AidQuantity { get; private set; }

        public AdultChild NAL_NL2ClientType { get; set; }

        public short Channels { get; set; }

        public RealEarMeasurementData RECDRight { get; set; }

        public RealEarMeasurementData RECDLeft { get; set; }

        public RealEarMeasurementData REUGRight { get; set; }

        public RealEarMeasurementData REUGLeft { get; set; }

        public IDomainCurve CurvenHLToeHL { get; set; }

        public bool IsValidPinCodeOnRight { get; set; }

        public bool IsValidPinCodeOnLeft { get; set; }

        public IADL LeftADL { get; set; }

        public IADL RightADL { get; set; }

        public byte[] LeftRawAdlData { get; set; }

        public byte[] RightRawAdlData { get; set; }

        public short PinCodeRight { get; set; }

        public byte PinCodeTrialPeriodRight { get; set; }

        public sbyte LockCountRight { get; set; }

        public DateTimeOffset PinCodeTrialSavedDateRight { get; set; }

        public short PinCodeLeft { get; set; }

        public byte PinCodeTrialPeriodLeft { get; set; }

        public sbyte LockCountLeft { get; set; }

        public DateTimeOffset PinCodeTrialSavedDateLeft { get; set; }

        public FittingTypes FittingType { get; set; }

        public bool DoNotShowRECDSnackbar { get; set; }

        public CallanoTypes CallanoType { get; set; }

        public EarSide CallanoEarSide { get; set; }

        public string CallanoDeviceName { get; set; }

        public bool IsRFTInSession { get; set; }

        public bool IsTAInSession { get; set; }

        public GpsState GpsState { get; set; }

        /// <summary>
        /// CurveConfiguration has not been assigned yet when it is passed to the
        /// FittingRuleManager. InitializeCurveConfiguration later pushes the configured value into
        /// the manager's DefaultPowerBandConfiguration. The preference-driven state is filled by
        /// InitializeSessionTask, which is only registered here, for Phase.ServicesLoaded.
        /// </summary>
        public Session(IConfigMan configman, IPreferenceService preferenceService)
        {
            _ConfigMan = configman;
            _PreferenceService = preferenceService;

            AudiogramTransducer = Transducer.Undefined;
            _Audiograms = new Audiograms();
            _Audiograms.AudiogramChanged += OnAudiogramChanged;
            Accessories = new FuseAccessoriesCollection();
            _FittingRuleManager = new FittingRuleManager(this, _ConfigMan.StrServiceManager, CurveConfiguration, _PreferenceService);
            _BassCalculator = new BassCalculator(this);
            _HostAudiograms = new Audiograms();
            StimulusType = StimulusTypes.Speech;
            IsGainViewVisible = true;

            JALLERIXBackgroundService.RegisterAction(InitializeSessionTask, "InitializeSessionTask", Phase.ServicesLoaded);
        }

        /// <summary>
        /// Resets the runtime state of the session. Both ears start Disconnected, and the English
        /// culture used for RECD/REUG date parsing is created. The teleaudiology activation and
        /// status caches are cleared, so the next TeleaudiologyStatus read asks ConfigMan again.
        /// InitializeCurveConfiguration also runs inside InitializeSessionTask, so running both
        /// just assigns the same configuration twice.
        /// </summary>
        public void InitializeSession()
        {
            Brand = _ConfigMan.GetApplicationPreference("Brand");
            _EnglishCultureInfo = new CultureInfo("en-US");
            InstrumentsConnectionStatus = new Dictionary<EarSide, InstrumentConnectionStatus> { { EarSide.Right, InstrumentConnectionStatus.Disconnected }, { EarSide.Left, InstrumentConnectionStatus.Disconnected } };
            InitializeCurveConfiguration();

            _IsTeleaudiologyFeatureActivated = null;
            _TeleaudiologyStatus = null;

            GpsState = GpsState.NotChecked;
        }

        /// <summary>
        /// Task to initialize session data after ConfigMan is loaded.
        /// </summary>
        private async Task InitializeSessionTask()
        {
            // Waits for the configuration task first because the initializers below read ConfigMan
            // and the preference service. The steps then run on a thread-pool thread in this
            // order, so the default preferences are loaded before the pediatric settings, the
            // default target rule and the real-ear data are set up.
            await JALLERIXBackgroundService.GetTask("InitializeConfigMan");
            await Task.Run(() =>
            {
                InitializeCurveConfiguration();
                InitializeDefaultPreferences();
                InitializePediatricsPreferences();
                InitializeDefaultTargetRule();
                InitializeRealEarMeasurementData();
                InitializeSpeechWeightedNoiseCorrectionOffset();
                InitializeSpeechWeightedNoiseOutputCorrectionOffset();
            });
        }

        /// <summary>
        /// Compares, for each ear, the product XML held by FittingDataFactory with the XML of the
        /// current active product. Both are normalised the same way: SanitizedXMLString is applied
        /// and the BleDeviceIdentity attribute is replaced, so device identity never counts as a
        /// change. The active product's text also has Unicode minus signs turned into ASCII hyphens
        /// before that.
        /// </summary>
        public bool IsSessionDirty()
        {
            var isSessionDirty = false;
            byte[] rBytes = null;
            byte[] lBytes = null;
            byte[] rSilBytes = null;
            byte[] lSilBytes = null;
            // Matches the attribute together with the spaces around it. The pattern needs at least
            // two characters inside the quotes. Replacing with a single space keeps the
            // neighbouring attributes apart.
            var bleIdentitySection = " BleDeviceIdentity=\".[^\"]+\" ";
            var replacement = " ";

            if (FittingDataFactory != null)
            {
                if (!string.IsNullOrEmpty(FittingDataFactory.RightProduct))
                {
                    var rStr = Regex.Replace(FittingDataFactory.RightProduct.SanitizedXMLString(), bleIdentitySection, replacement);
                    rBytes = Encoding.UTF8.GetBytes(rStr);
                }

                if (!string.IsNullOrEmpty(FittingDataFactory.LeftProduct))
                {
                    var lStr = Regex.Replace(FittingDataFactory.LeftProduct.SanitizedXMLString(), bleIdentitySection, replacement);
                    lBytes = Encoding.UTF8.GetBytes(lStr);
                }
            }

            if (LeftActiveProduct != null)
            {
                var leftActiveProduct = LeftActiveProduct.ToXElement<ActiveProduct>();
                if (leftActiveProduct != null)
                {
                    var receivedLeftActiveProduct = leftActiveProduct.ToString(SaveOptions.None);
                    if (!string.IsNullOrEmpty(receivedLeftActiveProduct))
                    {
                        var lStr = Regex.Replace(receivedLeftActiveProduct.Replace('−', '-').SanitizedXMLString(), bleIdentitySection, replacement);
                        lSilBytes = Encoding.UTF8.GetBytes(lStr);
                    }
                }
            }

            if (RightActiveProduct != null)
            {
                var rightActiveProduct = RightActiveProduct.ToXElement<ActiveProduct>();
                if (rightActiveProduct != null)
                {
                    var receivedRightActiveProduct = rightActiveProduct.ToString(SaveOptions.None);
                    if (!string.IsNullOrEmpty(receivedRightActiveProduct))
                    {
                        var rStr = Regex.Replace(receivedRightActiveProduct.Replace('−', '-').SanitizedXMLString(), bleIdentitySection, replacement);
                        rSilBytes = Encoding.UTF8.GetBytes(rStr);
                    }
                }
            }

            // The session can only be dirty if at least one active product serialises; with none,
            // the result is false even when the factory holds product data. An ear differs when
            // only one side has bytes, or when both have bytes that are unequal. For example, a
            // right product in the factory with no right active product marks the session dirty,
            // as long as the left product serialised.
            if (lSilBytes != null || rSilBytes != null)
            {
                var isRSilentBytesDifferent = (rBytes == null && rSilBytes != null) || 
                                              (rBytes != null && rSilBytes == null) ||
                                              (rBytes != null && rSilBytes != null && !rBytes.SequenceEqual(rSilBytes));

                var isLSilentBytesDifferent = (lBytes == null && lSilBytes != null) ||
                                              (lBytes != null && lSilBytes == null) ||
                                              (lBytes != null && lSilBytes != null && !lBytes.SequenceEqual(lSilBytes));
                
                isSessionDirty = isRSilentBytesDifferent || isLSilentBytesDifferent;
            }

            return isSessionDirty;
        }

        /// <summary>
        /// Only a single ear is asked. Both, None, or an ear without an active product returns
        /// RftRestriction.None.
        /// </summary>
        public CyveZo.XPlatform.Common.RftRestriction CanMakeRemoteFineTuningSession(EarSide side)
        {
            var result = RftRestriction.None;
            if (side.IsMonaural())
            {
                var actProduct = GetActiveProduct(side);
                if (actProduct != null)
                {
                    result = actProduct.CanMakeRemoteFineTuningSession();
                }
            }
            return result;
        }

        /// <summary>
        /// Falls back to LevelOff unless a single ear is given and that ear's air-conduction curve
        /// has at least one assigned frequency. The recommender is built on the result of Clone
        /// rather than on the session's curve object.
        /// </summary>
        public string GetFrequencyLoweringRecommendedFeatureValueID(EarSide side)
        {
            string result = "LevelOff";
            if (side.IsMonaural() && HasValidAudiogramPoints(side, AudiogramCurveType.AirConduction))
            {
                IAudiogram audiogram = (side == EarSide.Left) ?  LeftAudiogram : RightAudiogram;
                IAudiogramCurve curve = audiogram.AirConduction.Clone() as AudiogramCurve;
                var recommender = new FrequencyLoweringLevelRecommender(curve);
                result = recommender.Recommend();
            }
            return result;
        }

        /// <summary>
        /// Both or None stores nothing.
        /// </summary>
        public void SetSessionAuthenticationKey(EarSide earSide, FittingSessionToken fittingSessionToken)
        {
            if (earSide == EarSide.Right)
            {
                RightSessionAuthenticationKey = fittingSessionToken;
            }
            else if (earSide == EarSide.Left)
            {
                LeftSessionAuthenticationKey = fittingSessionToken;
            }
        }

        /// <summary>
        /// Starts from WDRC and keeps it for Both or None, a missing product, no programs, or a
        /// first program without the JALLERIX.CompressionMode feature. Patient must be set once the
        /// feature is found, because its ExperienceLevel is read directly.
        /// </summary>
        public CurveCompressionMode GetInitialCompressionMode(EarSide side)
        {
            var result = CurveCompressionMode.WDRC;

            if (!side.IsMonaural())
            {
                return result;
            }

            var actProduct = side == EarSide.Right ? RightActiveProduct : LeftActiveProduct;

            if (actProduct?.AllPrograms == null || !actProduct.AllPrograms.Any() || actProduct.AllPrograms[0] == null)
            {
                return result;
            }

            // Only check first program for availability of linear mode, because in all fittings 
            // where we have a compressor we will have the same feature in all programs.
            var program0 = actProduct.AllPrograms[0] as Program;
            if (program0?.Features == null || !program0.HasFeature("JALLERIX.CompressionMode"))
            {
                return result;
            }

            bool isWdrcValueAvailble = false;
            bool isSLValueAvailble = false;
            bool isLinearValueAvailble = false;
            
            // Get the available values on the JALLERIX.CompressionMode feature.
            var compressorFeature = program0.Features.First(x => x.FeatureID == "JALLERIX.CompressionMode");
            if (compressorFeature != null)
            {
                isLinearValueAvailble = compressorFeature.FeatureValues.FirstOrDefault(x => x.FeatureValueId == "Linear") != null;
                isSLValueAvailble = compressorFeature.FeatureValues.FirstOrDefault(x => x.FeatureValueId == "SemiLinear") != null;
                isWdrcValueAvailble = compressorFeature.FeatureValues.FirstOrDefault(x => x.FeatureValueId == "WDRC") != null;
                ExperienceLevels usageExperince = Patient.ExperienceLevel;

                // Only ExperienceLinear changes the result: Linear if the feature offers it,
                // otherwise SemiLinear if offered, otherwise WDRC stays. For example, an
                // ExperienceLinear patient whose first program offers SemiLinear and WDRC gets
                // SemiLinear.
                if (usageExperince == ExperienceLevels.ExperienceLinear)
                {
                    if (isLinearValueAvailble)
                    {
                        result = CurveCompressionMode.Linear;
                    }
                    else if (isSLValueAvailble)
                    {
                        result = CurveCompressionMode.SemiLinear;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Puts fresh RECD or REUG objects in the chosen ears. Each is dated
        /// DateTimeOffset.MinValue.Date and uses the pediatric default transducer, or RECD_Insert /
        /// REUG when that preference path is missing. Both fills left and right; Left or Right
        /// fills one. Any type other than RECD and Unknown is treated as REUG. This overload only
        /// assigns; the previous objects are disposed by ClearRealEarMeasurementData, which the
        /// private overload runs first.
        /// </summary>
        public void InitializeRealEarMeasurementData(EarSide side, RemDataType dataType)
        {
            if (side == EarSide.None || dataType == RemDataType.Unknown)
            {
                return;
            }

            IPreferenceRealEarInputs preferenceRealEarMeasurementInputs;

            if (dataType == RemDataType.RECD)
            {
                preferenceRealEarMeasurementInputs = _ConfigMan?.PreferenceServiceNew?.PediatricsPreferences?.PreferenceRECDInputs;

                if (side == EarSide.Both || side == EarSide.Left)
                {
                    RECDLeft = new RealEarMeasurementData(EarSide.Left, RemDataType.RECD)
                    {
                        CreationDate = DateTimeOffset.MinValue.Date,
                        Transducer = preferenceRealEarMeasurementInputs?.DefaultAcousticTransformProcedure ?? Acoustic_Transform_Procedures.RECD_Insert
                    };
                }

                if (side == EarSide.Both || side == EarSide.Right)
                {
                    RECDRight = new RealEarMeasurementData(EarSide.Right, RemDataType.RECD)
                    {
                        CreationDate = DateTimeOffset.MinValue.Date,
                        Transducer = preferenceRealEarMeasurementInputs?.DefaultAcousticTransformProcedure ?? Acoustic_Transform_Procedures.RECD_Insert
                    };
                }
            }
            else
            {
                preferenceRealEarMeasurementInputs = _ConfigMan?.PreferenceServiceNew?.PediatricsPreferences?.PreferenceREUGInputs;

                if (side == EarSide.Both || side == EarSide.Left)
                {
                    REUGLeft = new RealEarMeasurementData(EarSide.Left, RemDataType.REUG)
                    {
                        CreationDate = DateTimeOffset.MinValue.Date,
                        Transducer = preferenceRealEarMeasurementInputs?.DefaultAcousticTransformProcedure ?? Acoustic_Transform_Procedures.REUG
                    };
                }

                if (side == EarSide.Both || side == EarSide.Right)
                {
                    REUGRight = new RealEarMeasurementData(EarSide.Right, RemDataType.REUG)
                    {
                        CreationDate = DateTimeOffset.MinValue.Date,
                        Transducer = preferenceRealEarMeasurementInputs?.DefaultAcousticTransformProcedure ?? Acoustic_Transform_Procedures.REUG
                    };
                }

            }
        }

        /// <summary>
        /// Disposes and nulls the chosen ears' objects; ContainsSide lets Both cover both ears.
        /// Afterwards those properties are null, and SetRealEarMeasurementData copies nothing into
        /// a null slot. They must therefore be initialised again before measurements can be loaded.
        /// </summary>
        private void ClearRealEarMeasurementData(EarSide side, RemDataType dataType)
        {
            if (dataType == RemDataType.Unknown || side == EarSide.None)
            {
                return;
            }

            if (dataType == RemDataType.RECD)
            {
                if (side.ContainsSide(EarSide.Left) && RECDLeft != null)
                {
                    RECDLeft.Dispose();
                    RECDLeft = null;
                }

                if (side.ContainsSide(EarSide.Right) && RECDRight != null)
                {
                    RECDRight.Dispose();
                    RECDRight = null;
                }
            }
            else
            {
                if (side.ContainsSide(EarSide.Left) && REUGLeft != null)
                {
                    REUGLeft.Dispose();
                    REUGLeft = null;
                }

                if (side.ContainsSide(EarSide.Right) && REUGRight != null)
                {
                    REUGRight.Dispose();
                    REUGRight = null;
                }
            }

        }

        /// <summary>
        /// Clearing comes before creating because the public overload simply overwrites the
        /// properties.
        /// </summary>
        private void InitializeRealEarMeasurementData()
        {
            ClearRealEarMeasurementData(EarSide.Both, RemDataType.RECD);
            ClearRealEarMeasurementData(EarSide.Both, RemDataType.REUG);

            InitializeRealEarMeasurementData(EarSide.Both, RemDataType.RECD);
            InitializeRealEarMeasurementData(EarSide.Both, RemDataType.REUG);
        }

        /// <summary>
        /// Only a concrete FittingRuleManager is given the new rule.
        /// InitializeFittingRuleProperties runs in either case and reads the rule's parameters
        /// through the TargetRule property, so the field must already hold the new rule when this
        /// is called.
        /// </summary>
        private void SetupTargetRuleInFittingRuleManager(RulePrefValue ruleType)
        {
            var fittingRuleManager = _FittingRuleManager as FittingRuleManager;
            if (fittingRuleManager != null)
            {
                // Init target rule
                fittingRuleManager.InitializeSessionFittingRule(ruleType);
            }

            // Init fitting rule properties
            InitializeFittingRuleProperties();
        }

        #region "Initializers"

        /// <summary>
        /// A boolean preference that does not exist defaults to false, because GetPreference is
        /// checked before GetValue. SetAidQuantity can still store Unilateral for a bilateral
        /// preference when no target rule is set or the rule does not allow binaural correction.
        /// Frequent environments load only while the list is still null.
        /// </summary>
        public void InitializeDefaultPreferences()
        {
            var preferenceBinauralCorrection = _PreferenceService.GetPreference("BinauralCorrection");
            if (preferenceBinauralCorrection != null)
            {
                var binaural = _PreferenceService.GetValue<bool>("BinauralCorrection");
                if (binaural)
                {
                    SetAidQuantity(AidQuantities.Bilateral);
                }
                else
                {
                    SetAidQuantity(AidQuantities.Unilateral);
                }
            }

            InitializeCoupler();

            InitializeTargetPercentageFromPreferences();

            var isDFSGainClampingPreferenceVisibleToUser = _PreferenceService.GetPreference("IsDFSGainClampingPreferenceVisibleToUser");
            IsGainClampingVisible = isDFSGainClampingPreferenceVisibleToUser != null ? _PreferenceService.GetValue<bool>("IsDFSGainClampingPreferenceVisibleToUser") : false;

            var dfsGainClamping = _PreferenceService.GetPreference("DFSGainClampingEnabled");
            UseGainClamping = dfsGainClamping != null ? _PreferenceService.GetValue<bool>("DFSGainClampingEnabled") : false;

            var useBoneConduction = _PreferenceService.GetPreference("UseBoneConduction");
            UseBoneConduction = useBoneConduction != null ? _PreferenceService.GetValue<bool>("UseBoneConduction") : false;

            var useUCL = _PreferenceService.GetPreference("UseUCL");
            UseUCL = useUCL != null ? _PreferenceService.GetValue<bool>("UseUCL") : false;

            if (_FrequentEnvironments == null)
            {
                InitializeFrequentEnvironments();
            }

            InitializeFittingRuleProperties();

			InitializeIgnorePLCheck();

            if(this.Patient != null)
            {
                // Applied only when a patient exists at this point; a patient assigned later does
                // not get this value from here.
                Patient.AllowRemoteFirmwareUpdate = _PreferenceService.GetValue<bool>("RemoteFirmwareUpdate");
            }

            InitializeReadOnConnect();

			InitializeBimodalFittingEnabled();

            // Written to the field, so DisplayVentOffsets still reads false while
            // IsDisplayVentOffsetsEnabled is false.
            _DisplayVentOffsets = _PreferenceService.GetValue<bool>("CheckVentCorrection");
        }

        private void InitializeDefaultTargetRule()
        {
            var fittingRuleManager = _FittingRuleManager as FittingRuleManager;
            if (fittingRuleManager != null)
            {
                // TargetRule is cached in Session but changes every time FittingRuleManager.SessionFittingRules is initialized.
                // However, SessionFittingRules.TargetRule can be different from Session.TargetRule when connecting instruments with different SW Architecture.
                // It is necessary to set Session.TargetRule to null in order to set it to the new FittingRuleManager.SessionFittingRules.TargetRule.
                _TargetRule = null;
                _TargetRulePreference = null;
                // Runs before ReInitializeDefaultTargetRule, so the pediatric flag is current when
                // the manager chooses its default. _TargetRule was cleared through the field,
                // which bypasses the TargetRule setter. As a result no stimulus-type sync and no
                // compression-curve clearing happen here.
                InitializeIsPediatric();
                fittingRuleManager.ReInitializeDefaultTargetRule();
                _TargetRulePreference = GetTargetRulePreference();
            }
        }

        /// <summary>
        /// When the pediatrics preference is off, the flag keeps its previous value rather than
        /// being reset to false.
        /// </summary>
        public void InitializeIsPediatric()
        {
            if (this._PreferenceService?.GetValue<bool>("FittingRulesPediatricsJallerix") ?? false)
            {
                this._IsPediatricFitting = this.IsPediatricFittingSet();
            }
        }

        /// <summary>
        /// Determines whether the patient is to be fitted as pediatric, based on the patient's age
        /// and the pediatrics preference.
        /// </summary>
        private bool IsPediatricFittingSet()
        {
            int years = 0;
            short months = 0;
            // The bool? returned by the age call decides the outcome. Only a false result leads on
            // to the preference check; true, or null when there is no patient, gives false. The
            // years and months are not used further.
            var isPediatric = this.Patient?.GetPatientAgeInYearsAndMonths(out years, out months);

            if (isPediatric.HasValue && !isPediatric.Value)
            {
                return this._PreferenceService?.GetValue<bool>("FittingRulesPediatricsJallerix") ?? false;
            }

            return false;
        }

        private Preference GetTargetRulePreference()
        {
            string preferenceName = "TargetRule";
            return _PreferenceService.GetPreference(preferenceName);
        }

        /// <summary>
        /// Applies the pediatric defaults only when IsPediatricFittingSet holds and the preferences
        /// exist. The measurement method comes from the preference default, or Undefined when that
        /// is null. Transducer and measured-in values come from the first entry whose method equals
        /// that default; with no match they keep their current values.
        /// </summary>
        public void InitializePediatricsPreferences()
        {
            var pediatricsPreferences = _ConfigMan?.PreferenceServiceNew?.PediatricsPreferences;

            if (IsPediatricFittingSet() && pediatricsPreferences != null)
            {
                if (pediatricsPreferences.NHLToEHLCurve != null)
                {
                    this.CurvenHLToeHL = DRANOZA.Fitting.Preferences.PediatricsPreferencesExtentions.ConvertToDomainCurve(pediatricsPreferences.NHLToEHLCurve);
                }

                if (pediatricsPreferences.PreferenceAudiogramInputs != null)
                {
                    this.AudiogramMeasurementMethod = pediatricsPreferences.PreferenceAudiogramInputs.DefaultMeasurementMethod ?? MeasurementMethod.Undefined;

                    if (pediatricsPreferences.PreferenceAudiogramInputs.PreferenceMeasurementMethods != null)
                    {
                        foreach (var preference in pediatricsPreferences.PreferenceAudiogramInputs.PreferenceMeasurementMethods)
                        {
                            if (preference != null && preference.MeasurementMethod == pediatricsPreferences.PreferenceAudiogramInputs.DefaultMeasurementMethod)
                            {
                                this.AudiogramTransducer = preference.DefaultTransducer;
                                this.AudiogramMeasuredIn = preference.DefaultAudiometricMeasurement ?? AudiometricMeasurement.Undefined;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Probes indices 0 to 3 through GetFrequentEnvironment. Missing preferences or values are
        /// skipped without leaving gaps: with only the first and third defined, the list holds two
        /// entries in that order. The field is nulled first and gets the new list only at the end.
        /// </summary>
        public void InitializeFrequentEnvironments()
        {
            // Force to re-check preferences
            _FrequentEnvironments = null;

            List<PreferenceValue> frequentEnvironments = new List<PreferenceValue>();

            // Get FrequentEnvironments Preferences
            for (int i = 0; i < MAX_FREQUENT_ENVIRONMENTS; i++)
            {
                Preference preferenceFrequentEnvironment = GetFrequentEnvironment(i);
                if (preferenceFrequentEnvironment != null)
                {
                    PreferenceValue item = preferenceFrequentEnvironment.GetPreferenceValue();
                    if (item != null)
                    {
                        frequentEnvironments.Add(item);
                    }
                }
            }
            _FrequentEnvironments = frequentEnvironments;
        }

        /// <summary>
        /// Reads again only the coupler, the target percentage, the rule parameters and gain
        /// clamping. Unlike InitializeDefaultPreferences, it reads DFSGainClampingEnabled without
        /// first checking that the preference exists.
        /// </summary>
        public void ReloadInitialFitPreferences()
        {
            InitializeCoupler();
            InitializeTargetPercentageFromPreferences();
            InitializeFittingRuleProperties();
            UseGainClamping = _PreferenceService.GetValue<bool>("DFSGainClampingEnabled");
        }

        /// <summary>
        /// The value is always stored; a log entry is written only when it is true.
        /// </summary>
        private void InitializeReadOnConnect()
        {
            this.ReadOnConnect = _PreferenceService.GetValue<bool>("ReadOnConnect");
            if (this.ReadOnConnect)
            {
                CyveZoLogger.Instance.Log("ReadOnConnect preference found. Value set to " + this.ReadOnConnect.ToString(), Category.Info);
            }
        }

        /// <summary>
        /// Returns a new empty collection, not the input, whenever correction does not apply. That
        /// covers a Both or None side, no manager, null or empty input, coupler NotSpecified, or a
        /// product that is not an ActiveProduct or has no coupler configuration. The ref parameter
        /// is never reassigned, so callers get the corrected curves only through the return value.
        /// </summary>
        public CurveCollection ApplyCouplerCorrection(EarSide side, ref CurveCollection curveToCorrect)
        {
            var correctedCurve = new CurveCollection();
            if (side.IsMonaural() && FittingRuleManager != null && curveToCorrect != null && curveToCorrect.Any() && CouplerType != CyveZo.XPlatform.Common.CouplerTypes.NotSpecified)
            {
                var activeProduct = GetActiveProduct(side) as ActiveProduct;
                if (activeProduct != null && activeProduct.CouplerCorfig != null)
                {
                    correctedCurve = FittingRuleManager.ApplyCouplerCorrection(side, curveToCorrect, activeProduct.CouplerCorfig);
                }
            }

            return correctedCurve;
        }

        /// <summary>
        /// Same contract as ApplyCouplerCorrection, except that it applies only when StimulusType
        /// is Noise and needs no coupler configuration.
        /// </summary>
        public CurveCollection ApplySpeechWeightedNoiseOffsets(EarSide side, ref CurveCollection curveToCorrect)
        {
            var correctedCurve = new CurveCollection();
            if (side.IsMonaural() && FittingRuleManager != null && curveToCorrect != null && curveToCorrect.Any() && StimulusType == StimulusTypes.Noise)
            {
                var activeProduct = GetActiveProduct(side) as ActiveProduct;
                if (activeProduct != null)
                {
                    correctedCurve = FittingRuleManager.ApplySpeechWeightedNoiseOffsets(side, curveToCorrect);
                }
            }

            return correctedCurve;
        }

        /// <summary>
        /// Initialize CouplerType from the preferences.
        /// </summary>
        public void InitializeCoupler()
        {
            // Without the preference, CouplerType keeps its value. With it, the type resets to
            // NotSpecified, and a non-empty string is parsed by enum name with case-sensitive
            // matching. An unknown name makes Enum.Parse throw ArgumentException.
            var preferenceCoupler = _PreferenceService.GetPreference("CouplerType");
            if (preferenceCoupler != null)
            {
                CouplerType = CyveZo.XPlatform.Common.CouplerTypes.NotSpecified;
                var couplerType = _PreferenceService.GetValue<string>("CouplerType");

                if (!string.IsNullOrEmpty(couplerType))
                {
                    CouplerType = (CyveZo.XPlatform.Common.CouplerTypes)Enum.Parse(typeof(CyveZo.XPlatform.Common.CouplerTypes), couplerType);
                }
            }
        }

        /// <summary>
        /// Called from both InitializeSession and InitializeSessionTask; without ConfigMan nothing
        /// changes. The explicit cast requires ConfigMan.CurveConfiguration to hold a PowerBands.
        /// </summary>
        private void InitializeCurveConfiguration()
        {
            if (_ConfigMan != null)
            {
                CurveConfiguration = (PowerBands)_ConfigMan.CurveConfiguration;
                if (_FittingRuleManager != null)
                {
                    _FittingRuleManager.DefaultPowerBandConfiguration = CurveConfiguration;
                }
            }
        }

        private void InitializeIgnorePLCheck()
        {
            IgnorePrivateLabelCheck = false;

            string strIgnorePLCheck = null;

            bool result;
            if (!string.IsNullOrEmpty(strIgnorePLCheck) && bool.TryParse(strIgnorePLCheck, out result))
            {
                IgnorePrivateLabelCheck = result;
            }
        }

        /// <summary>
        /// Get Target Percentage dependent of user level
        /// </summary>
        public void InitializeTargetPercentageFromPreferences()
        {
            // A first-time user reads PercentGainForComfortUser and starts at P70. Any other
            // level, or no patient, reads PercentGain and starts at P100. The preference value's
            // Name is resolved through the string service and parsed as an integer, so a string of
            // 80 gives P80. A null or non-numeric string makes int.Parse throw; the exception is
            // logged and P100 is set, replacing a P70 start as well.
            string preferenceName = Patient?.ExperienceLevel == ExperienceLevels.FirstTimeUser ? "PercentGainForComfortUser" : "PercentGain";
            TargetPercentageValue = Patient?.ExperienceLevel == ExperienceLevels.FirstTimeUser ? TargetPercentage.P70 : TargetPercentage.P100;

            var preferenceGain = _PreferenceService.GetPreference(preferenceName);
            var valueGain = preferenceGain?.GetPreferenceValue();
            if (valueGain != null)
            {
                try
                {
                    string targetLevelString = _ConfigMan?.StrServiceManager?.GetString(valueGain.Name)?.StringValue;
                    int targetLevel = int.Parse(targetLevelString);
                    TargetPercentageValue = GetTargetPercentage(targetLevel);
                }
                catch (Exception ex)
                {
                    TargetPercentageValue = TargetPercentage.P100;
                    CyveZoLogger.Instance.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Gets the Target Percentage value based on the percent value
        /// </summary>
        /// <param name="persentage">The percent value.</param>
        private TargetPercentage GetTargetPercentage(int persentage)
        {
            // Only 60, 70, 80, 90 and 110 map to their own values. 100 and any other number, such
            // as 75, give P100.
            var result = TargetPercentage.P100;
            switch (persentage)
            {
                case 60:
                    result = TargetPercentage.P60;
                    break;
                case 70:
                    result = TargetPercentage.P70;
                    break;
                case 80:
                    result = TargetPercentage.P80;
                    break;
                case 90:
                    result = TargetPercentage.P90;
                    break;
                case 110:
                    result = TargetPercentage.P110;
                    break;
            }
            return result;
        }

        /// <summary>
        /// None is ignored; Both clears the right ear and then the left. CanConnect is set to true
        /// after any call other than None, even when neither ear had a product. Passing
        /// clearPinValid as false keeps the PIN validity flags.
        /// </summary>
        public void ClearActiveProducts(EarSide side, bool clearPinValid = true)
        {
            //Do not clear if unspecified
            if (side == EarSide.None)
            {
                return;
            }

            if (side.ContainsSide(EarSide.Right))
            {
                SetActiveProductToNull(EarSide.Right, clearPinValid);
            }

            if (side.ContainsSide(EarSide.Left))
            {
                SetActiveProductToNull(EarSide.Left, clearPinValid);
            }

            CanConnect = true;
        }

        /// <summary>
        /// Does nothing for Both or None, or for an ear without a product. Clearing an ear also
        /// drops its ADL and session token, and resets IsMonauralToBinaural for the whole session.
        /// </summary>
        private void SetActiveProductToNull(EarSide side, bool clearPinValid = true)
        {
            if (!side.IsMonaural())
            {
                return;
            }

            if (side == EarSide.Right && RightActiveProduct != null)
            {
                // Release reference
                RightActiveProduct = null;
                RightADL = null;
                RightSessionAuthenticationKey = null;
                if (clearPinValid)
                {
                    IsValidPinCodeOnRight = false;
                }
                this.IsMonauralToBinaural = false;
            }

            if (side == EarSide.Left && LeftActiveProduct != null)
            {
                // Release reference
                LeftActiveProduct = null;
                LeftADL = null;
                LeftSessionAuthenticationKey = null;
                if (clearPinValid)
                {
                    IsValidPinCodeOnLeft = false;
                }
                this.IsMonauralToBinaural = false;
            }
        }

        /// <summary>
        /// Loads only while SpeechWeightedOffsets is null, so a null load result leaves it null and
        /// the next call tries again. Each key maps to its converted UserOffset curves, or to an
        /// empty collection when its source list is null or empty. Every loaded key is therefore
        /// present in the dictionary.
        /// </summary>
        private void InitializeSpeechWeightedNoiseCorrectionOffset()
        {
            if (SpeechWeightedOffsets == null)
            {
                var speechWeightedOffsets = _ConfigMan.LoadSpeechWeightedNoiseOffsetData();
                if (speechWeightedOffsets != null)
                {
                    SpeechWeightedOffsets = new Dictionary<AlgoPackage, CurveCollection>();
                    foreach (var key in speechWeightedOffsets.Keys)
                    {
                        var values = new CurveCollection();
                        if (speechWeightedOffsets[key] != null && speechWeightedOffsets[key].Count > 0)
                        {
                            values = CurveConversionHelpers.ConvertToDomainCurves(speechWeightedOffsets[key], CyveZoLogger.Instance, CurveType.UserOffset);
                        }
                        SpeechWeightedOffsets.Add(key, values);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same loading and empty-key rules as
        /// InitializeSpeechWeightedNoiseCorrectionOffset, for the output offsets.
        /// </summary>
        private void InitializeSpeechWeightedNoiseOutputCorrectionOffset()
        {
            if (SpeechWeightedOutputOffsets == null)
            {
                var speechWeightedOffsets = _ConfigMan.LoadSpeechWeightedNoiseOutputOffsetData();
                if (speechWeightedOffsets != null)
                {
                    SpeechWeightedOutputOffsets = new Dictionary<AlgoPackage, CurveCollection>();
                    foreach (var key in speechWeightedOffsets.Keys)
                    {
                        var values = new CurveCollection();
                        if (speechWeightedOffsets[key] != null && speechWeightedOffsets[key].Count > 0)
                        {
                            values = CurveConversionHelpers.ConvertToDomainCurves(speechWeightedOffsets[key], CyveZoLogger.Instance, CurveType.UserOffset);
                        }
                        SpeechWeightedOutputOffsets.Add(key, values);
                    }
                }
            }
        }

        /// <summary>
        /// True only when the ear's audiogram exists and the chosen curve has at least one assigned
        /// frequency. A side missing from the store gives false, and a curve type other than the
        /// three listed leaves the curve null, which also gives false.
        /// </summary>
        private bool HasValidAudiogramPoints(EarSide earSide, AudiogramCurveType curveType)
        {
            IAudiogramCurve curve = null;
            if (Audiograms != null)
            {
                if (Audiograms.ContainsKey(earSide) && Audiograms[earSide] != null)
                {
                    switch (curveType)
                    {
                        case AudiogramCurveType.AirConduction:
                            curve = Audiograms[earSide].AirConduction;
                            break;
                        case AudiogramCurveType.BoneConduction:
                            curve = Audiograms[earSide].BoneConduction;
                            break;
                        case AudiogramCurveType.UCL:
                            curve = Audiograms[earSide].UnComfortableLevel;
                            break;
                    }
                }
            }
            return curve?.AssignedFrequencies?.Any() == true;
        }

        /// <summary>
        /// Each parameter is read through GetTargetRuleParameterValue and left unchanged when that
        /// returns null or empty. Enum values are parsed by exact name, so an unknown string
        /// throws. Channels uses TryParse and ignores a non-numeric value. A false
        /// BinauralCorrection preference leaves AidQuantity as it was.
        /// </summary>
        private void InitializeFittingRuleProperties()
        {
            string depthStr = GetTargetRuleParameterValue("Depth");
            if (!string.IsNullOrEmpty(depthStr))
            {
                Depth = (FittingDepth)Enum.Parse(typeof(FittingDepth), depthStr);
            }
            string genderStr = GetTargetRuleParameterValue("Gender");
            if (!string.IsNullOrEmpty(genderStr))
            {
                NAL_NL2ParamGender = (NAL_Gender)Enum.Parse(typeof(NAL_Gender), genderStr);
            }

            var binauralCorrection = _PreferenceService.GetValue<bool>("BinauralCorrection");
            if (binauralCorrection)
            {
                // SetAidQuantity can still store Unilateral here when the target rule does not
                // allow binaural correction.
                SetAidQuantity(binauralCorrection ? AidQuantities.Bilateral : AidQuantities.Unilateral);
            }

            string limitStr = GetTargetRuleParameterValue("Limiting");
            if (!string.IsNullOrEmpty(limitStr))
            {
                Limit = (Limits)Enum.Parse(typeof(Limits), limitStr);
            }
            string orientationStr = GetTargetRuleParameterValue("Orientation");
            if (!string.IsNullOrEmpty(orientationStr))
            {
                Orientation = (Orientations)Enum.Parse(typeof(Orientations), orientationStr);
            }
            string micPositionStr = GetTargetRuleParameterValue("MicPosition");
            if (!string.IsNullOrEmpty(micPositionStr))
            {
                MicDirection = (MicPositions)Enum.Parse(typeof(MicPositions), micPositionStr);
            }
            string clientTypeStr = GetTargetRuleParameterValue("ClientType");
            if (!string.IsNullOrEmpty(clientTypeStr))
            {
                NAL_NL2ClientType = (AdultChild)Enum.Parse(typeof(AdultChild), clientTypeStr);
            }
            string nl2langStr = GetTargetRuleParameterValue("NL2Language");
            if (!string.IsNullOrEmpty(nl2langStr))
            {
                LanguageOption = (NAL_Language)Enum.Parse(typeof(NAL_Language), nl2langStr);
            }
            string channelsStr = GetTargetRuleParameterValue("Channels");
            short channels;
            if (!string.IsNullOrEmpty(channelsStr) && short.TryParse(channelsStr, out channels))
            {
                Channels = channels;
            }
        }

        /// <summary>
        /// Both recurses into each ear, and an ear without a product is skipped. Each program must
        /// be a Program, because the foreach casts every entry.
        /// </summary>
        private void ClearCompressionCurveStorage(EarSide side = EarSide.Both)
        {
            if (side == EarSide.None)
            {
                return;
            }

            // Clear compression curve for the requested sides.
            if (side == EarSide.Both)
            {
                ClearCompressionCurveStorage(EarSide.Right);
                ClearCompressionCurveStorage(EarSide.Left);
                return;
            }

            var activeProduct = GetActiveProduct(side);
            if (activeProduct != null)
            {
                foreach (Program program in activeProduct.AllPrograms)
                {
                    program.CompressionCurveStorage = null;
                }
            }
        }
        #endregion

        #region "Event Handlers"

        /// <summary>
        /// Passes the audiogram store's changes on with this session as the sender, so subscribers
        /// see the session rather than the store.
        /// </summary>
        private void OnAudiogramChanged(object sender, AudiogramChangeEventArgs e)
        {
            AudiogramChanged?.Invoke(this, e);
        }

        #endregion

        #region "Set/Save Session Properties"

        /// <summary>
        /// An unchanged value is ignored. The property is updated before the per-ear calls, and
        /// only ears that have an active product are passed to the manager.
        /// </summary>
        public void SetCouplerType(CyveZo.XPlatform.Common.CouplerTypes couplerType)
        {
            if (couplerType != CouplerType)
            {
                CouplerType = couplerType;
                if (LeftActiveProduct != null)
                {
                    FittingRuleManager.SetCouplerType(EarSide.Left, couplerType);
                }
                if (RightActiveProduct != null)
                {
                    FittingRuleManager.SetCouplerType(EarSide.Right, couplerType);
                }
            }
        }

        /// <summary>
        /// Follows the same rules as SetCouplerType: unchanged values are ignored, and only ears
        /// with a product are sent to the manager.
        /// </summary>
        public void SetStimulusType(StimulusTypes stimulusType)
        {
            if (stimulusType != StimulusType)
            {
                StimulusType = stimulusType;
                if (LeftActiveProduct != null)
                {
                    FittingRuleManager.SetStimulusType(EarSide.Left, stimulusType);
                }
                if (RightActiveProduct != null)
                {
                    FittingRuleManager.SetStimulusType(EarSide.Right, stimulusType);
                }
            }
        }

        /// <summary>
        /// For each of the four ear and type slots, the first matching entry is copied into the
        /// existing session object. Later duplicates are ignored, and an entry whose session slot
        /// is null is dropped. An entry whose Measured curve is null copies nothing.
        /// </summary>
        public void SetRealEarMeasurementData(List<RealEarMeasurementData> realEarMeasurements)
        {
            if (realEarMeasurements != null)
            {
                Func<EarSide, RemDataType, RealEarMeasurementData> GetRealEarMeasurementDataBySideAndType = (side, type) =>
                {
                    return realEarMeasurements.FirstOrDefault(x => x.EarSide == side && x.DataType == type);
                };

                CopyRealEarMeasurementData(GetRealEarMeasurementDataBySideAndType(EarSide.Left, RemDataType.RECD), RECDLeft);
                CopyRealEarMeasurementData(GetRealEarMeasurementDataBySideAndType(EarSide.Right, RemDataType.RECD), RECDRight);
                CopyRealEarMeasurementData(GetRealEarMeasurementDataBySideAndType(EarSide.Left, RemDataType.REUG), REUGLeft);
                CopyRealEarMeasurementData(GetRealEarMeasurementDataBySideAndType(EarSide.Right, RemDataType.REUG), REUGRight);
            }
        }

        /// <summary>
        /// The destination's current Measured curve must be non-null. Its points are cleared before
        /// the reference is replaced, so anything else holding that old curve sees it emptied.
        /// </summary>
        private void CopyRealEarMeasurementData(RealEarMeasurementData sourceREMData, RealEarMeasurementData destinationREMData)
        {
            if (sourceREMData?.Measured != null && destinationREMData != null)
            {
                destinationREMData.Measured.CurvePoints.Clear();
                destinationREMData.Measured = sourceREMData.Measured;
                destinationREMData.Transducer = sourceREMData.Transducer;
                destinationREMData.UsingMeasured = sourceREMData.UsingMeasured;
                destinationREMData.CreationDate = sourceREMData.CreationDate;
            }
        }

        /// <summary>
        /// Returns true at the first entry that differs from the session's matching RECD or REUG
        /// object. Entries whose session slot is null are skipped, and null input or the Unknown
        /// type gives false. For each entry the creation date is parsed with DATE_FORMAT and stays
        /// DateTime.MinValue when empty or unparsable. The transducer is parsed by enum name, which
        /// throws for an unknown value.
        /// </summary>
        private bool CompareRecdReugWithFittingData(ObservableCollection<RECDREUG> recdReugData, RemDataType dataType)
        {
            var differenceFound = false;
            if (recdReugData != null && dataType != RemDataType.Unknown)
            {
                foreach (var recdReug in recdReugData)
                {
                    RealEarMeasurementData sessionData = null;
                    if (dataType == RemDataType.RECD)
                    {
                        sessionData = recdReug.EarSide == EarSide.Right ? RECDRight : RECDLeft;
                    }
                    else
                    {
                        sessionData = recdReug.EarSide == EarSide.Right ? REUGRight : REUGLeft;
                    }
                    if (sessionData != null)
                    {
                        var datCreationDate = DateTime.MinValue;
                        if (!string.IsNullOrEmpty(recdReug.CreationDate))
                        {
                            DateTime.TryParseExact(recdReug.CreationDate, DATE_FORMAT, _EnglishCultureInfo, DateTimeStyles.AllowWhiteSpaces, out datCreationDate);
                        }
                        var datSideTransducer = (Acoustic_Transform_Procedures)Enum.Parse(typeof(Acoustic_Transform_Procedures), recdReug.Transducer);
                        var measuredCurve = new DomainCurve(dataType == RemDataType.RECD ? CurveType.RECD : CurveType.REUG);
                        if (recdReug.MeasuredCurve != null)
                        {
                            foreach (var point in recdReug.MeasuredCurve)
                            {
                                var curvePoint = new DomainPoint((short)point.Frequency, point.Db);
                                measuredCurve.CurvePoints.Add(curvePoint);
                            }
                        }
                        // Checks made before the point loop: a parsed date on or after the session
                        // object's date, a different transducer, a different UsingMeasured flag,
                        // or a different count of assigned frequencies counts as a difference.
                        // With an unparsed date, which is MinValue, the date test is true only
                        // when the session date is also MinValue, as
                        // InitializeRealEarMeasurementData sets it.
                        if (datCreationDate >= sessionData.CreationDate.Date || datSideTransducer != sessionData.Transducer || recdReug.UsingMeasured != sessionData.UsingMeasured || measuredCurve.AssignedFrequencies.Count != sessionData.Measured.AssignedFrequencies.Count)
                        {
                            differenceFound = true;
                            break;
                        }
                        var i = 0;

                        // Checks if anything of the RECD/REUG was changed compared to the data that came from the .dat. The RECD/REUG are calculated like this "sessionRecd - DB_IEC711_EarAdapter" and "sessionReug-DFS" 
                        // and small floating point errors can occur in these calculations.
                        // The rounding makes sure that these errors are not recognized as a valid change.
                        foreach (var sesstionRecdReugPoint in sessionData.Measured.CurvePoints)
                        {
                            // A point that is NaN on either side is skipped. The index is still
                            // advanced here, so later session points stay paired with their
                            // fitting-data points.
                            if (double.IsNaN(sesstionRecdReugPoint.Intensity) || double.IsNaN(measuredCurve.CurvePoints[i].Intensity))
                            {
                                i++;
                                continue;
                            }

                            // Here pointFromDat holds the rounded session point and sessionPoint
                            // holds the rounded fitting-data point. For example, 5.04 and 4.96
                            // both round to 5.0 and match, while 5.06 rounds to 5.1 and differs
                            // from 5.0. Math.Round with no mode given rounds exact halves to the
                            // even digit.
                            var pointFromDat = Math.Round(sesstionRecdReugPoint.Intensity, RECD_REUG_COMPARISON_PRECISION);
                            var sessionPoint = Math.Round(measuredCurve.CurvePoints[i].Intensity, RECD_REUG_COMPARISON_PRECISION);

                            if (pointFromDat != sessionPoint)
                            {
                                differenceFound = true;
                                break;
                            }
                            i++;
                        }
                    }
                    if (differenceFound)
                    {
                        break;
                    }
                }
            }
            return differenceFound;
        }

        /// <summary>
        /// Bilateral is kept only when there is a target rule whose base type passes
        /// CanApplyBinauralCorrection. Any other request stores Unilateral. So does Bilateral with
        /// no rule, or with a Linear, Prescribed or Unspecified rule.
        /// </summary>
        public void SetAidQuantity(AidQuantities aidQuantity)
        {
            AidQuantity = aidQuantity == AidQuantities.Bilateral && TargetRule != null && CanApplyBinauralCorrection(TargetRule.GetBaseTypeEnum()) ? aidQuantity : AidQuantities.Unilateral;
        }

        /// <summary>
        /// Acts only when the manager reports that the rule change affects speech targets. The new
        /// default stimulus is chosen for the left ear's product, or the right's when there is no
        /// left. The property is assigned directly, so no per-ear SetStimulusType calls reach the
        /// manager from here.
        /// </summary>
        private void SynchronizeStimulusTypeWithFittingRule(RulePrefValue oldRulePrerence, RulePrefValue newRulePrerence)
        {
            if (HasTargetRuleForSpeechTargetsChanged(oldRulePrerence, newRulePrerence))
            {
                var product = GetProductFromAnySide();
                var stimulusType = FittingRuleManager.GetDefaultStimulusTypeFromRule(newRulePrerence, product);
                StimulusType = stimulusType;
                string ruleName = FittingRuleManager.GetTargetRuleName(newRulePrerence);
                CyveZoLogger.Instance.Log($"FitToTarget:: Change Stimulus type to {StimulusType} due to fitting rule change to {ruleName}", Category.Info);
            }
        }

        private bool HasTargetRuleForSpeechTargetsChanged(RulePrefValue oldRulePrerence, RulePrefValue newRulePrerence)
        {
            return FittingRuleManager.HasTargetRuleForSpeechTargetsChanged(oldRulePrerence, newRulePrerence);
        }

        /// <summary>
        /// Needs a non-null Patient.
        /// </summary>
        public bool HasCloudSession()
        {
            return Patient.HasCloudSession();
        }
        #endregion

        /// <summary>
        /// Both and None return null.
        /// </summary>
        public CyveZo.Fuse2.Domain.Interfaces.IActiveProduct GetActiveProduct(EarSide side)
        {
            IActiveProduct activeProduct = null;
            
            if (side == EarSide.Right)
            {
                activeProduct = this.RightActiveProduct;
            }
            else if (side == EarSide.Left)
            {
                activeProduct = this.LeftActiveProduct;
            }

            return activeProduct;
        }

        /// <summary>
        /// The left ear takes precedence; with no products the result is null.
        /// </summary>
        public IProduct GetProductFromAnySide()
        {
            IProduct product = null;
            if (LeftActiveProduct != null)
            {
                product = LeftActiveProduct.ProductStore;
            }
            else if (RightActiveProduct != null)
            {
                product = RightActiveProduct.ProductStore;
            }
            return product;
        }

        public DateTimeOffset? GetHITimestamp(EarSide side)
        {
            if (side == EarSide.Left)
            {
                return TimestampHIDataLeft;
            }
            else if (side == EarSide.Right)
            {
                return TimestampHIDataRight;
            }

            return null;
        }

        /// <summary>
        /// Check if the fitting rule manager should apply a bynaural correction depending of
        /// the fitting rule type.
        /// </summary>
        /// <returns>Returns true is binaural correction is allowed.</returns>
        public bool CanApplyBinauralCorrection(FittingRuleTypes type)
        {
            // Rule types not named in the switch also give false.
            var result = false;

            switch (type)
            {
                case FittingRuleTypes.NalNl2:
                case FittingRuleTypes.NalNl1:
                case FittingRuleTypes.Visser:
                case FittingRuleTypes.Libby80:
                case FittingRuleTypes.PedNoah:
                case FittingRuleTypes.NalNl2Ns:
                case FittingRuleTypes.Sic2012:
                case FittingRuleTypes.Bernafon:
                    result = true;
                    break;
                case FittingRuleTypes.Linear:
                case FittingRuleTypes.Prescribed:
                case FittingRuleTypes.Unspecified:
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Finds a FrequentEnvironment by index
        /// </summary>
        /// <param name="index">Frequent Environment Index to find</param>
        public Preference GetFrequentEnvironment(int index)
        {
            // The index is zero-based while the names are one-based: index 0 reads
            // FrequentEnvironments1.
            string preferenceName = FREQUENT_ENVIRONMENT_BASE + (index + 1);
            return _PreferenceService.GetPreference(preferenceName);
        }

        public bool IsBimodalFittingEnabled { get; set; }
        /// <summary>
        /// Without the Bimodal preference the flag is set to false, overwriting any earlier value.
        /// </summary>
        private void InitializeBimodalFittingEnabled()
        {
            bool bimodalFittingEnabled = false;
            var bimodalFittingPreference = _PreferenceService.GetPreference("Bimodal");
            if (bimodalFittingPreference != null)
            {
                bimodalFittingEnabled = _PreferenceService.GetValue<bool>("Bimodal");
            }
            IsBimodalFittingEnabled = bimodalFittingEnabled;
        }

        public string LeftBandsQuantityValue { get; set; }
        public string RightBandsQuantityValue { get; set; }
        public string LeftMaxGainValue { get; set; }
        public string RightMaxGainValue { get; set; }
        public string LeftMaxOutputValue { get; set; }
        public string RightMaxOutputValue { get; set; }

        public bool IgnorePrivateLabelCheck { get; private set; }

        /// <summary>
        /// Replaces the list by reference. InitializeDefaultPreferences reloads from preferences
        /// only while this is null.
        /// </summary>
        public List<PreferenceValue> FrequentEnvironments
        {
            get { return _FrequentEnvironments; }
            set
            {
                if (_FrequentEnvironments != value)
                {
                    _FrequentEnvironments = value;
                }
            }
        }

        /// <summary>
        /// Finds a preference by its name (case sensitive).
        /// </summary>
        /// <param name="key">Preference name</param>
        /// <returns>Returns the Preference</returns>
        public Preference FindPreference(string key)
        {
            // Uses ConfigMan's PreferenceServiceNew rather than the injected _PreferenceService,
            // and returns null when either of them is missing.
            return this.ConfigMan?.PreferenceServiceNew?.GetPreference(key);
        }

        /// <summary>
        /// Gets a preference value by the targetrule and its name.
        /// </summary>
        /// <param name="key">The name of the key.</param>
        private string GetTargetRuleParameterValue(string key)
        {
            // Lookup order for a key such as Depth: for a custom rule with Id Mine, Depth_Mine is
            // tried first, then Depth_ plus the base-type postfix. A built-in rule tries only the
            // postfix name. The bare key Depth comes last. The first preference found supplies
            // Value. Null comes back with a warning logged when nothing is found, and without a
            // log when there is no service or target rule.
            if (_PreferenceService != null && TargetRule != null)
            {
                // [ParameterName]_[RuleName]
                string preferenceName = string.Format("{0}_{1}", key, (TargetRule.IsCustom ? TargetRule.Id : _PreferenceService.GetFittingRulePostFix(TargetRule.BaseType)));
                var preference = _PreferenceService.GetPreference(preferenceName);

                if (preference == null && TargetRule.IsCustom)
                {
                    preferenceName = string.Format("{0}_{1}", key, _PreferenceService.GetFittingRulePostFix(TargetRule.BaseType));
                    preference = _PreferenceService.GetPreference(preferenceName);
                }

                if (preference == null)
                {
                    preference = _PreferenceService.GetPreference(key);
                }
                if (preference != null)
                {
                    return preference.Value;
                }
                else
                {
                    CyveZoLogger.Instance.Log($"GetTargetRuleParameterValue: failed get target rule '{TargetRule?.Name ?? "null"}' parameter '{key}' value", Category.Warning);
                }
            }
            return null;
        }

        /// <summary>
        /// Create a fitting rule based on SessionFittingRules.
        /// </summary>
        /// <param name="side">The ear side</param>
        /// <returns>Returns a fitting rule.</returns>
        public IFittingRule CreateFittingRule(EarSide side)
        {
            // Only a single ear produces a rule; Both, None, or a missing manager returns null.
            IFittingRule fittingRule = null;

            //Unspecified or both we don't create a fitting rule.
            if (side != EarSide.Both && side != EarSide.None && FittingRuleManager != null)
            {
                fittingRule = FittingRuleManager.CreateFittingRule(side);
            }
            return fittingRule;
        }

        /// <summary>
        /// Only IsConnected counts here; a product that is Configured but offline is not passed to
        /// Include.
        /// </summary>
        public EarSide GetConnectedSide()
        {
            EarSide side = EarSide.None;
            if (RightActiveProduct != null && RightActiveProduct.IsConnected)
            {
                side.Include(EarSide.Right);
            }

            if (LeftActiveProduct != null && LeftActiveProduct.IsConnected)
            {
                side.Include(EarSide.Left);
            }

            return side;
        }

        /// <summary>
        /// An ear is passed to Include only when its product exists, is offline and is not
        /// Configured. This is the mirror of the condition Mode uses for a binaural programming
        /// session.
        /// </summary>
        public EarSide GetDisconnectedSide()
        {
            EarSide side = EarSide.None;
            if (RightActiveProduct != null && !RightActiveProduct.IsConnected && RightActiveProduct.State != ActiveProductState.Configured)
            {
                side.Include(EarSide.Right);
            }

            if (LeftActiveProduct != null && !LeftActiveProduct.IsConnected && LeftActiveProduct.State != ActiveProductState.Configured)
            {
                side.Include(EarSide.Left);
            }

            return side;
        }

        /// <summary>
        /// Gets the aid type from the form factor type.
        /// </summary>
        public AidTypes GetAidTypeFromFormFactor(FormFactor formFactoryType)
        {
            // Each listed form factor maps to one aid type. Any other value reaches default,
            // leaves found false and throws ArgumentOutOfRangeException, so the BTE assigned there
            // is never returned.
            var aidType = AidTypes.BTE;
            var found = false;
            switch (formFactoryType)
            {
                case FormFactor.BehindTheEar:
                case FormFactor.MiniBehindTheEar:
                case FormFactor.PowerBehindTheEar:
                case FormFactor.HighPowerBehindTheEar:
                    found = true;
                    aidType = AidTypes.BTE;
                    break;
                case FormFactor.MiniRecieverInTheEar:
                case FormFactor.RIE:
                case FormFactor.RecieverInTheEar:
                    found = true;
                    aidType = AidTypes.Receiver_in_the_Ear;
                    break;
                case FormFactor.InvisibleInTheCanal:
                case FormFactor.CompletelyInTheCanal:
                    found = true;
                    aidType = AidTypes.CIC;
                    break;
                case FormFactor.InTheEar:
                case FormFactor.MicrophoneInTheEar:
                case FormFactor.IteBTE:
                    found = true;
                    aidType = AidTypes.ITE;
                    break;
                case FormFactor.InTheCanal:
                case FormFactor.MicrophoneInTheCanal:
                    found = true;
                    aidType = AidTypes.ITC;
                    break;
                default:
                    aidType = AidTypes.BTE;
                    break;
            }

            if (!found)
            {
                throw new ArgumentOutOfRangeException("Unable to find form factor");
            }

            return aidType;
        }

        /// <summary>
        /// Get the band split default value, BassCalculator must exists to perform the calculation
        /// </summary>
        public string GetBandSplitLevelDefault(EarSide side)
        {
            // Band split and focus ear are recalculated on every call before the side's level is
            // read, so the result follows the current session state. Without a calculator, the low
            // level is returned.
            string result = FeatureValueIDs.BandsplitLevelLow;

            if (_BassCalculator != null)
            {
                _BassCalculator.CalculateBandSplitAndFocusEar();
                result = _BassCalculator.GetBandSplitDefaultLevel(side);
            }

            return result;
        }

        /// <summary>
        /// Get the session observations
        /// </summary>
        public Dictionary<long, IObservation> GetObservations()
        {
            // Calculates only while the cache is empty. An empty result is therefore recalculated
            // on the next call, while a filled cache is returned unchanged until
            // CalculateObservations runs again.
            if (_Observations.Count == 0)
            {
                _Observations = CalculateObservations();
            }
            return _Observations;
        }

        /// <summary>
        /// Initializes the list of programs in ADL
        /// </summary>
        /// <param name="side">The side to initiate ADL</param>
        public void SetProgramsForADL(EarSide side)
        {
            // Returns with no change when the side has no ADL or no product. Any side other than
            // Right uses the left ear.
            var activeProduct = (side == EarSide.Right) ? RightActiveProduct : LeftActiveProduct;
            var adl = (side == EarSide.Right) ? RightADL : LeftADL;
            if (adl == null || activeProduct == null)
            {
                return;
            }
            // The old list is cleared before it is replaced, so any other holder of it sees it
            // emptied. Programs are added in ascending ProgramIndex order, and each must cast to
            // Program. ProgramNameId is set only when a supported environment has the program's
            // EnvironmentId.
            if (adl.Programs != null)
            {
                adl.Programs.Clear();
            }
            adl.Programs = new List<IADLProgram>();
            foreach (var program in from CyveZo.Fuse2.Domain.Program program in activeProduct.AllPrograms.OrderBy(p => p.ProgramIndex) select program)
            {
                var adlProgram = new ADLProgram();
                adlProgram.ProgramIndex = program.ProgramIndex;
                // Get the environment and set the string ID
                var environment = activeProduct != null && activeProduct.SupportedEnvironments != null
                                        ? activeProduct.SupportedEnvironments.Find(ev => ev.EnvironmentID == program.EnvironmentId)
                                        : null;
                if (environment != null)
                {
                    adlProgram.ProgramNameId = environment.StringId;
                }
                adl.Programs.Add(adlProgram);
            }
        }

        /// <summary>
        /// Calculate observations
        /// </summary>
        /// <returns>Returns the observation dictionary</returns>
        public Dictionary<long, IObservation> CalculateObservations()
        {
            // Refills the shared cache in place, with the calculator writing into it from the
            // session's stored left and right ADLs.
            _Observations.Clear();     // Clear last calculation just in case

            var calculator = new ObservationCalculator(this);
            calculator.Calculate(_Observations, LeftADL, RightADL);
            return _Observations;
        }

        /// <summary>
        /// Works on a new dictionary with the ADLs given, leaving the cached observations
        /// untouched.
        /// </summary>
        public Dictionary<long, IObservation> CalculateObservations(IADL adlLeft, IADL adlRight)
        {
            var calculator = new ObservationCalculator(this);
            var observations = new Dictionary<long, IObservation>();
            calculator.Calculate(observations, adlLeft, adlRight);
            return observations;
        }

        /// <summary>
        /// Either ear with at least one bone-conduction point is enough, and UseBoneConduction is
        /// gated on this.
        /// </summary>
        public bool HasBoneConduction => this.HasBoneConductionLeft || this.HasBoneConductionRight;
        public bool HasBoneConductionLeft => HasValidAudiogramPoints(EarSide.Left, AudiogramCurveType.BoneConduction);
        public bool HasBoneConductionRight => HasValidAudiogramPoints(EarSide.Right, AudiogramCurveType.BoneConduction);
        
        /// <summary>
        /// Either ear with at least one uncomfortable-level point is enough, and UseUCL is gated on
        /// this.
        /// </summary>
        public bool HasLoudnessDiscomfort => this.HasLoudnessDiscomfortRight || HasLoudnessDiscomfortLeft;
        public bool HasLoudnessDiscomfortLeft => HasValidAudiogramPoints(EarSide.Left, AudiogramCurveType.UCL);
        public bool HasLoudnessDiscomfortRight => HasValidAudiogramPoints(EarSide.Right, AudiogramCurveType.UCL);

        public string Brand { get; private set; }

        /// <summary>
        /// Read from the preference service on each access; a missing preference reads false.
        /// </summary>
        public bool CanApplyProductTargetOffsets
        {
            get
            {
                var canApplyProductTargetOffsetsPreference = _PreferenceService.GetPreference("CanApplyProductTargetOffset");
                return canApplyProductTargetOffsetsPreference != null && _PreferenceService.GetValue<bool>("CanApplyProductTargetOffset");
            }
        }

        public bool CanDisplayDummyProgram
        {
            get
            {
                var showDummyProgramPreference = _PreferenceService.GetPreference("ShowDummyProgram");
                return showDummyProgramPreference != null && _PreferenceService.GetValue<bool>("ShowDummyProgram");
            }
        }

        public bool IsRftServiceEnabled()
        {
            return ConfigMan.IsRftServiceEnabled();
        }

        public bool IsRfuServiceEnabled()
        {
            return ConfigMan.IsRfuServiceEnabled();
        }

        /// <summary>
        /// Indicates whether the teleaudiology feature is enabled or disabled.
        /// </summary>
        private bool IsTeleaudiologyFeatureActivated
        {
            get
            {
                // Asked from ConfigMan once and then cached until InitializeSession clears the
                // cache.
                if (!_IsTeleaudiologyFeatureActivated.HasValue)
                {
                    _IsTeleaudiologyFeatureActivated = ConfigMan.IsLiveAssistEnabled();
                }

                return _IsTeleaudiologyFeatureActivated.Value;
            }
        }

        /// <summary>
        /// Default Live Assist state when the teleaudiology feature is enabled.
        /// </summary>
        private TeleaudiologyStatus TeleaudiologyInitialStatus
        {
            get
            {
                // Set once to TeleaudiologyStatus.Default; InitializeSession does not reset it.
                if (!_TeleaudiologyInitialStatus.HasValue)
                {
                    _TeleaudiologyInitialStatus = TeleaudiologyStatus.Default;
                }

                return _TeleaudiologyInitialStatus.Value;
            }
        }

        /// <summary>
        /// Current Live Assist state.
        /// </summary>
        public TeleaudiologyStatus TeleaudiologyStatus
        {
            get
            {
                // The first read after the cache is cleared decides the value: the initial status
                // when the feature is active, Disabled otherwise. For example, with the feature
                // off the setter ignores every value and the getter keeps returning Disabled.
                if (_TeleaudiologyStatus.HasValue)
                {
                    return _TeleaudiologyStatus.Value;
                }

                if (IsTeleaudiologyFeatureActivated)
                {
                    _TeleaudiologyStatus = TeleaudiologyInitialStatus;
                }
                else
                {
                    _TeleaudiologyStatus = TeleaudiologyStatus.Disabled;
                }

                return _TeleaudiologyStatus.Value;
            }

            set
            {
                if (IsTeleaudiologyFeatureActivated)
                {
                    _TeleaudiologyStatus = value;
                }
            }
        }

        public ProgramMismatchState ProgramMismatchState { get; set; }
    }
}
