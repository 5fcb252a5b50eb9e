/*
 * Declares the enumerations shared across the fitting code: device, dongle and instrument states,
 * fitting modes and rules, gain and input-level choices, navigation ids, dialog results and
 * Satisfy durations. Most take implicit values by position, so their order is their value and a
 * member of 0 is what a default field holds. Others pin explicit numbers that carry a level, a
 * count or a single bit. Bit-valued enums, marked [Flags] or not, combine with bitwise OR and are
 * tested with AND. Their composite members are ORs of the single-bit members. The System import
 * serves the [Flags] attribute.
 */
using System;

namespace CyveZo.Fuse.Common
{
    public enum FitPageViewMode
    {
        // Graphical View Modes (SCRUM 1121)
        GainView = 0,
        OutputView = 1,
        TsgHLView = 2,
        TsgDBSPLView = 3,
        InputOutPut = 4
    }
    /// <summary>
    /// Standard is 0, so a default-initialised field reads as Standard, not as an unset depth.
    /// </summary>
    public enum FittingDepth
    {
        Standard,
        Deep,
        Shallow,
    }
    /// <summary>
    /// LED colour and blink states and connection stages share one implicit sequence from
    /// GreenSolid at 0 to BlinkingPurpleA at 13, so a value alone does not say which kind it is.
    /// </summary>
    public enum FittingDongleStatus
    {
        GreenSolid,
        GreenSlowBlink,
        GreenFastBlink,
        RedBlink,
        LedOff,
        Idle,
        NotConnected,
        DetectingNahDspo,
        DetectedDevice,
        FirmwareReadWriteAction,
        ConnectedHicHip,
        BlueDefault,
        Purple,
        BlinkingPurpleA
    }

    /// <summary>
    /// Members are single positional values, not bits, so Binaural and ProgrammingMode cannot be
    /// held in one value; a default field is SimulationMode.
    /// </summary>
    public enum FittingMode
    {
        SimulationMode,
        ProgrammingMode,
        ToolMode,
        Catalog,
        Binaural,
        Monaural,
        SingleSided,
        Run,
        Fitting,
        Http,
        NormalFittingMode,
        StaggTarget,
        Industry
    }

    /// <summary>
    /// Positional values 0 to 8, so inserting a rule anywhere but the end renumbers every rule
    /// after it.
    /// </summary>
    public enum FittingRuleTypes
    {
        AudioPlus,
        DSL,
        NAL,
        NAL_RP,
        BAFA,
		NAL_NL2,
		DSLV5_Adult,
		DSLV5_Pediatric,
		NAL_NL2_Pediatric
    }

    /// <summary>
    /// Used as the CallbackID of ProgressHandler, which lets a listener tell ProgressUpdate apart
    /// from attach, disconnect and DFS phase notices.
    /// </summary>
    public enum FittingSystemEvents
    {
        DeviceDisconnected,
        DeviceAttached,
        ProgressUpdate,
        BatteryLevelLow,
        DFSInitializing,
        DFSFinalizing,
        DFSAborting,
        DeviceRead,
        InitialFit
    }

    public enum FuseAccessoryType : int
    {
        SAS = 0,
        RemoteControl = 1,
        BTB = 2,
        SpouseMicrophone = 3,
        BLE = 4,
        Hub = 5,
        HEARING_TYPE = 6,
        /// <summary>No accessory type: an accessory filter that lets every type through.</summary>
        None = 7
    }

