using System;
using System.IO;
using System.Text;

namespace TestSupport
{
    /// <summary>Test firmware images, shared by the test projects that link this file.</summary>
    internal static class TestElf
    {
        /// <summary>
        /// A 32-bit little-endian ELF holding one 16-bit variable per name in its XMEM data
        /// section, from byte address 0x20 on.
        /// </summary>
        internal static string WriteElf(params string[] names)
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
}
