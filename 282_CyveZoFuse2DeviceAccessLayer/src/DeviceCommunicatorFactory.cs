/*
 * Creates a new DeviceCommunicator by an exact, case-sensitive match on one of five device names.
 * Any other name, null included, throws ArgumentException, so the returned value is never null.
 */
using System;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    internal static class DeviceCommunicatorFactory
    {
        public static DeviceCommunicator GetDeviceCommunicator(string communicationDeviceName)
        {
            DeviceCommunicator communicator = null;

            switch (communicationDeviceName)
            {
                case "FittingDongle:0":
                    communicator = new NoahLinkWirelessCommunicator();
                    break;
                case "SpeedLink:0":
                    communicator = new SpeedlinkCommunicator();
                    break;
                case "Hipro:0":
                    communicator = new HiProCommunicator();
                    break;
                case "NoahLink":
                    communicator = new NoahLinkCommunicator();
                    break;
                // "WebLink:0" has no entry in the monitor's Pid map; DeviceFittingSession treats
                // it as always connected.
                case "WebLink:0":
                    communicator = new AlraVikCommunicator();
                    break;
                default:
                    throw new ArgumentException("Unsupported communication device");
            }

            return communicator;
        }
    }
}
