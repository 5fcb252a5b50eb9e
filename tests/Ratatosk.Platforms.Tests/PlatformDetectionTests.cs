using System;
using System.Collections.Generic;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Common;
using CyveZo.Ratatosk.Communication;
using Xunit;

namespace Ratatosk.Platforms.Tests
{
    public class PlatformDetectionTests
    {
        static PlatformDetectionTests() => OsEventTests.RegisterStrategyAssemblies();

        [Theory]
        [InlineData((short)0x5D53, typeof(Coyote5Platform))]
        [InlineData((short)0x6D63, typeof(Coyote6Platform))]
        public void AChipOnI2CIsDetectedWithItsFlashInfoAndFastMode(short version, Type expected)
        {
            using var channel = Channel.CreateChannel(new Coyote56Chip(version), Side.Left);

            var platform = channel.DetectPlatform();

            Assert.IsType(expected, platform);
            Assert.Equal(4096 * 128, platform.FlashSize);
            Assert.Equal(64, ((IPlatformCommon)platform).HostI2CMaxMessageSize);
        }
    }

    /// <summary>
    /// A Coyote5 or Coyote6 on the I2C bus: its version register on the switch address, the flash
    /// function (14, sub-function 0x80) answering the Xram address of its flash info, Xram reads
    /// (0x03 address, 0x0D read) and the host command interface's max message size (64 bytes).
    /// </summary>
    public sealed class Coyote56Chip : I2CCommunicationDevice
    {
        private const short FlashInfoAddress = 0x400;
        private readonly Dictionary<int, short> xram = new Dictionary<int, short>();
        private readonly Queue<byte> reply = new Queue<byte>();
        private readonly short version;
        private int function, address;

        public Coyote56Chip(short version)
        {
            this.version = version;
            Enumerator = new Coyote4Chip.NoEnumerator();
            CommunicationDeviceId = new CommunicationDeviceId("Coyote56Chip");
            short[] flashInfo = { 0, 2048, 16, 0x500, 0x502, 128, 1, 2, 3, 4 };
            for (var i = 0; i < flashInfo.Length; i++) xram[FlashInfoAddress + i] = flashInfo[i];
        }

        public override int MaxReceiveBytes => 64;
        public override int MaxSendBytes => 64;
        public override void Open() { }
        public override void Close() { }
        protected override void SetI2CSpeedCore(Side side, I2CSpeed speed) { }

        protected override void SendCore(Side side, byte i2cAddress, byte[] array, int offset, int count)
        {
            var value = count > 2 ? array[offset + 1] | (array[offset + 2] << 8) : 0;
            switch (i2cAddress)
            {
                case 0x2F:
                    reply.Enqueue((byte)version); reply.Enqueue((byte)(version >> 8));
                    break;
                case 0x25 when array[offset] == 0x42 && array[offset + 1] == 0x29:
                    foreach (var b in new byte[] { 0x42, 0x02, 0x20, 0 }) reply.Enqueue(b);
                    break;
                case 0x28 when array[offset] == 0x17:
                    function = value;
                    break;
                case 0x28 when array[offset] == 0x18 && function == 14 && value == 0x80:
                    reply.Enqueue(FlashInfoAddress & 0xFF); reply.Enqueue(FlashInfoAddress >> 8);
                    break;
                case 0x28 when array[offset] == 0x03:
                    address = value;
                    break;
            }
        }

        protected override void ReceiveCore(Side side, byte i2cAddress, byte[] array, int offset, int count)
        {
            for (var i = 0; i < count; i++)
            {
                if (reply.Count > 0)
                {
                    array[offset + i] = reply.Dequeue();
                    continue;
                }

                xram.TryGetValue(address + i / 2, out var word);
                array[offset + i] = (byte)(i % 2 == 0 ? word : word >> 8);
            }
        }
    }
}
