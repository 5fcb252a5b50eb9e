/*
 * Lists the device error states a view model can report; None is the first member, so it is also
 * the default value, and Any sits among the specific cases.
 */
namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public enum DeviceError
    {
        None,
        BootRequired,
        UnpairingRequired,
        Charging,
        ReceiverNotDetected,
        WrongSideReceiver,
        ReceiverChanged,
        NonCompatibleReceiver,
        ReceiverTypeMismatch,
        Any,
        NotSupportedEarbudMode,
        RemParameterViolationError,
        RemRunningStoredComputationsError,
        BatteryLevelJALLERIXMinReq,
        BatteryLevelJALLERIXMaxReq
    }
}
