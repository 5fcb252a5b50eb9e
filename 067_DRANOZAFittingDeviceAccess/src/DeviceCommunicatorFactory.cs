/*
 * Maps a communication device name to a new instance of the matching communicator subclass; every
 * call creates a fresh instance.
 */
using DRANOZA.Fitting.DeviceAccess.DeviceOperations;
using CyveZo.Ratatosk.Communication.WebLink;

namespace DRANOZA.Fitting.DeviceAccess;

internal static class DeviceCommunicatorFactory
{
    public static DeviceCommunicator GetDeviceCommunicator(string communicationDeviceName)
    {
        DeviceCommunicator deviceCommunicator;
        // Matching is exact and case-sensitive.
        switch (communicationDeviceName)
        {
            case "FittingDongle:0":
                deviceCommunicator = new NoahLinkWirelessCommunicator();
                break;
            case "SpeedLink:0":
                deviceCommunicator = new SpeedlinkCommunicator();
                break;
            case "Hipro:0":
                deviceCommunicator = new HiProCommunicator();
                break;
            case "NoahLink":
                deviceCommunicator = new NoahLinkCommunicator();
                break;
            case "WebLink:0":
                deviceCommunicator = new AlraVikCommunicator();
                break;
            // Any name without a case, including an empty string, throws ArgumentException.
            default:
                throw new ArgumentException("Unsupported communication device");
        }

        return deviceCommunicator;
    }
}
