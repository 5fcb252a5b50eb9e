/*
 * Enumerates detection outcomes, from a missing or outdated communication device to an empty list.
 */
namespace DRANOZA.Web.AccessoryUpdater.Models;

public enum DetectionState
{
    CommunicationDeviceNotFound,
    OutdatedCommunicationDevice,
    Scanning,
    NoAccessoryDetected,
    EmptyList
}
