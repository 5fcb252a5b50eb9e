/*
 * Waits until no device installation events are pending, then returns a lazily evaluated sequence
 * that wraps each path from AccessoryInterfaceDevice.FindAll in a new AccessoryInterfaceDevice.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace CyveZo.Nibelung.Device.HID
{
    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    public static class AccessoryInterfaceController
    {
        /// <inheritdoc />
        public static IEnumerable<AccessoryInterfaceDevice> EnumerateAll()
        {
            HidDevice.WaitNoPendingInstallEvents();
            return AccessoryInterfaceDevice.FindAll().Select(devicePath => new AccessoryInterfaceDevice(devicePath));
        }
    }
}
