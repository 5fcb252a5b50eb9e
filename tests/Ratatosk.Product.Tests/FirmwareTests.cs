using System;
using System.IO;
using System.Linq;
using System.Text;
using CyveZo.Ratatosk;
using Xunit;

namespace Ratatosk.Product.Tests
{
    public class FirmwareTests
    {
        // A 32-bit little-endian ELF: section names, symbol names, a symbol table with one
        // function and one variable, and the XMEM data section the variable lies in.
        internal static string WriteElf()
        {
            var shstrtab = Encoding.ASCII.GetBytes("\0.shstrtab\0.strtab\0.symtab\0XMEM.data\0");
            var strtab = Encoding.ASCII.GetBytes("\0main\0gain\0");
            var data = new byte[4];
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            const int shstrtabAt = 52, strtabAt = shstrtabAt + 40, symtabAt = strtabAt + 12, dataAt = symtabAt + 48, sectionsAt = dataAt + 4;

            w.Write(new byte[] { 0x7f, (byte)'E', (byte)'L', (byte)'F', 1, 1, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
            w.Write((ushort)2); w.Write((ushort)0); w.Write(0x01020304u); w.Write(0x100u);
            w.Write(0u); w.Write((uint)sectionsAt); w.Write(0u);
            w.Write((ushort)52); w.Write((ushort)32); w.Write((ushort)0); w.Write((ushort)40); w.Write((ushort)5); w.Write((ushort)1);

            stream.Position = shstrtabAt; w.Write(shstrtab);
            stream.Position = strtabAt; w.Write(strtab);
            stream.Position = symtabAt;
            w.Write(new byte[16]);
            w.Write(1u); w.Write(0x40u); w.Write(4u); w.Write((byte)0x12); w.Write((byte)0); w.Write((ushort)4);
            w.Write(6u); w.Write(0x20u); w.Write(4u); w.Write((byte)0x11); w.Write((byte)0); w.Write((ushort)4);
            stream.Position = dataAt; w.Write(data);

            stream.Position = sectionsAt;
            void Section(uint name, uint type, uint addr, uint offset, uint size, uint link, uint entsize)
            {
                w.Write(name); w.Write(type); w.Write(0u); w.Write(addr); w.Write(offset); w.Write(size); w.Write(link); w.Write(0u); w.Write(0u); w.Write(entsize);
            }
            Section(0, 0, 0, 0, 0, 0, 0);
            Section(1, 3, 0, shstrtabAt, (uint)shstrtab.Length, 0, 0);
            Section(11, 3, 0, strtabAt, (uint)strtab.Length, 0, 0);
            Section(19, 2, 0, symtabAt, 48, 2, 16);
            Section(27, 1, 0x20, dataAt, 4, 0, 0);

            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".elf");
            File.WriteAllBytes(path, stream.ToArray());
            return path;
        }

        [Fact]
        public void ElfFirmwareParsesVersionAndSymbols()
        {
            var firmware = new Firmware(WriteElf());

            Assert.Equal(new Version(1, 2, 3, 4), firmware.ElfVersion);
            Assert.Equal(0x40, firmware.Functions["main"].Address);
            var gain = firmware.Variables["gain"];
            Assert.Equal("Xram", gain.MemorySpace.Name);
            Assert.Equal(0x10, gain.Address);
        }

        [Fact]
        public void LocalVariablesAppearOnceEnabled()
        {
            var path = WriteElf();
            var bytes = File.ReadAllBytes(path);
            bytes[148] = 0x01; // "gain" becomes a local object symbol
            File.WriteAllBytes(path, bytes);
            var firmware = new Firmware(path);
            Assert.False(firmware.Variables.ContainsKey("gain"));

            firmware.IsLocalVariablesEnabled = true;

            Assert.True(firmware.Variables.ContainsKey("gain"));
        }

        [Fact]
        public void ATruncatedDebugSectionDoesNotHangTheLoad()
        {
            // The test ELF with a .debug_abbrev section that ends inside a LEB128 value.
            var path = WriteElf();
            var bytes = File.ReadAllBytes(path);
            int shoff = BitConverter.ToInt32(bytes, 32), shnum = BitConverter.ToUInt16(bytes, 48), shstrndx = BitConverter.ToUInt16(bytes, 50);
            var headers = new byte[40 * (shnum + 1)];
            Array.Copy(bytes, shoff, headers, 0, 40 * shnum);
            int namesAt = BitConverter.ToInt32(headers, 40 * shstrndx + 16), namesSize = BitConverter.ToInt32(headers, 40 * shstrndx + 20);
            var names = new byte[namesSize];
            Array.Copy(bytes, namesAt, names, 0, namesSize);
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(bytes);
            w.Write(names); w.Write(Encoding.ASCII.GetBytes(".debug_abbrev\0"));
            w.Write((byte)0x80);
            BitConverter.GetBytes(bytes.Length).CopyTo(headers, 40 * shstrndx + 16);
            BitConverter.GetBytes(namesSize + 14).CopyTo(headers, 40 * shstrndx + 20);
            BitConverter.GetBytes(namesSize).CopyTo(headers, 40 * shnum);
            BitConverter.GetBytes(1).CopyTo(headers, 40 * shnum + 4);
            BitConverter.GetBytes((int)stream.Position - 1).CopyTo(headers, 40 * shnum + 16);
            BitConverter.GetBytes(1).CopyTo(headers, 40 * shnum + 20);
            var sectionsAt = (int)stream.Position;
            w.Write(headers);
            var elf = stream.ToArray();
            BitConverter.GetBytes(sectionsAt).CopyTo(elf, 32);
            BitConverter.GetBytes((ushort)(shnum + 1)).CopyTo(elf, 48);
            File.WriteAllBytes(path, elf);

            var load = System.Threading.Tasks.Task.Run(() => new Firmware(path));

            Assert.True(load.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(0x10, load.Result.Variables["gain"].Address);
        }

        [Fact]
        public void XyMapKeepsTheYHalfBesideANegativeXWord()
        {
            var x = MemoryBlock.CreateFromData(new MemorySpace("Xram", 2), 0x10, new short[] { unchecked((short)0x8001) });
            var y = MemoryBlock.CreateFromData(new MemorySpace("Yram", 2), 0x10, new short[] { 0x0002 });

            var xy = MemoryBlockHelpers.BuildXyMap(new[] { x, y }).Single(b => b.MemorySpace.Name == "Xyram");

            Assert.Equal(unchecked((int)0x80010002), (int)xy[0x10]);
        }
    }
}
