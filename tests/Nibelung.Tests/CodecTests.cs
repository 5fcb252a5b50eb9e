using System.Linq;
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using CyveZo.Nibelung.Communication.Base.HCI.LoadBalancer;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI.Manager.PackageReader;
using Nibelung.Domain;
using Nibelung.Domain.DataTypes;
using Xunit;

namespace Nibelung.Tests
{
    public class CodecTests
    {
        private static byte[] Hex(string hex) =>
            Enumerable.Range(0, hex.Length / 2).Select(i => System.Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();

        [Fact]
        public void AdvertisingDataDecodesNameServicesAndServiceData()
        {
            // Flags, complete name "HI-1", two 16-bit services, a 128-bit service, service data for 0xFEFE.
            var data = Hex("020106" + "05094849" + "2D31" + "0503FEFE0F18" + "1107" +
                           "BD609526131EA5BC6C44FD7DB96230A5" + "0516FEFE0102");

            var types = new DataTypeDecoder().DecodeDataTypes(data);

            Assert.Equal("HI-1", types.GetUnconnectedName());
            Assert.Equal(new Uuid[] { new Uuid16(0xFEFE), new Uuid16(0x180F) }, types.GetByType<CompleteUuid16DataType>().Single().Uuids);
            Assert.Equal(new Uuid128("A53062B9-7DFD-446C-BCA5-1E13269560BD"), types.GetByType<CompleteUuid128DataType>().Single().Uuids.Single());
            var serviceData = types.GetByType<ServiceData16DataType>().Single();
            Assert.Equal(new Uuid16(0xFEFE), serviceData.Uuid);
            Assert.Equal(new byte[] { 1, 2 }, serviceData.ServiceData);
        }

        [Fact]
        public void AdvertisingDataWithTruncatedEntryKeepsWhatCameBefore()
        {
            var types = new DataTypeDecoder().DecodeDataTypes(Hex("020106" + "0909484931"));

            Assert.Equal("HI1", types.GetUnconnectedName());
            Assert.Null(types.GetByType<CompleteUuid16DataType>());
        }

        [Fact]
        public void L2CapPacketIsSegmentedIntoAclFragments()
        {
            var packet = Enumerable.Range(1, 10).Select(i => (byte)i).ToArray();
            var toSend = new DataToSend(4, new ConnectionHandle(0x0040), packet, null, false);

            var chunks = Enumerable.Range(0, 3).Select(_ => toSend.GetNextChunk()).ToArray();

            Assert.False(toSend.AnyDataToSend);
            Assert.Equal(Hex("4000" + "0400" + "01020304"), chunks[0]);
            Assert.Equal(Hex("4010" + "0400" + "05060708"), chunks[1]);
            Assert.Equal(Hex("4010" + "0200" + "090A"), chunks[2]);
            Assert.Null(toSend.GetNextChunk());
        }

        [Fact]
        public void AttRequestsCarryUuidsInTransportOrder()
        {
            var start = new AttributeHandle(0x0001);
            var end = new AttributeHandle(0xFFFF);

            Assert.Equal(Hex("10" + "0100" + "FFFF" + "0028"), AttProtocolPacking.PackReadByGroupTypeRequest(start, end, new Uuid16(0x2800)));
            Assert.Equal(Hex("08" + "0100" + "FFFF" + "BD609526131EA5BC6C44FD7DB96230A5"),
                         AttProtocolPacking.PackReadByTypeRequest(start, end, new Uuid128("A53062B9-7DFD-446C-BCA5-1E13269560BD")));
            Assert.Equal(Hex("0A" + "1200"), AttProtocolPacking.PackReadRequest(new AttributeHandle(0x0012)));
        }

        [Fact]
        public void AclPacketLongerThan255BytesIsReadWhole()
        {
            var payload = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            var stream = new System.Collections.Generic.Queue<byte>(Hex("02" + "4020" + "2C01").Concat(payload).Concat(Hex("02" + "4020" + "0100" + "AA")));
            var received = new System.Collections.Generic.List<byte[]>();
            var reader = new BlePackageReader
            {
                ReadFromDeviceCallback = n => Enumerable.Range(0, n).Select(_ => stream.Dequeue()).ToArray(),
                ProcessL2CapData = (handle, data, flags, header, info) => received.Add(data)
            };

            reader.ReadAndProcessData();
            reader.ReadAndProcessData();

            Assert.Equal(payload, received[0]);
            Assert.Equal(Hex("AA"), received[1]);
        }
    }
}
