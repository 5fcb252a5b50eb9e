using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nibelung.Domain;
using NLog;
using CyveZo.Nibelung.ATT.Exceptions.Response;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.ATT.Response;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.GATT
{
    /// <summary>
    /// The GATT procedures (discovery, read, write) of one connection, carried out with the ATT
    /// requests of its ATT controller; the entities found are made by the entity factory.
    /// </summary>
    internal class GattProtocol : IGattProtocol
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IGattEntityFactory _gattFactory;

        public GattProtocol(IAttController attController, IGattEntityFactory gattFactory)
        {
            AttController = attController ?? throw new ArgumentNullException(nameof(attController));
            _gattFactory = gattFactory ?? throw new ArgumentNullException(nameof(gattFactory));
            Logger.Debug("Instantiating {0}(Connection Handle: {1})", GetType().Name, ConnectionHandle);
        }

        public ConnectionHandle ConnectionHandle => AttController.ConnectionHandle;

        public IAttController AttController { get; }

        #region Discovery

        public IEnumerable<IService> DiscoverAllPrimaryServices()
        {
            return DiscoverServices(GattConsts.Uuids.PrimaryServiceUuid, ServiceType.Primary);
        }

        public IEnumerable<IService> DiscoverAllSecondaryServices()
        {
            return DiscoverServices(GattConsts.Uuids.SecondaryServiceUuid, ServiceType.Secondary);
        }

        public IEnumerable<IService> DiscoverSpecificPrimaryService(Uuid serviceUuid, bool exitOnFirstDiscovery)
        {
            return DiscoverServicesByUuid(GattConsts.Uuids.PrimaryServiceUuid, ServiceType.Primary, serviceUuid, exitOnFirstDiscovery);
        }

        public IEnumerable<IService> DiscoverSpecificSecondaryService(Uuid serviceUuid, bool exitOnFirstDiscovery)
        {
            return DiscoverServicesByUuid(GattConsts.Uuids.SecondaryServiceUuid, ServiceType.Secondary, serviceUuid, exitOnFirstDiscovery);
        }

        /// <summary>
        /// An include declaration holds the included service's handle, its end group handle and,
        /// for a 16-bit uuid only, the uuid; a 128-bit uuid is read from the service declaration.
        /// </summary>
        public IEnumerable<IService> DiscoverIncludedServices(IService service, bool exitOnFirstDiscovery)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));

            var result = new List<IService>();
            foreach (var item in ReadByType(service.StartHandle, service.ServiceEndHandle, GattConsts.Uuids.IncludeServiceUuid))
            {
                var includedHandle = new AttributeHandle(item.Data, 0);
                var endHandle = new AttributeHandle(item.Data, 2);
                var data = item.Data;
                result.Add(_gattFactory.CreateService(includedHandle, endHandle, ServiceType.Secondary,
                    () => data.Length >= 6 ? Uuid.Create(data, 4, 16) : Uuid.Create(AttController.ReadRequest(includedHandle).Data)));

                if (exitOnFirstDiscovery) break;
            }

            return result;
        }

        public IEnumerable<ICharacteristic> DiscoverAllCharacteristics(IService service)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));

            return DiscoverCharacteristics(service.StartHandle, service.ServiceEndHandle);
        }

        public IEnumerable<ICharacteristic> DiscoverSpecificCharacteristics(IService service, Uuid characteristicsUuid, bool exitOnFirstDiscovery)
        {
            if (characteristicsUuid == null) throw new ArgumentNullException(nameof(characteristicsUuid));

            var found = DiscoverAllCharacteristics(service).Where(c => c.Uuid == characteristicsUuid);
            return exitOnFirstDiscovery ? found.Take(1).ToList() : found.ToList();
        }

        public IEnumerable<IDescriptor> DiscoverCharacteristicDescriptors(ICharacteristic characteristic, bool exitOnFirstDiscovery)
        {
            if (characteristic == null) throw new ArgumentNullException(nameof(characteristic));

            var result = new List<IDescriptor>();
            if (!characteristic.AnyDescriptors)
            {
                return result;
            }

            var start = characteristic.DescriptorStartHandle.Value;
            var end = characteristic.DescriptorEndHandle.Value;
            while (start <= end)
            {
                FindInformationResponse response;
                try
                {
                    response = AttController.FindInformationRequest(start, end);
                }
                catch (AttAttributeNotFoundException)
                {
                    break;
                }

                if (!response.Any) break;

                foreach (var item in response.Items)
                {
                    var uuid = item.Uuid;
                    result.Add(_gattFactory.CreateDescriptor(item.Handle, () => uuid));
                    if (exitOnFirstDiscovery) return result;
                }

                var last = response.Items.Last().Handle;
                if (last >= end || last == AttributeHandle.MaxHandle) break;
                start = last.AddOneHandle();
            }

            return result;
        }

        public IEnumerable<ICharacteristic> DiscoverCharacteristicsDirect(Uuid characteristicsUuid, bool exitOnFirstDiscovery)
        {
            if (characteristicsUuid == null) throw new ArgumentNullException(nameof(characteristicsUuid));

            var found = DiscoverCharacteristics(AttributeHandle.MinHandle, AttributeHandle.MaxHandle).Where(c => c.Uuid == characteristicsUuid);
            return exitOnFirstDiscovery ? found.Take(1).ToList() : found.ToList();
        }

        #endregion

        #region Read

        public byte[] ReadCharacteristicsValue(AttributeHandle valueHandle) => AttController.ReadRequest(valueHandle).Data;

        public async Task<byte[]> ReadCharacteristicsValueAsync(AttributeHandle valueHandle) => (await AttController.ReadRequestAsync(valueHandle)).Data;

        public HandleDataPair ReadCharacteristicsValueByUuid(Uuid characteristicsUuid)
        {
            return ReadCharacteristicsValueByUuid(AttributeHandle.MinHandle, AttributeHandle.MaxHandle, characteristicsUuid).Items.FirstOrDefault();
        }

        public HandleDataList ReadServiceCharacteristicsValueByUuid(IService service, Uuid characteristicsUuid)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));

            return ReadCharacteristicsValueByUuid(service.StartHandle, service.ServiceEndHandle, characteristicsUuid);
        }

        public HandleDataList ReadCharacteristicsValueByUuid(AttributeHandle startHandle, AttributeHandle endHandle, Uuid characteristicsUuid)
        {
            if (characteristicsUuid == null) throw new ArgumentNullException(nameof(characteristicsUuid));

            return new HandleDataList(AttController.ReadByTypeRequest(startHandle, endHandle, characteristicsUuid).Items);
        }

        public byte[] ReadCharacteristicsLongValue(AttributeHandle valueHandle, int startOffset) => AttController.ReadLongValue(valueHandle, startOffset);

        public Task<byte[]> ReadCharacteristicsLongValueAsync(AttributeHandle valueHandle, int startOffset) => AttController.ReadLongValueAsync(valueHandle, startOffset);

        public byte[] ReadMultipleCharacteristicValues(params AttributeHandle[] attributeHandles) => AttController.ReadMultipleRequest(attributeHandles).Data;

        public byte[] ReadDescriptorValue(AttributeHandle valueHandle) => AttController.ReadRequest(valueHandle).Data;

        public async Task<byte[]> ReadDescriptorValueAsync(AttributeHandle valueHandle) => (await AttController.ReadRequestAsync(valueHandle)).Data;

        public byte[] ReadDescriptorLongValue(AttributeHandle valueHandle, int startOffset) => AttController.ReadLongValue(valueHandle, startOffset);

        public Task<byte[]> ReadDescriptorLongValueAsync(AttributeHandle valueHandle, int startOffset) => AttController.ReadLongValueAsync(valueHandle, startOffset);

        #endregion

        #region Write

        public void WriteCharacteristicValue(AttributeHandle valueHandle, byte[] value) => AttController.WriteRequest(valueHandle, value);

        public Task WriteCharacteristicValueAsync(AttributeHandle valueHandle, byte[] value) => AttController.WriteRequestAsync(valueHandle, value);

        public void WriteCharacteristicValueNoResponse(AttributeHandle valueHandle, byte[] value) => AttController.WriteCommand(valueHandle, value);

        public Task WriteCharacteristicValueNoResponseAsync(AttributeHandle valueHandle, byte[] value) => AttController.WriteCommandAsync(valueHandle, value);

        public void WriteCharacteristicLongValue(AttributeHandle valueHandle, byte[] value) => AttController.BulkWriteRequest(valueHandle, value);

        public Task WriteCharacteristicLongValueAsync(AttributeHandle valueHandle, byte[] value) => AttController.BulkWriteRequestAsync(valueHandle, value);

        public void WriteDescriptorValue(AttributeHandle valueHandle, byte[] value) => AttController.WriteRequest(valueHandle, value);

        public Task WriteDescriptorValueAsync(AttributeHandle valueHandle, byte[] value) => AttController.WriteRequestAsync(valueHandle, value);

        public void WriteDescriptorValueNoResponse(AttributeHandle valueHandle, byte[] value) => AttController.WriteCommand(valueHandle, value);

        public Task WriteDescriptorValueNoResponseAsync(AttributeHandle valueHandle, byte[] value) => AttController.WriteCommandAsync(valueHandle, value);

        #endregion

        /// <summary>
        /// Read By Group Type over the whole handle range, continued after the last group found
        /// until the server reports no more.
        /// </summary>
        private IEnumerable<IService> DiscoverServices(Uuid groupType, ServiceType serviceType)
        {
            var result = new List<IService>();
            var start = AttributeHandle.MinHandle;
            while (true)
            {
                ReadByGroupTypeResponse response;
                try
                {
                    response = AttController.ReadByGroupTypeRequest(start, AttributeHandle.MaxHandle, groupType);
                }
                catch (AttAttributeNotFoundException)
                {
                    break;
                }

                if (response.Items.Count == 0) break;

                foreach (var item in response.Items)
                {
                    var value = item.Value;
                    result.Add(_gattFactory.CreateService(item.AttributeHandle, item.EndGroupHandle, serviceType, () => Uuid.Create(value)));
                }

                var lastEnd = response.Items.Last().EndGroupHandle;
                if (lastEnd == AttributeHandle.MaxHandle) break;
                start = lastEnd.AddOneHandle();
            }

            return result;
        }

        private IEnumerable<IService> DiscoverServicesByUuid(Uuid groupType, ServiceType serviceType, Uuid serviceUuid, bool exitOnFirstDiscovery)
        {
            if (serviceUuid == null) throw new ArgumentNullException(nameof(serviceUuid));

            var result = new List<IService>();
            var start = AttributeHandle.MinHandle;
            while (true)
            {
                FindByTypeResponse response;
                try
                {
                    response = AttController.FindByTypeValueRequest(start, AttributeHandle.MaxHandle, groupType, serviceUuid.ToByteArray());
                }
                catch (AttAttributeNotFoundException)
                {
                    break;
                }

                if (response.Items.Count == 0) break;

                foreach (var item in response.Items)
                {
                    result.Add(_gattFactory.CreateService(item.FoundAttributeHandle, item.GroupEndHandle, serviceType, () => serviceUuid));
                    if (exitOnFirstDiscovery) return result;
                }

                var lastEnd = response.Items.Last().GroupEndHandle;
                if (lastEnd == AttributeHandle.MaxHandle) break;
                start = lastEnd.AddOneHandle();
            }

            return result;
        }

        /// <summary>
        /// A characteristic declaration holds the properties, the value handle and the uuid; its
        /// descriptors lie between its value handle and the next declaration (or the range end).
        /// </summary>
        private IEnumerable<ICharacteristic> DiscoverCharacteristics(AttributeHandle startHandle, AttributeHandle endHandle)
        {
            var result = new List<ICharacteristic>();
            foreach (var item in ReadByType(startHandle, endHandle, GattConsts.Uuids.CharacteristicUuid))
            {
                var data = item.Data;
                result.Add(_gattFactory.CreateCharacteristic((CharProperties)data[0], item.Handle, new AttributeHandle(data, 1),
                    () => Uuid.Create(data, 3)));
            }

            for (var i = 0; i < result.Count; i++)
            {
                var characteristicEx = result[i] as ICharacteristicEx;
                if (characteristicEx == null) continue;

                var descriptorEnd = i + 1 < result.Count ? new AttributeHandle((ushort)(result[i + 1].Handle.Value - 1)) : endHandle;
                if (result[i].ValueHandle < descriptorEnd)
                {
                    characteristicEx.SetDescriptorHandles(result[i].ValueHandle.AddOneHandle(), descriptorEnd);
                }
                else
                {
                    characteristicEx.SetNoDescriptorHandles();
                }
            }

            return result;
        }

        private IEnumerable<HandleDataPair> ReadByType(AttributeHandle startHandle, AttributeHandle endHandle, Uuid attributeType)
        {
            var result = new List<HandleDataPair>();
            var start = startHandle;
            while (start <= endHandle)
            {
                ReadByTypeResponse response;
                try
                {
                    response = AttController.ReadByTypeRequest(start, endHandle, attributeType);
                }
                catch (AttAttributeNotFoundException)
                {
                    break;
                }

                if (response.Items.Count == 0) break;

                result.AddRange(response.Items);

                var last = response.Items.Last().Handle;
                if (last >= endHandle || last == AttributeHandle.MaxHandle) break;
                start = last.AddOneHandle();
            }

            return result;
        }
    }
}
