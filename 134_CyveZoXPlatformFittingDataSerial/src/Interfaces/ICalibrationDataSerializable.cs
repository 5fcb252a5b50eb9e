namespace CyveZo.XPlatform.FittingDataSerializable.Interfaces
{
    /// <summary>
    /// Calibration data that needs to be sent back to the UIC for spectrum analysis calculations.
    /// These are a component of the active product serializable.
    /// </summary>
    public interface ICalibrationDataSerializable
    {
        /// <summary>
        /// Index for calibration values
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Actual calibration value
        /// </summary>
        public string Value { get; set; }
    }
}
