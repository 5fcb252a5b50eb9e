/*
 * Holds static counters shared by all USB device code in the process; DeviceInitialize can only be
 * changed from inside this assembly.
 */
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Ratatosk.Communication.Windows.Device
{
    /// <summary>
    /// Provides counters for balancing create/close/release operations.
    /// </summary>
    internal static class UsbDeviceGlobalCounters
    {
        public static CreateCloseCounter LowLevelDevice { get; } = new CreateCloseCounter(nameof(LowLevelDevice));

        public static int DeviceInitialize { get; internal set; }
    }
}