    /// <summary>
    /// Each non-zero member is its own bit in a short, so reasons combine, e.g. DoNotBoot | LowBat
    /// is 144, and BootOk (0) means no bit is set; without [Flags], ToString of a combined value
    /// prints the number.
    /// </summary>
    public enum FuseDoNotBootFlag : short
    {
        BootOk = 0,
        FinalProgramming = 1,
        DfsCalibration = 2,
        DeviceUpdate = 4,
        IllegalValue = 8,
        DoNotBoot = 16,
        Framework = 32,
        DoNotBootAutoAdj = 64,
        LowBat = 128,
        CorruptGattDB = 256
    }
    /// <summary>
    /// Each value equals the number in its name, so (int)GainHandle14 is 14; listing them largest
    /// first does not change their values, and Undefined is 0.
    /// </summary>
    public enum GainHandleSizes
    {
        Undefined = 0,
        GainHandle17 = 17,
        GainHandle14 = 14,
        GainHandle12 = 12,
        GainHandle10 = 10,
        GainHandle9 = 9,
        GainHandle8 = 8,
        GainHandle7 = 7,
        GainHandle6 = 6,
        GainHandle4 = 4,
        GainHandle3 = 3,
        GainHandle2 = 2,
    }
    public enum GainHandleTypes
    {
        Undefined = 0,
        Min,
        Mid,
        Max
    }
    public enum GainType
    {
        REIG = 0,
        REAG,
        CouplerGain_2cc,
        EarSimulatorGain
    }

    /// <summary>
    /// Repeats GainType's four kinds in the same order with values 0 to 3, so a cast between the
    /// two keeps the meaning.
    /// </summary>
    public enum GainTypes
    {
        REIG = 0,
        REAG,
        _2CCCoupler,
        EarSimulator,
    }

    /// <summary>
    /// Stored as a short with Male 0 and Female 1; NAL_NL2_Gender puts Unknown at 0, so a plain
    /// cast between the two shifts each gender by one.
    /// </summary>
    public enum GenderEnum : short
    {
        Male = 0,
        Female = 1
    }

    public enum HostObjectTypes
    {
        FittingData_Left,
        FittingData_Right,
        QuestionaireData,
        OtherData,
        JournalData
    }
    /// <summary>
    /// The first twelve members take implicit values 0 to 11 and ModelIdentifier continues at 12
    /// explicitly; inserting a member above it would give two members the same number.
    /// </summary>
    public enum IdentificationInfo
    {
        TDIId,
        CDIId,
        ProductId,
        DeviceName,
        SerialNumber,
        FittingSide,
        DetectedSide,
        DateModified,
        Options,
        PrivateLabel,
        NetworkAddress,
        OtherNetworkAddress,
        ModelIdentifier = 12,
        ProductString = 13,
        ProgramPhase = 14,
        WirelessProtocol = 15,
        MasterId = 16,
        DateCommissioned = 17
    }

    public enum InSituToneMode
    {
        PureTone = 0,
        WarbleTone = 1
    }

    public enum InfoSpaceParameterTypes
    {
        AidQuantities,
        FittingDepth,
        AdultChild,
        NAL_NL2_Gender,
        Limits,
        MicPositions,
        Orientations,
        Channel,
        AgeInMoths,
        NL2Language,
        ClientFittingMode,
        PowerBands,
        AudiogramTransducer,
        AudiogramMeasurementMethod,
        AudiogramMeasuredIn,
        SatisfyPerDay,
        SatisfyDurationPeriod,
        AudiogramUsingInsitu,
        TargetPercentage
    }

    /// <summary>
    /// Each level's value is its dB figure, so (int)DB65 is 65; Undefined is 0 and AllInputLevels
    /// takes -1, a value no real level uses.
    /// </summary>
    public enum InputLevels
    {
        Undefined = 0,
        DB50 = 50,
        DB65 = 65,
        DB70 = 70,
        DB80 = 80,
        DB90 = 90,
        AllInputLevels = -1,
    }

    /// <summary>
    /// Every member is its own bit, so one result can carry a choice per ear, e.g.
    /// FitLeftUsingInsitu | FitRightUsingConventional is 192; test each choice with HasFlag or a
    /// bitwise AND.
    /// </summary>
    [Flags]
    public enum InsituWarningDialogResults : int
    {
        None = 0,
        Remeasure = 1,
        ImportThresolds = 2,
        Continue = 4,
        ExtendedWarningAcknowledged = 8,
        ExtendedWarningNotAcknowledged = 16,
        FitLeftUsingConventional = 32,
        FitRightUsingConventional = 64,
        FitLeftUsingInsitu = 128,
        FitRightUsingInsitu = 256,
        ImportThresoldsLeftUsingPreviousInsitu = 512,
        ImportThresoldsRightUsingPreviousInsitu = 1024,
        ImportThresoldsLeftUsingConventional = 2048,
        ImportThresoldsRightUsingConventional = 4096
    }

