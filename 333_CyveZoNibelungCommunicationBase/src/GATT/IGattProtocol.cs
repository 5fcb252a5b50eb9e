/*
 * Declares the GATT client operations for one connection: discovering services, included services,
 * characteristics and descriptors, then reading and writing characteristic and descriptor values
 * by attribute handle. Handles taken from discovered entities, such as
 * ICharacteristic.ValueHandle, are what the read and write members expect. Most reads and writes
 * come as a blocking member and a Task member with the same parameters. The underlying ATT
 * controller is exposed as a property.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Nibelung.Domain;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.GATT {
    /// <summary>
    /// Defines the methods for a generic interface to GATT layer.
    /// </summary>
    public interface IGattProtocol {
        /// <summary>
        /// Identifies the one connection that every call on this protocol addresses.
        /// </summary>
        ConnectionHandle ConnectionHandle { get; }

        IAttController AttController { get; }

        /// <summary>
        /// Discovers All gatt primary services. See Bluetooth 4.1 Core spect part 3.4.4.1
        /// </summary>
        /// <returns>All primary services in remote GATT server</returns>
        IEnumerable<IService> DiscoverAllPrimaryServices();

        /// <summary>
        /// Discovers All gatt secondary services. See Bluetooth 4.1 Core spect part 3.4.4.2
        /// </summary>
        /// <returns>All secondary GATT services in remote GATT server</returns>
        IEnumerable<IService> DiscoverAllSecondaryServices();

        /// <summary>
        /// The primary and secondary variants share this shape: a UUID to match plus the
        /// exitOnFirstDiscovery flag, returning a sequence that may hold several services.
        /// </summary>
        IEnumerable<IService> DiscoverSpecificPrimaryService(Uuid serviceUuid, bool exitOnFirstDiscovery);

        IEnumerable<IService> DiscoverSpecificSecondaryService(Uuid serviceUuid, bool exitOnFirstDiscovery);

        /// <summary>
        /// Takes an IService, such as one returned by the discovery members above.
        /// </summary>
        IEnumerable<IService> DiscoverIncludedServices(IService service, bool exitOnFirstDiscovery);

        /// <summary>
        /// Looks inside the given service; DiscoverSpecificCharacteristics narrows the same search
        /// to one UUID.
        /// </summary>
        IEnumerable<ICharacteristic> DiscoverAllCharacteristics(IService service);

        IEnumerable<ICharacteristic> DiscoverSpecificCharacteristics(IService service,
            Uuid characteristicsUuid, bool exitOnFirstDiscovery);

        /// <summary>
        /// Takes a characteristic from the discovery calls above and yields its descriptors.
        /// </summary>
        IEnumerable<IDescriptor> DiscoverCharacteristicDescriptors(ICharacteristic characteristic, bool exitOnFirstDiscovery );

        /// <summary>
        /// Unlike the two service-scoped calls above, needs no IService, only a characteristic
        /// UUID.
        /// </summary>
        IEnumerable<ICharacteristic> DiscoverCharacteristicsDirect(Uuid characteristicsUuid, bool exitOnFirstDiscovery);

        /// <summary>
        /// Expects a value handle, such as ICharacteristic.ValueHandle, which is distinct from the
        /// entity's Handle.
        /// </summary>
        byte[] ReadCharacteristicsValue(AttributeHandle valueHandle);

        Task<byte[]> ReadCharacteristicsValueAsync(AttributeHandle valueHandle);

        /// <summary>
        /// Reads by UUID return handle and data together because the caller supplies no handle; the
        /// overloads below narrow the search to one service or an explicit handle range and may
        /// yield several pairs.
        /// </summary>
        HandleDataPair ReadCharacteristicsValueByUuid(Uuid characteristicsUuid);

        HandleDataList ReadServiceCharacteristicsValueByUuid(IService service, Uuid characteristicsUuid);

        HandleDataList ReadCharacteristicsValueByUuid(AttributeHandle startHandle, AttributeHandle endHandle, Uuid characteristicsUuid);

        /// <summary>
        /// startOffset is the byte offset into the value at which reading begins, so 0 reads from
        /// the start.
        /// </summary>
        byte[] ReadCharacteristicsLongValue(AttributeHandle valueHandle, int startOffset);

        Task<byte[]> ReadCharacteristicsLongValueAsync(AttributeHandle valueHandle, int startOffset);

        /// <summary>
        /// params lets callers pass handles as separate arguments; all the values come back in one
        /// byte array.
        /// </summary>
        byte[] ReadMultipleCharacteristicValues(params AttributeHandle[] attributeHandles);

        /// <summary>
        /// The plain, no-response and long write forms each take the value handle and the full byte
        /// array.
        /// </summary>
        void WriteCharacteristicValue(AttributeHandle valueHandle, byte[] value);

        Task WriteCharacteristicValueAsync(AttributeHandle valueHandle, byte[] value);

        void WriteCharacteristicValueNoResponse(AttributeHandle valueHandle, byte[] value);

        Task WriteCharacteristicValueNoResponseAsync(AttributeHandle valueHandle, byte[] value);

        void WriteCharacteristicLongValue(AttributeHandle valueHandle, byte[] value);

        Task WriteCharacteristicLongValueAsync(AttributeHandle valueHandle, byte[] value);

        /// <summary>
        /// The descriptor members mirror the characteristic ones but take a descriptor's handle.
        /// </summary>
        byte[] ReadDescriptorValue(AttributeHandle valueHandle);

        Task<byte[]> ReadDescriptorValueAsync(AttributeHandle valueHandle);

        byte[] ReadDescriptorLongValue(AttributeHandle valueHandle, int startOffset);

        Task<byte[]> ReadDescriptorLongValueAsync(AttributeHandle valueHandle, int startOffset);

        void WriteDescriptorValue(AttributeHandle valueHandle, byte[] value);

        Task WriteDescriptorValueAsync(AttributeHandle valueHandle, byte[] value);

        void WriteDescriptorValueNoResponse(AttributeHandle valueHandle, byte[] value);

        Task WriteDescriptorValueNoResponseAsync(AttributeHandle valueHandle, byte[] value);
    }
}
