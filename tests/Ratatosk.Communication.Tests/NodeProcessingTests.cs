using System;
using System.Collections.Generic;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.Ratatosk.NodeProcessing;
using CyveZo.Ratatosk.NodePublishing;
using CyveZo.XPlatform.Ble.Contracts;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    public class NodeProcessingTests
    {
        [Fact]
        public void AdvertisementsOfOneDeviceBuildOneNodeThatIsPublishedOnceComplete()
        {
            var device = new FakePeripheral(Uuid.Parse("11111111-2222-3333-4444-555555555555")) { DeviceId = Guid.NewGuid() };
            var publisher = new NodePublisher(NodePublishingMode.Complete);
            var published = new List<FittingNetworkNode>();
            publisher.OnPublishNode += (_, e) => published.Add(e.Node);
            var processor = new NodeProcessor(publisher, null);

            processor.ProcessNode(new AdvertisementNode(DeviceType.HearingInstrument) { BleDevice = device, SerialNumber = "1234567890", Mode = AdvertisementNodeMode.Normal });
            Assert.Empty(published);

            processor.ProcessNode(new AdvertisementNode(DeviceType.HearingInstrument) { BleDevice = device, BleIdentifier = 0x1234 });
            var node = Assert.Single(published);
            Assert.Equal("1234567890", node.SerialNumber);
            Assert.Equal(device.DeviceId, node.Identifier);
            Assert.Equal(FittingNetworkNodeMode.Normal, node.Mode);
            Assert.Equal(FittingNetworkNodeType.HearingInstrument, node.NodeType);

            FittingNetworkNodeMode? changedTo = null;
            node.ModeChanged += (_, e) => changedTo = e.Mode;
            processor.ProcessNode(new AdvertisementNode(DeviceType.HearingInstrument) { BleDevice = device, Mode = AdvertisementNodeMode.Stream });

            Assert.Single(published);
            Assert.Equal(FittingNetworkNodeMode.Stream, changedTo);
        }
    }
}
