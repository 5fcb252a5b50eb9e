/*
 * Declares the status, state and option enumerations shared by the fitting code, plus two classes
 * of string constants for feature and property names. Most enums take implicit values counted from
 * 0 in declaration order. That makes the first member the default of a field left unset, and
 * inserting or reordering members renumbers every later one. DirtyFlagMeasurementData is the one
 * set of bit values here that can be combined.
 */
namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// The first five members take 0 to 4 implicitly, so the explicit values from Active = 5
    /// continue the run and all ten values, 0 to 9, are contiguous.
    /// </summary>
    public enum ActiveProductState { None, Connected, Disconnected, Simulated, SimulatedAndOtherSideConnected, Active = 5, Calibrating = 6, DeviceInformationLoadedOnly = 7, Streaming = 8, Faulted = 9 }
    public enum AdultChild { Adult, Child } // per client/device: not a device feature !!!
    public enum AidQuantities { Unilateral, Bilateral }
    /// <summary>
    /// Serenity = 4 follows BTE, which is 3 by implicit count, so the explicit value adds no gap.
    /// </summary>
    public enum AidTypes { CIC, ITC, ITE, BTE, Serenity = 4 }
    public enum AudiogramCurves { AirConduction, BoneConduction, LoudnessDiscomfortLevel }
    public enum AudiometerHeadPhones { TDH4950, InsertPhones }
    /// <summary>
    /// Undefined is -1, so dbHL gets 0 and is the default of an unset field rather than Undefined.
    /// </summary>
    public enum AudiometricMeasurement { Undefined = -1, dbHL, dbeHL, dbnHL }
    /// <summary>
    /// Success is 0 and is the default. The later members are numbered by position, so Unknown is
    /// last and highest.
    /// </summary>
    public enum BackupRestoreStatusMessage
    {
        Success,
        ChannelNotCreated,
        NoDeviceAttached,
        UnknownInstrument,
        DoNotBootFlagSetFinalProgramming,
        DoNotBootFlagSetDfsCalibration,
        CommandFailed,
        BatteryLow,

        // BATTERY_EMPTY - not possible
        Canceled,
        Aborted,
        BackupAbortedFileExists,
        BackupAbortedFreshDevice,           // device hasn't been activated/had wireless run
        BackupInvalidParameters,
        BackupStarted,
        BackupAbortedExportToFile,          // some error happened exporting xml file

        RestoreAbortedFileNotFound,
        RestoreAbortedFileFormat,
        RestoreAbortedDeviceNotFound, 
        RestoreAbortedBadData,
        RestoreInvalidParameters,
        RestoreInvalidDeviceCalibrationSetup,
        Failed,
        RestoreFailed,
        RestoreDataFailed,
        RestoreRoutinesFailed,
        NoData,
        NoFileName,
        DateModified,
        BootFlag,
        WriteFail,
        Unknown
    }

    /// <summary>
    /// Success is 0, so a zero or unset result reads as success, and every failure and update case
    /// has a non-zero value.
    /// </summary>
    public enum CommunicationStatusMessage
    {
        Success,
        ChannelNotCreated,
        InvalidPlatformConfiguration,
        BootChannelFailed,
        NoCommunicationDeviceSelected,
        NoCommunicationDeviceAttached,
        NoDeviceAttached,
        UnknownInstrument,
        DoNotBootFlagSetFinalProgramming,
        DoNotBootFlagSetDfsCalibration,
        DoNotBootFlagSetDeviceUpdateRight,
        DoNotBootFlagSetDeviceUpdateLeft,
        DeviceUpdateNotNeeded,
        DeviceUpdateRightNeeded,
        DeviceUpdateLeftNeeded,
        DeviceUpdateBothNeeded,
        DeviceUpdateNeeded,
        CommandFailed,
        BatteryLow,
        DeviceNotConnected,
        InvalidPinCode,
        UnsupportedDeviceVersion,

        // BATTERY_EMPTY - not possible
        Canceled,
        ProductsCannotBeFitBinaurally,
        Aborted,
        DetectRetry,
        DetectCancel,
        GeneralFailure,
        DriverException,
        ErrorAttachingDevice,
        DeviceCommunicationFail,
        DeviceInBadStateCantRead,
        DeviceMismatch,
        DfsInitIntegrity,
        PairAccessoriesFailed,
        PortError,
        WriteFailed,
        /// <summary>The wireless wizard asked to show while it is showing (253; no version holds it).</summary>
        AlreadyShowing,
    }    

    public enum CompressionSpeed { Slow, Fast, Addaptive }

    public enum ConnectionWindowResults
    {
        Complete,
        Accessories,
        Insitu,
        CloseFittingSoftware,
        ResetToFactory,
        LostConnection
    }

    public enum ConnectionWindowState
    {
        Simulate,
        Connect,
        LostConnection,
        Reconfigure,
        DfsCalibration,
        ExpressFitFull,
        ExpressFitNoCalibration,
        ExpressFitNoAutoREM,
        ExpressFitBasic,
        TestModeNotConnected,
        TestModeConnected,
        ExitFittingSoftware,
        FirmwareReset,
        FactoryReset,
        ExplicitRead,
        AutomaticConnectSaveReadOtherDevice,
        SaveDevicesWinMedTrax
    }

    public enum DAILimit
    {
        None,
        LastOne,
        LastTwo,
        OneAndThree,
        DAI_SLOTS_ACTIVE_PROGRAMS_PLUS_VIRTUAL
    }
    public enum DFSSource { None, Noah, HearingInstrument, NDF, Download}

    public enum DFSStatusCodes
    {
        DFSInitSuccess,
        DFSInitNotInitialized,
        DFSInitAborted,
        DFSInitNoisyF,
        DFSInitNoisyR,
        DFSInitMathError,
        DFSInitWriteLogError,
        DFSInitFailed,
        DFSInitDelayTooLarge,
        DFSInitUnstableDevice,
        DFSInitProblemInOmniModel,
        DFSInitTypeNotSpecified,
        DFSInitNotSynchronized,
        DFSInitLowBatteryOccured,
        DFSDisconnected
    }

    /// <summary>
    /// These form a plain sequence from 0 to 5, not bit values, so members cannot be combined. All
    /// is 0 and is the default.
    /// </summary>
    public enum DirtyFlag
    {
        All,
        Host,
        HI,
        Framework,
        UnSaved,
        ProductUpgradeList
    }

    // these are the WHOLE fitting curves not the gain value
    public enum DirtyFlagMeasurementData
    {
        DF_NONE = 0,
        DF_AUDIOGRAM = 1,
        DF_RECD_LEFT = 2,
        DF_RECD_RIGHT = 4,
        /// <summary>
        /// 6 is 2 | 4, so (flags &amp; DF_RECD_BOTH) != 0 holds when either side is set, while
        /// equality with 6 needs both sides. Without [Flags], a mix such as 2 | 8 prints as 10.
        /// </summary>
        DF_RECD_BOTH = 2 + 4, // left or right 
        DF_REUG_LEFT = 8,
        DF_REUG_RIGHT = 16,
        DF_REUG_BOTH = 8 + 16, // left or right
    };

    public enum ExperienceLevels
    {
        FirstTimeUser = 0,
        ComfortUser = 1,
        ExperienceLinear = 2,
        ExperienceNonLinear = 3,
    }

    /// <summary>
    /// NFGOLO = 7 follows RTG14 at 6, so the explicit values keep the run contiguous from 0.
    /// </summary>
    public enum FactoryGainTypes { UnKnown, FOG, LIN18, LIN20, LIN10, RTG7, RTG14, NFGOLO = 7, NFGOLOMP = 8 }

    public static class FeatureNames
    {
        public const string OceanWaves = "OceanWaves";
        public const string BeachWavesOnRock = "BeachWavesOnRock";
        public const string IdyllicBeach = "IdyllicBeach";
        public const string OceanSurf = "OceanSurf";
        public const string OceanWavesOnShore = "OceanWavesOnShore";
        public const string Brook = "Brook";
    }

    /// <summary>
    /// Some constant names differ from their text: IsEnabled is "Enabled" and ValueList is
    /// "Values", so search by the text when tracing where they are used.
    /// </summary>
    public static class FeaturePropertyName
    {
        public const string IsVisible = "IsVisible";
        public const string IsEnabled = "Enabled";
        public const string Value = "Value";
        public const string ValueList = "Values";
        public const string UpperLimit = "UpperLimit"; // max value
        public const string LowerLimit = "LowerLimit"; // min value

        public const string NaturalSoundOff = "Off";
    }

    public enum FeatureTypes
    {
        None,
        Program,
        Instrument,
        PhysicalProperties,
        ProgramInfoSpace,
        InstrumentInfoSpace,
        EnvCluster,
        CoreJALLERIX,
        ProgramJALLERIX,
        VentConfiguration
    }
}
