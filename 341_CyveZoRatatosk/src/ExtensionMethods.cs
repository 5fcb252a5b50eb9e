using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Properties;
using CommunicationDevice = CyveZo.Ratatosk.Communication.CommunicationDevice;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Provides common extension methods for the communication module.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Picks the strategy for a platform. With one candidate it is returned without checking
        /// versions; 0xff acts as a wildcard for minor and tape-out version.
        /// </summary>
        internal static CommunicationStrategyDescription GetBestMatch(this IEnumerable<CommunicationStrategyDescription> descriptions, Platform platform)
        {
            var descList = descriptions.ToList();
            if (descList.Count == 0)
                return null;

            if (descList.Count == 1)
                return descList[0];

            // An exact tape-out match with matching or wildcard minor version wins over the fully
            // generic entry.
            var desc = descList.FirstOrDefault(d => d.TapeOutVersion == platform.TapeOutVersion &&
                (d.MinorVersion == platform.MinorVersion || d.MinorVersion == 0xff));

            // Falls back to the entry that is wildcard on both versions; returns null if none
            // exists.
            if (desc == null)
                desc = descList.FirstOrDefault(d => d.TapeOutVersion == 0xff && d.MinorVersion == 0xff);

            return desc;
        }

        /// <summary>
        /// Determines whether the device is allowed to be used for communication or not.
        /// </summary>
        /// <param name="communicationDeviceId">Device</param>
        /// <returns><code>true</code> if allowed; otherwise, <code>false</code></returns>
        public static bool IsCommunicationAllowed(this CommunicationDeviceId communicationDeviceId)
        {
            if (communicationDeviceId == null || communicationDeviceId.DevicePath == null)
                return false;

            // Upper-cased so the prefix and name checks ignore case.
            var id = communicationDeviceId.DevicePath.ToUpperInvariant();

            // Only USB device paths or paths naming NOAHLINK-2 are allowed.
            return id.StartsWith(@"\\?\USB") || id.Contains("NOAHLINK-2");
        }

        /// <summary>
        /// Determines whether the device is allowed to be used for communication or not.
        /// </summary>
        /// <param name="communicationDevice">Device</param>
        /// <returns><code>true</code> if allowed; otherwise, <code>false</code></returns>
        public static bool IsCommunicationAllowed(this CommunicationDevice communicationDevice)
        {
            // A null device or a device without id is never allowed.
            if (communicationDevice == null || communicationDevice.CommunicationDeviceId == null)
                return false;

            return IsCommunicationAllowed(communicationDevice.CommunicationDeviceId);
        }

        /// <summary>
        /// Converts the Char[] of the LID or SN from the cmpProperty struct into string.
        /// </summary>
        /// <param name="arr">Char[] from the cmpProperty struct</param>
        /// <returns>LID or SN string</returns>
        public static string ConvertFromChar(this char[] arr)
        {
            // Cuts at the first NUL, so padding after the string is dropped; an array without NUL
            // is kept whole.
            return new string(arr).Split('\0')[0];
        }
    }
}
