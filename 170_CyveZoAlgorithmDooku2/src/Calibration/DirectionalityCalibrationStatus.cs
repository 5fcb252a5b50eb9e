/*
 * Pairs a free-text calibration message with a status code, and defines those codes.
 */
namespace CyveZo.Algorithm.Dooku2.Calibration
{
    public class DirectionalityCalibrationStatus
    {
        public string Message;
        public DirectionalityCalibrationStatusCode Code;
    }

    /// <summary>
    /// The sign carries meaning: negative values name failures, zero means not started, and
    /// positive values name passed checks up to overall success at 10.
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
        /// <summary>
        /// Zero is also the default of the Code field, so a new status reads as not started.
        /// </summary>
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
        CalibrationSuccessfull = 10,

    }
}