    /// <summary>
    /// Non-zero members are single bits, though the enum is not marked [Flags]; statuses still OR
    /// together, e.g. FreshInstrument | SimulationActive is 33, and OK (0) means none is set.
    /// </summary>
    public enum InstrumentStatus
    {
        OK = 0,
        FreshInstrument = 1,
        DoNotBootFlagSet = 2,
        ClientMismatch = 4,
        BinauralEnvironmentMisMatch = 8,
        FittedToUserSettings = 16,
        SimulationActive = 32,
        ConnectedReadSuccess = 64,
        InvalidPin = 128,
        FittingLocked = 256
    }

    /// <summary>
    /// Undefined is -1 and Stop is 0, after which members count up implicitly to FlightModeStart at
    /// 17, so a default value is Stop.
    /// </summary>
    public enum LEDTypes
    {
        Undefined = -1,
        Stop = 0,
        VolumeChange,
        VolumeLimit,
        Status1,
        Status2,
        Status3,
        Status4,
        StatusAutoPhone,
        StatusStreaming,
        Program1,
        Program2,
        Program3,
        Program4,
        ProgramAutoPhone,
        ProgramStreaming,
        LowBatteryWarning,
        NormalStart,
        FlightModeStart
    }

    public enum LaunchMethodEnum
    {
        Noah,
        Standalone,
        Disconnected,
        Noah4,
        Noah4Transparent
    }

    public enum Limits
    {
        Off = 0,
        WideBand,
        MultiChannel,
    }

    public enum LinqActiveRecordState
    {
        False = 0,
        True = 1
    }

    public enum LoadOverrideType : int
    {
        DifferentProductID = 0
    }
    public enum MFISupportLevel
    {
        NoSupport, LimitedSupport,
    }

    public enum MPO_Type
    {
        RESR = 0,
        SSPL = 1,
    }

    /// <summary>
    /// Undefined takes -1, which leaves 0 to PureToneAudiometry, so a default field reads as
    /// pure-tone audiometry, not as undefined.
    /// </summary>
    public enum MeasurementMethod
    {
        Undefined = -1,
        PureToneAudiometry,
        ABRToneBurst,
        Other
    }

    /// <summary>
    /// Single buttons are bits from 0x01 up to 0x10000, and the composites are their ORs, e.g.
    /// YesNo 0x30 is Yes 0x10 | No 0x20 and DetectedFitted 0x480 is Detected 0x400 | Fitted 0x80.
    /// </summary>
    [Flags]
    public enum MessageBoxButtonOptions
    {
        Unknown = 0x00,
        Cancel = 0x01,
        Retry = 0x02,
        Continue = 0x4,
        Connect = 0x08,
        Yes = 0x10,
        No = 0x20,
        Selected = 0x40,
        Fitted = 0x80,
        OK = 0x100,
        Replace = 0x200,
        Detected = 0x400,
        TryAgain = 0x800,
        SkipCalibration = 0x1000,
        Instrument = 0x2000,
        YesNo = 0x30,
        SelectedFitted = 0xC0,
        RetryCancel = 0x03,
        ContinueCancel = 0x05,
        DetectedFitted = 0x480,
        OKCancel = 0x101,
        CustomAction1 = 0x4000, // 0x100 << 6
        CustomAction2 = 0x8000, // 0x100 << 7
        CustomAction3 = 0x10000 // 0x100 << 8
    }

    public enum MicPositions
    {
        UndisturbedField = 0,

        HeadSurface = 1,
    }

