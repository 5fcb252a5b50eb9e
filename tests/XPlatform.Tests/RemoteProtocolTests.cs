using System;
using System.Linq;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.JSON;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;
using Xunit;

namespace XPlatform.Tests
{
    public class RemoteProtocolTests
    {
        [Fact]
        public void PacketBatchTravelsAsJsonAndComesBackTyped()
        {
            var deviceId = Guid.NewGuid();
            var write = new WriteCharacteristicCommand { DeviceId = deviceId, ServiceId = new Uuid(0x180F), CharacteristicId = new Uuid(0x2A19) };
            write.Parameters.Value = new byte[] { 1, 2, 3 };
            var root = new CommandRoot(CommandOrigin.Central, 7, new CommandBase[] { write }, new ResponseBase[] { new GetRssiResponse { Id = write.Id, Rssi = -60 } }, new EventBase[] { new DisconnectedEvent(deviceId, 19) });
            var serializer = new RemoteCommunicationJsonSerializer();

            var read = serializer.Deserialize(serializer.Serialize(root));

            var command = Assert.IsType<WriteCharacteristicCommand>(read.Commands.Single());
            Assert.Equal(new Uuid(0x2A19), command.CharacteristicId);
            Assert.Equal(new byte[] { 1, 2, 3 }, command.Parameters.Value);
            Assert.Equal(-60, Assert.IsType<GetRssiResponse>(read.Responses.Single()).Rssi);
            Assert.Equal(19, Assert.IsType<DisconnectedEvent>(read.Events.Single()).Reason);
            Assert.Equal(7, read.SequenceNo);
            Assert.Throws<JsonDeserializationException>(() => serializer.Deserialize("{\"Commands\":[{\"CommandType\":\"Unknown\"}]}"));
        }
    }
}
