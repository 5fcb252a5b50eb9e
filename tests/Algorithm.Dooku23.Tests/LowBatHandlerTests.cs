using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CyveZo.Hybrid.Dooku2.Controls.Shared;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class LowBatHandlerTests
    {
        [Fact]
        public void BatteryStateIsReadFromTheInstrumentsOsVariables()
        {
            if (RatatoskConfiguration.TryGetSettings("CyveZo.Ratatosk.Communication") == null)
                RatatoskConfiguration.RegisterSettings("CyveZo.Ratatosk.Communication",
                    new[] { ("RatatoskCommunicationAssemblies", "CyveZo.Ratatosk.Coyote6Platform,Algorithm.Dooku23.Tests") });

            var firmware = new Firmware(WriteElf("osBatteryHealth", "osBatteryType"));
            var instrument = new BatteryInstrument();
            instrument.Xram[firmware.Variables["osBatteryHealth"].Address] = 1;
            instrument.Xram[firmware.Variables["osBatteryType"].Address] = 2;
            var handler = new LowBatHandler();
            var blackboard = new Blackboard(firmware);
            blackboard.Add(handler);
            blackboard.Initialize();

            using (var channel = Channel.CreateChannel(instrument, Side.Left))
            {
                channel.Platform = new C7Platform();
                Assert.Equal(1, handler.ReadBatteryLevel(channel));
                Assert.False(handler.IsBatteryOk(channel));
                Assert.True(handler.IsHiRechargable(channel));
            }
        }

        /// <summary>A 32-bit ELF with one 16-bit XMEM variable per name, from address 0x20 on.</summary>
        private static string WriteElf(params string[] names)
        {
            var shstrtab = Encoding.ASCII.GetBytes("\0.shstrtab\0.strtab\0.symtab\0XMEM.data\0");
            var strtab = Encoding.ASCII.GetBytes("\0" + string.Join("\0", names) + "\0");
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            int strtabAt = 52 + shstrtab.Length, symtabAt = strtabAt + strtab.Length, symtabSize = 16 * (names.Length + 1);
            int dataAt = symtabAt + symtabSize, dataSize = 2 * names.Length, sectionsAt = dataAt + dataSize;
            w.Write(new byte[] { 0x7f, (byte)'E', (byte)'L', (byte)'F', 1, 1, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
            w.Write((ushort)2); w.Write((ushort)0); w.Write(0x01000000u); w.Write(0u);
            w.Write(0u); w.Write((uint)sectionsAt); w.Write(0u);
            w.Write((ushort)52); w.Write((ushort)32); w.Write((ushort)0); w.Write((ushort)40); w.Write((ushort)5); w.Write((ushort)1);
            w.Write(shstrtab);
            w.Write(strtab);
            w.Write(new byte[16]);
            for (int i = 0, name = 1; i < names.Length; name += names[i].Length + 1, i++)
            {
                w.Write((uint)name); w.Write((uint)(0x20 + 2 * i)); w.Write(2u); w.Write((byte)0x11); w.Write((byte)0); w.Write((ushort)4);
            }
            w.Write(new byte[dataSize]);
            void Section(uint name, uint type, uint addr, int offset, int size, uint link, uint entsize)
            {
                w.Write(name); w.Write(type); w.Write(0u); w.Write(addr); w.Write((uint)offset); w.Write((uint)size); w.Write(link); w.Write(0u); w.Write(0u); w.Write(entsize);
            }
            Section(0, 0, 0, 0, 0, 0, 0);
            Section(1, 3, 0, 52, shstrtab.Length, 0, 0);
            Section(11, 3, 0, strtabAt, strtab.Length, 0, 0);
            Section(19, 2, 0, symtabAt, symtabSize, 2, 16);
            Section(27, 1, 0x20, dataAt, dataSize, 0, 0);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".elf");
            File.WriteAllBytes(path, stream.ToArray());
            return path;
        }
    }

    /// <summary>A wired instrument that grants direct memory access to its OS variables.</summary>
    public sealed class BatteryInstrument : SimulatedCommunicationDevice
    {
        public Dictionary<int, short> Xram { get; } = new Dictionary<int, short>();

        public override Protocols CurrentProtocol => Protocols.I2C;

        public override bool IsDirectMemoryAccessGranted(Side side) => true;
    }

    [ImplementsCommunicationStrategy(typeof(BatteryInstrument), typeof(C7Platform), Protocols.I2C, SpaceName = "Xram")]
    public sealed class BatteryInstrumentXramStrategy : MemorySpace16Strategy
    {
        private readonly BatteryInstrument instrument;

        public BatteryInstrumentXramStrategy(CommunicationDevice device, Platform platform) { instrument = (BatteryInstrument)device; }

        public override void Read(Side side, int address, short[] array, int offset, int count)
        {
            for (var i = 0; i < count; i++) array[offset + i] = instrument.Xram.TryGetValue(address + i, out var v) ? v : (short)0;
        }

        public override void Write(Side side, int address, short[] array, int offset, int count)
        {
            for (var i = 0; i < count; i++) instrument.Xram[address + i] = array[offset + i];
        }
    }
}