    public enum MultiButtonTypes
    {
        None,
        Milano,
        Berlin
    }
    public enum NAL_NL2_Experience
    {
        Experienced,
        NewUser
    }

    public enum NAL_NL2_Gender
    {
        Unknown,
        Male,
        Female
    }

    /// <summary>
    /// Shares names with Tubings but not values: here Libby4 is 0 and _13 is 2, while Tubings puts
    /// _13 at 4, so a cast between them changes the tubing.
    /// </summary>
    public enum NAL_NL2_Tubing
    {
        Libby4,
        Libby3,
        _13,
        ThinTube,
        RITC,
        NONE,
    }

    public enum NL2Language
    {
        NonTonal,
        Tonal,
    }

    /// <summary>
    /// Data takes -1 so that Start is 0; Undefined sits at 23, between the earlier pages and the
    /// ids from 24 up, so it is not the highest value.
    /// </summary>
    public enum NavigationIDs : int
    {
        Data = -1,
        Start = 0,
        PatientData = 1,
        Select = 2,
        Fit = 3,
        Summary = 4,
        Audiograms = 5,
        Speech = 6,
        RECD = 7,
        REUG = 8,
        CouncelingAudiogram = 9,
        Insitu = 10,
        CouncelingHLSIM = 11,
        WirelessAccessory = 12,
        WirelessBLE = 13,
        GainAdjustMent = 14,
        Features = 15,
        EVFT2 = 16,
        PhysicalProperties = 17,
        TextBasedSolutions = 18,
        TSG = 19,
        BeepsAndVC = 20,
        Satisfy = 21,		
        DataLogging = 22,
        Undefined = 23,
        // Talrelio's (001) pages and entries that no other version here names.
        ADLControlPanel = 24,
        ChangeWirelessPairStatus = 25,
        ChooseProduct = 26,
        ControlPanel = 27,
        CyveZoLinkiPhone = 28,
        DA_AudiogramCounseling = 29,
        DeviceConnection = 30,
        EnvironmentsExpressFit = 31,
        ExportLoadFitting = 32,
        MidTestPage = 33,
        MyPreferences = 34,
        PatientWris = 35,
        RunFitting = 36,
        SelectFForT = 37,
        SelectSub_RecdLeftSide = 38,
        SelectSub_RecdRightSide = 39,
        Settings = 40,
        Showroom = 41,
        SpeechMapsPage = 42,
        StdSelectF = 43,
        Volume = 44,
        VolumeCtrlPage = 45,
        WirelessBroadcast = 46,
        WirelessCallano = 47,
        WirelessHearingAid = 48,
        WirelessPairing = 49
    }

    /// <summary>
    /// NavSeperator is 0, so a default NavigationType is a separator, not None, which is 7.
    /// </summary>
    public enum NavigationType
    {
        NavSeperator = 0,
        NavPatientData = 1,
        NavData = 2,
        NavDataTools = 3,
        NavPage = 4,
        NavSubPage = 5,
        NavDialog = 6,
        // Talrelio's (001) entry kinds that no other version here names.
        None = 7,
        GainAdjustment = 8,
        WebSite = 9,
        PatientInfoButton = 10,
        ToolsOpenToolWindow = 11,
        TalrelioComponentButton = 12
    }

    public enum NotifierTypes
    {
        WNRToTSG,
        TSGToWNR,
        FLToTSG,
        TSGToFL,
        FLAndWNRToTSG,
        FLToInitFreeAndTSG,
        FLToInitFree, //To call InitialFree module
        InitFreeToFL,//To be called on the apply button of InitialFree Module
        MultiButtonProgram//This is to call Multi button program
    }
    public enum OperationEnums : int
    {
        None = 0,
        ReadHearingInstrument = 1,
        LoadFromNoah = 2,
        PerformInitialFit = 3,
        AdjustClientFittingMode = 4,
        RecalculateFrequentEnvironments = 5,
        ClosingJALLERIX = 6,
        SelectHI = 7
    }

