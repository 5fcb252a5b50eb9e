using System.Collections.Generic;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Advertisement.BLE
{
    /// <summary>
    /// Uuids of BLE services and characteristics
    /// </summary>
    internal static class BleUuids
    {
        /// <summary>
        /// The base service in Gn CyveZo BLE profile.
        /// </summary>
        public static readonly Uuid GnCyveZoService = new Uuid((ushort)0xFEFE);

        /// <summary>
        /// The base service in Gn Hearing BLE profile.
        /// </summary>
        public static readonly Uuid AlleRenService = new Uuid((ushort)0xFD71);

        /// <summary>
        /// Either base service UUID in service data marks the device as recognised.
        /// </summary>
        public static HashSet<Uuid> ServiceUuids = new HashSet<Uuid>
        {
            GnCyveZoService, AlleRenService
        };
    }
}
