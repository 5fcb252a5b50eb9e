
namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    /// <summary>
    /// The messages sent to the calibration handlers.
    /// </summary>
    public delegate void DirectionalityCalibrationMessageEvent(object sender, DirectionalityCalibrationEventArgs args);

    /// <summary>
    /// Specifies the type of messages the <see cref="DirectionalityCalibrationMessageEvent"/> handles.
    /// </summary>
    public enum DirectionalityCalibrationMessageType
    {
        /// <summary>
        /// Only a normal message
        /// </summary>
        Message,

        /// <summary>
        /// Information for the user to Accept or Decline
        /// </summary>
        UserInformation,

        /// <summary>
        /// Waiting for the active device type do complete the task.
        /// </summary>
        WaitingUserNext,

        /// <summary>
        /// Waiting for the user to enable a text box and enter a string
        /// can work togheter with the event messages requiring user input
        /// </summary>
        WaitingUserText
    }
}
