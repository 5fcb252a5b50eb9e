// Stand-in for an accessory on USB behind the firmware-update helper: keeps its firmware version, serial number and
// corrupt state, and takes a written firmware. Set up from the environment when first asked for:
//   ACCESSORY_FIRMWARE  firmware version, e.g. 1.0 ("corrupt": an accessory whose firmware is broken)
//   ACCESSORY_SERIAL    serial number (default 2001000001)
using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.Helpers
{
    public class SimulatedAccessory
    {
        private static readonly Dictionary<string, SimulatedAccessory> Attached = new Dictionary<string, SimulatedAccessory>();

        private SimulatedAccessory()
        {
            string firmware = Environment.GetEnvironmentVariable("ACCESSORY_FIRMWARE");
            IsCorrupted = string.Equals(firmware, "corrupt", StringComparison.OrdinalIgnoreCase);
            Version = IsCorrupted || string.IsNullOrEmpty(firmware) ? null : Version.Parse(firmware);
            SerialNumber = Environment.GetEnvironmentVariable("ACCESSORY_SERIAL") ?? "2001000001";
        }

        public Version Version { get; private set; }
        public string SerialNumber { get; }
        public bool IsCorrupted { get; private set; }

        public static SimulatedAccessory Get(CommunicationDeviceId deviceId)
        {
            if (!Attached.TryGetValue(deviceId.DevicePath, out var accessory))
            {
                accessory = new SimulatedAccessory();
                Attached[deviceId.DevicePath] = accessory;
            }
            return accessory;
        }

        public void Write(Version firmware)
        {
            Version = firmware;
            IsCorrupted = false;
        }
    }
}
