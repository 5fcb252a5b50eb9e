/*
 * Holds what the update controller knows about one connected accessory: its device id, path, name,
 * serial number and firmware version. The version is null when it could not be read.
 */
using System;
using CyveZo.Ratatosk;

namespace CyveZo.Fuse.DeviceAccessLayer.CommunicationService
{
    public class UpdaterAccessory
    {
        // Properties

        public virtual string Path { get; set; }

        public virtual string SerialNumber { get; set; }

        public virtual Version Version { get; set; }

        public virtual string Name { get; set; }

        public virtual CommunicationDeviceId CommunicationDevice { get; set; }
    }
}
