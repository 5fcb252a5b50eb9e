/*
 * Holds the state of one hearing-instrument side: its product definition, option bits, three
 * program slot collections (normal, accessory, virtual), feature dictionaries, curves and
 * connection flags. A constructor checks its arguments and then calls Initialize, which builds the
 * slot collections and two program calculators; the normal and virtual calculators are re-run when
 * MaximumPrograms or MaxVirtualProgramCount change. Setting Options filters the bits against the
 * product, then removes environment and hearing-instrument features and trims slots for the
 * options that are missing, and raises EnvironmentFeaturesUpdated. Many setters call NotifyChange,
 * and much of the behaviour reads the shared Session.Instance, such as pediatric mode, coupler
 * type, stimulus type and program sync.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.TextBaseWizard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CyveZo.Fuse.Domain
{
    public partial class ActiveProduct : CyveZo.Fuse.DomainSupport.DomainBase, IActiveProduct
    {
        private const string E2E_TSG_FeatureIds = "E2E.TSG";
        private const string DisableTSGOnProgram = "DisableTSGOnProgram";
        private const string Hours = "1890";
        private const string ProgramPrefix = "4985";
        private const double InvalidCurvePoint = 200d;
        private const string TSG = "5765";
        private const string SPACE = " ";
        private const string PLUS = "+";
        private const Int32 DAIRestriction = 2;
        private const Int32 TSG_ENABLE_PROGRAM_INDEX = 1;
        /// <summary>
        /// These three are passed by Initialize as the HIStartIndex of the normal, accessory and
        /// virtual slot collections, in that order.
        /// </summary>
        private const Int32 NormalProgramsStartIndex = 0;
        private const Int32 AccessoryPorgramsStartIndex = 4;
        private const Int32 VirtualProgramsStartIndex = 7;
        /// <summary>
        /// Only the constructor that takes a controller sets this. The other constructors leave it
        /// null, and IsBLEDevice then reports false.
        /// </summary>
        private readonly IFrameWorkController _FrameWorkController;
        /// <summary>
        /// Holds hearing-instrument features by key.
        /// </summary>
        private Dictionary<string, DomainFeatures.Feature> _RemovedHIFeatures;
        private readonly IStringServiceManager _StringServiceManager;
        private bool _IsDisposing;
        private int _MaxvirtualProgramCount;
        /// <summary>
        /// Backing field for CurrentProgram. The setter compares against it to decide whether
        /// CurrentProgramChanged should fire.
        /// </summary>
        private Program _CurrentProgram;
        private bool _ProgramsRecalculated;
        /// <summary>
        /// Stays null until Initialize seeds it with the product's AvailableOptions. From then on
        /// the Options setter compares each filtered value against it, and runs its feature pruning
        /// only when the value differs.
        /// </summary>
        private int? _Options;
        [DataMember]
        private Product _Product;
        private string _NetworkAddress;
        private string _OtherNetworkAddress;
        private SignalStrength _SignalStrength;
        private ushort _MaximumPrograms;
        /// <summary>
        /// Stays null until the Options setter or the HasAnalogVC setter assigns it. The
        /// HasAnalogVC getter reports false while it is null.
        /// </summary>
        private bool? _HasAnalogVC;
        private bool _UserSelectedMuteState;
        private bool _BatteryLow;
        /// <summary>
        /// Filled lazily from the session preference on the first read of IsMaxGainHandle. After
        /// that the cached value is used until the setter replaces it.
        /// </summary>
        private bool? _IsMaxGainHandle;
        private CurveCollection _MaximumGains;
        private DFSSource _SourceDFS;
        private SysCurve _MSGClampingCurve;
        private SysCurve _MSGCurveOffsets;
        private double[,] _UICalibrationData;
        private bool _IsInitialFitInProgress;
        private bool _IsDFSCorruptedDataCleared;
        /// <summary>
        /// A flags value that starts at BootOk. GetIsDoNotBootFlag tests it either by equality or
        /// by bit mask.
        /// </summary>
        private FuseDoNotBootFlag _IsDoNotBootFlagSet = FuseDoNotBootFlag.BootOk;
        private Dictionary<string, int> _BandSplitCutOffFrequencies;
        private SatisfySelectedDisplayCurves _SelectedSatisfyCurves;
        private readonly string[] _ButtonEventFeatures = new string[]
                {
                    "Os.ButtonShortEvent",
                    "Os.ButtonLongEvent",
                    "Os.VolumeDownLongEvent",
                    "Os.VolumeDownShortEvent",
                    "Os.VolumeUpLongEvent",
                    "Os.VolumeUpShortEvent"
                };

        public Dictionary<String, Dictionary<String, String>> HiFeaturesOffValue { get; set; } = new Dictionary<string, Dictionary<String, String>>();

        public Dictionary<String, Dictionary<String, String>> ProgramFeaturesOffValues { get; set; } = new Dictionary<string, Dictionary<String, String>>();

        /// <summary>
        /// When the Options setter finds TSG active, it re-adds the features held here and then
        /// empties the list. A later activation therefore does not add the same features a second
        /// time.
        /// </summary>
        private List<DomainFeatures.Feature> _tsgFeaturesToRemove = new List<DomainFeatures.Feature>();
        private readonly Dictionary<string, IFeature> _GlobalProgramFeatures = new Dictionary<string, IFeature>();
        /// <summary>
        /// Exposed through the read-only AllAroundId property, and nothing in this class changes
        /// it.
        /// </summary>
        private string _AllAroundId = "Basic";
        [DataMember]
        private string _SerialNumber = string.Empty;
        private DateTime _WarrantyEndDate = DateTime.MinValue;
        private short _SatisfyDurationPeriod = 28;
        /// <summary>
        /// Initialize also sets State to Disconnected, and that setter raises a change
        /// notification.
        /// </summary>
        private ActiveProductState _State = ActiveProductState.Disconnected;
        private string _RawData = String.Empty;

        public event ActiveProductHandler ActiveProductEvent;
        public event EventHandler EnvironmentFeaturesUpdated;
        public event EventHandler<EventArgs<Program, Program>> CurrentProgramChanged;
        public event Action<string> GlobalProgramFeatureValueChanged;


        /// <summary>
        /// MaximumPrograms re-applies slot restrictions only while this flag is true.
        /// </summary>
        public bool DataLoaded { get; set; }
        public bool DisableDaiAutoJump { get; set; }
        public bool IsFitted { get; private set; }
        public string DeviceName { get; set; }
        public string ProductCommunication { get; set; }
        public string AllAroundId
        {
            get { return _AllAroundId; }
        }
        public CurveCollection MaxMPOValues { get; set; }
        public CurveCollection RemOffsets { get; set; }
        public ProgramCalculator SlotCalculator { get; set; }
        public ProgramCalculator VirtualCalculator { get; set; }
        public FuseAccessories Accessories { get; set; }
        public ProgramSlots AccessoryPrograms { get; private set; }
        public ADL ADL { get; set; }
        public Dictionary<string, DomainFeatures.Feature> AllFeatures { get; set; }
        public StringVersion CurrentDriver { get; private set; }
        public SysCurve CouplerCorfig { get; private set; }
        public SortedList<string, Environment> Environments { get; set; }
        public InitFreeManager InitFreeManager { get; private set; }
        public List<InputLevels> InputLevels { get; set; }
        public InSituDomeTypes InSituDomeTypes { get; set; }
        public PowerBands PowerBands { get; set; }
        public TextWizardCategories TBWCategories { get; set; }
        public bool IsDisposing
        {
            get { return _IsDisposing; }
        }
        [DataMember]
        public ProgramSlots AvailablePrograms { get; private set; }
        public ProgramSlots VirtualPrograms { get; private set; }
        /// <summary>
        /// Builds a new list on every read, keeping slot order and skipping virtual slots that hold
        /// no program. It returns an empty list when VirtualPrograms is null.
        /// </summary>
        public List<Program> AllVirtualPrograms
        {
            get
            {
                var programs = new List<Program>();
                if (VirtualPrograms != null)
                {
                    foreach (ProgramSlot virtualProgramSlot in VirtualPrograms)
                    {
                        Program program = virtualProgramSlot.Program;
                        if (program != null)
                        {
                            programs.Add(program);
                        }
                    }
                }
                return programs;
            }
        }
        /// <summary>
        /// Returns the normal-slot programs followed by the accessory-slot programs, and leaves out
        /// empty slots. Virtual programs are not included; they are listed by AllVirtualPrograms.
        /// </summary>
        public List<Program> AllPrograms
        {
            get
            {
                var programs = new List<Program>();
                if (AvailablePrograms != null)
                {
                    foreach (ProgramSlot program in AvailablePrograms)
                    {
                        Program foundedProgram = program.Program;
                        if (foundedProgram != null)
                        {
                            programs.Add(foundedProgram);
                        }
                    }
                }
                if (AccessoryPrograms != null)
                {
                    foreach (ProgramSlot accessoryPrograms in AccessoryPrograms)
                    {
                        Program program = accessoryPrograms.Program;
                        if (program != null)
                        {
                            programs.Add(program);
                        }
                    }
                }
                return programs;
            }
        }

        /// <summary>
        /// Union keeps the first collection's order, adds the other collection's slots after it and
        /// drops duplicates by the slots' equality. Normal slots come first whenever
        /// AvailablePrograms exists.
        /// </summary>
        public List<ProgramSlot> AllSlots
        {
            get
            {
                if (AvailablePrograms != null)
                {
                    return AvailablePrograms.Union(AccessoryPrograms).ToList();
                }
                if (AccessoryPrograms != null)
                {
                    return AccessoryPrograms.Union(AvailablePrograms).ToList();
                }
                return new List<ProgramSlot>();
            }
        }


        /// <summary>
        /// Setting this grows the virtual slot list until its count reaches the value. For example,
        /// going from 2 slots to 4 appends slots numbered 3 and 4. A smaller value lowers MaxSlots
        /// only; no slots are removed here.
        /// </summary>
        public int MaxVirtualProgramCount
        {
            get
            {
                return _MaxvirtualProgramCount;
            }

            set
            {
                try
                {
                    _MaxvirtualProgramCount = value;
                    // Suspending the calculator holds back restriction processing while slots are
                    // added one at a time. The finally block always resumes it and re-applies all
                    // restrictions once, even after an exception.
                    VirtualCalculator.IsSuspended = true;
                    VirtualPrograms.MaxSlots = (ushort)value;
                    while (_MaxvirtualProgramCount > VirtualPrograms.Count())
                    {
                        // Each new slot gets the number of its own position in the list.
                        var virtualProgram = new ProgramSlot(VirtualPrograms.Count() + 1, _FrameWorkController);
                        VirtualPrograms.Add(virtualProgram);
                        // During an initial fit the new slot is added without initialising it
                        // through the session's BassController.
                        if (!IsInitialFitInProgress)
                        {
                            Session.Instance.BassController.Initialize(virtualProgram, true);
                        }
                    }
                }
                catch (Exception exception)
                {
                    ExceptionHandler.HandleException(exception);
                }
                finally
                {
                    VirtualCalculator.IsSuspended = false;
                    VirtualCalculator.ApplyAllRestrictions();
                }
            }
        }

        /// <summary>
        /// The new value is stored whenever it differs from the current one, or whenever the
        /// current one is null. The change event is skipped while disposing or during an initial
        /// fit, yet the program still becomes current.
        /// </summary>
        public Program CurrentProgram
        {
            get { return _CurrentProgram; }
            set
            {
                if (_CurrentProgram == null || !_CurrentProgram.Equals(value))
                {
                    var oldProgram = _CurrentProgram == null ? null : _CurrentProgram;
                    _CurrentProgram = value;
                    if (!_IsDisposing && !IsInitialFitInProgress)
                    {
                        OnCurrentProgramChanged(oldProgram);
                    }
                }
            }
        }
        /// <summary>
        /// Searches the active normal slots first and the accessory slots second, matching the
        /// program by reference. Virtual slots are not searched. It returns null when there is no
        /// current program or no active slot holds it.
        /// </summary>
        public ProgramSlot CurrentProgramSlot
        {
            get
            {
                if (CurrentProgram != null)
                {
                    if (AvailablePrograms != null && AvailablePrograms.Exists(ps => ps.IsActive && ps.Program == CurrentProgram))
                    {
                        return AvailablePrograms.Find(ps => ps.IsActive && ps.Program == CurrentProgram);
                    }
                    else if (AccessoryPrograms != null && AccessoryPrograms.Exists(ps => ps.IsActive && ps.Program == CurrentProgram))
                    {
                        return AccessoryPrograms.Find(ps => ps.IsActive && ps.Program == CurrentProgram);
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// The index is counted within whichever collection matched. So 0 can mean the first normal
        /// slot or the first accessory slot, and callers can't tell the two apart from the number
        /// alone. It returns -1 when nothing matches.
        /// </summary>
        public int CurrentProgramSlotIndex
        {
            get
            {
                if (CurrentProgram != null)
                {
                    if (AvailablePrograms != null && AvailablePrograms.Exists(ps => ps.IsActive && ps.Program == CurrentProgram))
                    {
                        return AvailablePrograms.FindIndex(ps => ps.IsActive && ps.Program == CurrentProgram);
                    }
                    else if (AccessoryPrograms != null && AccessoryPrograms.Exists(ps => ps.IsActive && ps.Program == CurrentProgram))
                    {
                        return AccessoryPrograms.FindIndex(ps => ps.IsActive && ps.Program == CurrentProgram);
                    }
                }
                return -1;
            }
        }

        [DataMember]
        public EarSide EarSide { get; private set; }

        [DataMember(Name = "HIFeatures")]
        public Dictionary<string, DomainFeatures.Feature> HIFeatures { get; set; }
      
        /// <summary>
        /// Every assignment raises a notification, even when the value is unchanged.
        /// </summary>
        public bool ProgramsRecalculated
        {
            get { return _ProgramsRecalculated; }
            set { _ProgramsRecalculated = value; NotifyChange("ProgramsRecalculated"); }
        }
        public bool IsWireless
        {
            get { return ProductStore != null && ProductStore.IsWireless; }
        }

        /// <summary>
        /// True when a product is set and its AlgoPackage is none of P5, P52 or P53, using exact
        /// string comparison. For example, "P54" counts as legacy and "P53" does not. It is false
        /// when there is no product.
        /// </summary>
        public bool IsAllAroundLegacy
        {
            get
            {
                return ProductStore != null &&(
                    !ProductStore.AlgoPackage.Equals("P5") &&
                    !ProductStore.AlgoPackage.Equals("P52") &&
                    !ProductStore.AlgoPackage.Equals("P53"));
            }
        }

        public bool IsMFISupported
        {
            get { return ProductStore != null && ProductStore.MFISupportLevel != MFISupportLevel.NoSupport; }
        }

        public bool IsBLEDevice
        {
            get { return FrameWorkController != null && FrameWorkController.IsBLEDevice(EarSide); }
        }

        /// <summary>
        /// Always false in pediatric fitting mode or when the compression-mode feature is missing.
        /// Otherwise it is true only when that feature offers more than one value.
        /// </summary>
        public bool HasMutipleCompressionMode
        {
            get {
                bool retVal = false;
                if (!Session.Instance.IsInPediatricFittingMode && HasFeature("JALLERIX.CompressionMode"))
                    retVal = AllFeatures["JALLERIX.CompressionMode"].Values.Count > 1;
                return retVal;
            }
        }

        public bool IsPrivateLabel
        {
            get { return ProductStore != null && ProductStore.IsPrivateLabel; }
        }

        public int Options
        {
            get
            {
                return _Options.Value;
            }
            set
            {
                // filter options according to product
                var newOptions = value & ProductStore.AvailableOptions;
                // This reads the 512 bit of the raw argument, taken before the product filter is
                // applied.
                _HasAnalogVC = (value & 512) > 0;
                // The whole reconfiguration below runs only when the filtered value differs from
                // the stored one. For example, setting exactly the product's AvailableOptions
                // right after Initialize changes nothing.
                if (!_Options.HasValue || _Options.Value != newOptions)
                {
                    _Options = newOptions;
                    // These checks come after the assignment of the filtered options.
                    var tsgActive = HasDeviceOption(DeviceOptions.TSG);
                    var dai = HasDeviceOption(DeviceOptions.DAI);
                    var tel = HasDeviceOption(DeviceOptions.Telecoil);
                    var analogVC = HasDeviceOption(DeviceOptions.AVC);
                    var pushButton = HasDeviceOption(DeviceOptions.PushButton);
                    // True when any accessory of the hearing type is attached.
                    var hasHearingType = Accessories.FirstOrDefault(a => a.Type == FuseAccessoryType.HEARING_TYPE) != null;
                    // Without a push button, normal program slots are capped at one and the push
                    // button is disabled. The cap is skipped only for a wireless product that has
                    // a hearing-type accessory; the condition below reduces to not wireless or no
                    // hearing-type accessory.
                    if (!pushButton)
                    {
                        int maxSlots = 1;
                        if (!IsWireless || IsWireless && !hasHearingType)
                        {
                            AvailablePrograms.MaxSlots = (ushort)maxSlots;
                            MaximumPrograms = (ushort)maxSlots;
                        }
                        EnableDisablePushButton(false);
                    }
                    // When only the push button is missing, the loop below removes nothing, but
                    // all three slot collections are still refreshed.
                    if (!dai || !tel || !analogVC || !pushButton)
                    {
                        foreach (Environment env in Environments.Values)
                        {
                            if (!dai && env.Features.ContainsKey("DAI"))
                            {
                                env.Features.Remove("DAI");
                            }
                            if (!tel && env.Features.ContainsKey("Tel"))
                            {
                                env.Features.Remove("Tel");
                            }
                            // The VolumeControl environment feature stays whenever a hearing-type
                            // accessory is attached, even without analog volume control.
                            if (!analogVC && !hasHearingType && env.Features.ContainsKey("VolumeControl"))
                            {
                                env.Features.Remove("VolumeControl");
                            }
                        }
                        if (!analogVC)
                        {
                            EnableDisableVolumeControl(false, removeFeatures: true);
                        }
                        // Each slot collection is refreshed after the environment features change,
                        // so that the programs follow the pruned feature set.
                        UpdateProgramsFeature(AvailablePrograms);
                        UpdateProgramsFeature(VirtualPrograms);
                        UpdateProgramsFeature(AccessoryPrograms);
                    }

                    // The volume-change and volume-limit HI features are kept when analog volume
                    // control is present or the product is wireless, and removed otherwise.
                    if (analogVC || IsWireless)
                    {
                        AddHIFeature("MaxVolIncreaseHI",
                            "MaxVolDecreaseHI",
                            "MelodyPlayer.VolumeChangeLevel",
                            "MelodyPlayer.VolumeLimitLevel");
                    }
                    else
                    {
                        RemoveHIFeature("MaxVolIncreaseHI",
                            "MaxVolDecreaseHI",
                            "MelodyPlayer.VolumeChangeLevel",
                            "MelodyPlayer.VolumeLimitLevel");
                    }

                    // The four preset levels are kept when there is a push button or a
                    // hearing-type accessory.
                    if (pushButton || hasHearingType)
                    {
                        AddHIFeature("MelodyPlayer.Preset1Level",
                            "MelodyPlayer.Preset2Level",
                            "MelodyPlayer.Preset3Level",
                            "MelodyPlayer.Preset4Level");
                    }
                    else
                    {
                        RemoveHIFeature("MelodyPlayer.Preset1Level",
                            "MelodyPlayer.Preset2Level",
                            "MelodyPlayer.Preset3Level",
                            "MelodyPlayer.Preset4Level");
                    }
                    // The DAI level feature follows the DAI option directly.
                    if (dai)
                    {
                        AddHIFeature("MelodyPlayer.DAILevel");
                    }
                    else
                    {
                        RemoveHIFeature("MelodyPlayer.DAILevel");
                    }

                    // NOTE: We need to take care of the HIFeatures dictionary, by either adding features at runtime
                    // or removing features. TSG is an HIFeature, so we need to take care of it. It is not a full adding
                    // process, we just keep a reference of the HIFeatures that has been potentially removed.

                    /*** TSG handling ***/
                    if (!tsgActive)
                    {
                        // This runs whenever TSG is inactive after a change of options. Features
                        // removed here can be restored by the else branch on a later change.
                        RemoveTsgFeature();
                    }
                    else
                    {
                        // Clearing after the re-add leaves the list empty until TSG is removed
                        // again.
                        AddFeatures(_tsgFeaturesToRemove);
                        _tsgFeaturesToRemove.Clear();
                    }

                    // This is needed because we have to be sure that the information about the environment features are up to date.
                    OnEnvironmentFeaturesUpdated();
                }
            }
        }

        /// <summary>
        /// Read-only. It is assigned only by Initialize, and several flags such as IsWireless and
        /// IsPrivateLabel report false while it is null.
        /// </summary>
        public Product ProductStore
        {
            get { return _Product; }
        }

        public string SerialNumber
        {
            get { return _SerialNumber; }
            set
            {
                _SerialNumber = value;
                NotifyChange("SerialNumber");
            }
        }
        [DataMember]
        public DateTime WarrantyEndDate
        {
            get { return _WarrantyEndDate; }
            set { _WarrantyEndDate = value; NotifyChange("WarrantyEndDate"); }
        }

        [DataMember]
        public string NetworkAddress
        {
            get { return _NetworkAddress; }
            set
            {
                _NetworkAddress = value;
                NotifyChange("NetworkAddress");
            }
        }
        [DataMember]
        public string OtherNetworkAddress
        {
            get { return _OtherNetworkAddress; }
            set
            {
                _OtherNetworkAddress = value;
                NotifyChange("OtherNetworkAddress");
            }
        }

        public ActiveProductState State
        {
            get { return _State; }
            private set { _State = value; NotifyChange("State"); }
        }

        public SignalStrength SignalStrength
        {
            get { return _SignalStrength; }
            set
            {
                _SignalStrength = value;
                NotifyChange("SignalStrength");
            }
        }

        /// <summary>
        /// Restrictions are re-applied only when the value actually changes, the data is loaded and
        /// no program sync is running in the session. Otherwise just the field is updated.
        /// </summary>
        [DataMember]
        public ushort MaximumPrograms
        {
            get { return _MaximumPrograms; }
            set
            {
                if (_MaximumPrograms != value)
                {
                    _MaximumPrograms = value;
                    if (!Session.Instance.IsProgramSyncInProgress && DataLoaded)
                    {
                        SlotCalculator.ApplyAllRestrictions();
                    }
                }
            }
        }

        /// <summary>
        /// The setter writes the field on the first assignment or on a change. No notification is
        /// raised.
        /// </summary>
        [DataMember]
        public bool HasAnalogVC
        {
            get
            {
                if (!_HasAnalogVC.HasValue)
                    return false;

                return _HasAnalogVC.Value;
            }
            set
            {
                if (!_HasAnalogVC.HasValue || _HasAnalogVC != value)
                {
                    _HasAnalogVC = value;
                }
            }
        }

        public bool IsConnected { get { return this.State == ActiveProductState.Connected; } }

        public bool UserSelectedMuteState
        {
            get { return _UserSelectedMuteState; }
            private set
            {
                _UserSelectedMuteState = value;
            }
        }

        /// <summary>
        /// Each read queries the instrument while connected. A non-boolean result, or a
        /// disconnected product, reads as false.
        /// </summary>
        public bool Mute
        {
            get
            {
                bool mute = false;
                if (this.IsConnected)
                {
                    var retVal = ExecuteCommandOnInstrument("VolumeControl.GetMuteEnable", null);
                    if (retVal is bool)
                    {
                        mute = (bool)retVal;
                    }
                }
                return mute;
            }
            // Nothing happens while disconnected. When connected, SetMute is always called, but
            // the user's choice is remembered only if wireless is not disabled for the current
            // program.
            set
            {
                if (this.IsConnected)
                {
                    if (!WirelessIsDisabledForCurrentProgram())
                        UserSelectedMuteState = value;
                    SetMute(value);
                }
            }
        }

        /// <summary>
        /// A notification is raised only when the value actually changes.
        /// </summary>
        public bool BatteryLow
        {
            get { return _BatteryLow; }
            set
            {
                if (_BatteryLow != value)
                {
                    _BatteryLow = value;
                    NotifyChange("BatteryLow");
                }
            }
        }

        public bool IsMaxGainHandle
        {
            get
            {
                if (!_IsMaxGainHandle.HasValue)
                {
                    // When the preference is missing or is not a PreferenceBool, the default is
                    // true.
                    var isMaxGainHandlePref = Session.Instance.FindPreference("IsMaxGainHandle") as PreferenceBool;
                    _IsMaxGainHandle = isMaxGainHandlePref == null || isMaxGainHandlePref.Value;
                }
                return _IsMaxGainHandle.Value;
            }
            set
            {
                _IsMaxGainHandle = value;
                NotifyChange("IsMaxGainHandle");
            }
        }
        public CurveCollection MaximumGains
        {
            get { return _MaximumGains; }
            set
            {
                _MaximumGains = value;
            }
        }
        /// <summary>
        /// Builds a new collection on every read, and no result is cached. Each curve becomes a new
        /// DisplayMaxOutput curve that keeps its sound input level. The result is null when no
        /// maximum gains are set.
        /// </summary>
        public CurveCollection DisplayMaximumGains
        {
            get
            {
                CurveCollection retVal = null;
                if (_MaximumGains != null)
                {
                    retVal = new CurveCollection();
                    foreach (SysCurve curve in _MaximumGains)
                    {
                        retVal.Add(new SysCurve(curve.Pairs, CurveTypes.DisplayMaxOutput, curve.SoundInputLevel));
                    }
                    // Coupler correction is applied only when the session's coupler is known and a
                    // coupler configuration exists.
                    if (Session.Instance.CouplerType != null && Session.Instance.CouplerType.ID != CouplerTypes.Unknown.ToString() &&
                     CouplerCorfig != null)
                        Session.Instance.FittingRuleManager.ApplyCouplerCorrection(EarSide, ref retVal, CouplerCorfig);
                    // Make sure that the curves update when Speech Weighted Noise is selected.
                    if (Session.Instance.StimulusType == StimulusTypes.Speech)
                    {
                        Session.Instance.FittingRuleManager.ApplySpeechWeightedNoiseOffsets(EarSide, ref retVal);
                    }
                }

                return retVal;
            }
        }

        public DFSSource SourceDFS
        {
            get { return _SourceDFS; }
            set { _SourceDFS = value; }
        }

        public SysCurve MSGClampingCurve
        {
            get { return _MSGClampingCurve; }
            set { _MSGClampingCurve = value; NotifyChange("MSGClampingCurve"); }
        }

        /// <summary>
        /// Builds the displayed clamping curve in this order: coupler configuration added,
        /// speech-weighted offsets applied, then values converted to integers. It returns null when
        /// no clamping curve is stored.
        /// </summary>
        public SysCurve DisplayMSGClampingCurve
        {
            get
            {
                if (MSGClampingCurve != null)
                {
                    SysCurve clampingCurve = new SysCurve(MSGClampingCurve.Pairs, CurveTypes.MaxSoundGainClamping);

                    if (Session.Instance.CouplerType != null && Session.Instance.CouplerType.ID != CouplerTypes.Unknown.ToString() &&
                        CouplerCorfig != null)
                        clampingCurve.Add(CouplerCorfig);
                    // Make sure that the data changes when Speech Weighted Noise is selected.
                    if (Session.Instance.StimulusType == StimulusTypes.Speech)
                    {
                        this.ApplySpeechWeightedOffsetsToMsg(ref clampingCurve);
                    }
                    // The speech-weighted call receives the curve by reference, so it is checked
                    // again before the conversion.
                    if (clampingCurve != null)
                    {
                        clampingCurve.ConvertToIntegers();
                    }
                    return clampingCurve;
                }
                return null;
            }

        }

        public SysCurve MSGCurveOffsets
        {
            get { return _MSGCurveOffsets; }
            set { _MSGCurveOffsets = value; }
        }

        [DataMember]
        public double[,] UICalibrationData
        {
            get { return _UICalibrationData; }
            set { _UICalibrationData = value; }
        }

        public bool IsInitialFitInProgress
        {
            get { return _IsInitialFitInProgress; }
            set { if (_IsInitialFitInProgress != value) { _IsInitialFitInProgress = value; } }
        }

        public string RawData
        {
            get { return _RawData; }
            set { _RawData = value; }
        }

        public FrameWorkController.Interfaces.IFrameWorkController FrameWorkController
        {
            get
            {
                return _FrameWorkController;
            }
        }
        public bool IsDFSCorruptedDataCleared
        {
            get
            {
                return _IsDFSCorruptedDataCleared;
            }
            set
            {
                if (_IsDFSCorruptedDataCleared != value)
                {
                    _IsDFSCorruptedDataCleared = value;
                }
            }
        }

        /// <summary>
        /// Each assignment pushes to the session whether the DoNotBootAutoAdj bits are all set, and
        /// then raises a notification.
        /// </summary>
        public FuseDoNotBootFlag IsDoNotBootFlagSet
        {
            get
            {
                return _IsDoNotBootFlagSet;
            }
            set
            {
                _IsDoNotBootFlagSet = value;
                Session.Instance.DoNotBootFlagSet = GetIsDoNotBootFlag(FuseDoNotBootFlag.DoNotBootAutoAdj);
                NotifyChange("IsDoNotBootFlagSet");
            }
        }
        /// <summary>
        /// BootOk is tested by equality, so it is true only when the stored value is exactly
        /// BootOk. Any other flag is true when all of its bits are present. For example, a stored
        /// value of A|B makes the query A return true.
        /// </summary>
        public bool GetIsDoNotBootFlag(FuseDoNotBootFlag value)
        {
            if (value == FuseDoNotBootFlag.BootOk)
            {
                return IsDoNotBootFlagSet == FuseDoNotBootFlag.BootOk;
            }
            return (IsDoNotBootFlagSet & value) == value;
        }

        public bool IsOpenDevice
        {
            get
            {
                return ProductStore != null && ProductStore.IsOpenDevice;
            }
        }
        public FittingRules.FittingRule FittingRule { get; set; }

        /// <summary>
        /// On the first read while the field is null, a warning is logged and an empty dictionary
        /// is stored. Later reads return that same dictionary without logging again.
        /// </summary>
        public Dictionary<string, int> BandSplitCutOffFrequencies
        {
            get
            {
                if (_BandSplitCutOffFrequencies == null)
                {
                    Logger.LogData("Warning: ActiveProduct.BandSplitCutOffFrequencies is null", false);
                    _BandSplitCutOffFrequencies = new Dictionary<string, int>();
                }
                return _BandSplitCutOffFrequencies;
            }
            private set
            {
                _BandSplitCutOffFrequencies = value;
            }
        }

        /// <summary>
        /// Passes an empty driver version, so the product's own driver is used.
        /// </summary>
        public ActiveProduct(Product product, EarSide es)
            : this(product, StringVersion.Empty, es)
        {
        }

        /// <summary>
        /// ADL is created before the product is checked. A null product is reported to the
        /// exception handler and rethrown, so Initialize is never reached. The framework controller
        /// stays null.
        /// </summary>
        public ActiveProduct(Product product, StringVersion driver, EarSide es)
        {
            EarSide = es;
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
            ADL = new ADL(Session.Instance, _StringServiceManager);
            try
            {
                if (product == null)
                    throw new Exception("Can't create an active product from a null product");
                if (driver.IsEmpty())
                    CurrentDriver = product.Driver;
                else
                    CurrentDriver = driver;
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
                throw exception;
            }

            this.Initialize(product);
        }
        /// <summary>
        /// Calls only Initialize, leaving EarSide, CurrentDriver, ADL and the framework controller
        /// at their defaults.
        /// </summary>
        public ActiveProduct(Product product)
        {
            this.Initialize(product);
        }
        /// <summary>
        /// Rejects a null product, a null controller, and the both-ears or no-ears sides. Each
        /// failure is passed to the exception handler and rethrown. The timing study is named after
        /// the side and is closed in the finally block.
        /// </summary>
        public ActiveProduct(EarSide side, Product product, IFrameWorkController frameWorkController)
        {
            var logGroup = string.Empty;
            try
            {
                if (product == null)
                    throw new Exception("Can't create an active product from a null product");
                if (frameWorkController == null)
                    throw new Exception("Can't create an active product from if frameworkcontroller instance is null");
                if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
                    throw new Exception("Can't create an active product for ear side with no ears or both ears");
                logGroup = side == EarSide.RIGHT_EAR ? "ActiveProduct create Right" : "ActiveProduct create Left";
                Logger.LogTimeStudyStart(logGroup);
                CurrentDriver = product.Driver;
                EarSide = side;
                _StringServiceManager = ConfigMan.Instance.StrServiceManager;
                ADL = new ADL(Session.Instance, _StringServiceManager);
                _FrameWorkController = frameWorkController;
                Initialize(product);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
                throw exception;
            }
            finally
            {
                Logger.LogTimeStudyEnd(logGroup, "ActiveProduct: Creating " + product.Driver.ToString());
            }
        }
        /// <summary>
        /// Shared by every constructor. It seeds _Options with the product's full option set, so
        /// the first Options assignment counts as a change only if the filtered bits differ.
        /// </summary>
        private void Initialize(Product product)
        {
            State = ActiveProductState.Disconnected;
            Environments = new SortedList<string, Environment>();
            _Product = product;
            _Options = product.AvailableOptions;
            AvailablePrograms = new ProgramSlots(this, _FrameWorkController)
                                        {
                                            HIStartIndex = NormalProgramsStartIndex,
                                        };

            // Accessory slots can be removed by override and don't shift automatically, unlike the
            // normal slots, which keep the collection's default shifting.
            AccessoryPrograms = new ProgramSlots(this, _FrameWorkController)
            {
                CanRemoveOverride = true,
                HIStartIndex = AccessoryPorgramsStartIndex,
                IsAutoShifting = false
            };

            // Virtual slots are marked virtual. Their DAI slot limit counts the active programs
            // together with the virtual ones.
            VirtualPrograms = new ProgramSlots(this, _FrameWorkController)
                                    {
                                        IsVirtual = true,
                                        CanRemoveOverride = true,
                                        HIStartIndex = VirtualProgramsStartIndex,
                                        DAISlotConfig = DAILimit.DAI_SLOTS_ACTIVE_PROGRAMS_PLUS_VIRTUAL
                                    };
            // The second argument separates the normal-slot calculator from the virtual one.
            // MaximumPrograms uses the first and MaxVirtualProgramCount uses the second.
            SlotCalculator = new ProgramCalculator(this, false);
            VirtualCalculator = new ProgramCalculator(this, true);
            Accessories = new FuseAccessories();
            PowerBands = PowerBands.All;
        }
    }
}
