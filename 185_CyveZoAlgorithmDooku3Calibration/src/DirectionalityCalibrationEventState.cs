using System.Linq;

namespace CyveZo.Algorithm.Dooku3.Calibration
{
    /// <summary>
    /// Progress states reported through the event args. Initialized is pinned to zero so a
    /// default-constructed args object reports this state. The other values follow declaration
    /// order, so inserting a member shifts every later value.
    /// </summary>
    public enum DirectionalityCalibrationEventState
    {
        /// <value>
        /// Initial value, signals that the calibration is ready to be started
        /// </value>
        Initialized = 0,

        /// <value>
        /// Signals that the user must confirm to proceed the calibration
        /// </value>
        RequiresStartConfirmation,

        /// <value>
        /// Signals that the user must provide some text input for the navigation to proceed
        /// </value>
        RequiresTextInput,

        /// <value>
        /// Signals that the calibration has now been started
        /// </value>
        StartingCalibration,

        /// <value>
        /// Signals that the files needed for the calibration are ready to be copied from device
        /// </value>
        ReadyForMatLab,

        /// <value>
        /// Signals that the calibration has failed. The event args may contain extra information in free text format
        /// </value>
        Failed,

        /// <value>
        /// Signals that the calibration has been cancelled
        /// </value>
        Cancelled,

        /// <value>
        /// Signals successful calibration and FDC files have already been copied to the trial package
        /// </value>
        Completed,
    };
}
