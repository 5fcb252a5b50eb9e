// The accessory firmware-update helper that the accessory service calls: it finds the update packages in the
// update locations, reads an accessory's version and serial number, and writes a package to it, reporting the
// operation, the progress of the accessory's own write and the completion. The accessory on USB behind it is
// stubs/CyveZo.Ratatosk.FirmwareUpdate's SimulatedAccessory. A package is a file *.fwu in an update location holding
//   <FirmwareUpdatePackage Device="<device name>" Version="1.2" Type="FirmwareUpdate|Repair" />
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CyveZo.Ratatosk.Helpers
{
    public enum FirmwareUpdateType
    {
        FirmwareUpdate,
        Repair
    }

    public class FirmwareUpdatePackage
    {
        public string DeviceName { get; set; }
        public Version Version { get; set; }
        public FirmwareUpdateType FirmwareUpdateType { get; set; }
    }

    public class AccessoryDeviceVersion
    {
        public Version Version { get; set; }
        public bool IsDeviceCorrupted { get; set; }
    }

    public class AccessoryInfo
    {
        public Version Version { get; set; }
        public string SerialNumber { get; set; }
    }

    public class UpdateOperationEventArgs : EventArgs
    {
        public UpdateOperationEventArgs(string whatAmIDoing) { WhatAmIDoing = whatAmIDoing; }
        public string WhatAmIDoing { get; }
    }

    public class UpdateProgressEventArgs : EventArgs
    {
        public UpdateProgressEventArgs(int percentage) { Percentage = percentage; }
        public int Percentage { get; }
    }

    public class UpdateCompletedEventArgs : EventArgs
    {
        public UpdateCompletedEventArgs(Exception error) { Error = error; }
        public Exception Error { get; }
    }

    public static class FirmwareUpdateHelper
    {
        private static readonly List<string> Locations = new List<string>();
        private static readonly Dictionary<string, AccessoryInfo> InfoCache = new Dictionary<string, AccessoryInfo>();

        public static event EventHandler<UpdateOperationEventArgs> UpdateOperationHandler;
        public static event EventHandler<UpdateProgressEventArgs> UpdateProgressHandler;
        public static event EventHandler<UpdateCompletedEventArgs> UpdateCompletedHandler;

        public static void AddUpdateLocation(string path)
        {
            if (!Locations.Contains(path))
            {
                Locations.Add(path);
            }
        }

        public static IEnumerable<FirmwareUpdatePackage> GetUpdateInformation(CommunicationDeviceId deviceId)
        {
            return Locations.Where(Directory.Exists)
                .SelectMany(l => Directory.GetFiles(l, "*.fwu"))
                .Select(f => XElement.Load(f))
                .Select(e => new FirmwareUpdatePackage
                {
                    DeviceName = (string)e.Attribute("Device"),
                    Version = Version.Parse((string)e.Attribute("Version")),
                    FirmwareUpdateType = (FirmwareUpdateType)Enum.Parse(typeof(FirmwareUpdateType), (string)e.Attribute("Type"))
                })
                .Where(p => p.DeviceName == deviceId.DeviceName)
                .ToList();
        }

        public static AccessoryDeviceVersion GetAccessoryDeviceVersion(CommunicationDeviceId deviceId)
        {
            var accessory = SimulatedAccessory.Get(deviceId.DevicePath);
            return new AccessoryDeviceVersion { Version = accessory.Version, IsDeviceCorrupted = accessory.IsCorrupted };
        }

        /// <summary>
        /// Read from the accessory once and kept until the accessory goes (ClearAccessoryInfo) or is written.
        /// </summary>
        public static AccessoryInfo GetAccessoryInfo(CommunicationDeviceId deviceId)
        {
            if (!InfoCache.TryGetValue(deviceId.DevicePath, out var info))
            {
                var accessory = SimulatedAccessory.Get(deviceId.DevicePath);
                info = accessory.IsCorrupted ? null : new AccessoryInfo { Version = accessory.Version, SerialNumber = accessory.SerialNumber };
                InfoCache[deviceId.DevicePath] = info;
            }
            return info;
        }

        public static void ClearAccessoryInfo()
        {
            InfoCache.Clear();
        }

        /// <summary>
        /// Writes the package to the accessory, the progress following its write; a full update (a repair) rewrites its
        /// boot too, and so mends a corrupt accessory. The calibration after the write is the accessory's own and is
        /// skipped on request.
        /// </summary>
        public static void Update(FirmwareUpdatePackage package, CommunicationDeviceId deviceId, bool fullUpdate, bool skipCalibration)
        {
            Exception error = null;
            try
            {
                if (package.DeviceName != deviceId.DeviceName)
                {
                    throw new InvalidOperationException($"The package is for {package.DeviceName}, not {deviceId.DeviceName}.");
                }
                var accessory = SimulatedAccessory.Get(deviceId.DevicePath);
                UpdateOperationHandler?.Invoke(null, new UpdateOperationEventArgs($"Writing firmware {package.Version} to {deviceId.DeviceName}"));
                accessory.Write(package.Version, fullUpdate, percentage => UpdateProgressHandler?.Invoke(null, new UpdateProgressEventArgs(percentage)));
                InfoCache.Remove(deviceId.DevicePath);
                if (!skipCalibration)
                {
                    UpdateOperationHandler?.Invoke(null, new UpdateOperationEventArgs($"Calibrating {deviceId.DeviceName}"));
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            UpdateCompletedHandler?.Invoke(null, new UpdateCompletedEventArgs(error));
        }
    }
}
