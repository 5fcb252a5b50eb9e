namespace CyveZo.Fuse.DeviceAccessLayer.Interfaces
{
    using System;
    using CyveZo.Fuse.Common;

    /// <summary>
    /// Drives firmware updates for connected accessories. Update only starts the work: completion
    /// is seen through IsUpdating or the UpdateComplete event, whose Exception argument carries any
    /// failure, and UpdateProgress reports progress as an int along the way. Update files must be
    /// registered through AddUpdateFileLocation before AvailableVersion can reflect them. When
    /// BlockAllAction is true, callers are expected to hold back other actions. The controller is
    /// IDisposable, so whoever creates it owns its release.
    /// </summary>
    public interface IAccessoryUpdateController : IDisposable
    {
        /// <summary>
        /// Occurs when a device has been connected.
        /// </summary>
        event EventHandler DeviceArrived;

        /// <summary>
        /// Occurs when a device has been disconnected.
        /// </summary>
        event EventHandler DeviceRemoved;

        /// <summary>
        /// Occurs when the a successful connection has been established to the accessory.
        /// </summary>
        event EventHandler SuccessfulConnect;

        /// <summary>
        /// Occurs when the update progress has changed.
        /// </summary>
        event EventHandler<EventArgs<int>> UpdateProgress;

        /// <summary>
        /// Occurs when the update has completed.
        /// </summary>
        event EventHandler<EventArgs<Exception>> UpdateComplete;

        /// <summary>
        /// Gets the number of connected devices.
        /// </summary>
        /// <returns>The number of connected devices</returns>
        int GetConnectedDeviceCount();

        /// <summary>
        /// Updates the connected device(s). Note use IsUpdating to check for completion and UpdateProgress to
        /// indicate progress.
        /// </summary>
        /// <param name="fullUpdate">if set to <c>true</c> update IIC2 and DSP firmware as well.</param>
        /// <param name="skipCalibration">if set to <c>true</c> skip calibration during update.</param>
        void Update(bool fullUpdate, bool skipCalibration = true);

        /// <summary>
        /// Adds the update file location. If the path points to a file, the file is added. If it points to a directory,
        /// all files inside the directory are added.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        void AddUpdateFileLocation(string filePath);

        /// <summary>
        /// Gets the available version of the accessory.
        /// </summary>
        /// <value>
        /// The available version.
        /// </value>
        Version AvailableVersion { get; }

        /// <summary>
        /// Gets the name of the accessory.
        /// </summary>
        /// <value>
        /// The name of the accessory.
        /// </value>
        string AccessoryName { get; }

        /// <summary>
        /// Gets the version of the accessory.
        /// </summary>
        /// <value>
        /// The accessory version.
        /// </value>
        Version AccessoryVersion { get; }

        /// <summary>
        /// Gets the accessory serial number.
        /// </summary>
        /// <value>
        /// The accessory serial number.
        /// </value>
        string AccessorySerialNumber { get; }

        /// <summary>
        /// Gets a value indicating whether update is in progress.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is updating; otherwise, <c>false</c>.
        /// </value>
        bool IsUpdating { get; }

        /// <summary>
        /// Gets a value indicating whether to block all actions.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [should block all action]; otherwise, <c>false</c>.
        /// </value>
        bool BlockAllAction { get; }

        /// <summary>
        /// Gets the updating process state.
        /// </summary>
        /// <returns>The update state</returns>
        AccessoryUpdateState GetUpdateState();

        /// <summary>
        /// Checks if there are any repair files needed.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if there are repair packages; otherwise, <c>false</c>  .
        /// </returns>
        bool DoesRepairpackageExist();
    }
}
