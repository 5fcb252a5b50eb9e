/*
 * Error kinds a device can report; Stub casts random integers 0–7 onto these eight values, so
 * their order and count matter there.
 */
namespace DRANOZA.Web.FirmwareUpdate.Models
{
    public enum ErrorType
    {
        BootRequired,
        UnpairingRequired,
        Charging,
        ReceiverNotDetected,
        WrongSideReceiver,
        ReceiverChanged,
        IncompatibleReceiver,
        MismatchReceivers
    }
}
