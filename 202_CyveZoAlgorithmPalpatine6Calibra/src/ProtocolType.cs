namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    /// <summary>
    /// The values are set explicitly, from 0 to 3, so that each number stays fixed. The CBAS
    /// variant is 3, after Import, not next to the FMM calibration.
    /// </summary>
    enum ProtocolType
    {
        /// <summary>
        /// Internal Analog Device calibration
        /// </summary>
        IADCalibration = 0,
        
        /// <summary>
        /// FMM calibration
        /// </summary>
        FMMCalibration = 1,

        /// <summary>
        /// Imports the result as if it had run the FMM calibration.
        /// </summary>
        Import = 2,

        /// <summary>
        /// FMM CBAS calibration 
        /// </summary>
        FMMCalibrationCBAS = 3
    }
}
