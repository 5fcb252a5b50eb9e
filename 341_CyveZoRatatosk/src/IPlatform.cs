using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Interface definition describing the platform concept.
    /// A platform defines the interfaces exposed from the DSP.
    /// </summary>
    public interface IPlatform
    {
        /// <summary>
        /// Mandatory list of available monitor kind.
        /// Add a 'None' entry for hw supporting no monitoring at all
        /// </summary>
        IReadOnlyCollection<PlatformMonitorTypes> AvailableMonitorTypesCollection { get; }

        /// <summary>
        /// Gets a value indicating whether I2C fast mode is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if I2C fast mode is supported; otherwise, <c>false</c>.
        /// </value>
        bool IsI2CFastModeSupported { get; }

        /// <summary>
        /// Get the address that the bootloader writes boot messages to.
        /// </summary>
        int BootIndicatorAddress { get; }

        /// <summary>
        /// The Memory Spaces collection
        /// </summary>
        IReadOnlyDictionary<string, MemorySpace> MemorySpacesDictionary { get; }

        /// <summary>
        /// The name of the platform
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Get the processor type that is on the platform.
        /// </summary>
        ProcessorType ProcessorType { get; }
        
        /// <summary>
        /// tapeOutVersion
        /// </summary>
        byte TapeOutVersion { get; }
        
        /// <summary>
        /// Subrevision version
        /// </summary>
        byte MinorVersion { get; }

        /// <summary>
        /// The Register Spaces collection
        /// </summary>
        IReadOnlyDictionary<string, RegisterSpace> RegisterSpacesDictionary { get; }

        /// <summary>
        /// A collection of supported flash sizes
        /// </summary>
        IReadOnlyCollection<int> SupportedFlashSizesCollection { get; }

        /// <summary>
        /// Gets or sets the protocol.
        /// </summary>
        /// <value>
        /// The protocol.
        /// </value>
        Protocols Protocol { get; set; }

        /// <summary>
        /// An object that keeps track of Flash
        /// </summary>
        IFlashInfo FlashInfo { get; }

        /// <summary>
        /// Physical size of the flash in bytes
        /// </summary>
        int FlashSize { get; }

        /// <summary>
        /// The smallest amount of flash that can be erased (in bytes)
        /// </summary>
        int FlashPageSize { get; }

        /// <summary>
        /// Start address of the (potential) read-only part of flash. If FlashWriteProtectedStart == 0 && FlashWriteProtectedEnd == 0,
        ///write protection is disabled.
        /// </summary>
        int FlashWriteProtectedStart { get; }

        /// <summary>
        /// End address of the (potential) read-only part of flash (exclusively). If FlashWriteProtectedStart == 0 &&
        /// FlashWriteProtectedEnd == 0, write protection is disabled.
        /// </summary>
        int FlashWriteProtectedEnd { get; }

        /// <summary>
        /// True if flash write protection can be used, false otherwise.
        /// </summary>
        bool UsingFlashWriteProtection { get; }

        /// <summary>
        /// Gets the response acknowledge code.
        /// </summary>
        /// <value>
        /// The response acknowledge code.
        /// </value>
        byte CommandAcknowledge { get; }

        /// <summary>
        /// Gets the host icp I2C buffered mode I2C address.
        /// </summary>
        /// <value>
        /// The host I2C buffered address.
        /// </value>
        byte HostI2CBufferedAddress { get; }

        /// <summary>
        /// Gets the size of the host I2C command read header.
        /// </summary>
        /// <value>
        /// The size of the host I2C command read header.
        /// </value>
        byte HostI2CCommandReadHeaderSize { get; }

        /// <summary>
        /// Method is used to check whether a platform has a specific monitor type
        /// </summary>
        /// <param name="types">Kind of monitor practical for a driver to reflect the hardware/firmware</param>
        /// <returns>True if the platform has the monitor type, else False</returns>
        bool CanDoMonitor(PlatformMonitorTypes types);

        /// <summary>
        /// Method is used to set the monitor kind on a channel
        /// </summary>
        /// <param name="channel">Channel at which to perform the monitoring</param>
        /// <param name="types">Kind of monitor practical for a driver to reflect the hardware/firmware</param>
        void DoMonitor(Channel channel, PlatformMonitorTypes types);

        /// <summary>
        /// Constructs an object that can be asked to check for incoming monitoring data.
        /// </summary>
        /// <param name="channel">Channel at which to listen for monitoring data.</param>
        /// <returns>A <see cref="PlatformStateMonitor"/>  object that can be asked to check for monitoring data.</returns>
        PlatformStateMonitor CreateMonitor(Channel channel);

        /// <summary>
        /// Gets the commit order for a given memory space.
        /// </summary>
        /// <param name="memorySpace">The memory space.</param>
        /// <returns>The commit order value of the memory space.</returns>
        int GetCommitOrder(string memorySpace);

        /// <summary>
        /// Determines whether this platform is compatible with the specified platform.
        /// </summary>
        /// <param name="other">The other platform.</param>
        /// <returns>
        ///   <c>true</c> if this platform is compatible with the specified platform; otherwise, <c>false</c>.
        /// </returns>
        bool IsCompatible(IPlatform other);

        /// <summary>
        /// Event to expose lost BLE connection.
        /// </summary>
        event EventHandler<CyveZo.Ratatosk.Communication.ConnectionEventArgs> ConnectionLost;

        /// <summary>
        /// Event to expose regained BLE connection.
        /// </summary>
        event EventHandler<CyveZo.Ratatosk.Communication.ConnectionEventArgs> ConnectionRegained;
    }
}
