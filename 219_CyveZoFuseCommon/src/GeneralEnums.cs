
/*
 * Declares the fitting, device, ear, coupler, curve and window-state enumerations used across the
 * program. Most count from 0 in order. DeviceOptions and DialogImages use single-bit values, and
 * EarSide has BOTH_EARS as the sum of its two sides.
 */
namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Adult to Teen take 0 to 3 implicitly, so None = 4 continues the run and the values stay
    /// contiguous up to HIMatch at 17.
    /// </summary>
    public enum ClientFittingMode
    {
        Adult,
        Baby,
        School,
        Teen,
        None = 4,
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
        CyveZoGuideNaida = 16,
        HIMatch = 17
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

    /// <summary>
    /// The first three members take 0 to 2 and Unknown sits at -1. HardCase = 3 resumes the count,
    /// so the range 0 to 12 has no gap.
    /// </summary>
    public enum CouplerTypes { InsertionGain, TwoCCGain, Coupler_OES, Unknown = -1, HardCase = 3, Clinical = 4, Standard = 5, MSG = 6, Muller = 7, TwoCC2553 = 8, HA7_HA1 = 9, HA2_ = 10, CouplerOpen = 11, CouplerClosed = 12 }

    public enum CurveCompressionMode
    {
        WDRC,
        SemiLinear,
        Linear,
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
        PureTone50dBInputLevelCurveForNAL = 100,
        PureTone50dBInputLevelCurveForNL2 = 101,
        SoundOnSoundPureToneCurveInputLevel50 = 102,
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
        AidedMasked,
        BoneConductionDB,
        AllCurveTypes,
        AllHeaderCells,
        Nominal,
        Custom,
        ModelNormal,
        ModelSimulated,
        SPLCountour
    }

    /// <summary>
    /// DataServiceUtility casts these to int and passes them to ServiceController.ExecuteCommand.
    /// </summary>
    public enum DataServiceCustumCommands : int
    {
        StopLogging = 128,
        StartLogging = 129
    }

    public enum DeviceSaveOptions { Host, Instrument, Both }

    public enum DeviceOptions
    {
        None = 0x00,
        VC = 0x01,
        DAI = 0x02,
        Telecoil = 0x04,
        PushButton = 0x08,
        TSG = 0x0100,
        AVC = 0x0200,

        /// <summary>
        /// The six bits add without carries, so All is 0x030F, the same as OR-ing them. HasDaiWires
        /// and the later values lie outside All.
        /// </summary>
        All = PushButton + Telecoil + DAI + VC + TSG + AVC,
        HasDaiWires = 0x0400,
        Isocoupler_Available = 0x0800,
        Program4 = 0x1000,
        BTE = 0x2000,
        Reciever = 0x4000
    }

    /// <summary>
    /// NoImage is 1, not 0, so an unset DialogImages field holds 0, which has no name.
    /// </summary>
    public enum DialogImages { NoImage = 0x01, Information = 0x02, Warning = 0x04, Question = 0x08, Error = 0x010 }

    public enum EarPiece
    {
        FoamTip,
        OwnMold,
    }

    public enum EarSide
    {
        NO_EARS = 0,
        LEFT_EAR = 1,
        RIGHT_EAR = 2,
        /// <summary>
        /// BOTH_EARS is LEFT_EAR | RIGHT_EAR (1 | 2). ArgumentValidator.VerifySingleEarSide rejects
        /// NO_EARS and BOTH_EARS but lets HardWire (4) through.
        /// </summary>
        BOTH_EARS = 3,
        HardWire = 4
    }

    public enum EnvironmentListType
    {
        INCLUDES,
        EXCLUDES,
    }

    /// <summary>
    /// These have the same names as the ExpressFit members of ConnectionWindowState, but they are
    /// numbered 0 to 3 here and 5 to 8 there, so convert by name. A cast would map ExpressFitFull
    /// (0) to Simulate.
    /// </summary>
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
        DeviceUpgrade,
        DeviceDowngrade,
    }

    public enum EVFTType { Undefined, Volume, PNR }
}
