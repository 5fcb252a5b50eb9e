using System;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Core.Domain;
using System.Collections.Generic;
using System.Linq;
using Nibelung.Domain;
using NLog;

namespace CyveZo.Nibelung.GATT
{
    /// <summary>
    /// Controller for Generic Attribute Profile access of a connected peer device
    /// </summary>
    public class GattController : BaseController, IGattController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private bool _disposed;
        private List<IService> _services;

        /// <summary>
        /// The used GATT Protocol implementer
        /// </summary>
        internal IGattProtocol GattProtocol { get; }
        
        /// <summary>
        /// Helper for creating Generic Attribute Profile (GATT) instances used within the <see cref="IGattProtocol"/>
        /// </summary>
        internal IGattEntityFactory GattFactory { get; }

        /// <summary>
        /// Default Constructor for the <see cref="IGattController"/>
        /// </summary>
        /// <param name="connectionInfo">The connection info for connection to use with communication</param>
        /// <param name="attController"></param>
        /// <param name="gattFactory">To be used when creating instances of GATT entities (e.g. services, characteristics, descriptors)</param>
        /// <exception cref="ArgumentNullException"></exception>
        public GattController(IConnectionInfo connectionInfo, IAttController attController, IGattEntityFactory gattFactory) 
            : base(ValidateAll(connectionInfo, attController, gattFactory), connectionInfo)
        {
            // Repeats the check from ValidateAll so the constructor body stays guarded on its own
            // if the base call changes.
            if (connectionInfo == null) throw new ArgumentNullException(nameof(connectionInfo));
            GattFactory = gattFactory ?? throw new ArgumentNullException(nameof(gattFactory));
            ControllerLogDebug("Instantiating {0}(Connection Handle: {1})", typeof(GattController).Name, connectionInfo.ConnectionHandle);
            // The protocol gets the caller's factory, not one built here, so entities made during
            // discovery use that factory's own protocol and ATT controller.
            GattProtocol = new GattProtocol(attController, gattFactory);
            // Never null after construction, so ForgetAllServices and Dispose can clear it without
            // a check.
            _services = new List<IService>(10);
        }

        /// <summary>
        /// Runs inside the base constructor call, so all three arguments are checked before the
        /// base class sees them; it returns the class logger only because the base constructor
        /// needs one.
        /// </summary>
        private static Logger ValidateAll(IConnectionInfo connectionInfo, IAttController attController, IGattEntityFactory gattFactory)
        {
            if (connectionInfo == null) throw new ArgumentNullException(nameof(connectionInfo));
            if (attController == null) throw new ArgumentNullException(nameof(attController));
            if (gattFactory == null) throw new ArgumentNullException(nameof(gattFactory));

            return Logger;
        }

        /// <inheritdoc cref="IGattController.ConnectionHandle"/>
        ConnectionHandle IGattController.ConnectionHandle => base.ConnectionHandle;

        /// <inheritdoc cref="IGattController.DiscoverAllServices"/>
        public virtual IEnumerable<IService> DiscoverAllServices()
        {
            LogApiCall("DiscoverAllPrimaryServices()");

            // Replaces the whole cached list rather than appending, so services found earlier
            // through DiscoverSpecificService are dropped.
            return _services = GattProtocol.DiscoverAllPrimaryServices().ToList();
        }

        /// <summary>
        /// Forget all previously discovered <see cref="IService"/>s
        /// </summary>
        public void ForgetAllServices()
        {
            LogApiCall(nameof(ForgetAllServices) + "()");
            _services.Clear();
        }

        /// <inheritdoc cref="IGattController.DiscoverSpecificService"/> 
        public virtual IEnumerable<IService> DiscoverSpecificService(Uuid serviceUuid, bool exitOnFirstDiscovery)
        {
            LogApiCall(nameof(IGattController.DiscoverSpecificService) + "({0}, {1})", serviceUuid, exitOnFirstDiscovery);

            // Materialised once so the cache and the caller share one discovery pass; a lazy
            // sequence would run the protocol query again.
            var services = GattProtocol.DiscoverSpecificPrimaryService(serviceUuid, exitOnFirstDiscovery).ToList();
            // Appends without removing duplicates: discovering the same uuid twice stores it
            // twice.
            _services.AddRange(services);
            return services;
        }
        
        /// <inheritdoc cref="IGattController.DiscoverIncludedServices"/> 
        public virtual IEnumerable<IService> DiscoverIncludedServices(IService service, bool exitOnFirstDiscovery)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));

            LogApiCall(nameof(IGattController.DiscoverIncludedServices) +"({0}, {1})", service, exitOnFirstDiscovery);
            // Results are returned but not added to the cached service list.
            return GattProtocol.DiscoverIncludedServices(service, exitOnFirstDiscovery);
        }

        /// <inheritdoc cref="IGattController.DiscoverCharacteristicsDirect"/> 
        public IEnumerable<ICharacteristic> DiscoverCharacteristicsDirect(Uuid characteristicsUuid, bool exitOnFirstDiscovery)
        {
            if (characteristicsUuid == null) throw new ArgumentNullException(nameof(characteristicsUuid));
            LogApiCall(nameof(IGattController.DiscoverCharacteristicsDirect) + "({0}, {1})", characteristicsUuid, exitOnFirstDiscovery);
            return GattProtocol.DiscoverCharacteristicsDirect(characteristicsUuid, exitOnFirstDiscovery);
        }

        /// <summary>
        /// Release the discovered services
        /// </summary>
        /// <param name="disposing">True when called from <see cref="Dispose()"/></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the first explicit dispose clears the cache; a second call or a
            // finalizer-driven call does nothing.
            if (disposing && !_disposed)
            {
                _disposed = true;
                _services.Clear();
            }
        }
        /// <inheritdoc cref="IDisposable.Dispose"/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
