/*
 * Holds immutable settings for a firmware update: how long to wait on the accessory, and whether
 * to boot it after upgrading.
 */
using System;

namespace CyveZo.Ratatosk.Communication.Accessories.Ble
{
    public class FirmwareUpdaterOptions
    {
        public TimeSpan AccessoryTimeout { get; }
        public bool BootAfterUpgrade { get; }

        public FirmwareUpdaterOptions(TimeSpan accessoryTimeout, bool bootAfterUpgrade)
        {
            // Zero and negative spans are rejected, so passing TimeSpan.Zero throws
            // ArgumentOutOfRangeException.
            if (accessoryTimeout <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(accessoryTimeout), "Accessory timeout must be positive");
            
            BootAfterUpgrade = bootAfterUpgrade;
            AccessoryTimeout = accessoryTimeout;
        }

        public override string ToString()
        {
            return $"{nameof(BootAfterUpgrade)}: {BootAfterUpgrade}, {nameof(AccessoryTimeout)}: {AccessoryTimeout}";
        }
    }
}
