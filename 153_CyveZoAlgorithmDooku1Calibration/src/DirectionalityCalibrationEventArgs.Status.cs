/*
 * Declares the types for reporting directionality calibration progress: a handler delegate for
 * calibration message events, a status holder that pairs a message with a code, and enums for
 * status codes, protocol kinds, message kinds and event states.
 */
namespace CyveZo.Algorithm.Dooku1.Calibration
{
    public delegate void DirectionalityCalibrationMessageEvent(object sender, DirectionalityCalibrationEventArgs args);

    public class DirectionalityCalibrationStatus
    {
        /// <summary>
        /// Both fields are public and mutable; a new instance starts with a null message and
        /// CalibrationNotStarted, because that member has the value zero.
        /// </summary>
        public string Message;
        public DirectionalityCalibrationStatusCode Code;
    }

    /// <summary>
    /// Negative values name failures, zero means not started, and positive values name passed
    /// checks up to CalibrationSuccessfull at 10, so testing whether a code is below zero tells
    /// failure from progress.
    /// </summary>
    public enum DirectionalityCalibrationStatusCode
    {
        FileImportError = -17,
        GeneralPCSoftwareError = -16,
        FirmwareConfigurationError = -15,
        FirmwareStartFailed = -14,
        FirmwareTimedOut = -13,
        SoundLevelToHigh = -12,
        SoundLevelToLow = -11,
        OverFlowInDSPFDrep = -10,
        OverFlowInDSPFDimp = -9,
        OverFlowInDSPFDmag = -8,
        DeadRearMicrophone = -7,
        DeadFrontMicrophone = -6,
        OptimalFilterUnstable = -5,
        DenominatorCoefficientsOutOfRange = -4,
        OptimalFilterOutsideTolerance = -3,
        PCFilterDesignFailed = -2,
        NumeratorCoefficientsScalingFailed = -1,
        CalibrationNotStarted = 0,
        NoOverFlowInDSPFDrep = 1,
        NoOverFlowInDSPFDimp = 2,
        NoOverFlowInDSPFDmag = 3,
        RearMicrophoneOK = 4,
        FrontMicrophoneOK = 5,
        OptimalFilterIsStable = 6,
        DenominatorCoefficientsInRange = 7,
        NumeratorCoefficientsScalingOK = 8,
        OptimalFilterInsideTolerance = 9,
        CalibrationSuccessfull = 10
    }

    /// <summary>
    /// Internal, so only code in this assembly can use these protocol kinds.
    /// </summary>
    internal enum ProtocolType
    {
        IadCalibration,
        FmmCalibration,
        Import
    }

    public enum DirectionalityCalibrationMessageType
    {
        Message,
        UserInformation,
        WaitingUserNext,
        WaitingUserText,
        ReadFromDevice
    }

    public enum DirectionalityCalibrationEventState
    {
        Initialized,
        RequiresStartConfirmation,
        RequiresTextInput,
        StartingCalibration,
        ReadyForMatLab,
        Failed,
        Cancelled,
        Completed
    }
}
