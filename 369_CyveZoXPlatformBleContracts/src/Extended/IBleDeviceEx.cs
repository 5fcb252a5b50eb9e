using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.Ble.Contracts.Extended {
    /// <summary>
    /// Extension of the IBleDevice interface that adds commands for setting connection
    /// parameters, and other advanced features when an OS doesn't support them by default.
    /// </summary>
    public interface IBleDeviceEx : IBleDevice {
        /// <summary>
        /// Tries to connect according to the defined input, if the platform does not support that natively.
        /// </summary>
        /// <returns></returns>
        Task ConnectEx(ushort minConnectionInterval, ushort maxConnectionInterval, ushort connectionLatency, bool highPriority, TimeSpan supervisionTimeout, CancellationToken token);
    }
}
