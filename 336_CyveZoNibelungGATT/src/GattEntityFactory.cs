/*
 * Builds GATT service, characteristic and descriptor objects for one connection. Every object gets
 * the same GATT protocol instance, created on first use and handed this factory, so entities the
 * protocol discovers later come from here too. The Create methods run the caller's UUID parser and
 * the constructor together and turn any failure into a GattParseException. The Recreate methods
 * copy an existing entity's handles, type and UUID into a new object bound to this factory's
 * protocol and AttController.
 */
using NLog;
using System;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.GATT.Domain;
using Nibelung.Domain;

namespace CyveZo.Nibelung.GATT
{
    /// <summary>
    /// Default Factory for creating GATT entities
    /// </summary>
    public class GattEntityFactory : IGattEntityFactory
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger(); 

        /// <summary>
        /// The BLE connection handle for which we are going to construct Gatts
        /// Only make sense as a 'base constructor parameter' for descendants at this point
        /// </summary>
        protected ConnectionHandle ConnectionHandle => AttController.ConnectionHandle;

        /// <summary>
        /// The AttController for this connection
        /// We need this to be able to use the AttController when creating services, characteristics and descriptors
        /// </summary>
        protected IAttController AttController { get; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="attController"></param>
        public GattEntityFactory(IAttController attController)
        {
            // Must be set before the log call below, because ConnectionHandle is read through
            // AttController.
            AttController = attController ?? throw new ArgumentNullException(nameof(attController));
            Logger.Debug("Instantiating {0}(Connection Handle: {1})", GetType().Name, ConnectionHandle);
        }

        /// <summary>
        /// The lazily created GATT protocol used when creating services, characteristics and descriptors.
        /// </summary>
        private IGattProtocol _gattProtocol;

        /// <inheritdoc cref="IGattEntityFactory.CreateService"/>
        public virtual IService CreateService(AttributeHandle serviceHandle, AttributeHandle serviceEndHandle, ServiceType serviceType, Func<Uuid> parseUuid)
        {
            // The parser is checked up front so a missing callback raises ArgumentNullException
            // rather than being reported as a parse error by the catch below.
            if (parseUuid == null) throw new ArgumentNullException(nameof(parseUuid));

            // Starting at null lets the catch tell whether parsing itself failed or only the
            // construction after it.
            Uuid uuid = null;
            try
            {
                // The parser runs inside the try, so its exceptions are reported as
                // GattParseException too.
                uuid = parseUuid();
                return new Service(GetGattProtocol(), serviceHandle, serviceEndHandle, serviceType, uuid);
            }
            catch (Exception)
            {
                // Example: if parseUuid returns a UUID but the Service constructor throws, the
                // message names that UUID. If parseUuid throws, uuid is still null and the next
                // line names serviceHandle. The original exception is not attached.
                if (uuid != null) throw new GattParseException("Invalid GATT Service (uuid: {0})", uuid);
                throw new GattParseException("Invalid GATT Service (handle: {0})", serviceHandle);
            }
        }

        /// <inheritdoc cref="IGattEntityFactory.CreateCharacteristic" />
        public virtual ICharacteristic CreateCharacteristic(CharProperties properties, AttributeHandle handle, AttributeHandle valueHandle, Func<Uuid> parseUuid)
        {
            if (parseUuid == null) throw new ArgumentNullException(nameof(parseUuid));

            // As in CreateService, null here means the parser never returned.
            Uuid uuid = null;
            try
            {
                uuid = parseUuid();
                return new Characteristic(GetGattProtocol(), AttController, properties, handle, valueHandle, uuid);
            }
            catch (Exception)
            {
                // If the UUID was parsed, the error names it; otherwise the characteristic
                // declaration handle identifies the failure.
                if (uuid != null) throw new GattParseException("Invalid GATT Characteristic (uuid: {0})", uuid);
                throw new GattParseException("Invalid GATT Characteristic (handle: {0})", handle);
            }
        }

        /// <inheritdoc cref="IGattEntityFactory.RecreateService" />
        public virtual IService RecreateService(IService fromService)
        {
            if (fromService == null) throw new ArgumentNullException(nameof(fromService));

            // Only the handles, end handle, type and UUID carry over; the new service uses this
            // factory's shared protocol.
            return new Service(GetGattProtocol(), fromService.Handle, fromService.ServiceEndHandle,
                fromService.ServiceType, fromService.Uuid);
        }

        /// <inheritdoc cref="IGattEntityFactory.RecreateCharacteristic"/>
        public virtual ICharacteristic RecreateCharacteristic(ICharacteristic fromCharacteristic)
        {
            if (fromCharacteristic == null) throw new ArgumentNullException(nameof(fromCharacteristic));

            // The concrete Characteristic type goes through
            // Characteristic.CreateFromCharacteristics with this factory's protocol and
            // AttController.
            if (fromCharacteristic is Characteristic charAlreadyRecreated)
                return Domain.Characteristic.CreateFromCharacteristics(charAlreadyRecreated, GetGattProtocol(), AttController);
                
            // Any other ICharacteristic implementation is rebuilt from its properties, handle,
            // value handle and UUID alone.
            return new Characteristic(GetGattProtocol(), AttController, fromCharacteristic.Properties, 
                fromCharacteristic.Handle, fromCharacteristic.ValueHandle, fromCharacteristic.Uuid);
        }

        /// <inheritdoc cref="IGattEntityFactory.RecreateDescriptor"/>
        public virtual IDescriptor RecreateDescriptor(IDescriptor fromDescriptor)
        {
            if (fromDescriptor == null) throw new ArgumentNullException(nameof(fromDescriptor));
            // The new descriptor keeps the source's handle and UUID but is bound to this factory's
            // protocol and AttController.
            return new Domain.Descriptor(GetGattProtocol(), AttController, fromDescriptor.Handle, fromDescriptor.Uuid);
        }

        /// <inheritdoc cref="IGattEntityFactory.CreateDescriptor"/>
        public virtual IDescriptor CreateDescriptor(AttributeHandle handle, Func<Uuid> parseUuid)
        {
            if (parseUuid == null) throw new ArgumentNullException(nameof(parseUuid));
            Uuid uuid = null;
            try
            {
                uuid = parseUuid();
                return new Domain.Descriptor(GetGattProtocol(), AttController, handle, uuid);
            }
            catch (Exception)
            {
                // Same reporting rule as the other Create methods: the UUID if parsing succeeded,
                // otherwise the descriptor handle.
                if (uuid != null) throw new GattParseException("Invalid GATT Descriptor (uuid: {0})", uuid);
                throw new GattParseException("Invalid GATT Descriptor (handle: {0})", handle);
            }
        }

        /// <summary>
        /// Create and return a GattProtocol instance
        /// </summary>
        /// <returns></returns>
        protected virtual IGattProtocol GetGattProtocol() => _gattProtocol ?? (_gattProtocol = new GattProtocol(AttController, this));
    }
}
