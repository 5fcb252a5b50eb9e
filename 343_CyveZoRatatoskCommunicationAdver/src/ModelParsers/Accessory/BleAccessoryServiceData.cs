/*
 * Pairs an accessory role with device information that may be null, which is what the parser
 * passes when no DeviceInformation chunk appeared.
 */
namespace CyveZo.Ratatosk.Communication.Advertisement.ModelParsers.Accessory
{
    internal class BleAccessoryServiceData
    {
        public AccessoryRole Role { get; }
        public AccessoryDeviceInfo DeviceInformation { get; }

        public BleAccessoryServiceData(AccessoryRole role, AccessoryDeviceInfo deviceInformation)
        {
            Role = role;
            DeviceInformation = deviceInformation;
        }

        public override string ToString()
        {
            // A null DeviceInformation prints a placeholder rather than throwing.
            return $"{nameof(Role)}: {Role}, " + $"{(DeviceInformation != null ? DeviceInformation.ToString() : "<No Device Information>")}";
        }
    }
}
