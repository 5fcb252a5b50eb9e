using System;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using Xunit;

namespace Ratatosk.Product.Tests
{
    public class PlatformTests
    {
        static PlatformTests()
        {
            // As the host program does before its first channel: the platform assemblies the
            // communication reflector scans.
            if (RatatoskConfiguration.TryGetSettings("CyveZo.Ratatosk.Communication") == null)
            {
                RatatoskConfiguration.RegisterSettings("CyveZo.Ratatosk.Communication", new[]
                {
                    ("RatatoskCommunicationAssemblies", "CyveZo.Ratatosk.Coyote6Platform,CyveZo.Ratatosk.I2CCoyote4NvramStrategy4103")
                });
            }
        }

        [Fact]
        public void AChannelDetectsAC7WithItsFlashAndFastMode()
        {
            using var channel = Channel.CreateChannel(new C7Chip(0x7D12), Side.Left);
            var platform = channel.DetectPlatform();

            Assert.IsType<C7Platform>(platform);
            Assert.Equal("C7.1", platform.Name);
            Assert.Equal(256 * 4096, platform.FlashSize);
            Assert.True(platform.IsI2CFastModeSupported);
        }

        [Fact]
        public void AnotherChipIsNotTakenForAC7()
        {
            Assert.Throws<UnknownPlatformException>(() =>
            {
                using var channel = Channel.CreateChannel(new C7Chip(0x6D12), Side.Left);
                channel.DetectPlatform();
            });
        }

        /// <summary>
        /// A C7 on the I2C bus: its version register, the ISI commands that read DRAM and the
        /// flash info pointer, and the host buffer that answers the max message size.
        /// </summary>
        private sealed class C7Chip : I2CCommunicationDevice
        {
            private const int FlashInfoAddress = 0x1000;
            private readonly byte[] dram = new byte[0x2000];
            private readonly short version;
            private int address;
            private int function;
            private byte[] reply = Array.Empty<byte>();
            private int replied;

            public C7Chip(short version)
            {
                this.version = version;
                Enumerator = new NoEnumerator();
                short[] flashInfo = { 0x800, 16, 0x0000, 0x0002, 256, 1, 2, 3, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
                Buffer.BlockCopy(flashInfo, 0, dram, FlashInfoAddress, 40);
            }

            public override int MaxReceiveBytes => 64;
            public override int MaxSendBytes => 64;
            public override Protocols CurrentProtocol => Protocols.I2C;
            public override void Open() { }
            public override void Close() { }

            protected override void SetI2CSpeedCore(Side side, I2CSpeed speed) { }

            protected override void SendCore(Side side, byte i2cAddress, byte[] array, int offset, int count)
            {
                if (i2cAddress == 0x25)
                {
                    Reply(new byte[] { array[offset], 0x02, 0x40, 0x00 });
                    return;
                }

                if (i2cAddress != 0x28)
                {
                    return;
                }

                var argument = array[offset + 1] | array[offset + 2] << 8;
                switch (array[offset])
                {
                    case 54: address = address & ~0xFFFF | argument; break;
                    case 56: address = address & 0xFFFF | argument << 16; break;
                    case 58: function = argument; break;
                    case 60 when function == 10 && argument == 0x80:
                        Reply(new byte[] { 0, 0, FlashInfoAddress & 0xFF, FlashInfoAddress >> 8 });
                        break;
                    case 60 when function == 6:
                        Reply(dram[address..]);
                        break;
                }
            }

            protected override void ReceiveCore(Side side, byte i2cAddress, byte[] array, int offset, int count)
            {
                if (i2cAddress == 0x2B)
                {
                    Reply(BitConverter.GetBytes(version));
                }

                Array.Copy(reply, replied, array, offset, count);
                replied += count;
            }

            private void Reply(byte[] bytes)
            {
                reply = bytes;
                replied = 0;
            }

            private sealed class NoEnumerator : CommunicationDeviceEnumerator
            {
                public override void EnumerateDevices() { }
            }
        }
    }
}
