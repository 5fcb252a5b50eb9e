using Nibelung.CPD.Device;

namespace Nibelung.CPD
{
    /// <summary>
    /// Enumeration of HCI Commands
    /// </summary>
    public enum HciCommandType
    {
        /// <summary>
        /// No explicit values are given, so members number from 0 in declaration order. Inserting
        /// or reordering changes any stored or compared numeric value.
        /// </summary>
        LeCreateConnection,
        LeConnectionUpdate,
        LeSetScanEnable,
        Disconnect,
        ReadRemoteVersionInfo,
        ControllerOnlyCommands,
    }

    /// <summary>
    /// Enumeration of Connection Oriented channel commands
    /// </summary>
    public enum CoCCommandType
    {
        /// <summary>
        /// Numbered from 0 in declaration order, as above.
        /// </summary>
        Send,
        Disconnect,
    }

    /// <summary>
    /// Reason that device is not available
    /// </summary>
    public enum AvailableReason
    {
        /// <summary>
        /// Reason is unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Device is available
        /// </summary>
        Available,

        /// <summary>
        /// Device has already been connected
        /// </summary>
        AlreadyConnected,

        /// <summary>
        /// Not a valid device (doesn't exist or is of the incorrect type)
        /// </summary>
        InvalidDevice, 
    }

    /// <summary>
    /// Callback that can be registered to perform custom registration of event handlers
    /// </summary>
    /// <param name="bleDevice">DeviceLink instance link of Bluetooth low energy device</param>
    public delegate void EventHandlerSetupCallback(IBleDevice bleDevice);
}
