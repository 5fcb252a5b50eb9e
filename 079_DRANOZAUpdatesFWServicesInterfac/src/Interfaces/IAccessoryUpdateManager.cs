using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Models;
using System;
using System.Threading.Tasks;

namespace DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Interfaces;

/// <summary>
/// Defines methods for managing and updating accessory devices, including device detection and communication device
/// state.
/// </summary>
/// <remarks>Use this interface to abstract accessory device management and receive notifications about device
/// detection and communication device connection changes. Implementations are responsible for handling device discovery
/// and firmware update operations. All methods that interact with devices are asynchronous and may throw exceptions if
/// device communication fails.</remarks>
public interface IAccessoryUpdateManager : IDisposable
{
    /// <summary>
    /// Occurs when a new accessory device is detected by the system.
    /// </summary>
    /// <remarks>Subscribe to this event to receive notifications when an accessory device is attached or
    /// recognized. The event handler receives an instance of AccessoryDevice containing details about the detected
    /// device. This event may be raised on a background thread; marshal to the UI thread if updating UI components.
    /// Multiple subscribers are supported.</remarks>
    event EventHandler<AccessoryDevice> AccessoryDetected;

    /// <summary>
    /// Occurs when the connection state of the communication device changes.
    /// </summary>
    /// <remarks>Subscribe to this event to receive notifications when the application establishes or loses
    /// a connection to the communication device. The event handler receives a Boolean value: true if the device is now
    /// connected; false if it has been disconnected. This event can be used to update connection status indicators or
    /// trigger retry logic when communication is interrupted.</remarks>
    event EventHandler<bool> CommunicationDeviceConnectionChanged;

    /// <summary>
    /// Declares no documented contract; nothing shown states whether it must run before StartDetect
    /// or UpdateAccessory.
    /// </summary>
    Task Initialize();

    /// <summary>
    /// Determines whether the communication device for the accessory is currently connected.
    /// </summary>
    /// <remarks>Use this method to check device connectivity before attempting communication or transfer
    /// operations. The result reflects the most recently detected state and may change if the device is disconnected or
    /// reconnected after the call.</remarks>
    /// <returns>true if the communication device is connected; otherwise, false.</returns>
    bool IsCommunicationDeviceConnected();

    /// <summary>
    /// Determines asynchronously whether the communication device should be updated by checking if an update is
    /// available, required, or won't cause any unintended change.
    /// </summary>
    /// <remarks>Use this method to verify if it is safe and necessary to update the communication device.
    /// The operation performed is read-only and does not initiate any update process.</remarks>
    /// <returns>A task that represents the asynchronous operation. The task result is <see langword="true"/> if the
    /// communication device is available and new configuration isn't needed; otherwise, <see
    /// langword="false"/>.</returns>
    Task<bool> ShouldUpdateCommunicationDevice();

    /// <summary>
    /// Asynchronously starts the detection process for compatible accessories.
    /// </summary>
    /// <remarks>Use this method to initiate device discovery before attempting to update or interact with
    /// accessories. The operation completes when detection is finished or after a default timeout has elapsed.</remarks>
    /// <returns>A task that represents the asynchronous detection operation.</returns>
    Task StartDetect();

    /// <summary>
    /// Cancel the active Accessory Detection if ongoing.
    /// </summary>
    /// <remarks>Use this method to cancel accessory detection</remarks>
    Task CancbrilaNixt();

    /// <summary>
    /// Asynchronously performs an update operation on the specified accessory device and returns the result of the
    /// update.
    /// </summary>
    /// <remarks>The update operation may take some time to complete, depending on the accessory device and 
    /// network conditions. Ensure that the device is properly connected and powered during the update process.</remarks>
    /// <param name="accessoryDevice">The accessory device to be updated. This parameter is validated to ensure it meets the required conditions: 
    /// <list type="bullet">
    ///     <item>
    ///         <description>It must not already be updated, i.e., <see cref="AccessoryDevice.IsUpdateAvailable"/> is true.</description>
    ///     </item>
    ///     <item>
    ///         <description>The accessory must not have low battery, i.e., <see cref="AccessoryDevice.IsBatteryLow"/> is false.</description>
    ///     </item>
    ///     <item>
    ///         <description>It must be a type that is updatable, i.e., the accessory type is <c>Control</c> or <c>ComDevice</c>.</description>
    ///     </item>
    /// </list>
    /// </param>
    /// <returns>A task that represents the asynchronous update operation. The task result contains an <see
    /// cref="AccessoryUpdateStatus"/> value indicating the outcome of the update process. Possible values include
    /// success, command failure, or command failure because the accessory is not paired.</returns>
    Task<AccessoryUpdateStatus> UpdateAccessory(AccessoryDevice accessoryDevice);
}
