namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    /// <summary>
    /// Negative values are failures and positive values are passed checks. Zero means the
    /// calibration has not started.
    /// </summary>
    public enum DirectionalityCalibrationStatusCode
    {
       // ==============================================================
        // Failure of calibration
        // ==============================================================
        /// <summary>
        /// File import has failed (.m file has wrong format)
        /// </summary>
        FileImportError = -17,

        /// <summary>
        /// General PC software exception 
        /// </summary>
        GeneralPCSoftwareError= -16,
        /// <summary>
        /// DSP EDT calibration failed
        /// </summary>
        FirmwareConfigurationError= -15,
        /// <summary>
        /// The actual start in the DSP failed
        /// </summary>
        FirmwareStartFailed= -14,
        /// <summary>
        /// The calibration timed out. Firmware is not responding.
        /// </summary>
        FirmwareTimedOut= -13,
        /// <summary>
        /// The sound level test chosen by operator is incorrect (It was not performed by the DSP firmware)
        /// </summary>
        SoundLevelToHigh= -12,
        /// <summary>
        /// The sound level test chosen by operator is incorrect (It was not performed by the DSP firmware)
        /// </summary>
        SoundLevelToLow= -11,
        /// <summary>
        /// Overflow in DSPFDrep test value
        /// </summary>
        OverFlowInDSPFDrep= -10,
        /// <summary>
        /// Overflow in DSPFDimp test value
        /// </summary>
        OverFlowInDSPFDimp= -9,
        /// <summary>
        /// Overflow in DSPFDmag test value
        /// </summary>
        OverFlowInDSPFDmag= -8,
        /// <summary>
        /// Rear microphone is dead 
        /// </summary>
        DeadRearMicrophone= -7,
        /// <summary>
        /// Front microphone is dead 
        /// </summary>
        DeadFrontMicrophone= -6,
        /// <summary>
        /// FMM optimal fit instability check failed.
        /// </summary>
        OptimalFilterUnstable= -5,
        /// <summary>
        /// FMM Denominator coefficients out of range
        /// </summary>
        DenominatorCoefficientsOutOfRange= -4,
        /// <summary>
        /// FMM Tolerance check failed
        /// </summary>
        OptimalFilterOutsideTolerance= -3,
        
         /// <summary>
        /// PC software unable to design a valid FMM filter
        /// </summary>
        PCFilterDesignFailed= -2,
        /// <summary>
        /// FMM Numerator coefficients not correctly scaled
        /// </summary>
        NumeratorCoefficientsScalingFailed= -1,


        // ==============================================================
        // Successful calibration
        // ==============================================================
        /// <summary>
        ///  Calibration has not yet been started
        /// </summary>
        CalibrationNotStarted= 0,
        /// <summary>
        ///  No overflow in DSPFDrep test value
        /// </summary>
        NoOverFlowInDSPFDrep= 1,
        /// <summary>
        ///  No overflow in DSPFDimp test value
        /// </summary>
        NoOverFlowInDSPFDimp= 2,
        /// <summary>
        ///  No overflow in DSPFDmag test value
        /// </summary>
        NoOverFlowInDSPFDmag= 3,
        /// <summary>
        ///  The rear microphone is functional
        /// </summary>
        RearMicrophoneOK= 4,
        /// <summary>
        ///  The front microphone is functional
        /// </summary>
        FrontMicrophoneOK= 5,
        /// <summary>
        ///  FMM Instability check has passed
        /// </summary>
        OptimalFilterIsStable= 6,
        /// <summary>
        ///  FMM Denominator coefficients OK.
        /// </summary>
        DenominatorCoefficientsInRange= 7,
        /// <summary>
        ///  FMM Numerator coefficients correctly scaled
        /// </summary>
        NumeratorCoefficientsScalingOK= 8,
        /// <summary>
        ///  FMM Tolerance check has passed
        /// </summary>
        OptimalFilterInsideTolerance= 9,
        /// <summary>
        ///  Calibration has been successful
        /// </summary>
        CalibrationSuccessfull = 10
    }
}
