using System.Linq;

namespace CyveZo.Algorithm.Dooku3.Calibration
{
    /// <summary>
    /// Status codes split by sign: negative values are failures, zero is the initial state and
    /// positive values are passed checks up to CalibrationSuccessfull. Numbers are given
    /// explicitly, so they stay fixed if members are reordered, but adding a member needs a unique
    /// value. Most failures pair with a success code on the other side of zero, for example
    /// DeadRearMicrophone -7 and RearMicrophoneOK 4, though the magnitudes differ, so one cannot be
    /// derived from the other by negation. A check such as code &lt; 0 identifies any failure,
    /// including FileImportError at -17, the lowest value. CalibrationSuccessfull at 10 is the
    /// highest value, so code == 10 alone signals full success rather than code &gt; 0, since every
    /// positive value up to 9 marks only one passed check. FileImportError through
    /// FirmwareStartFailed have no positive counterpart.
    /// </summary>
    public enum DirectionalityCalibrationStatusCode
    {
        /// <summary>
        /// Something with the calibration files did not work
        /// </summary>
        FileImportError = -17,
        /// <summary>
        /// General error in the PC software
        /// </summary>
        GeneralPCSoftwareError = -16,
        /// <summary>
        /// Something con not be configured in the firmware
        /// </summary>
        FirmwareConfigurationError = -15,
        /// <summary>
        /// The firmware could not be started
        /// </summary>
        FirmwareStartFailed = -14,
        /// <summary>
        /// The firmware did not complete the calibration
        /// </summary>
        FirmwareTimedOut = -13,
        /// <summary>
        /// The recorded sound level is too high
        /// </summary>
        SoundLevelToHigh = -12,
        /// <summary>
        /// The recorded sound level is too low
        /// </summary>
        SoundLevelToLow = -11,
        /// <summary>
        /// Overflow in DSF report
        /// </summary>
        OverFlowInDSPFDrep = -10,
        /// <summary>
        /// Overflow in the DSF impulse test
        /// </summary>
        OverFlowInDSPFDimp = -9,
        /// <summary>
        /// Overflow in the DSF measure
        /// </summary>
        OverFlowInDSPFDmag = -8,
        /// <summary>
        /// Rear microphone too deaf
        /// </summary>
        DeadRearMicrophone = -7,
        /// <summary>
        /// Front microphone too deaf
        /// </summary>
        DeadFrontMicrophone = -6,
        /// <summary>
        /// We are not sure, no use in calibration doc code
        /// </summary>
        OptimalFilterUnstable = -5,
        /// <summary>
        /// We are not sure, no use in calibration doc code
        /// </summary>
        DenominatorCoefficientsOutOfRange = -4,
        /// <summary>
        /// We are not sure, no use in calibration doc code
        /// </summary>
        OptimalFilterOutsideTolerance = -3,
        /// <summary>
        /// PC Software could not fit a filter to the response
        /// </summary>
        PCFilterDesignFailed = -2,
        /// <summary>
        /// PC Software could not scale the numerator properly
        /// </summary>
        NumeratorCoefficientsScalingFailed = -1,
        /// <summary>
        /// Initial state, calibration is ready to start
        /// </summary>
        CalibrationNotStarted = 0,
        /// <summary>
        /// Filter state, with no overflow in DSPFDrep
        /// </summary>
        NoOverFlowInDSPFDrep = 1,
        /// <summary>
        /// Filter state, with no overflow in DSPFDimp
        /// </summary>
        NoOverFlowInDSPFDimp = 2,
        /// <summary>
        /// Filter state, with no overflow in DSPFDmag
        /// </summary>
        NoOverFlowInDSPFDmag = 3,
        /// <summary>
        /// Rear microphone OK
        /// </summary>
        RearMicrophoneOK = 4,
        /// <summary>
        /// Front microphone OK
        /// </summary>
        FrontMicrophoneOK = 5,
        /// <summary>
        /// The optimal filter obtained is stable, no use in calibration doc code
        /// </summary>
        OptimalFilterIsStable = 6,
        /// <summary>
        /// The denominator is inside range, no use in calibration doc code
        /// </summary>
        DenominatorCoefficientsInRange = 7,
        /// <summary>
        /// Numerator scaling OK
        /// </summary>
        NumeratorCoefficientsScalingOK = 8,
        /// <summary>
        /// The filter obtained is inside tolerance, no use in calibration doc code
        /// </summary>
        OptimalFilterInsideTolerance = 9,
        /// <summary>
        /// The calibration has successfully ended. The FDC files should be copied from the device and registered.
        /// </summary>
        CalibrationSuccessfull = 10
    }
}
