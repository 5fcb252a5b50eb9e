using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Advertisement;
using CyveZo.Ratatosk.Communication.Advertisement.AD;
using CyveZo.Ratatosk.Communication.WebLink;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    /// <summary>
    /// The WebLink as the remote communication registers it: a BLE manager handed in becomes the
    /// "WebLink:0" device of the reflector until the registration is disposed.
    /// </summary>
    [Collection("CommunicationReflector")]
    public class WebLinkTests
    {
        [Fact]
        public void ARegisteredBleManagerIsTheWebLinkDeviceUntilDisposed()
        {
            CommunicationReflector.Instance.AddAdditionalAssemblyForReflectionScan(typeof(WebLink).Assembly.GetName().Name);
            CommunicationReflector.Instance.Rescan();
            var enumerator = CommunicationReflector.Instance.GetEnumerator<WebLinkEnumerator>();

            using (var remote = new RemoteCommunication())
            {
                remote.RegisterBleManager(new IdleBleManager(), null, 1, null, null);
                Assert.Equal("WebLink:0", Assert.Single(enumerator.DeviceIds).ToString());
                using var device = Assert.IsAssignableFrom<WebLink>(enumerator.CreateDevice(enumerator.DeviceIds[0]));
                Assert.Null(device.GetConnectedNode(CyveZo.Ratatosk.Side.Left));
            }

            Assert.Empty(enumerator.DeviceIds);
        }

        [Fact]
        public void ADetectionThatRunsItsFullDurationIsReportedAsNotCancelled()
        {
            CommunicationReflector.Instance.AddAdditionalAssemblyForReflectionScan(typeof(WebLink).Assembly.GetName().Name);
            CommunicationReflector.Instance.Rescan();
            var enumerator = CommunicationReflector.Instance.GetEnumerator<WebLinkEnumerator>();

            using var remote = new RemoteCommunication();
            remote.RegisterBleManager(new IdleBleManager(), null, 1, new IdleProcessorFactory(), null);
            using var device = Assert.IsAssignableFrom<WebLink>(enumerator.CreateDevice(enumerator.DeviceIds[0]));
            var completed = new TaskCompletionSource<NetworkDiscoveryCompletedEventArgs>();
            device.NetworkDiscoveryCompletedHandler += (_, e) => completed.TrySetResult(e);

            device.DiscoverStart(new DiscoverStartOptions(TimeSpan.FromMilliseconds(300)));

            Assert.True(completed.Task.Wait(TimeSpan.FromSeconds(10)));
            Assert.Null(completed.Task.Result.Error);
            Assert.False(completed.Task.Result.Canceled);
        }

        [Fact]
        public async Task OnlyWebLinkChannelsAreRegistered()
        {
            using var remote = new RemoteCommunication();
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => remote.RegisterRemoteChannel(new Channel("Usb"), null));
        }

        private sealed class Channel : IRemoteChannel
        {
            public Channel(string channelType) => ChannelType = channelType;

            public string ChannelType { get; }

            public Task SendAsync(string data) => Task.CompletedTask;

            public event EventHandler<DataReceivedEventArgs> DataReceived { add { } remove { } }
        }

        private sealed class IdleProcessorFactory : IAdvertisementNodeProcessorFactory
        {
            public IAdvertisementNodeProcessor Create(ScanParameters scanParameters) => new IdleProcessor();
        }

        private sealed class IdleProcessor : IAdvertisementNodeProcessor
        {
            public event EventHandler<NodeProcessedEventArgs> NodeProcessed { add { } remove { } }
            public event EventHandler<CyveZo.Ratatosk.Communication.Advertisement.FatalConnectAndReadErrorEventArgs> FatalConnectAndReadError { add { } remove { } }
            public void Start() { }
            public void Stop() { }
            public bool Process(IBleDevice device, IAdStore adStore) => false;
            public void Dispose() { }
        }

        private sealed class IdleBleManager : IBleManager
        {
            public BleManagerState State => default;
            public IReadOnlyList<IBleDevice> FoundDevices => Array.Empty<IBleDevice>();
            public bool IsScanning => false;
            public event EventHandler<BleManagerStateChangeEventArgs> StateChanged { add { } remove { } }
            public event EventHandler<ScanStateChangedEventArgs> ScanStateChanged { add { } remove { } }
            public event EventHandler<DeviceUpdateEventArgs> DeviceUpdate { add { } remove { } }
            public Task StartScanning(TimeSpan duration, ScanType scanType, params Uuid[] serviceIds) => Task.CompletedTask;
            public Task StopScanning() => Task.CompletedTask;
            public void Dispose() { }
        }
    }
}
