/*
 * Holds one accessory's serial number, type, installed and newest firmware versions, update flag
 * and battery state as settable properties, and renders them as a single line of text.
 */
using System;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Models
{
    public class AccessoryDevice
    {
        public string SerialNumber { get; set; }
        public Version CurrentVersion { get; set; }
        public Version? LatestVersion { get; set; }
        public bool IsUpdateAvailable { get; set; }
        public bool? IsBatteryLow { get; set; }
        public FuseAccessoryType AccessoryType { get; set; }

        public override string ToString()
        {
            // A null LatestVersion or IsBatteryLow shows as empty text in this line.
            return $"{AccessoryType} SerialNumber={SerialNumber}, CurrentVersion={CurrentVersion}, LatestVersion={LatestVersion}, IsUpdateAvailable={IsUpdateAvailable}, IsBatteryLow={IsBatteryLow}";
        }
    }
}
