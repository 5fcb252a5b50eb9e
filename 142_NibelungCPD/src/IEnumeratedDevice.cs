using System;

namespace Nibelung.CPD
{
    /// <summary>
    /// Equality is used to match the same physical device across repeated enumerations.
    /// </summary>
    public interface IEnumeratedDevice : IEquatable<IEnumeratedDevice>, IDisposable
    {
        /// <summary>
        /// Indicates if the enumerated device is available. Will only return true if the device is valid,
        /// has a name, and responds to an open command.
        /// </summary>
        bool IsAvailable { get; }

        /// <summary>
        /// Indicates why a device is not available.
        /// </summary>
        AvailableReason AvailableReason { get; }

        /// <summary>
        /// Returns a text corresponding to the value of AvailableReason.
        /// </summary>
        string AvailableReasonText { get; }

        /// <summary>
        /// Returns the index of the enumerated device.
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Returns information about the device, such as hardware version, program version, bootloader version, and flags.
        /// </summary>
        IDeviceInfo DeviceInfo { get; }

        /// <summary>
        /// Indicates if DeviceInfo returns valid Device Info.
        /// </summary>
        bool HasDeviceInfo { get; }

        /// <summary>
        /// Returns the Win32 path that represents the device.
        /// </summary>
        string Win32DevicePath { get; }

        /// <summary>
        /// Indicates that the interface to the device's led's is available.
        /// </summary>
        bool AreLedsAvailable { get; }

        /// <summary>
        /// Gets the interface to control the device's leds.
        /// </summary>
        ILedControl LED { get; }

        /// <summary>
        /// An arbitrary External object that can be set and read by the programmer.
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// Returns 'True' when a new device firmware is avaliable and the device must be updated to
        /// contiue normal use.
        /// </summary>
        bool NeedsFirmwareUpdate { get; }
    }
}
