/*
 * Declares the device selection hook, the error kinds a device can carry, and the states that
 * detection reports.
 */
namespace DRANOZA.Web.Discovery.Models;

public interface IDeviceEntity
{
    public void SetSelected(bool isSelected);
}

public enum ErrorType
{
    BootRequired,
    UnpairingRequired,
    Charging,
    /// <summary>
    /// These four receiver errors produce a warning icon on a device item.
    /// </summary>
    ReceiverNotDetected,
    WrongSideReceiver,
    ReceiverChanged,
    IncompatibleReceiver,
    MismatchReceivers,
    MismatchProducts,
    MismatchProgram,
    MismatchSoftwareVersion,
    UnsupportedDFUVersion
}

public enum DetectionState
{
    Scanning,
    NoDeviceDetected,
    CommunicationDeviceNotFound,
    CommunicationDeviceOutOfDate,
    DevicesDetected,
    EmptyDeviceList,
    AllDevicesSelected
}
