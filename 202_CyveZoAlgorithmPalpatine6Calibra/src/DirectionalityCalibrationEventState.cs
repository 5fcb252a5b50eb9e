namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    /// <summary>
    /// Specifies the states of the calibration.
    /// </summary>
    public enum DirectionalityCalibrationEventState
    {
        /// <summary>
        /// Calibration has been initialized.
        /// </summary>
        Initialized,

        /// <summary>
        /// Requires the confirmation by the GUI to proceed with the action.
        /// </summary>
        RequiresStartConfirmation,

        /// <summary>
        /// Requires the user to input some string values in the GUI.
        /// </summary>
        RequiresTextInput,

        /// <summary>
        /// Calibration has started.
        /// </summary>
        StartingCalibration,

        /// <summary>
        /// MATLAB file has been saved to a directory - user can analyze it.
        /// </summary>
        ReadyForMatLab,

        /// <summary>
        /// Calibration failed.
        /// </summary>
        Failed,

        /// <summary>
        /// Calibration has been cancelled.
        /// </summary>
        Cancelled,

        /// <summary>
        /// Calibration has been completed.
        /// </summary>
        Completed
    }
}
