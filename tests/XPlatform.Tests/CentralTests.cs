using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Exceptions;
using CyveZo.XPlatform.RemoteCommunication.Central;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.JSON;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleManager;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.System;
using CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion;
using Xunit;

namespace XPlatform.Tests
{
    public class CentralTests
    {
        /// <summary>A peripheral at the far end of the channel: answers each command as JSON.</summary>
        private class Peripheral : IRemoteChannel
        {
            private readonly RemoteCommunicationJsonSerializer _serializer = new RemoteCommunicationJsonSerializer();
            public readonly Guid DeviceId = Guid.NewGuid();
            public ProtocolVersionInfo Versions = new ProtocolVersionInfo(8, 10);
            public string ChannelType => "test";
            public event EventHandler<DataReceivedEventArgs> DataReceived;

            public Task SendAsync(string data)
            {
                var root = new CommandRoot { Origin = CommandOrigin.Peripheral };
                foreach (var command in _serializer.Deserialize(data).Commands)
                {
                    switch (command)
                    {
                        case GetSupportedProtocolVersionsCommand _:
                            root.Responses.Add(new GetSupportedProtocolVersionsResponse { Id = command.Id, Versions = Versions });
                            break;
                        case ResetSystemCommand _:
                            root.Responses.Add(new ResetSystemResponse { Id = command.Id });
                            break;
                        case StartScanCommand _:
                            root.Events.Add(new DeviceUpdateEvent { Added = true, DeviceId = DeviceId, Rssi = -50 });
                            root.Responses.Add(new StartScanResponse { Id = command.Id });
                            break;
                    }
                }
                Task.Run(() => DataReceived?.Invoke(this, new DataReceivedEventArgs(_serializer.Serialize(root))));
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task CentralAgreesVersionResetsPeripheralAndScansOverTheChannel()
        {
            var peripheral = new Peripheral();
            using (var central = new RemoteCommunicationCentralFactory().Create(peripheral))
            {
                await central.InitializeAsync();
                await central.StartAsync();

                var capabilities = central.GetByType<IRemoteCommunicationCapabilities>();
                Assert.True(capabilities.IsWriteBatchSupported);
                Assert.False(capabilities.IsParallelOperationsSupported);

                var manager = central.GetByType<IBleManager>();
                var found = new TaskCompletionSource<IBleDevice>();
                manager.DeviceUpdate += (s, e) => found.TrySetResult(e.Device);
                await manager.StartScanning(TimeSpan.FromSeconds(5), ScanType.Active);

                Assert.True(manager.IsScanning);
                Assert.Equal(peripheral.DeviceId, (await found.Task.WaitAsync(TimeSpan.FromSeconds(5))).DeviceId);
                Assert.Single(manager.FoundDevices);
            }
        }

        [Fact]
        public async Task CentralRefusesAPeripheralWithNoCommonProtocolVersion()
        {
            var peripheral = new Peripheral { Versions = new ProtocolVersionInfo(13, 14) };
            using (var central = new RemoteCommunicationCentralFactory().Create(peripheral))
            {
                await Assert.ThrowsAsync<ConnectionException>(() => central.InitializeAsync());
            }
        }
    }
}
