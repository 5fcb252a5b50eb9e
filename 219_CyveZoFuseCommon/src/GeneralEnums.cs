
namespace CyveZo.Fuse.Common
{
    public enum ClientFittingMode
    {
        Adult,
        Baby,
        School,
        Teen,
        None = 4,
        NONE = None,
        Off = None,
        Classic = 5,
        Advanced = 6,
        SOLUS = 7,
        BUILTUP_OPEN = 8,
        BUILTUP_VENTED = 9,
        BUILTUP_PROFORMA = 10,
        Infant = 11,
        Toddler = 12,
        Preschool = 13,
        EVFT = 14,
        Pediatric = 15,
        CyveZoGuideNaida = 16
    }

    /// <summary>
    /// A device's calibration (its power and whether it is fitted open or closed), as the
    /// product data names it.
    /// </summary>
    public enum CalibrationModes
    {
        NormalPowerOpen,
        NormalPowerClosed,
        HighPowerOpen,
        HighPowerClosed,
        LowPowerLowNoiseOpen,
        LowPowerLowNoiseClosed
    }

    /// <summary>
    /// The form factor a product's data names (receiver-in-the-ear, as the reconfiguration
    /// advice asks).
    /// </summary>
    public enum FormFactorTypes
    {
        RIE
    }

    public enum CommunicationInterfaceType { Wired, Wireless }

    public enum CouplerTypes { InsertionGain, TwoCCGain, Coupler_OES, TwoCC = TwoCCGain, Coupler2cc = TwoCCGain, HA1 = TwoCCGain, DSL = Coupler_OES, RealEar = InsertionGain, Unknown = -1, None = Unknown, HardCase = 3, Clinical = 4, Standard = 5, MSG = 6, Muller = 7, TwoCC2553 = 8, HA7_HA1 = 9, HA2_ = 10 }

    public enum CurveCompressionMode
    {
        WDRC,
        SemiLinear,
        Linear,
        Nonlinear = WDRC,
        Compressed = WDRC,
        LinearIO = Linear,
        Standard = WDRC
    }

    public enum CurveTypes
    {
        Undefined,
        AirConduction,
        AirConduction_Masked,
        BoneConduction,
        BoneConduction_Masked,
        UCL,
        MCL,
        LDL,
        Response,
        Gain,
        MPO,
        CR,
        MSG,
        MaxGain,
        DFS,
        Offset,
        InSituAirConduction,
        Tsg,
        TubeCalibration,
        REUR,
        REIR,
        Target,
        RECD,
        REUG,
        DisplayMPO,
        InSituUCL,
        HearingArea,
        SpeechWR,
        Unknown = Undefined,
        AirConductionInSitu = InSituAirConduction,
        LoudnessDiscomfort = LDL,
        LoudnessDiscomfortInSitu = InSituUCL,
        MostComfortable = MCL,
        ACAudiogram = AirConduction,
        BCAudiogram = BoneConduction,
        THRESHOLD = AirConduction,
        UNCOMFORTABLE = UCL,
        ACTarget = Target,
        Targets = Target,
        REMTarget = Target,
        NAL_NL2 = Target,
        InsertionGain = Gain,
        MPOCurve = MPO,
        OutputCurve = Response,
        RESPONSE_AFTER_REAR = Response,
        RemAirCond = AirConduction,
        RemBoneCond = BoneConduction,
        MEASURED_RECD = RECD,
        MEASURED_REUG = REUG,
        None = Undefined,
        HorizontalLine = Undefined,
        Retspl = Offset,
        BoneConductionReference = Offset,
        PresentationLevel = Offset,
        CaCouplerCorr = Offset,
        CorfigCorrectionCurve = Offset,
        NaturalEarInputPoint = Offset,
        SoundOnMicrophoneOutputInputLevel50 = BoneConduction,
        PureTone50dBInputLevelCurveForNAL = 100,
        PureTone50dBInputLevelCurveForNL2 = 101,
        SoundOnSoundPureToneCurveInputLevel50 = 102,
        InSituAC = InSituAirConduction,
        WR = SpeechWR,
        RECDRaw = RECD,
        REUGRaw = REUG,
        FittingRuleOffsets = Offset,
        NotApplicable = Undefined,
        MPOGain = 103,
        OE86db,
        TargetMPO,
        Estimated,
        Estimated_InSitu,
        Compression,
        DisplayMaxOutput,
        FineTuning_nHLToeHL,
        FrequencyGain,
        MAX,
        MaxSoundGainClamping,
        NormalizationOffset,
        Form,
        FormSub,
        FormFrames,
        AidedThreshold,
        AidedMasked
    }

    /// <summary>
    /// Custom service command codes; must stay within 128 to 255 to be sent with
    /// ServiceController.ExecuteCommand.
    /// </summary>
    public enum DataServiceCustumCommands : int
    {
        StopLogging = 128,
        StartLogging = 129
    }

    public enum DeviceSaveOptions { Host, Instrument, Both }

    public enum DeviceOptions
    {
        /// <summary>
        /// Flag values; TSG and AVC skip 0x10 to 0x80.
        /// </summary>
        None = 0x00,
        VC = 0x01,
        DAI = 0x02,
        Telecoil = 0x04,
        PushButton = 0x08,
        TSG = 0x0100,
        AVC = 0x0200,

        /// <summary>
        /// All is the sum of every flag (0x030F); a new flag must be added here too.
        /// </summary>
        All = PushButton + Telecoil + DAI + VC + TSG + AVC,
        Dai = DAI,
        DynamicAdaptiveImpulseNoiseReduction = DAI,
        Tel = Telecoil,
        VolumeControl = VC,
        SupportsTSG = TSG,
        AnalogVC = AVC,
        HasDaiWires = 0x0400,
        Isocoupler_Available = 0x0800,
        Program4 = 0x1000
    }

    /// <summary>
    /// Flag-style values starting at 1, so no member equals 0.
    /// </summary>
    public enum DialogImages { NoImage = 0x01, Information = 0x02, Warning = 0x04, Question = 0x08, Error = 0x010 }

    public enum EarPiece
    {
        FoamTip,
        OwnMold,
    }

    public enum EarSide
    {
        /// <summary>
        /// Bit values: BOTH_EARS is 3, LEFT_EAR | RIGHT_EAR.
        /// </summary>
        NO_EARS = 0,
        LEFT_EAR = 1,
        RIGHT_EAR = 2,
        BOTH_EARS = 3,
        None = NO_EARS,
        Left = LEFT_EAR,
        Right = RIGHT_EAR,
        Both = BOTH_EARS,
        Undefined = NO_EARS,
        NONE = NO_EARS,
        NoSide = NO_EARS,
        NotSet = NO_EARS,
        UnDefined = NO_EARS,
        Unknown = NO_EARS,
        Binaural = BOTH_EARS,
        HardWire = 4
    }

    public enum EnvironmentListType
    {
        INCLUDES,
        EXCLUDES,
        EnvironmentExclude = EXCLUDES
    }

    public enum ExpressFitWindowState
    {
        ExpressFitFull,
        ExpressFitNoCalibration,
        ExpressFitNoAutoREM,
        ExpressFitBasic
    }

    public enum DeviceUpdateNeeded
    {
        None,
        Minor,
        Major,
        NotSupported,
    }

    public enum EVFTType { Undefined, Volume, PNR }
}
