/*
 * Enumerates detection outcomes: scanning, no device, communication device missing or outdated,
 * devices found, empty list.
 */
namespace DRANOZA.Web.FirmwareUpdate.Models
{
    public enum DetectionState
    {
        Scanning,
        NoDeviceDetected,
        CommunicationDeviceNotFound,
        CommunicationDeviceOutOfDate,
        DevicesDetected,
        EmptyDeviceList
    }
}
