using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using Xunit;

namespace Ratatosk.Platforms.Tests
{
    public class Coyote4NvramTests
    {
        static Coyote4NvramTests() => OsEventTests.RegisterStrategyAssemblies();

        [Fact]
        public void NvramWrittenIntoAFlashPageReadsBackAndKeepsTheRestOfThePage()
        {
            var chip = new Coyote4Chip();
            for (var i = 0; i < 16; i++) chip.Spi[0x1000 + i] = 0x11;
            using var channel = Channel.CreateChannel(chip, Side.Left);
            BootStateInformation.SetBootState(chip.CommunicationDeviceId, Side.Left, BootType.DspStopped);
            channel.Platform = new Coyote4ArmPlatform(0x45, 1);

            channel.Write("Nvram", 0x1004, new byte[] { 1, 2, 3, 4 });
            var read = new byte[12];
            channel.Read("Nvram", 0x1000, read);

            Assert.Equal(new byte[] { 0x11, 0x11, 0x11, 0x11, 1, 2, 3, 4, 0x11, 0x11, 0x11, 0x11 }, read);
        }
    }

    /// <summary>
    /// A Coyote4 on the I2C bus as its host interface answers: 0x03 sets the command or register
    /// address, 0x08/0x0C write/read a peripheral register, 0x1D carries SPI parameters and data; an
    /// SPI command runs when the SPI command register is written, and the flash controller copies,
    /// erases and commits 2048-byte pages through its page buffer.
    /// </summary>
    public sealed class Coyote4Chip : I2CCommunicationDevice
    {
        private const int ReadPage = 0x8009, WritePage = 0x800A, BufferRead = 0x800B;
        private const int PageSize = 2048, PageBuffer = 0x800000, FlashAddressReg = 0xC00060;
        private readonly Dictionary<int, short> peripheral = new Dictionary<int, short> { [272] = 1 };
        private readonly List<int> parameters = new List<int>();
        private readonly List<byte> data = new List<byte>();
        private readonly Queue<byte> reply = new Queue<byte>();
        private int command, address;

        public Coyote4Chip()
        {
            Enumerator = new NoEnumerator();
            CommunicationDeviceId = new CommunicationDeviceId("Coyote4Chip");
            Spi16(0xC00068, 1);   // page erase status: ready
            Spi16(0xC00078, 1);   // page read/write status: ready
            Spi16(0xC0006A, 0x796D);
        }

        public Dictionary<int, byte> Spi { get; } = new Dictionary<int, byte>();

        public override int MaxReceiveBytes => 64;
        public override int MaxSendBytes => 64;
        public override void Open() { }
        public override void Close() { }
        protected override void SetI2CSpeedCore(Side side, I2CSpeed speed) { }

        protected override void ReceiveCore(Side side, byte i2cAddress, byte[] array, int offset, int count)
        {
            for (var i = 0; i < count; i++) array[offset + i] = reply.Count > 0 ? reply.Dequeue() : (byte)0;
        }

        protected override void SendCore(Side side, byte i2cAddress, byte[] array, int offset, int count)
        {
            var value = array[offset + 1] | (array[offset + 2] << 8);
            switch (array[offset])
            {
                case 0x03 when value >= 0x8000:
                    command = value; parameters.Clear();
                    if (command != BufferRead) data.Clear();
                    break;
                case 0x03:
                    address = value;
                    break;
                case 0x0C:
                    peripheral.TryGetValue(address, out var register);
                    reply.Enqueue((byte)register); reply.Enqueue((byte)(register >> 8));
                    break;
                case 0x08:
                    peripheral[address] = (short)value;
                    if (address == 258 && value == 0x4000 && command == WritePage) Run();
                    break;
                case 0x1D when parameters.Count < 3 && command != BufferRead:
                    parameters.Add(value);
                    if (parameters.Count == 3 && command == ReadPage) Run();
                    break;
                case 0x1D when command == BufferRead:
                    data.ForEach(reply.Enqueue);
                    break;
                case 0x1D:
                    data.AddRange(array.Skip(offset + 1).Take(count - 1));
                    break;
            }
        }

        private void Run()
        {
            var spiAddress = (parameters[0] << 16) | parameters[1];
            if (command == ReadPage)
            {
                data.Clear();
                for (var i = 0; i < 2 * parameters[2]; i++) data.Add(Spi.TryGetValue(spiAddress + i, out var b) ? b : (byte)0xFF);
                return;
            }

            for (var i = 0; i < data.Count; i++) Spi[spiAddress + i] = data[i];
            var page = 4 * (Spi16(FlashAddressReg) & 0xFFFF);
            if (spiAddress == 0xC0007C && Spi16(0xC0007C) == 1) Copy(page, PageBuffer);
            if (spiAddress == 0xC0007C && Spi16(0xC0007C) == 2) Copy(PageBuffer, page);
            if (spiAddress == 0xC00066 && Spi16(0xC00066) == 5)
            {
                for (var i = 0; i < PageSize; i++) Spi[page + i] = 0xFF;
            }
        }

        private void Copy(int from, int to)
        {
            for (var i = 0; i < PageSize; i++) Spi[to + i] = Spi.TryGetValue(from + i, out var b) ? b : (byte)0xFF;
        }

        private int Spi16(int at) => (Spi.TryGetValue(at, out var lo) ? lo : 0) | ((Spi.TryGetValue(at + 1, out var hi) ? hi : 0) << 8);

        private void Spi16(int at, int value)
        {
            Spi[at] = (byte)value; Spi[at + 1] = (byte)(value >> 8);
        }

        internal sealed class NoEnumerator : CommunicationDeviceEnumerator
        {
            public override void EnumerateDevices() { }
        }
    }
}