    public enum OptionalDeviceUpdateOptions
    {
        DeviceUpdateNotRequired,
        DeviceUpdateRequested,
        DeviceUpdateIgnoredBackUpSession,
        DeviceUpdateIgnoredCannotConnect,
        DeviceUpdateIgnoredCanConnect
    }

    /// <summary>
    /// Values are indices, not degrees: _45 is 1.
    /// </summary>
    public enum Orientations
    {
        _0 = 0,
        _45 = 1,
    }

    /// <summary>
    /// Right is 0 and Left is 1, so a default value reads as Right rather than Unassigned.
    /// </summary>
    public enum PairedState
    {
        Right = 0,
        Left = 1,
        Unassigned = 2
    }

    public enum ParameterSource
    {
        Preference,
        Session
    }

    /// <summary>
    /// These are single codes, not bits: ImportFromNoah 0x03 has the bits of ReconnectRequested and
    /// OpenRemModule together, so a HasFlag or AND test on either of those also matches it.
    /// </summary>
    public enum PediatricDialogResults
    {
        None = 0,
        ReconnectRequested = 0x01,
        OpenRemModule = 0x02,
        ImportFromNoah = 0x03
    }

    public enum PediatricFitShowMode
    {
        ModeRecommended = 0,
        ModeChange = 1,
        ModeRefit = 2
    }

    /// <summary>
    /// ITESolo's explicit 5 equals its implicit position, so the first five members keep 0 to 4 and
    /// the rest run on to DefaultEnhanced at 10.
    /// </summary>
    public enum PediatricHIFeatures
    {
        StandardBeeps,
        WirelessBeeps,
        ManualProgramSwitch,
        VolumeControl,
        VisualIndications,
        ITESolo = 5,
        Premium,
        OpenParent,
        Essential,
        Enhanced,
        DefaultEnhanced
    }
    public enum PopUpDialogResults
    {
        None = 0,
        RecalculateTargetAndGains = 1,
        RecalculateTarget = 2,
        Calibrate = 3,
        OK = 4,
        Cancel = 5,
        YesApplySettingsAndRefit = 6,
        NoDoNotChangeFitting = 7,
        ReturntoSmartFit = 8
    }

    public enum PopupDialogs
    {
        None,
        AutoRelate,
        ExperienceLevel,
        InSituRecalculate,
        PhysicalProperties,
        ManageProgramNames,
        CounselingAudiogram,
        FrequentEnvironments,
        ConnectionHelp,
        TargetMultiplyer,
        DFS
    }

    /// <summary>
    /// Single bands are the bits 1, 2, 4, 8 and 16 for 50, 65, 70, 80 and 90, and multi-band
    /// members are their ORs, e.g. TwoPowerBands_5080 is 1 | 8 = 9, _7_8_9 is 4 | 8 | 16 = 28 and
    /// All is 31; the last two members take the bits 64 and 128.
    /// </summary>
    public enum PowerBands
    {
        OnePowerBand_50 = 1,
        OnePowerBand_65 = 2,
        OnePowerBand_70 = 4,
        OnePowerBand_80 = 8,
        OnePowerBand_90 = 16,
        TwoPowerBands_5080 = 9,
        ThreePowerBands_507090 = 21,
        ThreePowerBands_506580 = 11,
        Unknown = -1,
        All = 31,
        _6_7 = 6,
        _7_8_9 = 28,
        ThreePowerBands_50658085 = 64,
        Configuration2 = 128
    }

    public enum PreferenceDataType
    {
        ENUM,
        BOOL,
        STRING,
        INT,
    }

    public enum ProductSelectionDisplayMode
    {
        Visible,
        DisplayOnConnect,
        DoNotConnect,
        DoNotDisplay,
        List = 4
    }

    public enum ProgramPresetMode
    {
        Offline = 0,
        Normal,
        AutoProgram,
        Online,
        Custom,
        OmniCustom,
        Accessory,
        Unknown
    }

