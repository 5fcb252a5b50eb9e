/*
 * Runs a test mode for a pair of hearing instruments. It detects and connects the left and right
 * devices, writes dedicated test programs into device program slots 20 to 26, and gives each one
 * gains, an input mode and feature switches chosen for measurement. It then starts and logs those
 * programs, and later puts back the fitting's original programs, CROS mode and mute state. Gain
 * targets come from the active product's calibration specifications, with a fallback across the
 * IEC specification types when the requested type is absent. Per-side flags and cached values in
 * fields link the steps: RestoreSettingsAsync and RestoreMutedState read values that
 * CacheSessionSettings and SetCrosOffIfSupported store, so those must run first for a restore to
 * write back real settings.
 */
namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;
    using DRANOZA.Fitting.Preferences;
    using Fuse2.DeviceAccessLayer.Interfaces;
    using Fuse2.Domain;
    using Fuse2.FittingFrameWorkAPI.Interfaces;
    using Fuse3.DomainSupport;
    using Fuse3.DomainSupport.Interfaces;
    using Fuse3.Logging.Interfaces;
    using Fuse3.Shared.Common;
    using XPlatform.Common;
    using XPlatform.Curves;
    using XPlatform.FittingRules;
    using XPlatform.FittingRules.Interfaces;
    using XPlatform.Logging.Interfaces;
    using StimulusTypes = XPlatform.Common.StimulusTypes;
    /// <summary>
    /// Builds on FittingAPIBase, whose DeviceManager, Session, FittingFramework and current left
    /// and right program indexes are used throughout; one instance holds the test state for both
    /// ears at once.
    /// </summary>
    internal class FittingAPITestDeviceHandler : FittingAPIBase, IFittingAPITestDeviceHandler
    {
        #region Constants
        /// <summary>
        /// Program-name keys of _ProgramIndexMap, matched case-sensitively by the string overload
        /// of StartProgramAsync.
        /// </summary>
        private const string OMNI_DIRECTIONAL = "OmniDirectional";
        private const string FIXED_DIRECTIONAL = "FixedDirectional";
        /// <summary>
        /// Feature ids read and written on test programs, either as program-wrapper properties or,
        /// when the wrapper lacks them, as blackboard properties.
        /// </summary>
        private const string TIME_CONSTANTS_MODE = "AgciTimeConstantsMode";
        private const string NOISE_TRACKER_ID = "Pnr.Mode";
        private const string WIND_NOISE_REDUCTION_MODE = "WindNoiseReduction.ReductionMode";
        private const string IMPULSE_NOISE_REDUCTION_MODE = "ImpulseNoiseReductionMode";
        private const string FIXED_DIRECTIONALITY_BANDSPLIT_LEVEL = "FixedDirectionality.BandsplitLevel";
        private const string REMOTE_CONTROL_MUTE_MASTER = "RemoteControlMute.Master";
        private const string TEL_BALANCE = "TelBalance";
        private const string MIC_TEL_BALANCE = "MicTelDaiTsgBalance";
        /// <summary>
        /// Log tag used by the device-value dump, the blackboard-fallback message and the curve
        /// logging.
        /// </summary>
        private const string TEST_DEVICE_TAG = "TestDevice";
        /// <summary>
        /// More program-name keys of _ProgramIndexMap; FULL_ON_GAIN_TCOIL and
        /// REFERENCE_TEST_GAIN_ANSI_TELECOIL select the telecoil slots 25 and 26.
        /// </summary>
        private const string MUTED = "MUTED";
        private const string FULL_ON_GAIN = "FullOnGain";
        private const string REFERENCE_TEST_GAIN_ANSI = "RefANSI";
        private const string FULL_ON_GAIN_TCOIL = "TFOG";
        private const string REFERENCE_TEST_GAIN_ANSI_TELECOIL = "TRefANSI";
        /// <summary>
        /// Flat gain written at all three input levels of the omni and fixed directional test
        /// programs through SetGainCurves.
        /// </summary>
        private const int DIRECTIONAL_LINEAR_GAIN = 15;
        /// <summary>
        /// Device program slots reserved for test programs. IsDirectionalProgram,
        /// GetTestProgramType, GetProgramIndexFromType, TranslateProgramIndex and the name map all
        /// switch on these values, so changing one slot changes every mapping that uses it.
        /// </summary>
        private const int MUTED_PROGRAM_INDEX = 20;
        private const int FULL_ON_GAIN_PROGRAM_INDEX = 21;
        private const int REF_TEST_GAIN_PROGRAM_INDEX = 22;
        private const int FIXED_DIR_PROGRAM_INDEX = 23;
        private const int OMNI_DIR_PROGRAM_INDEX = 24;
        private const int FULL_ON_GAIN_TCOIL_PROGRAM_INDEX = 25;
        private const int REF_TEST_GAIN_TCOIL_PROGRAM_INDEX = 26;
        /// <summary>
        /// Filled once by LoadProgramIndexMap in the constructor, so the string overload of
        /// StartProgramAsync depends on construction having finished.
        /// </summary>
        private Dictionary<string, int> _ProgramIndexMap;

        #endregion

        #region Fields

        /// <summary>
        /// Device descriptions copied from DeviceDetect after detection or reconnection;
        /// ReconnectAsync sets both to null first, so they stay null if reconnecting throws.
        /// </summary>
        private IDeviceInformation _LeftDevice;
        private IDeviceInformation _RightDevice;
        /// <summary>
        /// Per-side restore flags returned by IsRestored; RestoreSettingsAsync sets them through
        /// SetIsRestored only after the original program has been started again.
        /// </summary>
        private bool _IsRestoredRight;
        private bool _IsRestoredLeft;
        /// <summary>
        /// Detection flags, where true means the side needs no more searching: either DetectDevices
        /// found no known device information for it, or OnDeviceDetectedAsync matched its serial
        /// number. ConnectDevicesAsync reads them after a failed detection to choose which side to
        /// report.
        /// </summary>
        private bool _RightFound;
        private bool _LeftFound;
        private DateTimeOffset? _ModifiedTimeStampLeft;
        private DateTimeOffset? _ModifiedTimeStampRight;
        /// <summary>
        /// Side whose product model name goes into the specification error messages in
        /// GetSpecifications.
        /// </summary>
        private EarSide _TestSide;
        /// <summary>
        /// Values captured before test mode changes CROS, mute and Satisfy settings, and written
        /// back by the restore methods; CacheSessionSettings fills all of them, and
        /// SetCrosOffIfSupported refreshes the CROS pair.
        /// </summary>
        private CrosBiCrosModes _CachedLeftCrosMode;
        private CrosBiCrosModes _CachedRightCrosMode;
        private bool _CachedMuteStateLeft;
        private bool _CachedMuteStateRight;
        /// <summary>
        /// Nullable so that SetSatisfyEnabled can mark the feature as absent with null;
        /// RestoreSatisfyEnabled writes a value back only when one is present.
        /// </summary>
        private bool? _CachedSatisfyEnabledLeft = false;
        private bool? _CachedSatisfyEnabledRight = false;
        /// <summary>
        /// Local descriptors added by CreateTestProgramAsync and searched by GetTestProgram;
        /// RestoreSettingsAsync clears the whole list, entries for both sides, whatever side it is
        /// given.
        /// </summary>
        private List<ITestProgram> _TestPrograms = new List<ITestProgram>();
        /// <summary>
        /// Set true once a program has been put into test gains and features, and false again after
        /// a successful restore.
        /// </summary>
        private bool _IsDeviceSetToFactoryMode;
        private ICyveZoLogger _Logger;
        private bool _ShouldRestoreSettings;

        #endregion

        #region Properties

        /// <summary>
        /// Device-layer services resolved once in the constructor and used for program, gain,
        /// detection, session and reset work.
        /// </summary>
        private IDevicePrograms DevicePrograms { get; set; }

        private IDeviceReset DeviceReset { get; set; }

        private IDeviceGains DeviceGains { get; set; }

        private IDeviceDetect DeviceDetect { get; set; }

        private IDeviceSession DeviceSession { get; set; }

        private IDeviceMonitor DeviceMonitor { get; set; }

        /// <summary>
        /// Both are overwritten with the session's stimulus type each time ForceStimulusType runs,
        /// whatever side it is given.
        /// </summary>
        private StimulusTypes LeftStimulusType { get; set; }

        private StimulusTypes RightStimulusType { get; set; }

        /// <summary>
        /// Looked up from FittingFramework on each access instead of being stored, so they follow
        /// whatever handler the framework exposes at that moment.
        /// </summary>
        private IFittingAPIDeviceSaveHandler SaveHandler => this.FittingFramework?.DeviceSave;

        private Fuse3.FittingFrameworkAPI.Interfaces.IFittingAPISessionPropertiesHandler SessionPropertiesHandler => this.FittingFramework?.SessionProperties;

        private IFittingAPICrosBiCrosHandler CrosHandler => this.FittingFramework?.CrosBiCrosHandler;

        private Fuse3.FittingFrameworkAPI.Interfaces.IFittingAPIFeaturesHandler FeaturesHandler => this.FittingFramework?.Features;

        private bool IsRestoring { get; set; }

        /// <summary>
        /// Raised through NotifyConnectProcessCompleted with a side and status after connecting,
        /// after reconnecting and after a failed detection.
        /// </summary>
        public event HiTestModeEventHandler ConnectCompleted;

        public bool IsDeviceSetToFactoryMode
        {
            get => _IsDeviceSetToFactoryMode;
            set => _IsDeviceSetToFactoryMode = value;
        }

        /// <summary>
        /// Per-side test preferences; RestoreSettingsAsync clears them by passing null for the side
        /// it restored.
        /// </summary>
        private List<Preference> LeftPreferences { get; set; }

        private List<Preference> RightPreferences { get; set; }

        public ICyveZoLogger Logger
        {
            get => this._Logger;
            set => this._Logger = value;
        }

        public bool ShouldRestoreSettings
        {
            get => this._ShouldRestoreSettings;
            set => this._ShouldRestoreSettings = value;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Resolves the device services and then builds the program-name map, so later calls find
        /// both already set.
        /// </summary>
        internal FittingAPITestDeviceHandler(FittingFrameWorkAPI fittingFrameWorkAPI)
            : base(fittingFrameWorkAPI)
        {
            this.DevicePrograms = this.DeviceManager.Get<IDevicePrograms>();
            this.DeviceGains = this.DeviceManager.Get<IDeviceGains>();
            this.DeviceDetect = this.DeviceManager.Get<IDeviceDetect>();
            this.DeviceSession = this.DeviceManager.Get<IDeviceSession>();
            this.DeviceMonitor = this.DeviceManager.Get<IDeviceMonitor>();
            this.DeviceReset = this.DeviceManager.Get<IDeviceReset>();
            LoadProgramIndexMap();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Selects the specifications to display for one ear. GetSpecifications returns null when
        /// the product's specifications contain no test-mode entry, and in that case both named
        /// branches return an empty list.
        /// </summary>
        public List<Specification> GetDisplaySpecifications(EarSide side, SpecificationType specificationType)
        {
            switch (specificationType)
            {
                case SpecificationType.TestMode:
                    // TestMode and SatisfyTestMode filter the same way: keep the specifications
                    // whose SpecType equals the enum name, ignoring case, and that are not
                    // test-mode specs.
                    return(GetSpecifications(side)?.Where(s => s.SpecType.Equals(specificationType.ToString(), StringComparison.OrdinalIgnoreCase) && !s.IsTestModeSpec).ToList()) ?? new List<Specification>();
                case SpecificationType.SatisfyTestMode:
                    return(GetSpecifications(side)?.Where(s => s.SpecType.Equals(specificationType.ToString(), StringComparison.OrdinalIgnoreCase) && !s.IsTestModeSpec).ToList()) ?? new List<Specification>();
                default:
                    // Other types, for example IECAE3, go through the IEC fallback chain over the
                    // non-test-mode specifications; a null list there also gives an empty result.
                    return GetIECSpecifications(side, specificationType, GetSpecifications(side)?.Where(s => !s.IsTestModeSpec).ToList());
            }
        }

        /// <summary>
        /// Only records a TestProgram descriptor in _TestPrograms, marked not configured; the
        /// device itself is not touched. Calling it twice for the same side and type adds two
        /// entries, and GetTestProgram then returns the first.
        /// </summary>
        public Task CreateTestProgramAsync(EarSide side, TestProgramType programType, string programName)
        {

            if (side == EarSide.None)
            {
                return Task.CompletedTask;
            }

            if (side == EarSide.Both)
            {
                // Both splits into one call per ear, and the two completed tasks are combined.
                return Task.WhenAll(CreateTestProgramAsync(EarSide.Left, programType, programName), CreateTestProgramAsync(EarSide.Right, programType, programName));
            }

            if (side.IsMonaural())
            {
                // RefTestGain maps to slot 22; a type missing from the switch in
                // GetProgramIndexFromType gives -1.
                int programIndex = GetProgramIndexFromType(programType);
                var programModifier = new TestProgram() { ProgramIndex = programIndex, Side = side, DisplayName = programName, EnvironmentId = (short)Environments.AllAround, IsConfigured = false };
                _TestPrograms.Add(programModifier);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds one test program on the device and then applies the settings that every test
        /// program shares. Slots 23 and 24 take the directional path, which writes fixed linear
        /// gains; every other slot takes the specification-driven path through
        /// ConfigureTestProgramAsync.
        /// </summary>
        public async Task ConfigureTestProgramsAsync(EarSide side, int programIndex, SpecificationType specificationType, bool isTelecoilOn)
        {
            FactoryGainTypes gainType = FactoryGainTypes.CompressorOFF;

            IProgramWrapper testProgramWrapper;
            // The directional path needs no specifications, and its curves are logged under the
            // FOG label rather than CompressorOFF.
            if (IsDirectionalProgram(programIndex))
            {
                testProgramWrapper = await ConfigureDirectionalPrograms(side, programIndex, false);
                gainType = FactoryGainTypes.FOG;
            }
            else
            {
                // Only test-mode specifications are passed on, and a null result from
                // GetSpecifications becomes an empty list, so ConfigureTestProgramAsync can filter
                // without a null check.
                var testSpecifications = GetSpecifications(side)?.Where(s => s.IsTestModeSpec).ToList() ?? new List<Specification>();
                await ConfigureTestProgramAsync(side, programIndex, isTelecoilOn, specificationType, testSpecifications);
                // Read back after configuration so that the shared steps below act on the program
                // as it now exists on the device.
                testProgramWrapper = DevicePrograms.GetProgram(side, programIndex);
            }

            // Null when the directional path found no active product or the device holds no
            // program at this index; the shared steps are then skipped.
            if (testProgramWrapper is not null)
            {
                await SetDetectableReceiverDataOnProgramAsync(side, testProgramWrapper);
                // The shared steps turn auto phone off, force a noise stimulus and turn Satisfy
                // off, caching its earlier value, before the final state is logged.
                SetAutoPhone(side, testProgramWrapper, false);
                ForceStimulusType(side, testProgramWrapper, StimulusTypes.Noise);
                SetSatisfyEnabled(side, testProgramWrapper, false);
                this.PrintCurrentDeviceValues(side, programIndex);
                // Logs the compressor gains read back from the device, labelled with the gain type
                // chosen above.
                this.LogCurves(side, gainType, this.DeviceGains.GetCompressorGain(testProgramWrapper));
            }
        }

        /// <summary>
        /// True only for the fixed directional slot 23 and the omni directional slot 24; for
        /// example, 21 returns false.
        /// </summary>
        public bool IsDirectionalProgram(int programIndex)
        {
            return (programIndex == (int)FIXED_DIR_PROGRAM_INDEX) || (programIndex == (int)OMNI_DIR_PROGRAM_INDEX);
        }

        /// <summary>
        /// True only for the two telecoil variants, full-on gain and reference test gain.
        /// </summary>
        public bool IsTelecoilProgram(TestProgramType programType)
        {
            return (programType == TestProgramType.FullOnGainTCoil) || (programType == TestProgramType.RefTestGainTCoil);
        }

        /// <summary>
        /// Maps FullOnGain to FullOnGainTCoil and RefTestGain to RefTestGainTCoil; any other type,
        /// such as Muted or OmniDirectional, comes back unchanged.
        /// </summary>
        public TestProgramType GetTelecoilProgram(TestProgramType nonTelecoilProgramType)
        {
            switch (nonTelecoilProgramType)
            {
                case TestProgramType.FullOnGain:
                    return TestProgramType.FullOnGainTCoil;
                case TestProgramType.RefTestGain:
                    return TestProgramType.RefTestGainTCoil;
                default:
                    return nonTelecoilProgramType;
            }
        }

        /// <summary>
        /// The reverse of GetTelecoilProgram; types that are not telecoil types come back
        /// unchanged.
        /// </summary>
        public TestProgramType GetNonTelecoilProgram(TestProgramType telecoilProgramType)
        {
            switch (telecoilProgramType)
            {
                case TestProgramType.FullOnGainTCoil:
                    return TestProgramType.FullOnGain;
                case TestProgramType.RefTestGainTCoil:
                    return TestProgramType.RefTestGain;
                default:
                    return telecoilProgramType;
            }
        }

        /// <summary>
        /// Inverse of GetProgramIndexFromType for slots 20 to 26; any other index, for example 5,
        /// is reported as Muted.
        /// </summary>
        public TestProgramType GetTestProgramType(int programIndex)
        {
            switch (programIndex)
            {
                case (int)(MUTED_PROGRAM_INDEX):
                    return TestProgramType.Muted;
                case (int)(FULL_ON_GAIN_PROGRAM_INDEX):
                    return TestProgramType.FullOnGain;
                case (int)(REF_TEST_GAIN_PROGRAM_INDEX):
                    return TestProgramType.RefTestGain;
                case (int)(FIXED_DIR_PROGRAM_INDEX):
                    return TestProgramType.FixedDirectional;
                case (int)(OMNI_DIR_PROGRAM_INDEX):
                    return TestProgramType.OmniDirectional;
                case (int)(FULL_ON_GAIN_TCOIL_PROGRAM_INDEX):
                    return TestProgramType.FullOnGainTCoil;
                case (int)(REF_TEST_GAIN_TCOIL_PROGRAM_INDEX):
                    return TestProgramType.RefTestGainTCoil;
                default:
                    return TestProgramType.Muted;
            }
        }

        /// <summary>
        /// Finds the descriptor that CreateTestProgramAsync recorded for this side and type, or
        /// null if none was recorded.
        /// </summary>
        public ITestProgram GetTestProgram(EarSide side, TestProgramType programType)
        {
            int programIndex = GetProgramIndexFromType(programType);
            return _TestPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex && p.Side == side);
        }

        /// <summary>
        /// Captures the mute state, CROS mode and Satisfy setting of both ears so that the restore
        /// methods can put them back later. A missing active product counts as CROS Off.
        /// </summary>
        public void CacheSessionSettings()
        {
            _CachedMuteStateLeft = this.SessionPropertiesHandler.GetIsMuted(EarSide.Left);
            _CachedMuteStateRight = this.SessionPropertiesHandler.GetIsMuted(EarSide.Right);
            _CachedLeftCrosMode = this.SessionPropertiesHandler.LeftActiveProduct?.CrosBiCrosMode ?? CrosBiCrosModes.Off;
            _CachedRightCrosMode = this.SessionPropertiesHandler.RightActiveProduct?.CrosBiCrosMode ?? CrosBiCrosModes.Off;
            // The "as bool?" cast yields null when the feature is absent or not a bool, and the
            // cache then stores false.
            bool? left = this.FittingFramework.Features.GetRatatoskInstrumentFeature(EarSide.Left, "Satisfy.Enabled") as bool?;
            _CachedSatisfyEnabledLeft = left ?? false;
            bool? right = this.FittingFramework.Features.GetRatatoskInstrumentFeature(EarSide.Right, "Satisfy.Enabled") as bool?;
            _CachedSatisfyEnabledRight = right ?? false;
        }

        /// <summary>
        /// Exposes the base class's current program index through the public interface.
        /// </summary>
        public int GetCurrentProgramIndex(EarSide side)
        {
            return base.GetCurrentProgramIndex(side);
        }

        /// <summary>
        /// Deletes the test programs from the device; Both recurses right first, then left, and
        /// None does nothing.
        /// </summary>
        public void RemoveTestPrograms(EarSide side)
        {
            if (side == EarSide.None)
            {
                return;
            }

            if (side == EarSide.Both)
            {
                this.RemoveTestPrograms(EarSide.Right);
                this.RemoveTestPrograms(EarSide.Left);
                return;
            }

            // Programs are deleted only when the connection currently contains this side; with no
            // connection object the check is false and nothing is removed.
            if (this.FittingFramework.Connection?.ConnectedSide.ContainsSide(side) ?? false)
            {
                // Six slots are deleted here; the Muted slot 20 is not in this list.
                DeleteProgram(side, GetProgramIndexFromType(TestProgramType.FullOnGain));
                DeleteProgram(side, GetProgramIndexFromType(TestProgramType.FullOnGainTCoil));
                DeleteProgram(side, GetProgramIndexFromType(TestProgramType.RefTestGain));
                DeleteProgram(side, GetProgramIndexFromType(TestProgramType.RefTestGainTCoil));
                DeleteProgram(side, GetProgramIndexFromType(TestProgramType.FixedDirectional));
                DeleteProgram(side, GetProgramIndexFromType(TestProgramType.OmniDirectional));
            }
        }

        /// <summary>
        /// Only Left and Right have flags; Both and None read as false.
        /// </summary>
        public bool IsRestored(EarSide side)
        {
            bool isRestore = false;
            switch (side)
            {
                case EarSide.Left:
                    isRestore = _IsRestoredLeft;
                    break;
                case EarSide.Right:
                    isRestore = _IsRestoredRight;
                    break;
                default:
                    isRestore = false;
                    break;
            }
            return isRestore;
        }

        /// <summary>
        /// Both sets both flags; None changes nothing.
        /// </summary>
        public void SetIsRestored(EarSide side, bool isRestored)
        {
            switch (side)
            {
                case EarSide.Left:
                    _IsRestoredLeft = isRestored;
                    break;
                case EarSide.Right:
                    _IsRestoredRight = isRestored;
                    break;
                case EarSide.Both:
                    _IsRestoredLeft = isRestored;
                    _IsRestoredRight = isRestored;
                    break;
            }
        }

        // This is a work-around for both-ear streaming in real-world situations to deal with too few available channels per side
        // in a 2HI system, ie: This method mutes the microphone in the test device so the phone's mic is used for streaming traffic instead.
        public Task EnableDisableMicrophoneinPrograms(EarSide side, bool muteState)
        {
            // Only Left or Right is passed to the device session, and the state applies
            // immediately.
            return side.IsMonaural() ? this.DeviceSession.SetMutedStateAsync(side, muteState) : Task.CompletedTask;
        }

        /// <summary>
        /// Only Left and Right hold preferences; any other side returns null.
        /// </summary>
        public List<Preference> GetTestPreferences(EarSide side)
        {
            List<Preference> preferences = null;
            switch (side)
            {
                case EarSide.Left:
                    preferences = LeftPreferences;
                    break;
                case EarSide.Right:
                    preferences = RightPreferences;
                    break;
                default:
                    preferences = null;
                    break;
            }
            return preferences;
        }

        /// <summary>
        /// Only Left and Right are stored; Both and None are ignored.
        /// </summary>
        public void SetTestPreferences(EarSide side, List<Preference> testPreferences)
        {
            switch (side)
            {
                case EarSide.Left:
                    LeftPreferences = testPreferences;
                    break;
                case EarSide.Right:
                    RightPreferences = testPreferences;
                    break;
            }
        }

        /// <summary>
        /// Detects the devices and, if detection succeeds, connects them and reports the connected
        /// sides through ConnectCompleted. The connection is awaited before this method returns, so
        /// later writes to the instrument happen on a connected device. It returns the detection
        /// result, not the connection result.
        /// </summary>
        public async Task<bool> ConnectDevicesAsync()
        {
            this._RightFound = true;
            this._LeftFound = true;
            bool result = await this.DetectDevices().ConfigureAwait(continueOnCapturedContext: false);
            if (result)
            {
                //WRX-1584 Perform connection when both devices are found before returning the async method.
                //This prevents encrypted settings write to be performed before connecting the instrument
                var connectResult = await this.FittingFramework.Connection.ConnectHearingInstrumentsAsync().ConfigureAwait(false);

                //Update either or both sides
                if ((this.FittingFramework.Session.RightActiveProduct is { IsConnected: true } &&
                     (this.FittingFramework.Session.LeftActiveProduct is { IsConnected: true })))
                {
                    // Both connected gives one Both notification; otherwise the single connected
                    // side is reported, and if neither side is connected no event is raised.
                    this.NotifyConnectProcessCompleted(EarSide.Both, connectResult);
                }
                else if (this.FittingFramework.Session.RightActiveProduct is { IsConnected: true })
                {
                    this.NotifyConnectProcessCompleted(EarSide.Right, connectResult);
                }
                else if (this.FittingFramework.Session.LeftActiveProduct is { IsConnected: true })
                {
                    this.NotifyConnectProcessCompleted(EarSide.Left, connectResult);
                }

            }
            else if (!this._LeftFound && !this._RightFound)
            {
                // After a failed detection a false flag means a known device was not matched; for
                // example, if neither side matched, one Both event is raised with the
                // external-disconnect status.
                this.NotifyConnectProcessCompleted(EarSide.Both, CommunicationStatusMessage.Communication_Disconnect_EXTERNAL);
            }
            else if (!this._LeftFound)
            {
                this.NotifyConnectProcessCompleted(EarSide.Left, CommunicationStatusMessage.Communication_Disconnect_EXTERNAL);
            }
            else if (!this._RightFound)
            {
                this.NotifyConnectProcessCompleted(EarSide.Right, CommunicationStatusMessage.Communication_Disconnect_EXTERNAL);
            }

            return result;
        }

        /// <summary>
        /// Reconnects through the framework connection, refreshes the stored device information and
        /// unmutes whichever sides are connected. Exceptions are logged and not rethrown, and the
        /// returned status is whatever the framework reported before anything failed.
        /// </summary>
        public async Task<CommunicationStatusMessage> ReconnectAsync(bool useLostConnectionDevices)
        {
            CommunicationStatusMessage statusMessage = CommunicationStatusMessage.Success;
            try
            {
                this._RightDevice = null;
                this._LeftDevice = null;

                try
                {
                    statusMessage = await this.FittingFramework.Connection.ReconnectAsync(useLostConnectionDevices, false).ConfigureAwait(false);

                    this._LeftDevice = this.DeviceDetect.LeftDeviceInformation;
                    this._RightDevice = this.DeviceDetect.RightDeviceInformation;
                    var connectedSide = this.SessionPropertiesHandler.GetConnectedSide();

                    // Unmuting runs after the device information is refreshed and covers only the
                    // sides the session reports as connected.
                    await UnmuteDevices(connectedSide);
                }
                catch (Exception ex)
                {
                    this._Logger?.LogException(ex);
                }
                finally
                {
                    // Runs whether reconnecting worked or not, so listeners always get an event;
                    // if ReconnectAsync threw, the status is still the initial Success.
                    this.NotifyConnectProcessCompleted(EarSide.Both, statusMessage);
                }
            }
            catch (Exception ex)
            {
                // The outer catch handles exceptions raised from the finally block, for example by
                // a ConnectCompleted handler.
                this._Logger?.LogException(ex);
            }

            return statusMessage;
        }

        /// <summary>
        /// Starts test programs chosen by name: each name is looked up in _ProgramIndexMap and
        /// becomes -1 when it is empty or unknown.
        /// </summary>
        public Task StartProgramAsync(EarSide side, string leftProgramName, string rightProgramName)
        {
            int programIndex = -1;
            // Both lookups share programIndex, but each result is read right after its own lookup.
            // For example, "FullOnGain" with a null right name gives left 21 and right -1.
            int leftProgramIndex = !String.IsNullOrEmpty(leftProgramName) && _ProgramIndexMap.TryGetValue(leftProgramName, out programIndex) ? programIndex : -1;
            int rightProgramIndex = !String.IsNullOrEmpty(rightProgramName) && _ProgramIndexMap.TryGetValue(rightProgramName, out programIndex) ? programIndex : -1;

            if (leftProgramIndex == -1 && rightProgramIndex == -1)
            {
                // If neither name resolves, no device call is made.
                return Task.CompletedTask;
            }

            // The device call takes the right index before the left index.
            return DevicePrograms.StartProgramsAsync(side, rightProgramIndex, leftProgramIndex);
        }

        /// <summary>
        /// Starts test programs by index, logging the compressor gains of the program being
        /// started. When telecoil is on, slots 21 and 22 are first moved to their telecoil slots 25
        /// and 26.
        /// </summary>
        public Task StartProgramAsync(EarSide side, string programName, int leftProgramIndex, int rightProgramIndex, bool isTelecoilOn)
        {
            if (isTelecoilOn)
            {
                // Both indexes depend on whether the session's connected side contains the
                // requested side; if it does not, both become -1.
                leftProgramIndex = Session.GetConnectedSide().ContainsSide(side) ? TranslateProgramIndex(leftProgramIndex, isTelecoilOn) : -1;
                rightProgramIndex = Session.GetConnectedSide().ContainsSide(side) ? TranslateProgramIndex(rightProgramIndex, isTelecoilOn) : -1;
            }

            // Left reads the left index, and every other side, Both included, reads the right
            // index.
            IProgramWrapper program = side == EarSide.Left ? DevicePrograms.GetProgram(side, leftProgramIndex) : DevicePrograms.GetProgram(side, rightProgramIndex);

            CurveCollection curveCollection = DeviceGains.GetCompressorGain(program);
            // Curves are logged before the -1 check below, so logging happens even when nothing is
            // started.
            LogCurves(side, programName, curveCollection);

            if (leftProgramIndex == -1 && rightProgramIndex == -1)
            {
                return Task.CompletedTask;
            }

            return DevicePrograms.StartProgramsAsync(side, rightProgramIndex, leftProgramIndex);
        }

        #region Private Methods

        /// <summary>
        /// Deletes one program if the device has it; the true flag passed to DeleteProgram is used
        /// as it stands. Any exception is logged and swallowed, so RemoveTestPrograms goes on with
        /// the next slot.
        /// </summary>
        private void DeleteProgram(EarSide side, int programIndex)
        {
            try
            {
                IProgramWrapper programWrapper = DevicePrograms.GetProgram(side, programIndex);
                if (programWrapper is not null)
                {
                    DevicePrograms.DeleteProgram(programWrapper, true);
                }
            }
            catch (Exception ex)
            {
                this._Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Maps each test program type to its slot, for example OmniDirectional to 24; a type not
        /// listed returns -1.
        /// </summary>
        private int GetProgramIndexFromType(TestProgramType programType)
        {
            int programIndex = -1;
            switch (programType)
            {
                case TestProgramType.Muted:
                    programIndex = (int)MUTED_PROGRAM_INDEX;
                    break;
                case TestProgramType.FullOnGain:
                    programIndex = (int)FULL_ON_GAIN_PROGRAM_INDEX;
                    break;
                case TestProgramType.RefTestGain:
                    programIndex = (int)REF_TEST_GAIN_PROGRAM_INDEX;
                    break;
                case TestProgramType.FixedDirectional:
                    programIndex = (int)FIXED_DIR_PROGRAM_INDEX;
                    break;
                case TestProgramType.OmniDirectional:
                    programIndex = (int)OMNI_DIR_PROGRAM_INDEX;
                    break;
                case TestProgramType.FullOnGainTCoil:
                    programIndex = (int)FULL_ON_GAIN_TCOIL_PROGRAM_INDEX;
                    break;
                case TestProgramType.RefTestGainTCoil:
                    programIndex = (int)REF_TEST_GAIN_TCOIL_PROGRAM_INDEX;
                    break;
            }
            return programIndex;
        }

        /// <summary>
        /// With telecoil on, slot 21 becomes 25 and slot 22 becomes 26; any other index, such as
        /// the directional 23, comes back unchanged.
        /// </summary>
        private int TranslateProgramIndex(int programIndex, bool isTelecoilOn)
        {
            switch (programIndex)
            {
                case (int)(FULL_ON_GAIN_PROGRAM_INDEX):
                    return isTelecoilOn ? (int)FULL_ON_GAIN_TCOIL_PROGRAM_INDEX : (int)FULL_ON_GAIN_PROGRAM_INDEX;
                case (int)(REF_TEST_GAIN_PROGRAM_INDEX):
                    return isTelecoilOn ? (int)REF_TEST_GAIN_TCOIL_PROGRAM_INDEX : (int)FULL_ON_GAIN_PROGRAM_INDEX;
                default:
                    return programIndex;
            }
        }

        /// <summary>
        /// Ends test mode for a side in a fixed order: start the original programs, delete the test
        /// programs, clear the descriptors, then put back CROS and mute. Any exception is logged
        /// and false is returned.
        /// </summary>
        public async Task<bool> RestoreSettingsAsync(EarSide side)
        {
            bool programRestored = false;

            try
            {
                programRestored = await RestoreOriginalProgramAsync(side);
                RemoveTestPrograms(side);
                _TestPrograms.Clear();
                RestoreCrosIfSupported(side);
                await RestoreMutedState(side);

                // Flags and preferences are reset only when the original program was started again
                // successfully; otherwise the handler stays marked as in test mode.
                if (programRestored)
                {
                    IsRestoring = false;
                    SetTestPreferences(side, null);
                    SetIsRestored(side, true);
                    IsDeviceSetToFactoryMode = false;
                }
            }
            catch (Exception ex)
            {
                this._Logger?.LogException(ex);
            }
            return programRestored;
        }

        /// <summary>
        /// Starts the programs recorded as current in the base class, using the connected side from
        /// IDeviceConnect rather than the side argument.
        /// </summary>
        private Task<bool> RestoreOriginalProgramAsync(EarSide side)
        {
            try
            {
                IDeviceConnect deviceConnect = DeviceManager.Get<IDeviceConnect>();
                return DevicePrograms.StartProgramsAsync(deviceConnect.ConnectedSide, CurrentRightProgramIndex, CurrentLeftProgramIndex);
            }
            catch (Exception ex)
            {
                _Logger?.LogException(ex);
            }
            // Reached only when getting the service or starting the call throws synchronously; a
            // failure later inside the returned task is not caught here.
            return Task.FromResult(false);
        }

        /// <summary>
        /// Both unmutes the two ears together. A single side is written only when the session
        /// reports it muted, and the change is made without raising a change notification.
        /// </summary>
        private Task UnmuteDevices(EarSide side)
        {
            if (side == EarSide.Both)
            {
                return Task.WhenAll(
                    this.UnmuteDevices(EarSide.Left),
                    this.UnmuteDevices(EarSide.Right)
                );
            }

            if (this.SessionPropertiesHandler.GetIsMuted(side))
            {
                return this.SessionPropertiesHandler.SetIsMuted(side, false, notifyChange: false);
            }

            // Expected to already be in unmuted state.  No device session call required.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the cached CROS mode back to both the active product and the instrument feature;
        /// Both recurses into each ear, and products without CROS support are skipped.
        /// </summary>
        private void RestoreCrosIfSupported(EarSide side)
        {
            if (side == EarSide.Both)
            {
                this.RestoreCrosIfSupported(EarSide.Left);
                this.RestoreCrosIfSupported(EarSide.Right);
                return;
            }

            if (this.IsCrosSupported(side))
            {
                // Products that are not ActiveProduct instances give null here and are left
                // untouched.
                var ap = (side == EarSide.Left ? this.Session.LeftActiveProduct : this.Session.RightActiveProduct) as ActiveProduct;
                var cacheCrosBiCrosMode = side == EarSide.Left ? this._CachedLeftCrosMode : this._CachedRightCrosMode;
                if (ap != null)
                {
                    ap.CrosBiCrosMode = cacheCrosBiCrosMode;
                    this.FeaturesHandler.SetInstrumentFeature(side, nameof(ActiveProduct.CrosBiCrosMode), cacheCrosBiCrosMode);
                }
            }
        }

        /// <summary>
        /// Passes through to the device detector.
        /// </summary>
        public EarSide GetDetectedSide()
        {
            return this.DeviceDetect.GetDetectedSide();
        }

        /// <summary>
        /// When a device is connected, or one side is connected and the other simulated, a current
        /// program index above 1 is reset to 1.
        /// </summary>
        public void ValidateCurrentProgram()
        {
            if (FittingFramework.SessionProperties.LeftActiveProduct is { IsConnected: true } ||
                FittingFramework.SessionProperties.RightActiveProduct is { IsConnected: true } || 
                FittingFramework.SessionProperties.IsOneSideConnectedOneSideSimulated())
            {
                // For example, a left current index of 21 left over from a test program is reset
                // to 1, and so is the right one when that side qualifies.
                if ((CurrentLeftProgramIndex > 1) || (CurrentRightProgramIndex > 1))
                {
                    if (FittingFramework.SessionProperties.IsOneSideConnectedOneSideSimulated())
                    {
                        // In the mixed connected and simulated case both sides are reset;
                        // otherwise only the connected ones are.
                        this.ResetCurrentProgramIndex(EarSide.Both);
                    }
                    else
                    {
                        if (FittingFramework.SessionProperties.LeftActiveProduct is { IsConnected: true })
                        {
                            this.ResetCurrentProgramIndex(EarSide.Left);
                        }
                        if (FittingFramework.SessionProperties.RightActiveProduct is { IsConnected: true })
                        {
                            this.ResetCurrentProgramIndex(EarSide.Right);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the blending features and detectable receiver data to the right device, and then
        /// to the left one, one after the other.
        /// </summary>
        public async Task SetDetectableReceiverDataOnDevices()
        {
            //no logging available in this test api so logging within driver
            await this.SaveHandler.SetMaRIEBlendingFeaturesAndDetectableReceiverDataOnDevice(EarSide.Right);
            await this.SaveHandler.SetMaRIEBlendingFeaturesAndDetectableReceiverDataOnDevice(EarSide.Left);
        }

        /// <summary>
        /// Turns CROS off for one ear after caching its current mode, so that
        /// RestoreCrosIfSupported can put it back; Both recurses into each ear.
        /// </summary>
        public void SetCrosOffIfSupported(EarSide side)
        {
            if (side == EarSide.Both)
            {
                this.SetCrosOffIfSupported(EarSide.Left);
                this.SetCrosOffIfSupported(EarSide.Right);
                return;
            }

            if (this.IsCrosSupported(side) && side.IsMonaural())
            {
                var ap = (side == EarSide.Left ? this.Session.LeftActiveProduct : this.Session.RightActiveProduct) as ActiveProduct;
                // Cache CrosBiCrosMode in case needing to restore.
                if (side == EarSide.Left)
                {
                    // The cache is refreshed here, so a later restore returns the mode that was
                    // active just before CROS was switched off.
                    this._CachedLeftCrosMode = ap.CrosBiCrosMode;
                }
                if (side == EarSide.Right)
                {
                    this._CachedRightCrosMode = ap.CrosBiCrosMode;
                }
                if (ap != null)
                {
                    // Both the session's product and the instrument feature are set to Off, so
                    // that they agree.
                    ap.CrosBiCrosMode = CrosBiCrosModes.Off;
                    this.FeaturesHandler.SetInstrumentFeature(side, nameof(ActiveProduct.CrosBiCrosMode), CrosBiCrosModes.Off);
                }
            }
        }

        /// <summary>
        /// Unmutes each side that is currently muted; Both handles right and left together, and a
        /// side that is already unmuted needs no call.
        /// </summary>
        public Task SetMuteStateToOff(EarSide side)
        {
            if (side == EarSide.Both)
            {
                return Task.WhenAll(
                    this.SetMuteStateToOff(EarSide.Right),
                    this.SetMuteStateToOff(EarSide.Left)
                );
            }

            bool isMuted = this.SessionPropertiesHandler.GetIsMuted(side);
            if (isMuted)
            {
                return this.UnmuteDevices(side);
            }

            // If it is not muted, device session does not need to be updated to unmute.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Mutes each side that is not already muted, without raising a change notification; Both
        /// handles right and left together.
        /// </summary>
        public Task SetMuteStateToOn(EarSide side)
        {
            if (side == EarSide.Both)
            {
                return Task.WhenAll(
                    this.SetMuteStateToOn(EarSide.Right),
                    this.SetMuteStateToOn(EarSide.Left)
                );
            }

            bool isMuted = this.SessionPropertiesHandler.GetIsMuted(side);
            if (isMuted)
            {
                return Task.CompletedTask;
            }

            return this.SessionPropertiesHandler.SetIsMuted(side, isMuted: true, notifyChange: false);
        }

        /// <summary>
        /// Reads the state from the device session, not from the session properties that the mute
        /// setters use.
        /// </summary>
        public bool GetMutedState(EarSide side)
        {
            return this.DeviceSession.GetMutedState(side);
        }

        /// <summary>
        /// Writes the mute states cached by CacheSessionSettings back through the session
        /// properties; Both restores the two ears together.
        /// </summary>
        public Task RestoreMutedState(EarSide side)
        {
            if (side == EarSide.Both)
            {
                return Task.WhenAll(
                    this.RestoreMutedState(EarSide.Left),
                    this.RestoreMutedState(EarSide.Right)
                );
            }

            // Right uses the right cache, and any other single side uses the left cache.
            return this.SessionPropertiesHandler.SetIsMuted(side, side == EarSide.Right ? this._CachedMuteStateRight : this._CachedMuteStateLeft, notifyChange: false);
        }

        /// <summary>
        /// Sets the current program index to 1 for each ear that the side contains.
        /// </summary>
        private void ResetCurrentProgramIndex(EarSide side)
        {
            if (side.ContainsSide(EarSide.Left))
            {
                this.SetCurrentProgramIndex(EarSide.Left, 1);
            }

            if (side.ContainsSide(EarSide.Right))
            {
                this.SetCurrentProgramIndex(EarSide.Right, 1);
            }
        }

        /// <summary>
        /// Disconnects through the framework connection, by default for both ears and with the
        /// devices cleared; the remaining flags are passed as they stand.
        /// </summary>
        public Task DisconnectAsync(EarSide side = EarSide.Both, bool clearDevices = true)
        {
            return this.FittingFramework.Connection.DisconnectAsync(side, clearDevices, false, true, false);
        }

        /// <summary>
        /// Creates the test program in the slot and sets it to factory-style test gains. The
        /// program type decides the input mode and which offset specifications are used; null
        /// offsets later mean a flat offset.
        /// </summary>
        private Task ConfigureTestProgramAsync(EarSide side, int programIndex, bool isTelecoilOn, SpecificationType specificationType, List<Specification> specifications)
        {
            FactorySettingsInputMode inputMode = FactorySettingsInputMode.Omni;
            List<Specification> offsetSpecs = null;
            TestProgramType programType = GetTestProgramType(programIndex);

            // Muted and FullOnGain keep the omni input and null offsets, so their gains are the
            // maximum gains shifted by the default offset of 0.
            switch (programType)
            {
                case TestProgramType.RefTestGain:
                    // The specifications must match the requested type; only IECFAL4 and IECAE3
                    // fall back across the IEC types when nothing matches.
                    offsetSpecs = specifications.Where(s => s.SpecType.Equals(specificationType.ToString(), StringComparison.OrdinalIgnoreCase)).ToList();
                    if (offsetSpecs.Count == 0 &&
                        (specificationType == SpecificationType.IECFAL4 || specificationType == SpecificationType.IECAE3))
                    {
                        offsetSpecs = GetIECSpecifications(side, specificationType, specifications);
                    }
                    break;
                case TestProgramType.FullOnGainTCoil:
                    // Full-on gain for telecoil changes only the input mode, to TelecoilMic1.
                    inputMode = FactorySettingsInputMode.TelecoilMic1;
                    break;
                case TestProgramType.RefTestGainTCoil:
                    inputMode = FactorySettingsInputMode.TelecoilMic1;
                    // The telecoil reference program filters for test-mode entries of the
                    // requested type and uses the same IEC fallback as RefTestGain.
                    offsetSpecs = specifications.Where(s => s.IsTestModeSpec && s.SpecType.Equals(specificationType.ToString(), StringComparison.OrdinalIgnoreCase)).ToList();
                    if (offsetSpecs.Count == 0 &&
                        (specificationType == SpecificationType.IECFAL4 || specificationType == SpecificationType.IECAE3))
                    {
                        offsetSpecs = GetIECSpecifications(side, specificationType, specifications);
                    }
                    break;
            }

            // The program is created under the short display name of its type, and nothing is
            // configured if creation returns null.
            IProgramWrapper programWrapper = DevicePrograms.CreateTestProgram(side, programIndex, GetProgramTypeShortName(programType));
            if (programWrapper is not null)
            {
                return ResetProgramToFactorySettingsForTestDevice(side, programWrapper, inputMode, offsetSpecs, isTelecoilOn);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the type's Description, replaced by the ShortName of its Display attribute when
        /// the enum field has one.
        /// </summary>
        private string GetProgramTypeShortName(TestProgramType testProgramType)
        {
            string shortName = EnumExtension.GetDescription(testProgramType);
            FieldInfo field = testProgramType.GetType().GetField(testProgramType.ToString());
            var displayAttributes = field?.GetCustomAttributes(typeof(DisplayAttribute), false) as DisplayAttribute[];
            if (displayAttributes != null && displayAttributes.Any())
            {
                shortName = displayAttributes.First().ShortName;
            }
            return shortName;
        }

        #endregion private methods

        /// <summary>
        /// Test Mode values are accessible via the BB in device session, this method is temporarily required until that will be stated via DAL.
        /// </summary>
        private void PrintCurrentDeviceValues(EarSide side, int programIndex)
        {
            // Logs each setting through GetProgramPropertyString, so a value comes from the
            // wrapper or, if the wrapper lacks the feature, from the blackboard.
            IProgramWrapper programWr = DevicePrograms.GetProgram(side, programIndex);

            if (programWr is null)
            {
                return;
            }

            var activeProduct = (side == EarSide.Right ? FittingFramework.Session.RightActiveProduct : FittingFramework.Session.LeftActiveProduct) as ActiveProduct;

            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: Program Name: {programWr.Name}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: Directionality (InputMode): {GetProgramPropertyString(side, programWr, "InputMode")}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: AGCI (Time Constants): {GetProgramPropertyString(side, programWr, TIME_CONSTANTS_MODE)}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: FreqLoweringLevel (Sound Shaper): {GetProgramPropertyString(side, programWr, "FreqLow.Level")}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: InitFree (AutoDFS): {GetProgramPropertyString(side, programWr, "AfxdfsInitFree")}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: Pnr.Mode (NoiseTracker): {GetProgramPropertyString(side, programWr, NOISE_TRACKER_ID)}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: WindNoiseReduction.ReductionMode (Wind Guard): {GetProgramPropertyString(side, programWr, WIND_NOISE_REDUCTION_MODE)}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: ImpulseNoiseReductionMode (Impulse Noise Reduction): {GetProgramPropertyString(side, programWr, IMPULSE_NOISE_REDUCTION_MODE)}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: Expansion (Expansion): {GetProgramPropertyString(side, programWr, "Expansion")}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: EVFTEnabled (Environmental Optimizer): {GetProgramPropertyString(side, programWr, "JALLERIX.EVFT.Enabled")}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: JALLERIX_CompressionMode (Compression Mode): {GetProgramPropertyString(side, programWr, "JALLERIX.CompressionMode")}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: FixedDirectionality.BandsplitLevel (Directional Mix): {GetProgramPropertyString(side, programWr, FIXED_DIRECTIONALITY_BANDSPLIT_LEVEL)}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: IsAutoPhoneEnabled: {GetProgramPropertyString(side, programWr, "Os.IsAutoPhonePresetEnabled")}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: SpeechBasedFittingEnable (StimulusType): {GetProgramPropertyString(side, programWr, "SpeechBasedFittingEnable")}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: Satisfy.Enabled (Satisfy Enabled): {GetProgramPropertyString(side, programWr, "Satisfy.Enabled")}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: CrosBiCrosMode: {GetProgramPropertyString(side, programWr, "CrosBiCrosMode")}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: Device Muted State: {this.DeviceSession.GetMutedState(side).ToString()}", Category.DEBUG);
            // Logs "Tel (Full)" when the stored text equals bool.TrueString, and "Tel (M=T)" for
            // any other value, including an empty one.
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: Mic Relative to Telecoil (RemoteControlMute.Master): {(GetProgramPropertyString(side, programWr, REMOTE_CONTROL_MUTE_MASTER) == bool.TrueString ? "Tel (Full)" : "Tel (M=T)")}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: TelBalance: {GetProgramPropertyString(side, programWr, TEL_BALANCE)}", Category.DEBUG);
            this._Logger.Log(TEST_DEVICE_TAG, $"{side}: TelMicBalance: {GetProgramPropertyString(side, programWr, MIC_TEL_BALANCE)}", Category.DEBUG);
        }

        /// <summary>
        /// Creates an omni or fixed directional test program with fixed feature values and flat
        /// linear gains, then synchronizes it and returns the program read back from the device. It
        /// returns null when the side has no active product.
        /// </summary>
        private async Task<IProgramWrapper> ConfigureDirectionalPrograms(EarSide side, int programIndex, bool isTelecoilOn)
        {
            var activeProduct = (side == EarSide.Right ? FittingFramework.Session.RightActiveProduct : FittingFramework.Session.LeftActiveProduct) as ActiveProduct;
            if (activeProduct is null)
            {
                return null;
            }

            DomainEnvironment environment = activeProduct.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == (short)Environments.AllAround);
            TestProgramType programType = GetTestProgramType(programIndex);
            IProgramWrapper programWrapper = DevicePrograms.CreateTestProgram(side, programIndex, GetProgramTypeShortName(programType));

            // Only the input mode, and for fixed directional also the band-split level, differ
            // between the two directional types.
            if (programType == TestProgramType.OmniDirectional)
            {
                SetProgramPropertyString(side, programWrapper, "InputMode", FactorySettingsInputMode.Omni.ToString());
            }
            else if (programType == TestProgramType.FixedDirectional)
            {
                SetProgramPropertyString(side, programWrapper, "InputMode", FactorySettingsInputMode.FixedDirectional.ToString());
                SetProgramPropertyString(side, programWrapper, FIXED_DIRECTIONALITY_BANDSPLIT_LEVEL, "High");
            }

            // These feature values are the same for both directional programs; each one goes to
            // the wrapper property or, if that is missing, to the blackboard.
            SetProgramPropertyString(side, programWrapper, TIME_CONSTANTS_MODE, "Syllabic");
            SetProgramPropertyString(side, programWrapper, "FreqLow.Level", "Off");
            SetProgramProperty(side, programWrapper, "AfxdfsInitFree", true);
            SetProgramPropertyString(side, programWrapper, NOISE_TRACKER_ID, "Off");
            SetProgramPropertyString(side, programWrapper, WIND_NOISE_REDUCTION_MODE, "Off");
            SetProgramPropertyString(side, programWrapper, IMPULSE_NOISE_REDUCTION_MODE, "Off");
            SetProgramPropertyString(side, programWrapper, "Expansion", "Off");
            SetProgramPropertyString(side, programWrapper, "JALLERIX.EVFT.Enabled", "Off");
            SetProgramProperty(side, programWrapper, "JALLERIX.CompressionMode", 2);
            SetProgramProperty(side, programWrapper, REMOTE_CONTROL_MUTE_MASTER, false);
            SetProgramProperty(side, programWrapper, TEL_BALANCE, 0);
            SetProgramProperty(side, programWrapper, MIC_TEL_BALANCE, 0);

            // An AlgoPackage above 0 selects the extended target frequency set in SetGainCurves
            // instead of the default gain frequencies.
            bool isDooku1OrLater = activeProduct.ProductStore.AlgoPackage > 0;
            await SetGainCurves(side, programWrapper, isDooku1OrLater, DIRECTIONAL_LINEAR_GAIN);

            // After synchronizing with the AllAround environment the wrapper is fetched again, so
            // the caller receives the program as the device now holds it.
            DevicePrograms.SyncronizeGNStandardFeatures(side, programIndex, (short)Environments.AllAround, false);
            programWrapper = DevicePrograms.GetProgram(side, programIndex);
            IsDeviceSetToFactoryMode = true;
            return programWrapper;
        }

        /// <summary>
        /// DFI-7484 The GetMaximumGains returns a directional CurveCollection that had GainLimitNotCalculation values. 
        /// If you set this CurveCollection in the Directional Program, the device returns CalroVoError 2147483655.
        /// It doesn't fail with other HIs if you send to Omni/Fixed Directional (through SetGains).
        /// It doesn't fail on any HI if you set the Min/MaxOutputPowerLimitation directly to the same program (through SetOutputPower).
        /// Therefore linear gain curves of the given intensity are set instead of the maximum gains.
        /// </summary>
        private Task SetGainCurves(EarSide side, IProgramWrapper programWrapper, bool isDooku1OrLater, int intensity)
        {
            CurveCollection maximumGains = this.DeviceGains.GetMaximumGains(side);
            List<DomainCurve> lineCurves = new List<DomainCurve>();
            CurveCollection linearGainCurve = null;
            // The frequency set follows the product's algorithm package and is shared by all three
            // curves.
            short[] frequencyAssignment = isDooku1OrLater ? FittingRuleConstants.ExtendedTargetFrequencies : FittingRuleConstants.DefaultGainFrequencies;
            // With intensity 15 this builds three flat gain curves, for soft, medium and loud
            // input, each at 15 on every frequency of the chosen set.
            lineCurves.Add(new DomainCurve(CurveType.Gain, frequencyAssignment, InputLevel.Soft, intensity));
            lineCurves.Add(new DomainCurve(CurveType.Gain, frequencyAssignment, InputLevel.Medium, intensity));
            lineCurves.Add(new DomainCurve(CurveType.Gain, frequencyAssignment, InputLevel.Loud, intensity));
            linearGainCurve = new CurveCollection(lineCurves);
            _Logger.Log($"Reset Program {programWrapper.Name} to Intensity {intensity}");
            // The gains are written to the wrapper's own program index.
            return this.DeviceGains.SetGains(side, linearGainCurve, programWrapper.ProgramIndex, SatisfyCurves.EndNone);
        }

        #region Program Wrapper Utilities

        /// <summary>
        /// Reads a feature as text: from the wrapper when it has the property, otherwise from the
        /// blackboard for that program index; a null wrapper gives an empty string.
        /// </summary>
        private string GetProgramPropertyString(EarSide side, IProgramWrapper programWrapper, string featureId)
        {
            string retValue = String.Empty;

            if (programWrapper is not null)
            {
                if (programWrapper.PropertyExist(featureId))
                {
                    retValue = programWrapper.GetProperty(featureId).Get().ToString();
                }
                else
                {
                    retValue = DevicePrograms.GetProgramBlackboardPropertyString(side, programWrapper.ProgramIndex, featureId);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Writes text to the wrapper property when it exists, otherwise to the blackboard; a
        /// blackboard write is logged only when it reports success.
        /// </summary>
        private void SetProgramPropertyString(EarSide side, IProgramWrapper programWrapper, string featureId, string featureValue)
        {
            if (programWrapper is not null)
            {
                if (programWrapper.PropertyExist(featureId))
                {
                    programWrapper.GetProperty(featureId).Set(featureValue);
                }
                else
                {
                    //DFI-8076 If the underlying GNStandard feature has been defeatured (no property object in the program wrapper), set this property in the 
                    //Blackboard properties instead of underlying feature data.
                    bool result = DevicePrograms.SetProgramBlackboardPropertyString(side, programWrapper.ProgramIndex, featureId, featureValue);
                    if (result)
                    {
                        this._Logger.Log(TEST_DEVICE_TAG, $"{side}: Property {featureId} not found in device properties for {programWrapper.Name}. Set in Blackboard properties.", Category.DEBUG);
                    }
                }
            }
        }

        /// <summary>
        /// Handles only bool and int values, writing to the wrapper property or, when it is
        /// missing, to the blackboard; any other struct type is ignored with no error.
        /// </summary>
        private void SetProgramProperty<T>(EarSide side, IProgramWrapper programWrapper, string featureId, T featureValue) where T : struct
        {
            if (programWrapper is not null)
            {
                if (featureValue is bool)
                {
                    // The cast through object unboxes the generic value into the concrete type
                    // already checked above.
                    bool value = (bool)(object)featureValue;

                    if (programWrapper.PropertyExist(featureId))
                    {
                        programWrapper.GetProperty(featureId).Set(value);
                    }
                    else
                    {
                        //DFI-8076 If the underlying GNStandard feature has been defeatured (no property object in the program wrapper), set this property in the 
                        //Blackboard properties instead of underlying feature data.
                        DevicePrograms.SetProgramBlackboardProperty<bool>(side, programWrapper.ProgramIndex, featureId, value);
                    }
                }
                else if (featureValue is int)
                {
                    int value = (int)(object)featureValue;

                    if (programWrapper.PropertyExist(featureId))
                    {
                        programWrapper.GetProperty(featureId).Set(value);
                    }
                    else
                    {
                        DevicePrograms.SetProgramBlackboardProperty<int>(side, programWrapper.ProgramIndex, featureId, value);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the session's current receiver data into both receiver-data features of the
        /// program and into the device session. This happens only when the side's product is
        /// connected and supports detectable receivers.
        /// </summary>
        private async Task SetDetectableReceiverDataOnProgramAsync(EarSide side, IProgramWrapper programWrapper)
        {
            var activeProduct = this.Session.GetActiveProduct(side);
            if (activeProduct is not { IsConnected: true })
            {
                return;
            }
            if (activeProduct.IsDetectableReceiverSupported)
            {
                var receiverData = SessionPropertiesHandler?.GetReceiverData(side)?.CurrentReceiverData;
                await this.FittingFramework.Features.SetFeatureOnProgram(side, programWrapper.ProgramIndex, "FittedReceiverData", receiverData, true);
                await this.FittingFramework.Features.SetFeatureOnProgram(side, programWrapper.ProgramIndex, "AcceptedReceiverData", receiverData, true);
                await this.DeviceSession.SetDetectableReceiverData(side, receiverData);                
            }
        }

        /// <summary>
        /// Records the session's stimulus type for both ears, then sets the program's stimulus
        /// property if the wrapper has one.
        /// </summary>
        private void ForceStimulusType(EarSide side, IProgramWrapper programWrapper, StimulusTypes stimulusType)
        {
            LeftStimulusType = RightStimulusType = this.FittingFramework.SessionProperties.GetStimulusType();
            if (programWrapper is not null)
            {
                var stimulus = programWrapper.GetProperty("SpeechBasedFittingEnable");
                stimulus?.Set(stimulusType);
            }
        }

        /// <summary>
        /// Caches the instrument's current Satisfy value for this ear and writes false to the
        /// program; Both and None do nothing.
        /// </summary>
        private void SetSatisfyEnabled(EarSide side, IProgramWrapper programWrapper, bool enable)
        {
            if (!side.IsMonaural())
            {
                return;
            }

            var value = this.FittingFramework.Features.GetRatatoskInstrumentFeature(side, "Satisfy.Enabled") as bool?;
            if (value != null)
            {
                if (side == EarSide.Right)
                {
                    this._CachedSatisfyEnabledRight = value.Value;
                }
                else
                {
                    this._CachedSatisfyEnabledLeft = value.Value;
                }

                SetProgramProperty(side, programWrapper, "Satisfy.Enabled", false);
            }
            else
            {
                // When the feature is absent, both caches become null, so RestoreSatisfyEnabled
                // later writes nothing for either ear.
                this._CachedSatisfyEnabledLeft = null;
                this._CachedSatisfyEnabledRight = null;
            }

            
        }
        /// <summary>
        /// Writes the cached Satisfy value for the side back to the program; a null cache writes
        /// nothing.
        /// </summary>
        private void RestoreSatisfyEnabled(EarSide side, IProgramWrapper programWrapper)
        {
            if (side == EarSide.Both)
            {
                this.RestoreSatisfyEnabled(EarSide.Right, programWrapper);
                this.RestoreSatisfyEnabled(EarSide.Left, programWrapper);
            }

            var value = side == EarSide.Right ? _CachedSatisfyEnabledRight : _CachedSatisfyEnabledLeft;
            if (value.HasValue)
            {
                var sessionValue =  value ?? true;
                SetProgramProperty(side, programWrapper, "Satisfy.Enabled", sessionValue);
            }
        }

        /// <summary>
        /// Raises ConnectCompleted only when it has subscribers.
        /// </summary>
        private void NotifyConnectProcessCompleted(EarSide side, CommunicationStatusMessage statusMessage)
        {
            if (this.ConnectCompleted != null)
            {
                this.ConnectCompleted(this, new HiTestModeEventArgs(side, statusMessage));
            }
        }

        /// <summary>
        /// Runs device detection for the known left and right devices while OnDeviceDetected marks
        /// the sides whose serial numbers match. The found flags start as true and are set false
        /// for each side that has known device information.
        /// </summary>
        private async Task<bool> DetectDevices()
        {
            bool result = true;
            List<IDeviceInformation> deviceInfos = new List<IDeviceInformation>();

            _LeftFound = true;
            if (this.DeviceDetect.LeftDeviceInformation != null)
            {
                deviceInfos.Add(this.DeviceDetect.LeftDeviceInformation);
                _LeftFound = false;
            }

            _RightFound = true;
            if (this.DeviceDetect.RightDeviceInformation != null)
            {
                deviceInfos.Add(_RightDevice);
                _RightFound = false;
            }

            // The handler is attached only while detection runs, so devices reported outside this
            // call are not matched.
            this.DeviceDetect.DeviceDetected += OnDeviceDetected;

            var detectResult = await this.DeviceDetect.DetectDevicesAsync(this.DeviceDetect.RightDeviceInformation, this.DeviceDetect.LeftDeviceInformation, 30000, false, false, null);

            this.DeviceDetect.DeviceDetected -= OnDeviceDetected;

            // After detection the device information is read again. The result is true when
            // detection succeeded or either flag is true, and the | operators evaluate all three
            // operands.
            this._LeftDevice = this.DeviceDetect.LeftDeviceInformation;
            this._RightDevice = this.DeviceDetect.RightDeviceInformation;

            //WRX-1901
            //When simulation is active detection returns DeviceNotFound even if devices are found. Adding _RightFound and _LeftFound to indicate that the devices are in reality found.
            result = detectResult == CommunicationStatusMessage.Success | this._LeftFound | this._RightFound;
            return result;
        }

        //this method will only be called if detection was successfull
        private async void OnDeviceDetected(object sender, IDeviceInformation deviceInfo)
        {
            // Event handlers cannot be awaited by the raiser, so this async void wrapper starts
            // the task; nothing awaits or observes its failure.
            await OnDeviceDetectedAsync(deviceInfo);
        }

        /// <summary>
        /// Matches a detected device to the session's stored serial numbers and marks that side as
        /// found.
        /// </summary>
        private async Task OnDeviceDetectedAsync(IDeviceInformation deviceInfo)
        {
            bool isWireless = FittingFramework.DeviceCommunication.IsWireless;

            if (!this._RightFound && this.FittingFramework.SessionProperties.GetSerialNumber(EarSide.Right) == deviceInfo.SerialNumber)
            {
                // A wireless link accepts a serial-number match alone, while a wired link also
                // requires the device to report the matching side.
                if (isWireless || deviceInfo.ConnectedSide == EarSide.Right)
                {
                    this._RightFound = true;
                }
            }

            if (!this._LeftFound && this.FittingFramework.SessionProperties.GetSerialNumber(EarSide.Left) == deviceInfo.SerialNumber)
            {
                if (isWireless || deviceInfo.ConnectedSide == EarSide.Left)
                {
                    this._LeftFound = true;
                }
            }

            //stop detecting devices if the target devices has been found
            if (this._RightFound && this._LeftFound)
            {
                // Detection stops as soon as both sides are marked found.
                await this.DeviceDetect.StopDetectionAsync().ConfigureAwait(continueOnCapturedContext: true);
            }
        }

        /// <summary>
        /// Returns the specifications of the requested type. If none exist, it uses a fallback:
        /// IECFAL4 tries IECAE3 and then IEC, IECAE3 tries IECFAL4 and then IEC, and IEC tries
        /// IECAE3 and then IECFAL4. For example, IECFAL4 with only IEC entries returns those IEC
        /// entries, while any other type with no match, or a null list, returns an empty list.
        /// </summary>
        private List<Specification> GetIECSpecifications(EarSide side, SpecificationType specificationType, List<Specification> fullSpecifications)
        {
            List<Specification> testSpecs = new List<Specification>();
            if (fullSpecifications is not null)
            {
                if (fullSpecifications.FirstOrDefault(s => s.SpecType.Equals(specificationType.ToString(), StringComparison.OrdinalIgnoreCase)) is not null)
                {
                    testSpecs = fullSpecifications.Where(s => s.SpecType.Equals(specificationType.ToString(), StringComparison.OrdinalIgnoreCase)).ToList();
                }
                else if (specificationType == SpecificationType.IECFAL4)
                {
                    if (fullSpecifications.FirstOrDefault(s => s.SpecType.Equals(SpecificationType.IECAE3.ToString(), StringComparison.OrdinalIgnoreCase)) is not null)
                    {
                        testSpecs = fullSpecifications.Where(s => s.SpecType.Equals(SpecificationType.IECAE3.ToString(), StringComparison.OrdinalIgnoreCase)).ToList();
                    }
                    else
                    {
                        testSpecs = fullSpecifications.Where(s => s.SpecType.Equals(SpecificationType.IEC.ToString(), StringComparison.OrdinalIgnoreCase)).ToList();
                    }
                }
                else if (specificationType == SpecificationType.IECAE3)
                {
                    if (fullSpecifications.FirstOrDefault(s => s.SpecType.Equals(SpecificationType.IECFAL4.ToString(), StringComparison.OrdinalIgnoreCase)) is not null)
                    {
                        testSpecs = fullSpecifications.Where(s => s.SpecType.Equals(SpecificationType.IECFAL4.ToString(), StringComparison.OrdinalIgnoreCase)).ToList();
                    }
                    else
                    {
                        testSpecs = fullSpecifications.Where(s => s.SpecType.Equals(SpecificationType.IEC.ToString(), StringComparison.OrdinalIgnoreCase)).ToList();
                    }
                }
                else if (specificationType == SpecificationType.IEC)
                {
                    if (fullSpecifications.FirstOrDefault(s => s.SpecType.Equals(SpecificationType.IECAE3.ToString(), StringComparison.OrdinalIgnoreCase)) is not null)
                    {
                        testSpecs = fullSpecifications.Where(s => s.SpecType.Equals(SpecificationType.IECAE3.ToString(), StringComparison.OrdinalIgnoreCase)).ToList();
                    }
                    else
                    {
                        testSpecs = fullSpecifications.Where(s => s.SpecType.Equals(SpecificationType.IECFAL4.ToString(), StringComparison.OrdinalIgnoreCase)).ToList();
                    }
                }
            }
            return testSpecs;
        }

        /// <summary>
        /// Returns the calibration specifications of the side's product. It returns an empty list
        /// when there is no Product store or calibration, and null when the specifications cannot
        /// be loaded or contain no test-mode entry.
        /// </summary>
        private List<Specification> GetSpecifications(EarSide side)
        {
            List<Specification> testSpecifications = new List<Specification>();

            if (this.Session.GetActiveProduct(side)?.ProductStore is Product product)
            {
                if (product.CurrentDeviceCalibration != null)
                {
                    //WRX-1683
                    if ((product.CurrentDeviceCalibration as DeviceCalibration)?.Specifications is null)
                    {
                        // Specifications are loaded on demand, the first time they are needed, and
                        // then read again below.
                        Session.ConfigMan.LoadSpecifications(product);
                    }

                    testSpecifications = (product.CurrentDeviceCalibration as DeviceCalibration)?.Specifications;

                    if (testSpecifications is null)
                    {
                        this._Logger?.LogException(new Exception(string.Format("Specification file for product {0} is not found.", Session.GetActiveProduct(this._TestSide).ProductStore.ModelName)));
                    }
                    else if (!testSpecifications.Where(s => s.IsTestModeSpec).Any())
                    {
                        this._Logger?.LogException(new Exception(string.Format("Specification file for product {0} is not ready for Test Mode", Session.GetActiveProduct(this._TestSide).ProductStore.ModelName)));
                        // Null here tells callers that the product is not ready for test mode,
                        // which differs from the empty list returned when there is no product.
                        testSpecifications = null;
                    }
                }
            }

            return testSpecifications;
        }

        /// <summary>
        /// Sets a program to test gains: the MPO is trimmed if needed and written back, then the
        /// maximum gains are shifted either by a flat offset or by offset curves from the
        /// specifications. After that it sets expansion, input mode and the telecoil balance
        /// features, synchronizes, and marks the device as being in factory mode.
        /// </summary>
        internal async Task ResetProgramToFactorySettingsForTestDevice(EarSide side, IProgramWrapper programWrapper, FactorySettingsInputMode inputMode, List<Specification> offsetSpecs, bool isTelCoil, short customOffset = 0)
        {
            var productStore = (side == EarSide.Right ? FittingFramework.Session.RightActiveProduct : FittingFramework.Session.LeftActiveProduct) as ActiveProduct;
            bool isDooku1OrLater = productStore.ProductStore.AlgoPackage > 0;
            int programIndex = programWrapper.ProgramIndex;
            // The program's MPO curve is read before the maximum gains and written back before
            // them.
            DomainCurve MPO = this.DeviceGains.GetProgramMPO(side, programIndex);  //3-1-2016 - When Doooku1 we directly ask for MPO curve
            if (productStore?.ProductStore?.IsExtendedBandwidthDefeatured == true)
            {
                // For products without extended bandwidth, points at 8000 Hz and above are removed
                // from the MPO before it is written.
                GetDefeaturedExtendedBandwidthCurve(MPO);
            }
            this.DeviceGains.SetProgramMPO(side, MPO, programIndex);

            CurveCollection maximumGainCurves = this.DeviceGains.GetMaximumGains(side);

            List<DomainCurve> testCurveList = new List<DomainCurve>();
            // With no specifications, or exactly one, a single flat offset is used; for example, a
            // spec value of -5 shifts every input level's maximum gain curve by a flat curve of
            // -5.
            if (offsetSpecs is null || (offsetSpecs is not null && offsetSpecs.Count == 1))
            {
                // Convert the Curve domain object into a CurveCollection object that the device understands.
                if (offsetSpecs is not null)
                {
                    // short.Parse throws for text that is not a 16-bit number, which faults the
                    // returned task.
                    customOffset = short.Parse(offsetSpecs[0].Value);
                }
                _Logger?.Log(TEST_DEVICE_TAG, $"Offset value from Tech Specs: {customOffset}", Category.DEBUG);

                foreach (InputLevel inputLevel in maximumGainCurves.GetInputLevels())
                {
                    DomainCurve maxCurveByInputLevel = maximumGainCurves.GetCurveByInputLevel(inputLevel) as DomainCurve;
                    // Cloning keeps the curves returned by GetMaximumGains unchanged when the
                    // offset is added.
                    DomainCurve clonedMaxCurveByInputLevel = maxCurveByInputLevel.Clone() as DomainCurve;
                    clonedMaxCurveByInputLevel.Add(new DomainCurve(maxCurveByInputLevel.CurveType, maxCurveByInputLevel.AllFrequencies.ToArray(), maxCurveByInputLevel.SoundInputLevel, customOffset));
                    testCurveList.Add(clonedMaxCurveByInputLevel);
                }
            }
            else
            {
                //Retrieving the curve from the spec file. This would contains all the spcific curve details needed for a device
                testCurveList = ReadCurveFromSpecFiles(offsetSpecs);
                LogCurves(side, "Offset Curve from Tech Specs", new CurveCollection(testCurveList));
                // With several specifications, each maximum gain curve is added into the offset
                // curve of the same input level; a level with no offset curve adds nothing, and
                // the list keeps only the offset curves.
                foreach (InputLevel inputLevel in maximumGainCurves.GetInputLevels())
                {
                    DomainCurve maxCurveByInputLevel = maximumGainCurves.GetCurveByInputLevel(inputLevel) as DomainCurve;
                    DomainCurve clonedMaxCurveByInputLevel = maxCurveByInputLevel.Clone() as DomainCurve;
                    testCurveList.FirstOrDefault(c => c.SoundInputLevel == inputLevel)?.Add(clonedMaxCurveByInputLevel);
                }
            }
            CurveCollection testCurveCollection = new CurveCollection(testCurveList);
            _Logger?.Log("Final Result after offsets applied.", Category.DEBUG);
            LogCurves(side, FactoryGainTypes.CompressorOFF, testCurveCollection);

            // The combined curves are written to this program with SatisfyCurves.EndNone.
            await this.DeviceGains.SetGains(side, testCurveCollection, programIndex, SatisfyCurves.EndNone);

            // These two writes run after the gains are set, for every test program configured
            // through this method.
            SetProgramPropertyString(side, programWrapper, "Expansion", "Mild");
            SetProgramPropertyString(side, programWrapper, "InputMode", inputMode.ToString());

            if (isTelCoil)
            {
                // In telecoil mode, RemoteControlMute.Master is set true and both balances are set
                // to -90.
                SetProgramProperty(side, programWrapper, REMOTE_CONTROL_MUTE_MASTER, true);
                SetProgramProperty(side, programWrapper, TEL_BALANCE, -90);
                SetProgramProperty(side, programWrapper, MIC_TEL_BALANCE, -90);
            }
            else
            {
                // Without telecoil only the master flag and the mic-telecoil balance are written;
                // TelBalance keeps its current value.
                SetProgramProperty(side, programWrapper, REMOTE_CONTROL_MUTE_MASTER, false);
                SetProgramProperty(side, programWrapper, MIC_TEL_BALANCE, 0);
            }

            // Synchronizes with environment id 0, where the directional path uses AllAround.
            this.DevicePrograms.SyncronizeGNStandardFeatures(side, programIndex, 0);
            IsDeviceSetToFactoryMode = true;
        }

        /// <summary>
        /// Removes, in place, every point at or above 8000 Hz when the curve has assigned
        /// frequencies. For example, points at 6000, 8000 and 10000 Hz leave only 6000; a null
        /// curve is ignored.
        /// </summary>
        private void GetDefeaturedExtendedBandwidthCurve(DomainCurve curve)
        {
            //remove points if curve doesn't support the extended bandwidth
            if (curve?.AssignedFrequencies?.Any() == true)
            {
                var extendedValuesToRemove = curve.CurvePoints?.Where(p => p.Frequency >= 8000).ToList();
                extendedValuesToRemove?.ForEach(p => curve.CurvePoints.Remove(p));
            }
        }

        /// <summary>
        /// Maps a measurement-unit id to an input level: "50" is Soft, "65" and "70" are Medium,
        /// "80" and "90" are Loud, and anything else is Unknown.
        /// </summary>
        private InputLevel GetInputLevel(string entry)
        {
            switch (entry)
            {
                case "50":
                    {
                        return InputLevel.Soft;
                    }
                case "70":
                case "65":
                    {
                        return InputLevel.Medium;
                    }
                case "90":
                case "80":
                    {
                        return InputLevel.Loud;
                    }
                default:
                    {
                        return InputLevel.Unknown;
                    }
            }
        }

        /// <summary>
        /// Parses a string of bracketed "frequency gain" pairs. For example, "(250 10)(500 12.5)"
        /// splits on the brackets into empty pieces, "250 10" and "500 12.5"; the empty pieces are
        /// skipped, giving points (250, 10) and (500, 12.5). Parse throws when a frequency is not a
        /// 16-bit integer or a gain is not a number.
        /// </summary>
        private ObservableCollection<IPoint> GetCurvePoints(string pointValues)
        {
            ObservableCollection<IPoint> points = new ObservableCollection<IPoint>();
            if (!string.IsNullOrEmpty(pointValues))
            {
                var pointArray = pointValues.Split(new char[] { '(', ')' }); //splitting based on parenthesis to get us points in format of "frequency gain"
                foreach (var item in pointArray)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        var splitPoint = item.Split(' ');
                        short frequency = Int16.Parse(splitPoint[0]);
                        double gain = double.Parse(splitPoint[1]);
                        points.Add(new XPlatform.Curves.DomainPoint(frequency, gain));
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Turns each specification with a measurement-unit id into an Offset curve whose input
        /// level comes from that id and whose points come from its value; entries without an id are
        /// skipped.
        /// </summary>
        private List<DomainCurve> ReadCurveFromSpecFiles(List<Specification> testSpecifications)
        {
            List<DomainCurve> curveList = new List<DomainCurve>();
            if (testSpecifications?.Any() == true)
            {
                //These spec dimensions are specific. The specifications targeting for Maximum gains has specific values for each SLs. Normally, the targeting ears will be 60 and 20 for 
                //MPO and compression gains for closed and for open gains its 50, 65, 80 respectively for original gain and 50, 80 for speechgains.
                //For getting the power limitation/MPO curve, the factory gain type should be passed in as FactoryGainTypes.Default and FactoryGainTypes.CompressorOFF (0 and 1)
                foreach (var entry in testSpecifications.Where(s => !string.IsNullOrEmpty(s.MeasurementUnitId)))
                {
                    // Curves built from the specification values here are the ones
                    // ResetProgramToFactorySettingsForTestDevice later combines with the maximum
                    // gains.
                    DomainCurve factoryCustomCurve = new DomainCurve();
                    factoryCustomCurve.CurveType = CurveType.Offset;
                    factoryCustomCurve.SoundInputLevel = GetInputLevel(entry.MeasurementUnitId);
                    factoryCustomCurve.CurvePoints = GetCurvePoints(entry.Value);
                    curveList.Add(factoryCustomCurve);
                }
            }
            return curveList;
        }

        /// <summary>
        /// Sets the program's auto-phone preset flag when the wrapper has that property. The
        /// product's support is checked only when enabling, so disabling is always attempted.
        /// </summary>
        private void SetAutoPhone(EarSide side, IProgramWrapper programWrapper, bool enabled)
        {
            const string IS_AUTOPHONE_PRESETENABLED = "Os.IsAutoPhonePresetEnabled";

            if (enabled && !this.IsAutoPhoneSupported(side))
            {
                return;
            }

            if (programWrapper is not null &&
                programWrapper.PropertyExist(IS_AUTOPHONE_PRESETENABLED))
            {
                programWrapper.GetProperty(IS_AUTOPHONE_PRESETENABLED).Set(enabled);
            }
        }

        /// <summary>
        /// Treats a side with no product store, or a side other than Left or Right, as supported;
        /// otherwise the product's own flag decides.
        /// </summary>
        private bool IsAutoPhoneSupported(EarSide side)
        {
            var products = side switch
            {
                EarSide.Right => Session.RightActiveProduct as ActiveProduct,
                EarSide.Left => Session.LeftActiveProduct as ActiveProduct,
                _ => null
            };
            return products?.ProductStore is null || products.ProductStore.IsAutoPhoneSupported;
        }

        /// <summary>
        /// Unlike IsAutoPhoneSupported, a missing product store counts as not supported, so CROS is
        /// never changed for it.
        /// </summary>
        private bool IsCrosSupported(EarSide side)
        {
            var products = side switch
            {
                EarSide.Right => Session.RightActiveProduct as ActiveProduct,
                EarSide.Left => Session.LeftActiveProduct as ActiveProduct,
                _ => null
            };
            return products?.ProductStore is not null && products.ProductStore.IsCrosBiCrosSupported;
        }

        /// <summary>
        /// Uses the gain type's name as the label in the log header.
        /// </summary>
        private void LogCurves(EarSide side, FactoryGainTypes gainType, CurveCollection curveCollection)
        {
            this.LogCurves(side, gainType.ToString(), curveCollection);
        }

        /// <summary>
        /// Logs one header line with the side and label, then one line per curve with its input
        /// level and the curve's text; trailing newline characters are trimmed, and the log level
        /// is INFO.
        /// </summary>
        private void LogCurves(EarSide side, string programName, CurveCollection curveCollection)
        {
            StringBuilder compoundDataReceived = new StringBuilder($" {side} {programName}{Environment.NewLine}");
            foreach (IDomainCurve domainGain in curveCollection)
            {
                compoundDataReceived.AppendLine($"{domainGain.SoundInputLevel}\t{domainGain}");
            }

            this._Logger?.Log(TEST_DEVICE_TAG, compoundDataReceived.ToString().TrimEnd(Environment.NewLine.ToCharArray()), Category.INFO);
        }

        /// <summary>
        /// Builds the name-to-slot map used by StartProgramAsync; for example, "TRefANSI" maps to
        /// 26. Keys use the default comparer, so the lookup is case-sensitive.
        /// </summary>
        private void LoadProgramIndexMap()
        {
            _ProgramIndexMap = new Dictionary<string, int>
            {
                { MUTED, MUTED_PROGRAM_INDEX },
                { FULL_ON_GAIN, FULL_ON_GAIN_PROGRAM_INDEX },
                { REFERENCE_TEST_GAIN_ANSI, REF_TEST_GAIN_PROGRAM_INDEX },
                { OMNI_DIRECTIONAL, OMNI_DIR_PROGRAM_INDEX },
                { FIXED_DIRECTIONAL, FIXED_DIR_PROGRAM_INDEX },
                { FULL_ON_GAIN_TCOIL, FULL_ON_GAIN_TCOIL_PROGRAM_INDEX },
                { REFERENCE_TEST_GAIN_ANSI_TELECOIL, REF_TEST_GAIN_TCOIL_PROGRAM_INDEX }
            };
        }

        #endregion Helpers

        #endregion
    }
}
