using System;
using System.IO;
using System.Text;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// A binary reader that reads numbers in little- or big-endian byte order, as <see cref="IsBigEndian"/> says
    /// (an ELF file's header sets it).
    /// </summary>
    internal class EndianBinaryReader : BinaryReader
    {
        public EndianBinaryReader(Stream stream)
            : base(stream, Encoding.ASCII)
        {
        }

        /// <summary>
        /// Gets or sets whether numbers are stored most significant byte first.
        /// </summary>
        public bool IsBigEndian { get; set; }

        public override short ReadInt16()
        {
            return (short)ReadUInt16();
        }

        public override ushort ReadUInt16()
        {
            return (ushort)ReadUnsigned(2);
        }

        public override int ReadInt32()
        {
            return (int)ReadUInt32();
        }

        public override uint ReadUInt32()
        {
            return (uint)ReadUnsigned(4);
        }

        public override long ReadInt64()
        {
            return (long)ReadUInt64();
        }

        public override ulong ReadUInt64()
        {
            return ReadUnsigned(8);
        }

        /// <summary>
        /// Reads a word stored in <paramref name="wordSizeInElf"/> bytes and keeps the low
        /// <paramref name="wordSize"/> bytes of it, the size of a word of the memory space.
        /// </summary>
        public ulong ReadVariableLengthUnsignedWord(int wordSize, int wordSizeInElf, ElfParserInfo info, MemorySpace memorySpace)
        {
            var value = ReadUnsigned(wordSizeInElf);
            return wordSize >= 8 ? value : value & ((1UL << (8 * wordSize)) - 1);
        }

        private ulong ReadUnsigned(int byteCount)
        {
            var bytes = ReadBytes(byteCount);
            if (bytes.Length < byteCount)
            {
                throw new EndOfStreamException();
            }

            ulong value = 0;
            for (var i = 0; i < byteCount; i++)
            {
                var b = IsBigEndian ? bytes[i] : bytes[byteCount - 1 - i];
                value = (value << 8) | b;
            }

            return value;
        }
    }
}