    /// <summary>
    /// Each restriction is a separate bit, so several can be reported at once, e.g. MaxPrograms |
    /// ReorderedPrograms is 0x21.
    /// </summary>
    public enum ProgramRestrictionType
    {
        None = 0x00,
        MaxPrograms = 0x01,
        CurrentPrograms = 0x02,
        AccessoryName = 0x04,
        NumberOfProgramsAvailable = 0x08,
        TypeOfProgramsAvailable = 0x10,
        ReorderedPrograms = 0x20
    }

    /// <summary>
    /// NoOverride is 0, so an unset value requests no override; the other choices count from 1 to
    /// 4.
    /// </summary>
    public enum ReadOnConnectOverride : int
    {
        NoOverride = 0,
        ReadBoth,
        DoNotRead,
        ReadLeftOnly,
        ReadRightOnly
    }

    public enum RealEarMeasurementType
    {
        Predicted = 0,
        Measured = 1
    }

    public enum ReconfigureStates
    {
        None = 0,
        Current,
        Recommended,
        Noah
    }
    public enum ReferenceCoupler
    {
        HA1,
        HA2
    }

    public enum RemDataType
    {
        Undefined = -1,
        RECD = 0,
        REUG,
        REDD = 2,
        MEDD = 3
    }

    public enum RemDriverType : int
    {
        AuricalPlus = 1312722,
        FreeFitAurical = 6301107,
        Audioscan = 6301108,
        RemUsbDriver_v1_6_6 = 6301109,
    }

    /// <summary>
    /// Sequential codes 0 to 5, not bits, so one value holds one state.
    /// </summary>
    public enum RemStates
    {
        NotAvailable = 0x00,
        Available = 1,
        LeftSideActive = 2,
        RightSideActive = 3,
        HA1On = 4,
        HA2On = 5
    }

    public enum SPDEnumTypes
    {
        PP, FF, EV, BR
    }

    public enum SatisfyCurves
    {
        Start,
        Current,
        EndNone,
        Both,
        Gain,
        MPO,
        EquateAllCurves,
        SatisfyEarGain
    }
    /// <summary>
    /// Each value is a day count written in hex: OneWeek 0x07 is 7, FourWeeks 0x1C is 28 and
    /// SixMonths 0xB6 is 182, so a cast to short gives days directly.
    /// </summary>
    public enum SatisfyDurationDays : short
    {
        OneWeek = 0x07,
        TwoWeeks = 0x0E,
        ThreeWeeks = 0x15,
        FourWeeks = 0x1C,
        TwoMonths = 0x3D,
        ThreeMonths = 0x5B,
        FourMonths = 0x7A,
        FiveMonths = 0x98,
        SixMonths = 0xB6
    }

    /// <summary>
    /// Values are hour counts in hex, from 2 to 16 in steps of two; TenHours 0x0A is 10.
    /// </summary>
    public enum SatisfyPerDayHours : short
    {
        TwoHours = 0x02,
        FourHours = 0x04,
        SixHours = 0x06,
        EightHours = 0x08,
        TenHours = 0x0A,
        TwelveHours = 0x0C,
        FourteenHours = 0x0E,
        SixteenHours = 0x10,
    }

    public enum SatisfySelectedDisplayCurves
    {
        Current,
        End,
        Original
    }
    public enum ServiceRunningStates
    {
        Undefined = -1,
        CannotRun = 0,
        CanRun = 1
    }

    public enum SessionMisMatch
    {
        MonauralToBinaural,
        BinauralToMonaural,
        SelectedFitted,
        DevicesSwapped,
        SerialNumberMismatch,
    }

    /// <summary>
    /// Unknown is 0 and the shell kinds are the bits 16 to 128, so FullShell | HalfShell is 96 and
    /// each kind can be tested with a bitwise AND.
    /// </summary>
    public enum ShellType
    {
        NotITE = 16,
        FullShell = 32,
        HalfShell = 64,
        LowProfile = 128,
        Unknown = 0
    }

