using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication.LolaServiceClient;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Logging;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    public class LolaServiceClientTests
    {
        private sealed class PlainConnection : IConnectionEncryptor
        {
            public byte[] Encrypt(Uuid uuid, byte[] data) => data;
            public byte[] Decrypt(Uuid uuid, byte[] data) => data;
            public int EncryptionHeaderSize => 0;
        }

        /// <summary>
        /// The instrument's LoLA service over a 23-byte MTU: protocol info (all plain), info with
        /// read/write access and one 4 KB peripheral memory, and the operation characteristic.
        /// </summary>
        private sealed class LolaInstrument
        {
            private readonly List<byte> _pending = new List<byte>();
            private int _address;
            private int _length;

            public byte[] Memory { get; } = new byte[4096];
            public FakePeripheral Peripheral { get; } = new FakePeripheral(Uuid.Parse("D49AB80D-B084-4377-B2C7-D07A333D8068"), mtuSize: 23);
            public byte ReadStatus { get; set; }

            public LolaInstrument()
            {
                Peripheral.Add(Uuid.Parse("DC833985-98C3-4178-BBA2-0C9611D04FC2"), () => new byte[] { 1, 0, 1, 0, 1, 1, 1, 1, 1, 1, 1, 1 });
                Peripheral.Add(Uuid.Parse("E5054CC2-0132-422C-856D-CAFE4A19D042"), () => new byte[] { 1, 0, 1, 0, 0, 0, 0, 0, 0, 0, 1, 0 }
                    .Concat(new byte[] { (byte)SpaceMarker.Peripheral, 0, 1, 1, 1, 0, 0, 1, 64, 0, 64, 0, 0, 16, 0, 0 }).ToArray());
                Peripheral.Add(Uuid.Parse("5995FC54-4579-4525-A041-BE32278D9514"), null, OnOperation);
            }

            private void OnOperation(FakeCharacteristic operation, byte[] packet)
            {
                if ((packet[0] & 0xC0) == 0x40)
                {
                    _length = BitConverter.ToUInt16(packet, 2);
                    _address = BitConverter.ToInt32(packet, 4);
                    _pending.Clear();
                    if ((packet[0] & 0x3F) == 0x01)
                    {
                        AnswerRead(operation);
                        return;
                    }

                    _pending.AddRange(packet.Skip(8));
                }
                else
                {
                    _pending.AddRange(packet.Skip(2));
                }

                if (_pending.Count == _length)
                {
                    _pending.CopyTo(Memory, _address);
                    operation.Notify(new byte[] { 0x42, 0 });
                }
            }

            private void AnswerRead(FakeCharacteristic operation)
            {
                if (ReadStatus != 0)
                {
                    operation.Notify(new byte[] { 0x41, ReadStatus });
                    return;
                }

                var data = Memory.Skip(_address).Take(_length).ToArray();
                operation.Notify(new byte[] { 0x41, 0 }.Concat(BitConverter.GetBytes((ushort)_length)).Concat(data.Take(16)).ToArray());
                for (var offset = 16; offset < data.Length; offset += 18)
                {
                    operation.Notify(new byte[] { 0x81, 0 }.Concat(data.Skip(offset).Take(18)).ToArray());
                }
            }
        }

        [Fact]
        public void MemoryWrittenInChunksIsReadBackFromStartAndContinuationPackets()
        {
            var instrument = new LolaInstrument();
            using var client = new LolaServiceClient(instrument.Peripheral, new PlainConnection(), new NullLogger());

            Assert.True(client.Initialize());
            Assert.True(client.IsLolaReadWriteEnabled);

            var data = Enumerable.Range(1, 50).Select(i => (byte)i).ToArray();
            client.Write(SpaceMarker.Peripheral, 0x100, data);

            Assert.Equal(data, instrument.Memory.Skip(0x100).Take(50));
            Assert.Equal(data, client.Read(SpaceMarker.Peripheral, 0x100, 50));
        }

        [Fact]
        public void AnErrorStatusInTheReadResponseFailsTheRead()
        {
            var instrument = new LolaInstrument { ReadStatus = (byte)LoLaStatusCode.AccessViolation };
            using var client = new LolaServiceClient(instrument.Peripheral, new PlainConnection(), new NullLogger());
            client.Initialize();

            var error = Assert.Throws<LolaOperationException>(() => client.Read(SpaceMarker.Peripheral, 0, 8));
            Assert.Equal(LoLaStatusCode.AccessViolation, error.StatusCode);
        }
    }
}
