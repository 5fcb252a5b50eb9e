using System;
using System.Collections.Generic;
using Nibelung.Domain;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.GATT {
    /// <summary>
    /// This interface specifies the methods used to discover GATT entities
    ///  in a remote Bluetooth LE device. It is a high level interface meaning
    ///  that lower level details like reading and writing is made irrelevant.
    /// </summary>
    public interface IGattController : IController, IDisposable {
        ConnectionHandle ConnectionHandle { get; }

        IEnumerable<IService> DiscoverAllServices();

        /// <summary>
        /// Drops cached services so the next discovery queries the remote server again, for example
        /// after its database has changed.
        /// </summary>
        void ForgetAllServices();

        /// <summary>
        /// With exitOnFirstDiscovery true, the search stops at the first match instead of scanning
        /// the whole handle range.
        /// </summary>
        IEnumerable<IService> DiscoverSpecificService(Uuid serviceUuid, bool exitOnFirstDiscovery);

        IEnumerable<IService> DiscoverIncludedServices(IService service, bool exitOnFirstDiscovery);

        /// <summary>
        /// Finds characteristics by UUID without first discovering the services that contain them.
        /// </summary>
        IEnumerable<ICharacteristic> DiscoverCharacteristicsDirect(Uuid characteristicsUuid, bool exitOnFirstDiscovery);
    }
}