    public enum SignalStrength
    {
        NonWireless = 0,
        StrongSignalStrength,
        WeakSignalStrength
    }

    public enum SinglePushButtonTypes
    {
        None,
        Short,
        Long
    }
    public enum SoundDimensionEnum
    {
        SoundCategory = 1,
        SoundFrequency = 2,
        SoundIntensity = 4
    }

    /// <summary>
    /// The values are bits in three groups that line up with SoundDimensionEnum's three dimensions:
    /// category 1 to 16, frequency 32 to 256 and intensity 512 to 4096, so one int can hold a pick
    /// from each group.
    /// </summary>
    public enum SoundDimensionValueEnum
    {
        AllSounds = 1,
        Speech = 2,
        SpeechAndSounds = 4,
        Music = 8,
        Environment = 16,

        AllFrequencies = 32,
        HighFrequencies = 64,
        LowFrequency = 128,
        Broadband = 256,

        AllIntensities = 512,
        SoftSounds = 1024,
        AverageSounds = 2048,
        LoudSounds = 4096
    }

    /// <summary>
    /// One bit per source, from Platform 0x01 to Sales 0x100; there is no zero member, so an empty
    /// set prints as 0.
    /// </summary>
    [Flags]
    public enum SourcePreference : int
    {
        Platform = 0x01,
        Brand = 0x02,
        Market = 0x04,
        Machine = 0x08,
        User = 0x10,
        Temp = 0x20,
        Pediatrics = 0x40,
        Prescribing = 0x80,
        Sales = 0x100
    }

    /// <summary>
    /// The number in each name is not the value: members run 0 to 6 by position, so (int)Normal_65
    /// is 2 and OnLap_69 is 6.
    /// </summary>
    public enum SpeechLevel
    {
        Soft_55 = 0,
        Casual_60,
        Normal_65,
        Raised_70,
        Loud_75,

        OwnVoice_72,
        OnLap_69,
    }

    public enum StimulusTypes
    {
        Speech,
        PureTone,
        Undefined,
        ITU = 3,
        ANSI = 4
    }
    /// <summary>
    /// Values count from 0 at HunderedAnd10 down the list, so a larger value means a lower
    /// percentage: Sixty is 5.
    /// </summary>
    public enum TargetPercentage
    {
        HunderedAnd10,
        Hundred,
        Ninety,
        Eighty,
        Seventy,
        Sixty,
    }

    public enum TargetTypes
    {
        REIG,
        REAG,
    }

    /// <summary>
    /// Defines the required type of the device being used in Test device
    /// Flow.
    /// </summary>
    public enum TestDeviceWindowState
    {
        TestModeNotConnected,
        TestModeConnected
    }
    /// <summary>
    /// Undefined is -1 and the rest are fixed at 0 to 8, so a default value is INSERT_TIP.
    /// </summary>
    public enum Transducer
    {
        Undefined = -1,
        INSERT_TIP = 0,
        INSERT_EARMOLD = 1,
        ABR_TIP = 2,
        ABR_EARMOLD = 3,

        TDH_HEADPHONE = 4,

        LOUDSPEAKERZERODEGREE = 5,

        LOUDSPEAKER45DEGREE = 6,

        LOUDSPEAKER90DEGREE = 7,

        REAL_EAR_SPL = 8,
    }

    public enum Tubings
    {
        NotApplicable = -1,
        Libby4,
        Libby3,
        CFA2Horn,
        CFA3SteppedBore,
        _13,
        _6C5,
        _6C10,
    }

    /// <summary>
    /// Undefined is -1, so a default value is None (0), not Undefined.
    /// </summary>
    public enum VCState
    {
        Undefined = -1,
        None = 0,
        Disabled,
        Enabled,
        Blended,
        NoneBlended
    }

    public enum Vents
    {
        Tight = 0,
        Occluded,
        _1MM,
        _2MM,
        _3MM,
        Open,
    }
}
