using System;
using System.Diagnostics;
using Nibelung.CPD.Device;

namespace Nibelung.CPD.GATT
{
    /// <summary>
    /// Equality makes it possible to match a service across discovery runs.
    /// </summary>
    public interface IService : IGattEntityBase, IEquatable<IService>
    {
        /// <summary>
        /// Returns a reference to the BLE Device ("connection") supplying this service.
        /// </summary>
        IBleDevice Device { get; }

        /// <summary>
        /// A collection of all included services.</br>
        /// <c>IService</c> object will be empty unless the service has already been discovered on the remote device.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ServiceCollection IncludedServices { get; }

        /// <summary>
        /// A collection of all characteristics of the service.</br>
        /// <c>ICharacteristic</c> objects will be empty unless the service has already been discovered on the remote device.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        CharacteristicsCollection Characteristics { get; }
    }
}
