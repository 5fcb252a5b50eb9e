namespace CyveZo.Fuse.DeviceAccessLayer.Interfaces
{
    using System;
    using System.Collections.Generic;
    using CyveZo.Fuse.Common;
    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.Helpers;

    /// <summary>
    /// Provides access to the accessory service. All behavior exposed by this API is "Ratatosk friendly".
    /// </summary>
    public interface IRatatoskAccessoryService : IDisposable
    {
        /// <summary>
        /// Occurs when a device has been connected.
        /// </summary>
        event EventHandler DeviceArrived;

        /// <summary>
        /// Occurs when a device has been disconnected.
        /// </summary>
        event EventHandler<EventArgs<string>> DeviceRemoved;

        /// <summary>
        /// Occurs when the update has completed.
        /// </summary>
        event EventHandler<EventArgs<Exception>> UpdateComplete;

        /// <summary>
        /// Occurs when the update progress has changed.
        /// </summary>
        event EventHandler<EventArgs<int>> UpdateProgress;

        /// <summary>
        /// Gets the connected devices.
        /// </summary>
        /// <value>
        /// The connected devices.
        /// </value>
        ICollection<CommunicationDeviceId> ConnectedDevices { get; }

        /// <summary>
        /// Activates an accessory when a single acessory is connected.
        /// </summary>
        void ActivateSingleDevice();

        /// <summary>
        /// Gets the all available upgrade packages.
        /// </summary>
        /// <param name="DeviceId">The device id.</param>
        /// <returns>A list of firmware update packages</returns>
        List<FirmwareUpdatePackage> GetAllUpgradePackages(CommunicationDeviceId DeviceId);

        /// <summary>
        /// Gets the specific upgrade package.
        /// </summary>
        /// <param name="DeviceId">The device id.</param>
        /// <param name="UpdateType">Type of the update.</param>
        /// <returns>A firmware update package</returns>
        FirmwareUpdatePackage GetUpgradePackage(CommunicationDeviceId DeviceId, FirmwareUpdateType UpdateType);

        /// <summary>
        /// Updates the specified device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="fullUpdate">if set to <c>true</c> do a full update.</param>
        /// <param name="skipCalibration">if set to <c>true</c> skip calibration.</param>
        void Update(CommunicationDeviceId device, bool fullUpdate, bool skipCalibration);

        /// <summary>
        /// Adds the update location.
        /// </summary>
        /// <param name="path">The path.</param>
        void AddUpdateLocation(string path);

        /// <summary>
        /// Gets the accessory version.
        /// </summary>
        /// <param name="deviceID">The device identifier.</param>
        /// <returns>The version of the device</returns>
        Version GetDeviceVersion(CommunicationDeviceId deviceID);

        /// <summary>
        /// Gets the available version ready for update.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>The available version for update</returns>
        Version GetAvailableUpdateVersion(CommunicationDeviceId device);

        /// <summary>
        /// Gets the serialnumber of the connected device.
        /// </summary>
        /// <param name="deviceID">The device identifier.</param>
        /// <returns>The serial number</returns>
        string GetDeviceSerialNumber(CommunicationDeviceId deviceID);
    }
}
