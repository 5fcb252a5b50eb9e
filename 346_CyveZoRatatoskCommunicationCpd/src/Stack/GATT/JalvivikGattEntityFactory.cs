/*
 * Builds the Jalvivik service, characteristic and descriptor objects during GATT parsing. Each
 * create method first rejects a null parseUuid delegate, then runs it and constructs the entity
 * with the protocol from GetGattProtocol. Characteristics and descriptors also get AttController;
 * services do not. Any failure inside becomes a GattParseException whose message names the UUID
 * when parsing had finished and the handle when it had not.
 */
using System;
using Nibelung.Domain;
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.GATT;
using CyveZo.Nibelung.GATT.Domain;
using CyveZo.Ratatosk.Communication.Cpd.Stack.GATT.Domain;

namespace CyveZo.Ratatosk.Communication.Cpd.Stack.GATT
{
    /// <summary>
    /// GATT factory that builds Jalvivik entities, which resolve display names from the recognized
    /// UUIDs.
    /// </summary>
    internal class JalvivikGattEntityFactory : GattEntityFactory
    {
        public JalvivikGattEntityFactory(IAttController attController) : base(attController)
        {
        }

        public override IService CreateService(AttributeHandle serviceHandle, AttributeHandle serviceEndHandle, ServiceType serviceType,
            Func<Uuid> parseUuid)
        {
            if (parseUuid == null) throw new ArgumentNullException(nameof(parseUuid));

            // The null start lets the catch tell a parse failure, where uuid is still null, from a
            // failure during construction.
            Uuid uuid = null;
            try
            {
                uuid = parseUuid();
                // Besides the UUID, a service gets only the protocol, the handle range and the
                // service type.
                return new JalvivikService(GetGattProtocol(),serviceHandle, serviceEndHandle, serviceType, uuid);
            }
            catch (Exception)
            {
                // Any failure, from parsing or from construction, is rethrown as
                // GattParseException and the original exception is dropped.
                if (uuid != null) throw new GattParseException("Invalid GATT Service (uuid: {0})", uuid);
                // The service start handle is reported here, not the end handle.
                throw new GattParseException("Invalid GATT Service (handle: {0})", serviceHandle);
            }
        }

        public override ICharacteristic CreateCharacteristic(CharProperties properties,
            AttributeHandle handle,
            AttributeHandle valueHandle,
            Func<Uuid> parseUuid)
        {
            if (parseUuid == null) throw new ArgumentNullException(nameof(parseUuid));

            Uuid uuid = null;
            try
            {
                // If parseUuid throws, uuid stays null and the error names the characteristic
                // handle rather than a UUID.
                uuid = parseUuid();
                return new JalvivikCharacteristic(GetGattProtocol(),AttController, properties, handle, valueHandle, uuid);
            }
            catch (Exception)
            {
                if (uuid != null) throw new GattParseException("Invalid GATT Characteristic (uuid: {0})", uuid);
                throw new GattParseException("Invalid GATT Characteristic (handle: {0})", handle);
            }
        }

        public override IDescriptor CreateDescriptor(AttributeHandle handle, Func<Uuid> parseUuid)
        {
            if (parseUuid == null) throw new ArgumentNullException(nameof(parseUuid));

            Uuid uuid = null;
            try
            {
                // As for the other entity kinds, a descriptor that fails after parsing is reported
                // by UUID.
                uuid = parseUuid();
                return new JalvivikDescriptor(GetGattProtocol(),AttController, handle, uuid);
            }
            catch (Exception)
            {
                if (uuid != null) throw new GattParseException("Invalid GATT Descriptor (uuid: {0})", uuid);
                throw new GattParseException("Invalid GATT Descriptor (handle: {0})", handle);
            }
        }
    }
}
