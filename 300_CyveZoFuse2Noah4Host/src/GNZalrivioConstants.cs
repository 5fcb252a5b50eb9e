using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Fuse2.Domain;

namespace CyveZo.Fuse2.Noah4Host;

[SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Not a concern at atm.")]
public static class GNZalrivioConstants
{
    public const string AuricalPlusUsb = "Aurical USB";
    public const string FreefitUsb = "SoundHub";
    public const string _ZalriVioProcessName = "OTO4OMS";

    /// <summary>
    /// Return codes from the measurement server. Success is 1, not 0; 0 is a separate "new /
    /// replace" outcome, so a zero result must not be read as a failure.
    /// </summary>
    public enum OCERValues
    {
        /// <summary>
        /// The command was performed successfully.
        /// </summary>
        OCER_OK = 1,

        /// <summary>
        /// A new / replace command.
        /// </summary>
        OCER_OK_New = 0,

        /// <summary>
        /// A sweep / measurement is already in progress.
        /// </summary>
        OCER_Running = 3,

        /// <summary>
        /// One of the command parameters is not supported. 
        /// For instance, in 'IC_SetTargetCurve', a value bigger than ITC_REIR_R_U was used.
        /// </summary>
        OCER_NotSupport = 4,

        /// <summary>
        /// The MicroCOM server could not communicate with the FreeFit or Aurical® measurement application. 
        /// Make sure that the measurement application is active and that it is connected to the Audiometer unit.
        /// </summary>
        OCER_Communication = 5,

        /// <summary>
        /// An unknown error occurred during processing.
        /// </summary>
        OCER_Other = 6

    }

    /// <summary>
    /// Bit flags for OC_ShowModule. The combined values are ORs of the single bits: 0xC is 0x4 |
    /// 0x8, 0x6 is 0x4 | 0x2, and 0xE is 0x4 | 0x8 | 0x2.
    /// </summary>
    public static class OC_ShowModuleOptions
    {
        public const int ShowGraphInRect = 0x4;
        public const int ShowGraphAndControlPanelInRect = 0xC;
        public const int ShowGraphInRectStartMinimized = 0x6;
        public const int ShowGraphAndControlpanelInRectStartMinimized = 0xe;
        public const int OSC_ShowControls = 0x8;
        public const int OSC_HideControls = 0x1;
    }

    public enum OC_SetProtocolNo_ParamValues
    {
        OnlyProtocol = 1

    }

    #region IMC commands

    /// <summary>
    /// Command codes are grouped by the high nibble. Members without a value count on from the one
    /// before, so IC_GetCSignalTypes is 0x12 and IC_StartMeas is 0x31. Inserting a member shifts
    /// every code after it in that group.
    /// </summary>
    public enum IMCCommands
    {
        OC_SetProtocolNo = 0x01,
        OC_ShowModule,
        IC_GetCSignalLevel = 0x11,
        IC_GetCSignalTypes,
        IC_GetCSignalFreqRange,
        IC_GetCCouplerCodes,
        IC_GetCMeasurementTypes,
        IC_GetCSignalName,
        IC_SetSignalLevel = 0x21,
        IC_SetSignalType,
        IC_SetFreqRange,
        IC_SetCouplerCode,
        IC_SetMeasurement,
        IC_SetTargetCurve,
        IC_ClrCurve,
        IC_ShowSide,
        IC_Calibration = 0x30,
        IC_StartMeas,    // always starts TIG sweep
        IC_StopMeas,
        IC_StoreData,
        IC_EnabledMultipleCurves,
        IC_Reserved = 0xFF,
        IC_OpenRem = 0x100
    }

    /// <summary>
    /// These are bit positions, not masks. A member's mask is 1 shifted left by its value, for
    /// example IST_Warble gives 1 &lt;&lt; 2 = 4.
    /// </summary>
    public enum IC_GetCSignalTypes_SignalNoBitLocations
    {
        IST_Tone = 1,
        IST_Warble,
        IST_NarrNoise,
        IST_TwoTone,
        IST_WhiteNoise,
        IST_PinkNoise,
        IST_SpeechNoise,
        IST_Patient,
        // User definitions are to be sent
        // for every signal no, not only the first in the array
        IST_OEM1 = 0x11,
        IST_OEM2,
        IST_OEM3,
        IST_OEM4,
        IST_OEM5,
        IST_OEM6,
        IST_OEM7,
        IST_OEM8,
        IST_OEM9,
        IST_OEM10,
        IST_OEM11,
        IST_OEM12,
        IST_OEM13,
        IST_OEM14,
        IST_OEM15,
    }

    public enum IC_SetSignalLevel_ValidLevels
    {
        DB45 = 45,
        DB50 = 50,
        DB55 = 55,
        DB60 = 60,
        DB65 = 65,
        DB70 = 70,
        DB75 = 75,
        DB80 = 80,
        DB85 = 85,
        DB90 = 90
    }

    public enum IC_GetCCouplerCodes_TIGCouplerCode
    {
        ICC_RealEar = 1,
        ICC_IEC711,
        ICC_20cc,
        ICC_FreibKK,
        ICC_FreibKKK,
        ICC_User1,
        ICC_User2,
        ICC_User3,
        ICC_User4,
        ICC_User5
    }

    /// <summary>
    /// Each mask is 1 shifted left by the matching value in the bit-locations enum, for example
    /// REIR is 1 &lt;&lt; 3 = 8 and ConcurrentBinauralSupport is 1 &lt;&lt; 12 = 4096. Both enums
    /// have to change together.
    /// </summary>
    public enum IC_GetCMeasurementTypes_MeasurementBitMasks
    {
        REUR = 0b000000000010,
        REAR = 0b000000000100,
        REIR = 0b000000001000,
        REOR = 0b000000010000,
        RESR = 0b000000100000,
        RECD = 0b000001000000,
        ConcurrentBinauralSupport = 0b001000000000000
    }

    public enum IC_GetCMeasurementTypes_MeasurementBitLocations
    {
        REUR = 1,
        REAR,
        REIR,
        REOR,
        RESR,
        RECD,
        ConcurrentBinauralSupport = 0xC,
    }

    /// <summary>
    /// Values from 1 to 10 run in sequence. The binaural and SPL codes start at 0x100, so
    /// ITC_REIR_B_U is 0x106.
    /// </summary>
    public enum TIGCurveTypeCode
    {
        ITC_REUR_L = 1,
        ITC_REUR_R,
        ITC_REAR_L,
        ITC_REAR_R,
        ITC_REIR_L_C,
        ITC_REIR_R_C,
        ITC_Target_L,
        ITC_Target_R,
        ITC_REIR_L_U,
        ITC_REIR_R_U,
        ITC_REAR_L_SPL = 0x100,
        ITC_REAR_R_SPL,
        ITC_REAR_B_SPL,
        ITC_REUR_B,
        ITC_REAR_B,
        ITC_REIR_B_C,
        ITC_REIR_B_U
    }

    public enum IC_SetTargetCurve_ReturnValues
    {
        /// <summary>
        /// Command succeeded, target curve was not shown.
        /// </summary>
        TargetCurveNotShown = 0,
        /// <summary>
        /// Command succeeded and target curve is shown.
        /// </summary>
        TargetCurveShown = 1
    }

    public enum IC_ClrCurve_ReturnValues
    {
        CurveTypeValidAndCurveDeleted = 1,
        CurveTypeNotValid = 4,
        MeasurementRunning = 3
    }

    public enum IC_ShowSide_ParamValues
    {
        ShowLeftSide = 0,
        ShowRightSide = 1

    }

    /// <summary>
    /// The tube-calibration success value is 1, the same as OCER_OK.
    /// </summary>
    public enum IC_Calibration_ReturnValues
    {
        TubeCalibrationStarted = 0x1,   // Note: this is the documented value!
        MeasurementAlreadyRunning = 0x3,
        CouldNotConnectToFreeFit = 0x5,
    }

    public enum IC_StartMeas_ReturnValues
    {
        MeasurementStarted = 1,
        MeasurementAlreadyRunning = 3,
        CouldNotConnectToFreeFit = 5,
    }

    public enum IC_StopMeas_Params
    {
        WaitForCurrentMeasurementToStop = 0,
        StopMeasurementImmediately = 1,
    }

    public enum IC_StoreData_ReturnValues
    {
        MeasurementDataStored = 1,
        MeasurementRunning = 3,
        CouldNotConnectToFreeFit = 5,
        OtherError = 6
    }

    public enum IC_OpenRem_Params
    {
        DisableOpenRemMeasurements= 0,
        EnableOpenRemMeasurements= 0b1,
    }
    public enum IC_OpenRem_ReturnValues
    {
        MeasurementRunning = 0b11,
        CommandSucceeded = 1
    }

    #endregion
}

public enum ModuleCategoryNames
{
    Fitting,
    Measurement,
    Other
}

/// <summary>
/// Each protocol has its own bit, so a protocol set is stored as one OR-ed value.
/// </summary>
[Flags]
public enum ModuleProtocols
{
    Zero = 0b001,
    One = 0b010,
    Two = 0b100,
}
