// Stand-in for an accessory on USB behind 341's firmware-update helper: keeps its firmware version, serial number and
// corrupt state, and takes a written firmware block by block (the application's, or with its boot on a full
// update), reporting each block written. Set up from the environment when first asked for:
//   ACCESSORY_FIRMWARE  firmware version, e.g. 1.0 ("corrupt": an accessory whose firmware is broken)
//   ACCESSORY_SERIAL    serial number (default 2001000001)
using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.Helpers
{
    public class SimulatedAccessory
    {
        private const int BootBlocks = 4;
        private const int ApplicationBlocks = 12;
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

        public static SimulatedAccessory Get(string devicePath)
        {
            if (!Attached.TryGetValue(devicePath, out var accessory))
            {
                accessory = new SimulatedAccessory();
                Attached[devicePath] = accessory;
            }
            return accessory;
        }

        /// <summary>
        /// Writes the firmware's blocks, telling the percentage written after each; the accessory is corrupt until the
        /// last one is written. A corrupt accessory's boot is broken: only a full write, which rewrites it, mends it.
        /// </summary>
        public void Write(Version firmware, bool full, Action<int> written)
        {
            if (IsCorrupted && !full)
            {
                throw new InvalidOperationException("The accessory is corrupt: only a full update can write it.");
            }
            IsCorrupted = true;
            int blocks = full ? BootBlocks + ApplicationBlocks : ApplicationBlocks;
            for (int block = 1; block <= blocks; block++)
            {
                written(block * 100 / blocks);
            }
            Version = firmware;
            IsCorrupted = false;
        }
    }
}
