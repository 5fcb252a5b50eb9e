/*
 * Declares the delegate for calibration message notifications, which takes a sender and
 * DirectionalityCalibrationEventArgs, plus enums naming calibration states, message kinds and
 * protocol types.
 */
namespace CyveZo.Algorithm.Dooku2.Calibration
{
    public delegate void DirectionalityCalibrationMessageEvent(object sender, DirectionalityCalibrationEventArgs args);

    /// <summary>
    /// Values have no explicit numbers, so they run from 0 to 7 in listed order.
    /// </summary>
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

    public enum DirectionalityCalibrationMessageType
    {
        Message,
        UserInformation,
        WaitingUserNext,
        WaitingUserText,
        ReadFromDevice
    }

    /// <summary>
    /// Protocol type used for calibration
    /// </summary>
    enum ProtocolType
    {
        IadCalibration,

        FmmCalibration,

        Import
    }
}
